<%@ Page Title="Recording events" Language="C#" MasterPageFile="~/SiteMaster.master" AutoEventWireup="true" CodeBehind="Audio_Event_ListDetail_New.aspx.cs" Inherits="Audio_Demo_Project.Audio_Event_ListDetail_New" %>
<asp:Content ContentPlaceHolderID="MainBody" runat="server">
    <h2>Events of <span id="spanReference" runat="server"></span></h2>
    <p>Event types: <span id="spanEventTypes" runat="server"></span></p>
    <asp:HiddenField ID="HdnReference" runat="server" />
    <asp:HiddenField ID="HdnSelectedEvents" runat="server" />
    <asp:HiddenField ID="HdnFtpAddress" runat="server" />
    <asp:HiddenField ID="HdnUsername" runat="server" />
    <asp:HiddenField ID="HdnPassword" runat="server" />
    <asp:HiddenField ID="HdnStartingDirectory" runat="server" />
    <div id="events"></div>
    <p>
        <label>Folder <input id="folder" /></label>
        <label>File name (PDF/CSV) <input id="exportName" /></label>
        <label>FTP server <select id="ftp" onchange="chooseServer()"><option value="">(none)</option></select></label>
        <input type="hidden" id="allowRename" />
    </p>
    <button type="button" onclick="exportWav()">Export WAV</button>
    <button type="button" onclick="exportList('ExportFTPPDFGenerate')">Export PDF</button>
    <button type="button" onclick="exportList('ExportCSVGenerate')">Export CSV</button>
    <script>
        var page = 'Audio_Event_ListDetail_New.aspx', rows = [];
        $('HdnReference').value = $('spanReference').textContent = query('str');
        callPage(page, 'BindXMlDataToList', { refId: query('str') }, function (d) {
            rows = tableOf(d, 0);
            drawTable('events', rows, null, function (r) { return '<input type="checkbox" class="pick" value="' + esc(r.EventId) + '" />'; });
            $('spanEventTypes').textContent = tableOf(d, 1).map(function (t) { return t.AudioEventType; }).join(', ');
        });
        callPage(page, 'GetFriendlyName', {}, function (d) {
            tableOf(d).forEach(function (r) { var n = r.FriendlyName; $('ftp').add(new Option(n, n)); });
        });
        function chooseServer() {
            ['HdnFtpAddress', 'HdnUsername', 'HdnPassword', 'HdnStartingDirectory', 'allowRename'].forEach(function (id) { $(id).value = ''; });
            if (!$('ftp').value) return;
            callPage(page, 'GetAllowReName', { Friendlyname: $('ftp').value }, function (d) {
                var s = tableOf(d)[0] || {};
                $('HdnFtpAddress').value = s.Address || ''; $('HdnUsername').value = s.Username || '';
                $('HdnPassword').value = s.Password || ''; $('HdnStartingDirectory').value = s.StartingDirectory || '';
                $('allowRename').value = s.AllowRename;
            });
        }
        function picked() {
            var ids = Array.prototype.map.call(document.querySelectorAll('.pick:checked'), function (c) { return c.value; });
            $('HdnSelectedEvents').value = ids.join(',');
            return rows.filter(function (r) { return ids.indexOf(String(r.EventId)) >= 0; });
        }
        function ftpServers() {
            return $('HdnFtpAddress').value ? [{ Address: $('HdnFtpAddress').value, Username: $('HdnUsername').value, Password: $('HdnPassword').value, StartingDirectory: $('HdnStartingDirectory').value }] : [];
        }
        // Export WAV is a form post that Page_Load hands to AudioDetails; the answer is the file's name.
        function exportWav() {
            picked();
            var f = new URLSearchParams({
                event: 'Export', Folder: $('folder').value, SelectedEvents: $('HdnSelectedEvents').value, AudioEvent: $('HdnReference').value,
                AllowRename: $('allowRename').value, FtpAddress: $('HdnFtpAddress').value, StartingDirectory: $('HdnStartingDirectory').value
            });
            if ($('HdnFtpAddress').value) { f.append('FtpUsername', $('HdnUsername').value); f.append('FtpPassword', $('HdnPassword').value); }
            var x = new XMLHttpRequest();
            x.open('POST', page);
            x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
            x.onload = function () { showMessage('WAV: ' + x.responseText); };
            x.send(f.toString());
        }
        function exportList(method) {
            var list = picked().map(function (r) { return { EventId: r.EventId, EventType: r.AudioEventType, Pad: r.Pad1, StartTime: r.StartTime, StartOffset: r.StartOffset, EndOffset: r.EndOffset }; });
            callPage(page, method, { ExportPdf: list, FtpServer: ftpServers(), name: $('exportName').value, foldername: $('folder').value }, showMessage);
        }
    </script>
</asp:Content>
