<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Error_FileNotFound" Title="Page not found" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server"><p>The page was not found.</p></asp:Content>
