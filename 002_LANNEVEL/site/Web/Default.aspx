<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Web_Default" Title="Web interface" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:DataList ID="LinkRepeater" runat="server" EnableViewState="false"><ItemTemplate><a href='<%# ResolveUrl((string)Eval("Url")) %>'><%# Eval("Title") %></a></ItemTemplate></asp:DataList>
<p><a href="Template.aspx">Web template</a> | <a href="IpAddress.aspx">HTTP bindings</a></p>
<asp:CheckBox ID="RequireWindowsAuthCheckBox" runat="server" Text="Require Windows log-in" /><br />
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
