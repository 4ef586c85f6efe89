<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Filtering_Plugins" Title="Filter plug-ins" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<h3>Rules</h3>
<asp:ObjectDataSource ID="RulePluginDataSource" runat="server" TypeName="FilteringService" SelectMethod="GetRulePluginList"></asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="RulePluginsUltraWebGrid" runat="server" DataSourceID="RulePluginDataSource" OnInitializeRow="RulePluginsUltraWebGrid_InitializeRow" OnDeleteRow="RulePluginsUltraWebGrid_DeleteRow">
  <DisplayLayout AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="TypeName" BaseColumnName="TypeName"><Header Caption="Type name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="FileName" BaseColumnName="FileName"><Header Caption="File" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Type" BaseColumnName="Type"><Header Caption="Kind" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Export"><Header Caption="Export" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:HyperLink runat="server" NavigateUrl="AddPlugin.aspx?type=rule">Add a rule plug-in</asp:HyperLink>
<h3>Actions</h3>
<asp:ObjectDataSource ID="ActionPluginDataSource" runat="server" TypeName="FilteringService" SelectMethod="GetActionPluginList"></asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="ActionPluginsUltraWebGrid" runat="server" DataSourceID="ActionPluginDataSource" OnInitializeRow="ActionPluginsUltraWebGrid_InitializeRow" OnDeleteRow="ActionPluginsUltraWebGrid_DeleteRow">
  <DisplayLayout AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="TypeName" BaseColumnName="TypeName"><Header Caption="Type name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="FileName" BaseColumnName="FileName"><Header Caption="File" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Type" BaseColumnName="Type"><Header Caption="Kind" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Export"><Header Caption="Export" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:HyperLink runat="server" NavigateUrl="AddPlugin.aspx?type=action">Add an action plug-in</asp:HyperLink>
</asp:Content>
