<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="Audio_Demo_Project.Login" %>
<!DOCTYPE html>
<html>
<head>
    <title>Sign in</title>
    <script src="/Scripts/portal.js"></script>
</head>
<body>
    <h2>Sign in</h2>
    <form id="login" onsubmit="signIn(); return false">
        <label>User name <input name="param1" /></label>
        <label>Password <input name="param2" type="password" /></label>
        <button type="submit">Sign in</button>
    </form>
    <div id="message"></div>
    <script>
        function signIn() {
            callPage('Login.aspx', 'ValidateUser', { arrdata: formValues($('login')) }, function (r) {
                if (r == 'Success') location.href = 'AudioList_New.aspx'; else showMessage(r);
            });
        }
    </script>
</body>
</html>
