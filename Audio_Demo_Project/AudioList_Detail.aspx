<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AudioList_Detail.aspx.cs" Inherits="Audio_Demo_Project.AudioList_Detail" %>
<!DOCTYPE html>
<html>
<head>
    <title>Recording files</title>
</head>
<body>
    <form id="form1" runat="server">
        <h2>Sidecar files in /UploadFiles/</h2>
        <asp:GridView ID="gvSidecarFiles" runat="server"></asp:GridView>
        <asp:GridView ID="GridView2" runat="server"></asp:GridView>
    </form>
</body>
</html>
