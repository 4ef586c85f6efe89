<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Logging_Default" Title="Logging" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Log folder <asp:TextBox ID="LogPathTextBox" runat="server" Columns="50" /></p>
<p>Maximum number of logs <asp:TextBox ID="MaxLogsTextBox" runat="server" /></p>
<p><asp:CheckBox ID="ClientHostCheckBox" runat="server" Text="Log client host names" /></p>
<p><asp:CheckBox ID="PasswordsCheckBox" runat="server" Text="Log passwords" /></p>
<asp:Button ID="SaveButton" runat="server" Text="Save" OnClick="SaveButton_Click" />
</asp:Content>
