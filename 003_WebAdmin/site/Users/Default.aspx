<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_Default" Title="Users" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:DataList ID="LinkRepeater" runat="server">
  <ItemTemplate><a href="<%# Eval("Url") %>"><%# Eval("Title") %></a> <%# Eval("Description") %></ItemTemplate>
</asp:DataList>
<ul>
<li><a href="UserList.aspx">Users</a></li><li><a href="RoleList.aspx">Groups</a></li>
<li><a href="PermissionList.aspx">Permissions</a></li><li><a href="Plugins.aspx">Plug-ins</a></li>
</ul>
</asp:Content>
