<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Storage_EditLafsLocation" Title="LAFS region" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Newsgroups <uc:WildmatEditor ID="wildmatEditor" runat="server" /></p>
<p>Folder <uc:DirectoryBrowser ID="directoryBrowser" runat="server" /></p>
<p>Size <asp:TextBox ID="SizeTextBox" runat="server" /></p>
<p>Minimum article size <asp:TextBox ID="MinArticleSizeTextBox" runat="server" /></p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
