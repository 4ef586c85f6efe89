<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Storage_EditTradIndexLocation" Title="Traditional index location" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Newsgroups <uc:WildmatEditor ID="wildmatEditor" runat="server" /></p>
<p>Folder <uc:DirectoryBrowser ID="directoryBrowser" runat="server" /></p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
