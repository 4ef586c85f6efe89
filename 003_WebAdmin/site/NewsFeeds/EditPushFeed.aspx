<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="NewsFeeds_EditPushFeed" Title="Push feed" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p><asp:RadioButton ID="IHaveRadioButton" runat="server" GroupName="Method" Text="IHAVE" />
<asp:RadioButton ID="PostRadioButton" runat="server" GroupName="Method" Text="POST" /></p>
<p><asp:CheckBox ID="KeepOriginalHeadersCheckBox" runat="server" Text="Keep the original headers" /></p>
<p><asp:CheckBox ID="NumberingServerCheckBox" runat="server" Text="Numbering server" /></p>
<p>Newsgroups <uc:WildmatEditor ID="WildmatEditor" runat="server" /></p>
<p>Path <asp:TextBox ID="PathTextBox" runat="server" /></p>
<asp:Button ID="DetectPathButton" runat="server" Text="Detect" OnClientClick="pushfeed_Call('DetectServerName'); return false;" />
<script type="text/javascript">
function pushfeed_Call(argument) { <%= ClientScript.GetCallbackEventReference(this, "argument", "pushfeed_Result", null) %>; }
function pushfeed_Result(result) { if (result != "") document.getElementById("<%= PathTextBox.ClientID %>").value = result; }
</script>
<p>Workers <asp:TextBox ID="WorkerCountTextBox" runat="server" /></p>
<p>Retry limit <asp:TextBox ID="RetryLimitTextBox" runat="server" /></p>
<p>Retry delay <asp:TextBox ID="RetryDelayTextBox" runat="server" /></p>
<asp:Button ID="PushAllButton" runat="server" Text="Push all" OnClientClick="pushfeed_Call('PushAll'); return false;" />
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
