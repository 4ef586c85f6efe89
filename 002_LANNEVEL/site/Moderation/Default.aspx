<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Moderation_Default" Title="Moderation" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:DataList ID="LinkRepeater" runat="server"><ItemTemplate><a href='<%# ResolveUrl((string)Eval("Url")) %>'><%# Eval("Title") %></a></ItemTemplate></asp:DataList>
<p><a href="Queue.aspx">Moderation queue</a> | <a href="RuleList.aspx">Moderation rules</a></p>
</asp:Content>
