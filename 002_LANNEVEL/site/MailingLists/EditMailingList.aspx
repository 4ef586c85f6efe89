<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="MailingLists_EditMailingList" Title="Mailing list" %>
<%@ Register TagPrefix="uc" TagName="WildmatEditor" Src="~/Controls/WildmatEditor.ascx" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Name <asp:TextBox ID="NameTextBox" runat="server" />
<asp:RequiredFieldValidator ID="NameRequiredFieldValidator" runat="server" ControlToValidate="NameTextBox" ErrorMessage="Required" /><br />
Newsgroup <uc:WildmatEditor ID="NewsgroupWildmatEditor" runat="server" /></p>
<p><input type="radio" id="InternalRadioButton" runat="server" name="Kind" /> <label id="InternalLabel" runat="server">Mail sent to this server</label>
<input type="radio" id="ExternalRadioButton" runat="server" name="Kind" /> <label id="ExternalLabel" runat="server">Mail fetched from a POP3 mailbox</label></p>
<asp:Panel ID="InternalPanel" runat="server">
Receive address <asp:TextBox ID="SmtpReceiveAddressTextBox" runat="server" /><br />
<asp:CheckBox ID="SubscriptionRequiredCheckBox" runat="server" Text="Only subscribers may post" /><br />
<asp:CheckBox ID="BypassAccessControlCheckBox" runat="server" Text="Bypass access control" />
</asp:Panel>
<asp:Panel ID="ExternalPanel" runat="server">
POP3 server <asp:TextBox ID="POP3ServerTextBox" runat="server" /> port <asp:TextBox ID="POP3PortTextBox" runat="server" Columns="5" />
<asp:RequiredFieldValidator ID="PortRequiredFieldValidator" runat="server" ControlToValidate="POP3PortTextBox" ErrorMessage="Required" />
<asp:RegularExpressionValidator ID="PortRegularExpressionValidator" runat="server" ControlToValidate="POP3PortTextBox" ValidationExpression="\d+" ErrorMessage="A number" /><br />
User name <asp:TextBox ID="POP3UsernameTextBox" runat="server" /> password <asp:TextBox ID="POP3PasswordTextBox" runat="server" TextMode="Password" /><br />
Interval (minutes) <asp:TextBox ID="POP3IntervalTextBox" runat="server" Columns="5" />
<asp:RequiredFieldValidator ID="IntervalRequiredFieldValidator" runat="server" ControlToValidate="POP3IntervalTextBox" ErrorMessage="Required" />
<asp:RegularExpressionValidator ID="IntervalRegularExpressionValidator" runat="server" ControlToValidate="POP3IntervalTextBox" ValidationExpression="\d+" ErrorMessage="A number" />
<asp:Button ID="AutoConfigureButton" runat="server" Text="Configure automatically" Visible="false" />
</asp:Panel>
<p>Subject tag <asp:TextBox ID="SubjectTagTextBox" runat="server" /> <asp:CheckBox ID="RemoveSubjectTagCheckBox" runat="server" Text="Remove the tag from posts" /></p>
<asp:Panel ID="SubscriptionPanel" runat="server">
Subscribe address <asp:TextBox ID="SubscribeAddressTextBox" runat="server" /><br />
Unsubscribe address <asp:TextBox ID="UnsubscribeAddressTextBox" runat="server" /><br />
<asp:CheckBox ID="ReplyToListCheckBox" runat="server" Text="Replies go to the list" /><br />
Welcome message<br /><asp:TextBox ID="WelcomeMessageTextBox" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /><br />
Goodbye message<br /><asp:TextBox ID="GoodbyeMessageTextBox" runat="server" TextMode="MultiLine" Rows="4" Columns="60" />
</asp:Panel>
<asp:Button ID="SubscribersButton" runat="server" Text="Subscribers" OnClick="SubscribersButton_Click" />
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
