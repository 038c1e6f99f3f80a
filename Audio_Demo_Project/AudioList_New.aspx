<%@ Page Title="Recordings" Language="C#" MasterPageFile="~/SiteMaster.master" AutoEventWireup="true" CodeBehind="AudioList_New.aspx.cs" Inherits="Audio_Demo_Project.AudioList_New" %>
<asp:Content ContentPlaceHolderID="MainBody" runat="server">
    <h2>Recordings</h2>
    <asp:PlaceHolder ID="PlaceHolder1" runat="server"></asp:PlaceHolder>
    <div id="recordings"></div>
    <script>
        callPage('AudioList_New.aspx', 'BindXMlDataToList', {}, function (d) {
            if (d.charAt(0) != '{') { showMessage(d); return; }
            drawTable('recordings', tableOf(d), function (r, c) {
                if (c == 'AudioFileSpec') return '<audio controls preload="none" src="' + esc(r[c]) + '"></audio>';
                if (c == 'btnReference') return '<a href="Audio_Event_ListDetail_New.aspx?str=' + encodeURIComponent(r[c]) + '">Events</a>';
            });
        });
    </script>
</asp:Content>
