<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Storage_TradIndex" Title="Traditional index" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Root folder <uc:DirectoryBrowser ID="directoryBrowser" runat="server" /></p>
<asp:ObjectDataSource ID="ObjectDataSource" runat="server" TypeName="TradIndexService" SelectMethod="GetStorageLocationList"></asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid" runat="server" DataSourceID="ObjectDataSource" OnInitializeRow="UltraWebGrid_InitializeRow" OnDeleteRow="UltraWebGrid_DeleteRow">
  <DisplayLayout AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="Wildmat" BaseColumnName="Wildmat"><Header Caption="Wildmat" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Path" BaseColumnName="Path"><Header Caption="Path" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:HyperLink runat="server" NavigateUrl="EditTradIndexLocation.aspx">Add a location</asp:HyperLink>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
