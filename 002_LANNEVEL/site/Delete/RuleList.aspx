<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Delete_RuleList" Title="Removal rules" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:ObjectDataSource ID="ObjectDataSource" runat="server" TypeName="RemovalService" SelectMethod="GetRuleList" />
<igtbl:UltraWebGrid ID="UltraWebGrid" runat="server" DataSourceID="ObjectDataSource" OnInitializeRow="UltraWebGrid_InitializeRow" OnUpdateCell="UltraWebGrid_UpdateCell" OnDeleteRow="UltraWebGrid_DeleteRow">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True" />
    <igtbl:UltraGridColumn Key="Enabled" BaseColumnName="Enabled"><Header Caption="Enabled" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Wildmat" BaseColumnName="Wildmat"><Header Caption="Newsgroups" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details" AllowUpdate="No"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<a href="EditRule.aspx">Add a rule</a>
</asp:Content>
