<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Default" Title="Administration" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:DataList ID="LinkRepeater" runat="server"><ItemTemplate><a href='<%# ResolveUrl((string)Eval("Url")) %>'><%# Eval("Title") %></a> <%# Eval("Description") %></ItemTemplate></asp:DataList>
<p><a href="Users/Default.aspx">Users</a> | <a href="Newsgroups/Default.aspx">Newsgroups</a> | <a href="Filtering/Default.aspx">Filters</a> | <a href="Moderation/Default.aspx">Moderation</a> | <a href="Delete/Default.aspx">Remove articles</a> | <a href="MailingLists/Default.aspx">Mailing lists</a> | <a href="Notifications/Default.aspx">Notifications</a> | <a href="Logging/Default.aspx">Activity logs</a> | <a href="Nntp/Default.aspx">NNTP</a> | <a href="Web/Default.aspx">Web interface</a></p>
</asp:Content>
