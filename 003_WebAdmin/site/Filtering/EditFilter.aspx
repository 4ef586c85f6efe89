<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Filtering_EditFilter" Title="Filter" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Name <asp:TextBox ID="NameTextBox" runat="server" /></p>
<p><asp:RadioButton ID="RejectRadioButton" runat="server" GroupName="Kind" Text="Reject with message" />
<asp:RadioButton ID="ActionsRadioButton" runat="server" GroupName="Kind" Text="Run actions" /></p>
<p>Message <asp:TextBox ID="MessageTextBox" runat="server" Columns="60" /></p>
<h3>Rules</h3>
<igtbl:UltraWebGrid ID="RulesUltraWebGrid" runat="server" OnInitializeDataSource="RulesUltraWebGrid_InitializeDataSource" OnInitializeRow="RulesUltraWebGrid_InitializeRow" OnDeleteRow="RulesUltraWebGrid_DeleteRow">
  <DisplayLayout AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Description" BaseColumnName="Description"><Header Caption="Description" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:Button ID="AddRuleButton" runat="server" Text="Add a rule" OnClick="AddRuleButton_Click" CausesValidation="false" />
<h3>Actions</h3>
<igtbl:UltraWebGrid ID="ActionsUltraWebGrid" runat="server" OnInitializeDataSource="ActionsUltraWebGrid_InitializeDataSource" OnInitializeRow="ActionsUltraWebGrid_InitializeRow" OnDeleteRow="ActionsUltraWebGrid_DeleteRow">
  <DisplayLayout AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Description" BaseColumnName="Description"><Header Caption="Description" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:Button ID="AddActionButton" runat="server" Text="Add an action" OnClick="AddActionButton_Click" CausesValidation="false" />
<p><asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
<asp:Button ID="cancelButton" runat="server" Text="Cancel" OnClick="cancelButton_Click" CausesValidation="false" />
</p>
</asp:Content>
