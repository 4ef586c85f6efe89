<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="logout" Title="Log out" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>You are logged out. <a href="login.aspx">Log in</a></p>
</asp:Content>
