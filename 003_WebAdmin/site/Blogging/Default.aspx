<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Blogging_Default" Title="Blogging" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Maximum messages <asp:TextBox ID="NumMessagesTextBox" runat="server" /></p>
<p>Title <asp:DropDownList ID="TitleTypeDropDownList" runat="server" /></p>
<p><asp:RadioButton ID="TextFormatRadioButton" runat="server" GroupName="Mime" Text="text/xml" /> <asp:RadioButton ID="ApplicationFormatRadioButton" runat="server" GroupName="Mime" Text="application/rss+xml" /></p>
<asp:Button ID="SaveButton" runat="server" Text="Save" OnClick="SaveButton_Click" />
</asp:Content>
