<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_Plugins" Title="Access control plug-ins" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:ObjectDataSource ID="PluginDataSource" runat="server" TypeName="WebAdmin.UsersService" SelectMethod="GetPluginList"></asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="AccessControlPluginsUltraWebGrid" runat="server" DataSourceID="PluginDataSource" OnDeleteRow="AccessControlPluginsUltraWebGrid_DeleteRow">
  <DisplayLayout AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="TypeName" BaseColumnName="TypeName"><Header Caption="Type name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="FileName" BaseColumnName="FileName"><Header Caption="File" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Type" BaseColumnName="Type"><Header Caption="Kind" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:HyperLink runat="server" NavigateUrl="AddPlugin.aspx">Add a plug-in</asp:HyperLink>
</asp:Content>
