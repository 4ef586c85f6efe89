<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Storage_Default" Title="Storage" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Storage provider <asp:DropDownList ID="SelectedProviderDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="SelectedProviderDropDownList_SelectedIndexChanged" /></p>
<asp:DataList ID="LinkRepeater" runat="server">
  <ItemTemplate><a href="<%# Eval("Url") %>"><%# Eval("Title") %></a> <%# Eval("Description") %></ItemTemplate>
</asp:DataList>
</asp:Content>
