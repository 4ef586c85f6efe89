<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_Default" Title="Users" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:DataList ID="LinkRepeater" runat="server" EnableViewState="false"><ItemTemplate><a href='<%# ResolveUrl((string)Eval("Url")) %>'><%# Eval("Title") %></a></ItemTemplate></asp:DataList>
<p><a href="UserList.aspx">Users</a> | <a href="RoleList.aspx">User groups</a> | <a href="PermissionList.aspx">Permissions</a> | <a href="ModeratedUserList.aspx">Sign-up requests</a> | <a href="Blacklist.aspx">Blacklist</a> | <a href="Signup.aspx">Sign-up</a></p>
<asp:CheckBox ID="AllowPlaintextCheckBox" runat="server" Text="Allow plain-text log-in" /><br />
<asp:CheckBox ID="AllowNtlmCheckBox" runat="server" Text="Allow Windows (NTLM) log-in" /><br />
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
