<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Licenses_Default" Title="Licences" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:ObjectDataSource ID="LicenseDataSource" runat="server" TypeName="LicensesService" SelectMethod="GetLicenseList"></asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid" runat="server" DataSourceID="LicenseDataSource" OnInitializeRow="UltraWebGrid_InitializeRow" OnDeleteRow="UltraWebGrid_DeleteRow">
  <DisplayLayout AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID"><Header Caption="ID" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Name" BaseColumnName="Name"><Header Caption="Name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="MaxVersion" BaseColumnName="MaxVersion"><Header Caption="Version" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Expires" BaseColumnName="Expires"><Header Caption="Expires" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="MaxClients" BaseColumnName="MaxClients"><Header Caption="Clients" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<p>Licence text<br /><asp:TextBox ID="LicenseTextBox" runat="server" TextMode="MultiLine" Rows="8" Columns="60" /></p>
<asp:Button ID="InstallButton" runat="server" Text="Install" OnClick="InstallButton_Click" />
</asp:Content>
