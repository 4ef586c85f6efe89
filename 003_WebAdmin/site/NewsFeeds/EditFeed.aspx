<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="NewsFeeds_EditFeed" Title="News feed" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Name <asp:TextBox ID="NameTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="NameTextBox" ErrorMessage="Required" />
<p>Server <asp:TextBox ID="ServerTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="ServerTextBox" ErrorMessage="Required" />
<p>Port <asp:TextBox ID="PortTextBox" runat="server" Text="119" /></p>
<asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="PortTextBox" ErrorMessage="Required" />
<asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="PortTextBox" ValidationExpression="^[0-9]+$" ErrorMessage="Enter a number" />
<p>User name <asp:TextBox ID="UsernameTextBox" runat="server" /></p>
<p>Password <asp:TextBox ID="PasswordTextBox" runat="server" TextMode="Password" /></p>
<p><asp:HyperLink ID="PullFeedHyperLink" runat="server" NavigateUrl="EditPullFeed.aspx">Pull settings</asp:HyperLink> <asp:HyperLink ID="PushFeedHyperLink" runat="server" NavigateUrl="EditPushFeed.aspx">Push settings</asp:HyperLink></p>
<p id="SaveRequired" runat="server" visible="false">Save the feed before setting pulling and pushing.</p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
