<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="WebAdmin.General.EditEncoding" Title="Encoding" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Newsgroups <uc:WildmatEditor ID="WildmatEditor" runat="server" /></p>
<p>Character set <asp:TextBox ID="EncodingTextBox" runat="server" /></p>
<asp:Button ID="SaveButton" runat="server" Text="Save" OnClick="SaveButton_Click" />
</asp:Content>
