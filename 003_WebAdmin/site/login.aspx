<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="login" Title="Log in" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p><asp:Literal ID="Reason" runat="server" /></p>
<asp:Login ID="Login" runat="server" DisplayRememberMe="false" />
<uc:InformationPanel ID="AdminInformationPanel" runat="server" Title="Administrator" Body="Log in with the administrator that the configuration wizard created." />
</asp:Content>
