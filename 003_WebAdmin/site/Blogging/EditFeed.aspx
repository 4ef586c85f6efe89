<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Blogging_EditFeed" Title="Blog feed" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Name <asp:TextBox ID="NameTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="NameRequiredFieldValidator" runat="server" ControlToValidate="NameTextBox" ErrorMessage="Required" />
<p>Newsgroup <uc:WildmatEditor ID="NewsgroupSelector" runat="server" SingleGroup="true" /></p>
<p>Pull URL <asp:TextBox ID="PullUrlTextBox" runat="server" Columns="60" /></p>
<asp:RequiredFieldValidator ID="PullUrlRequiredFieldValidator" runat="server" ControlToValidate="PullUrlTextBox" ErrorMessage="Required" />
<asp:Button ID="AutoConfigureButton" runat="server" Text="Configure from the feed" OnClientClick="blog_AutoConfigure(); return false;" />
<script type="text/javascript">
function blog_AutoConfigure() {
    var argument = document.getElementById("<%= PullUrlTextBox.ClientID %>").value + "\n" + document.getElementById("<%= PullUsernameTextBox.ClientID %>").value + "\n" + document.getElementById("<%= PullPasswordTextBox.ClientID %>").value;
    <%= ClientScript.GetCallbackEventReference(this, "argument", "blog_Configured", null) %>;
}
function blog_Configured(result) {
    var lines = result.split("\n");
    document.getElementById("<%= PullFormatDropDownList.ClientID %>").value = lines[0];
    document.getElementById("<%= NameTextBox.ClientID %>").value = lines[1];
    document.getElementById("<%= IntervalTextBox.ClientID %>").value = lines[2];
}
</script>
<p>Pull user name <asp:TextBox ID="PullUsernameTextBox" runat="server" /></p>
<p>Pull password <asp:TextBox ID="PullPasswordTextBox" runat="server" TextMode="Password" /></p>
<p>Pull format <asp:DropDownList ID="PullFormatDropDownList" runat="server" /></p>
<p>Interval (minutes) <asp:TextBox ID="IntervalTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="IntervalRequiredFieldValidator" runat="server" ControlToValidate="IntervalTextBox" ErrorMessage="Required" />
<asp:RegularExpressionValidator ID="IntervalRegularExpressionValidator" runat="server" ControlToValidate="IntervalTextBox" ValidationExpression="^[0-9]+$" ErrorMessage="Enter a number" />
<p><asp:CheckBox ID="UseTTLCheckBox" runat="server" Text="Use the feed's TTL" /></p>
<p>Push URL <asp:TextBox ID="PushUrlTextBox" runat="server" Columns="60" /></p>
<p>Push API <asp:DropDownList ID="PushFormatDropDownList" runat="server" /></p>
<p>Blog ID <asp:TextBox ID="BlogIDTextBox" runat="server" /></p>
<p>Push user name <asp:TextBox ID="PushUsernameTextBox" runat="server" /></p>
<p>Push password <asp:TextBox ID="PushPasswordTextBox" runat="server" TextMode="Password" /></p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
