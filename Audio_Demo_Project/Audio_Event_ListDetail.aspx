<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Audio_Event_ListDetail.aspx.cs" Inherits="Audio_Demo_Project.Audio_Event_ListDetail" %>
<!DOCTYPE html>
<html>
<head>
    <title>Recording events (older layout)</title>
    <script src="/Scripts/portal.js"></script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false">
        <div><a href="AudioList.aspx">Recordings</a> <span id="logUser" runat="server"></span></div>
        <h2>Events of <span id="spanReference" runat="server"></span></h2>
        <p>Event types: <span id="spanEventTypes" runat="server"></span></p>
        <div id="message"></div>
        <div id="events"></div>
    </form>
    <script>
        $('spanReference').textContent = query('str');
        callPage('Audio_Event_ListDetail.aspx', 'BindXMlDataToList', { refId: query('str') }, function (d) {
            var rows = tableOf(d);
            drawTable('events', rows);
            $('spanEventTypes').textContent = rows.map(function (r) { return r.AudioEventType; }).filter(function (t, i, a) { return a.indexOf(t) == i; }).join(', ');
        });
    </script>
</body>
</html>
