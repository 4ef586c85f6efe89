<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Error_Default" Title="Error" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>An error occurred. <a id="SupportLink" runat="server" href="mailto:usenet@localhost?subject=BrariZo%20error">Report it</a></p>
</asp:Content>
