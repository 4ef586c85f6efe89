<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Error_Exception" Title="Error" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p><asp:Literal ID="ErrorLiteral" runat="server" /></p>
<asp:Literal ID="HelpLiteral" runat="server" />
<asp:Button ID="Button1" runat="server" Text="Send details" />
</asp:Content>
