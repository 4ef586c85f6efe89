<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="NewsFeeds_EditPullFeed" Title="Pull feed" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Newsgroups to pull</p>
<ignav:UltraWebTree ID="NewsgroupsWebTree" runat="server" CheckBoxes="true" OnDemandLoad="NewsgroupsWebTree_DemandLoad">
  <ClientSideEvents NodeChecked="pullfeed_NodeChecked" />
</ignav:UltraWebTree>
<p><asp:Button ID="RefreshButton" runat="server" Text="Refresh the group list" OnClientClick="pullfeed_Call('Refresh'); return false;" />
<asp:Button ID="PullAllMessagesButton" runat="server" Text="Pull all messages" OnClientClick="pullfeed_Call('PullAllMessages\t*'); return false;" />
<asp:Button ID="PullNowButton" runat="server" Text="Pull now" OnClientClick="pullfeed_Call('PullNow'); return false;" />
<asp:Button ID="RefreshStatusButton" runat="server" Text="Status" OnClientClick="pullfeed_Call('RefreshStatus'); return false;" /></p>
<p><asp:Literal ID="StatusLiteral" runat="server" /> <span id="PullFeedResult"></span></p>
<script type="text/javascript">
function pullfeed_Call(argument) { <%= ClientScript.GetCallbackEventReference(this, "argument", "pullfeed_Result", null) %>; }
function pullfeed_Result(result) { document.getElementById("PullFeedResult").innerHTML = result; }
// A ticked group or branch (its wildmat, such as comp.lang.*) is selected for pulling, an unticked one deselected.
function pullfeed_NodeChecked(treeId, nodeId) {
  var node = document.getElementById(nodeId);
  pullfeed_Call((node.getElementsByTagName("input")[0].checked ? "SelectGroup\t" : "DeselectGroup\t") + node.getAttribute("data-path"));
}
</script>
<p>Interval (minutes) <asp:TextBox ID="IntervalTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="RequiredFieldValidator" runat="server" ControlToValidate="IntervalTextBox" ErrorMessage="Required" />
<asp:RegularExpressionValidator ID="RegularExpressionValidator" runat="server" ControlToValidate="IntervalTextBox" ValidationExpression="^[0-9]+$" ErrorMessage="Enter a number" />

<p><asp:RadioButton ID="EntireArticleRadioButton" runat="server" GroupName="Method" Text="Entire articles" />
<asp:RadioButton ID="OverviewOnlyRadioButton" runat="server" GroupName="Method" Text="Overview only" />
<asp:RadioButton ID="HeadersOnlyRadioButton" runat="server" GroupName="Method" Text="Headers only" />
<asp:RadioButton ID="HeadersAndOverviewRadioButton" runat="server" GroupName="Method" Text="Headers and overview" /></p>
<p><asp:CheckBox ID="CheckExistingCheckBox" runat="server" Text="Check for existing articles" /></p>
<p><asp:CheckBox ID="UseMaxAgeCheckBox" runat="server" Text="Only articles younger than" /></p>
<p>Maximum age (days) <asp:TextBox ID="MaxAgeTextBox" runat="server" Text="0" /></p>
<asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="MaxAgeTextBox" ErrorMessage="Required" />
<asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="MaxAgeTextBox" ValidationExpression="^[0-9]+$" ErrorMessage="Enter a number" />
<p>Workers <asp:TextBox ID="WorkerCountTextBox" runat="server" /></p>
<p>Maximum overwrites <asp:TextBox ID="MaxOverwritesTextBox" runat="server" /></p>
<p>Maximum time-outs <asp:TextBox ID="MaxTimeoutsTextBox" runat="server" /></p>
<igtbl:UltraWebGrid ID="VirtualServersWebGrid" runat="server">
  <DisplayLayout AllowUpdateDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Selected" BaseColumnName="Selected"><Header Caption="Selected" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Name" BaseColumnName="Name" AllowUpdate="No"><Header Caption="Name" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
