<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Modules_Default" Title="Modules" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p id="Unlicensed" runat="server" visible="false">Some modules are not licensed.</p>
<asp:ObjectDataSource ID="ModuleDataSource" runat="server" TypeName="ModulesService" SelectMethod="GetModuleList"></asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid" runat="server" DataSourceID="ModuleDataSource" OnInitializeRow="UltraWebGrid_InitializeRow" OnDeleteRow="UltraWebGrid_DeleteRow">
  <DisplayLayout AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="Name" BaseColumnName="Name"><Header Caption="Name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Licensed" BaseColumnName="Licensed"><Header Caption="Licensed" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Expires" BaseColumnName="Expires"><Header Caption="Expires" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="MaxClients" BaseColumnName="MaxClients"><Header Caption="Clients" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<p>Install a module <uc:DirectoryBrowser ID="DirectoryBrowser" runat="server" /></p>
<asp:Button ID="InstallButton" runat="server" Text="Install" OnClick="InstallButton_Click" />
</asp:Content>
