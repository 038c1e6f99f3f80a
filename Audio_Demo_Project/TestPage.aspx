<%@ Page Title="Test page" Language="C#" MasterPageFile="~/Site.Mobile.Master" AutoEventWireup="true" CodeBehind="TestPage.aspx.cs" Inherits="Audio_Demo_Project.TestPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <p>Test page</p>
</asp:Content>
