<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Error_Default" Title="Error" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>An error occurred. <a id="SupportLink" runat="server" href="mailto:?subject=Server%20administration%20error">Mail the details</a></p>
</asp:Content>
