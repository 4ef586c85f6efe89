<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="General_Search" Title="Search" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p><asp:CheckBox ID="EnabledCheckBox" runat="server" Text="Full-text search" /></p>
<p>Compact interval <asp:TextBox ID="AutoCompactIntervalTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="AutoCompactIntervalRequiredFieldValidator" runat="server" ControlToValidate="AutoCompactIntervalTextBox" ErrorMessage="Required" />
<asp:RegularExpressionValidator ID="AutoCompactIntervalRegularExpressionValidator" runat="server" ControlToValidate="AutoCompactIntervalTextBox" ValidationExpression="^[0-9]+$" ErrorMessage="Enter a number" />
<p>Maximum results <asp:TextBox ID="MaxResultsTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="MaxResultsRequiredFieldValidator" runat="server" ControlToValidate="MaxResultsTextBox" ErrorMessage="Required" />
<asp:RegularExpressionValidator ID="MaxResultsRegularExpressionValidator" runat="server" ControlToValidate="MaxResultsTextBox" ValidationExpression="^[0-9]+$" ErrorMessage="Enter a number" />
<p>Common words <asp:TextBox ID="CommonWordsTextBox" runat="server" TextMode="MultiLine" Rows="6" /></p>
<asp:Button ID="SaveButton" runat="server" Text="Save" OnClick="SaveButton_Click" />
</asp:Content>
