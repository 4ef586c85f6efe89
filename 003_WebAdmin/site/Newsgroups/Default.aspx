<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Newsgroups_Default" Title="Newsgroups" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:ObjectDataSource ID="NewsgroupDataSource" runat="server" TypeName="NewsgroupService" SelectMethod="GetNewsgroupList"></asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid1" runat="server" DataSourceID="NewsgroupDataSource" OnInitializeRow="UltraWebGrid1_InitializeRow" OnUpdateCell="UltraWebGrid1_UpdateCell" OnDeleteRow="UltraWebGrid1_DeleteRow">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="Name" BaseColumnName="Name"><Header Caption="Name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="FriendlyName" BaseColumnName="FriendlyName"><Header Caption="Friendly name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Description" BaseColumnName="Description"><Header Caption="Description" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Status" BaseColumnName="Status"><Header Caption="Status" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Type" BaseColumnName="Type"><Header Caption="Type" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="MessageCount" BaseColumnName="MessageCount" AllowUpdate="No"><Header Caption="Messages" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details" AllowUpdate="No"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:HyperLink runat="server" NavigateUrl="EditNewsgroup.aspx">Add a newsgroup</asp:HyperLink>
</asp:Content>
