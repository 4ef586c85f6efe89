<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Filtering_Default" Title="Filters" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<bz:ObjectDataSource ID="ObjectDataSource" runat="server" TypeName="FilteringService" SelectMethod="GetFilterList"></bz:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid" runat="server" DataSourceID="ObjectDataSource" OnInitializeRow="UltraWebGrid_InitializeRow" OnUpdateCell="UltraWebGrid_UpdateCell" OnDeleteRow="UltraWebGrid_DeleteRow" OnInitializeBand="UltraWebGrid_InitializeBand">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Enabled" BaseColumnName="Enabled"><Header Caption="Enabled" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Name" BaseColumnName="Name"><Header Caption="Name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details" AllowUpdate="No"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:HyperLink ID="AddNewHyperLink" runat="server" NavigateUrl="EditFilter.aspx">Add a filter</asp:HyperLink>
</asp:Content>
