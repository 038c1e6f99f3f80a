<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AudioList.aspx.cs" Inherits="Audio_Demo_Project.AudioList" %>
<!DOCTYPE html>
<html>
<head>
    <title>Recordings (older layout)</title>
    <script src="/Scripts/portal.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false">
        <div><a href="AudioList_New.aspx">Recordings</a> <span id="logUser" runat="server"></span></div>
        <h2>Stored recordings</h2>
        <asp:PlaceHolder ID="phStoredRecordings" runat="server"></asp:PlaceHolder>
        <div id="message"></div>
        <h2>Sidecar files in /Upload/</h2>
        <div id="recordings"></div>
    </form>
    <script>
        // The stored recordings' Export buttons write that recording's data as XML.
        document.querySelectorAll('.mybtn').forEach(function (b) {
            b.onclick = function () {
                var id = b.closest('tr').querySelector('.audio_id').textContent;
                callPage('AudioList.aspx', 'LoadXml_AudioData', { AudioId: id }, function (d) { showMessage('Written: ' + d); });
            };
        });
        callPage('AudioList.aspx', 'BindXMlDataToList', {}, function (d) {
            drawTable('recordings', tableOf(d), function (r, c) {
                if (c == 'AudioFileSpec') return '<audio controls preload="none" src="' + esc(r[c]) + '"></audio>';
                if (c == 'btnReference') return '<a href="Audio_Event_ListDetail.aspx?str=' + encodeURIComponent(r[c]) + '">Events</a>';
            });
        });
    </script>
</body>
</html>
