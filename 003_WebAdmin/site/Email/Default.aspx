<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Email_Default" Title="E-mail" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>SMTP server <asp:TextBox ID="ServerTextBox" runat="server" /></p>
<p>Port <asp:TextBox ID="PortTextBox" runat="server" /></p>
<p>User name <asp:TextBox ID="UsernameTextBox" runat="server" /></p>
<p>Password <asp:TextBox ID="PasswordTextBox" runat="server" TextMode="Password" /></p>
<p>From address <asp:TextBox ID="FromAddressTextBox" runat="server" /></p>
<asp:Button ID="SaveButton" runat="server" Text="Save" OnClick="SaveButton_Click" />
<p>Send a test e-mail to <input type="text" id="TestAddress" /> <input type="button" value="Send" onclick="email_Test()" /> <span id="TestResult"></span></p>
<script type="text/javascript">
function email_Test() { var argument = document.getElementById("TestAddress").value; <%= ClientScript.GetCallbackEventReference(this, "argument", "email_Result", null) %>; }
function email_Result(result) { document.getElementById("TestResult").innerHTML = result; }
</script>
</asp:Content>
