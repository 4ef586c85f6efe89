<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Moderation_EditRule" Title="Moderation rule" %>
<%@ Register TagPrefix="uc" TagName="WildmatEditor" Src="~/Controls/WildmatEditor.ascx" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Newsgroups <uc:WildmatEditor ID="WildmatEditor" runat="server" /></p>
<p><asp:RadioButton ID="LocalRadioButton" runat="server" GroupName="Kind" Text="Hold in the local queue" Checked="true" /><br />
Notify <asp:TextBox ID="LocalNotificationToTextBox" runat="server" /> from <asp:TextBox ID="LocalNotificationFromTextBox" runat="server" /></p>
<p><asp:RadioButton ID="EmailRadioButton" runat="server" GroupName="Kind" Text="Mail to a moderator" /><br />
Moderator <asp:TextBox ID="EmailToTextBox" runat="server" /></p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
