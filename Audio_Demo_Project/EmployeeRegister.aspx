<%@ Page Title="Users" Language="C#" MasterPageFile="~/SiteMaster.master" AutoEventWireup="true" CodeBehind="EmployeeRegister.aspx.cs" Inherits="Audio_Demo_Project.EmployeeRegister" %>
<asp:Content ContentPlaceHolderID="MainBody" runat="server">
    <h2>Users</h2>
    <div id="divEmployee" runat="server"></div>
    <h3 id="formTitle">Add a user</h3>
    <div id="user">
        <input type="hidden" name="Id" value="0" />
        <label>User name <input name="UserName" /></label>
        <label>Password <input name="Password" type="password" /></label>
        <label>Role <input name="UserRole" value="User" /></label>
        <button type="button" onclick="saveUser()">Save</button>
        <button type="button" onclick="newUser()">New</button>
    </div>
    <script>
        var mode = 'Insert';
        function userForm() { return { elements: $('user').querySelectorAll('input') }; }
        function listUsers() {
            callPage('EmployeeRegister.aspx', 'GetUserList', {}, function (d) {
                drawTable('divEmployee', tableOf(d), null, function (r) { return '<a href="#" onclick="editUser(' + r.Id + ')">Edit</a>'; });
            });
        }
        function editUser(id) {
            callPage('EmployeeRegister.aspx', 'GetUserList1', { userid: String(id) }, function (d) {
                fillForm(userForm(), tableOf(d)[0]); mode = 'Update'; $('formTitle').textContent = 'Edit user ' + id;
            });
        }
        function newUser() { fillForm(userForm(), { Id: 0, UserName: '', Password: '', UserRole: 'User' }); mode = 'Insert'; $('formTitle').textContent = 'Add a user'; }
        function saveUser() {
            var u = formValues(userForm()); u.Id = parseInt(u.Id || '0');
            callPage('EmployeeRegister.aspx', 'ManageUserReg', { objUser: { tblEmployeeList: [u], mode: mode } }, function (r) { showMessage(r); listUsers(); });
        }
        listUsers();
    </script>
</asp:Content>
