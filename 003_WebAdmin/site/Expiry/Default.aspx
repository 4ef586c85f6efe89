<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Expiry_Default" Title="Expiry" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p><asp:CheckBox ID="AutoExpireCheckBox" runat="server" Text="Expire automatically" /></p>
<p>Interval (hours) <asp:TextBox ID="ExpiryIntervalTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="ExpiryIntervalRequiredFieldValidator" runat="server" ControlToValidate="ExpiryIntervalTextBox" ErrorMessage="Required" />
<asp:RegularExpressionValidator ID="ExpiryIntervalRegularExpressionValidator" runat="server" ControlToValidate="ExpiryIntervalTextBox" ValidationExpression="^[0-9]+$" ErrorMessage="Enter a number" />
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
<asp:Button ID="Button1" runat="server" Text="Expire now" OnClick="Button1_Click" CausesValidation="false" />
<bz:ObjectDataSource ID="ObjectDataSource" runat="server" TypeName="ExpiryService" SelectMethod="GetRuleList"></bz:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid1" runat="server" DataSourceID="ObjectDataSource" OnInitializeRow="UltraWebGrid1_InitializeRow" OnUpdateCell="UltraWebGrid1_UpdateCell" OnDeleteRow="UltraWebGrid1_DeleteRow">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Newsgroups" BaseColumnName="Newsgroups"><Header Caption="Newsgroups" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="MaxAge" BaseColumnName="MaxAge"><Header Caption="Maximum age" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details" AllowUpdate="No"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="EditRule.aspx">Add a rule</asp:HyperLink>
</asp:Content>
