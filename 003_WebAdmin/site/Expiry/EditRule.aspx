<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Expiry_EditRule" Title="Expiry rule" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Newsgroups <uc:WildmatEditor ID="WildmatEditor" runat="server" /></p>
<p>Maximum age (days) <asp:TextBox ID="MaxAgeTextBox" runat="server" /></p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
