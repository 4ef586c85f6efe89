<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="ServerAdmin.Users.Signup" Title="Sign-up" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:CheckBox ID="EnableSignupsCheckBox" runat="server" Text="Users may sign up" /><br />
Sender address: <asp:TextBox ID="FromAddressTextBox" runat="server" /><br />
Sender name: <asp:TextBox ID="FromNameTextBox" runat="server" /><br />
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
