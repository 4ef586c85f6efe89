<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Error_NoAccess" Title="No access" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server"><p>You may not open this page.</p></asp:Content>
