<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="login" Title="Log in" %>
<%@ Register TagPrefix="uc" TagName="InformationPanel" Src="~/InformationPanel.ascx" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p><asp:Label ID="Reason" runat="server" /></p>
<asp:Login ID="Login" runat="server" DisplayRememberMe="false" />
<uc:InformationPanel ID="AdminInformationPanel" runat="server" Title="Administrator" Body="Log in as a member of this server's Administrators group." />
</asp:Content>
