<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Error_Exception" Title="Error" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>An unexpected error occurred:</p>
<pre><asp:Literal ID="ErrorLiteral" runat="server" /></pre>
<asp:Literal ID="HelpLiteral" runat="server" />
<asp:Button ID="Button1" runat="server" Text="Online help" />
</asp:Content>
