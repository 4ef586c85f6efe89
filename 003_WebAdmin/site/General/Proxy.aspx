<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="General_Proxy" Title="Proxy" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Server <asp:TextBox ID="ServerTextBox" runat="server" /></p>
<p>Port <asp:TextBox ID="PortTextBox" runat="server" /></p>
<p><asp:CheckBox ID="BypassOnLocalCheckBox" runat="server" Text="Bypass for local addresses" /></p>
<p>Exclude <asp:TextBox ID="ExcludeListTextBox" runat="server" TextMode="MultiLine" /></p>
<p>User name <asp:TextBox ID="UsernameTextBox" runat="server" /></p>
<p>Domain <asp:TextBox ID="DomainTextBox" runat="server" /></p>
<p>Password <asp:TextBox ID="PasswordTextBox" runat="server" TextMode="Password" /></p>
<asp:Button ID="SaveButton" runat="server" Text="Save" OnClick="SaveButton_Click" />
</asp:Content>
