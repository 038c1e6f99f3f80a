<%@ Page Title="FTP servers" Language="C#" MasterPageFile="~/SiteMaster.master" AutoEventWireup="true" CodeBehind="Settings.aspx.cs" Inherits="Audio_Demo_Project.Settings" %>
<asp:Content ContentPlaceHolderID="MainBody" runat="server">
    <h2>FTP servers</h2>
    <div id="divServers" runat="server"></div>
    <h3 id="formTitle">Add an FTP server</h3>
    <div id="server">
        <input type="hidden" name="Id" value="0" />
        <label>Friendly name <input name="FriendlyName" /></label>
        <label>Address <input name="Address" placeholder="ftp://host" /></label>
        <label>Port <input name="Port" value="21" /></label>
        <label>Active mode <input name="ActiveMode" type="checkbox" /></label>
        <label>User name <input name="Username" /></label>
        <label>Password <input name="Password" type="password" /></label>
        <label>Starting directory <input name="StartingDirectory" /></label>
        <label>Allow rename <input name="AllowRename" type="checkbox" /></label>
        <button type="button" onclick="saveServer()">Save</button>
        <button type="button" onclick="newServer()">New</button>
    </div>
    <script>
        var mode = 'Insert';
        function serverForm() { return { elements: $('server').querySelectorAll('input') }; }
        function listServers() {
            callPage('Settings.aspx', 'GetServerSetting', {}, function (d) {
                drawTable('divServers', tableOf(d), function (r, c) { return c == 'Password' ? '***' : null; },
                    function (r) { return '<a href="#" onclick="editServer(' + r.Id + ')">Edit</a>'; });
            });
        }
        function editServer(id) {
            callPage('Settings.aspx', 'GetServerSetting1', { userid: String(id) }, function (d) {
                fillForm(serverForm(), tableOf(d)[0]); mode = 'Update'; $('formTitle').textContent = 'Edit FTP server ' + id;
            });
        }
        function newServer() {
            fillForm(serverForm(), { Id: 0, FriendlyName: '', Address: '', Port: '21', ActiveMode: false, Username: '', Password: '', StartingDirectory: '', AllowRename: false });
            mode = 'Insert'; $('formTitle').textContent = 'Add an FTP server';
        }
        function saveServer() {
            var s = formValues(serverForm()); s.Id = parseInt(s.Id || '0'); s.LoginUser = 0;
            callPage('Settings.aspx', 'ManageServerSetting', { objUser: { tblServerSettingList: [s], mode: mode } }, function (r) { showMessage(r); listServers(); });
        }
        listServers();
    </script>
</asp:Content>
