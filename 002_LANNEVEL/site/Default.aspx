<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Default" Title="Administration" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:DataList ID="LinkRepeater" runat="server"><ItemTemplate><a href='<%# ResolveUrl((string)Eval("Url")) %>'><%# Eval("Title") %></a> <%# Eval("Description") %></ItemTemplate></asp:DataList>
</asp:Content>
