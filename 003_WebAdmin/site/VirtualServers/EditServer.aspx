<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="VirtualServers_EditServer" Title="Virtual server" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Name <asp:TextBox ID="ServerNameTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="NameRequiredFieldValidator" runat="server" ControlToValidate="ServerNameTextBox" ErrorMessage="Required" />
<p>Time zone <asp:DropDownList ID="TimeZoneDropDownList" runat="server" /></p>
<asp:RequiredFieldValidator ID="TimeZoneRequiredFieldValidator" runat="server" ControlToValidate="TimeZoneDropDownList" ErrorMessage="Required" />
<p>Newsgroups <uc:WildmatEditor ID="WildmatEditor" runat="server" /></p>
<p>Root folder <uc:DirectoryBrowser ID="DirectoryBrowser" runat="server" /></p>
<p>SSL certificate <asp:DropDownList ID="SslCertificateDropDownList" runat="server" /></p>
<asp:Button ID="OKButton" runat="server" Text="OK" OnClick="OKButton_Click" />
<asp:Button ID="CancelButton" runat="server" Text="Cancel" OnClick="CancelButton_Click" CausesValidation="false" />
</asp:Content>
