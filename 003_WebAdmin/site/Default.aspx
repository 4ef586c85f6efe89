<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Default" Title="Home" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:DataList ID="LinkRepeater" runat="server">
  <ItemTemplate><a href="<%# Eval("Url") %>"><%# Eval("Title") %></a> <%# Eval("Description") %></ItemTemplate>
</asp:DataList>
</asp:Content>
