<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Moderation_RuleList" Title="Moderation rules" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="ModerationService" SelectMethod="GetRuleList" />
<igtbl:UltraWebGrid ID="UltraWebGrid1" runat="server" DataSourceID="ObjectDataSource1" OnInitializeRow="UltraWebGrid1_InitializeRow" OnUpdateCell="UltraWebGrid1_UpdateCell" OnDeleteRow="UltraWebGrid1_DeleteRow">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True" />
    <igtbl:UltraGridColumn Key="Enabled" BaseColumnName="Enabled"><Header Caption="Enabled" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Newsgroups" BaseColumnName="Newsgroups"><Header Caption="Newsgroups" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details" AllowUpdate="No"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="EditRule.aspx">Add a rule</asp:HyperLink>
</asp:Content>
