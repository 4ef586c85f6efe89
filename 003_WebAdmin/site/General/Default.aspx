<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="General_Default" Title="General" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:DataList ID="LinkRepeater" runat="server">
  <ItemTemplate><a href="<%# Eval("Url") %>"><%# Eval("Title") %></a> <%# Eval("Description") %></ItemTemplate>
</asp:DataList>
<ul>
<li><a href="Admin.aspx">Administration bindings</a></li><li><a href="Headers.aspx">Headers</a></li>
<li><a href="Proxy.aspx">Proxy</a></li><li><a href="Search.aspx">Search</a></li><li><a href="Encoding.aspx">Encodings</a></li>
<li><a href="../Email/Default.aspx">E-mail</a></li>
</ul>
</asp:Content>
