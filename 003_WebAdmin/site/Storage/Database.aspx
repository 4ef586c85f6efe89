<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Storage_Database" Title="Database" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p><asp:RadioButton ID="SupportedDatabaseRadioButton" runat="server" GroupName="Db" Text="Database" />
<asp:DropDownList ID="SupportedDatabaseDropDownList" runat="server">
  <asp:ListItem Value="System.Data.SqlClient.SqlConnection">SQL Server</asp:ListItem>
  <asp:ListItem Value="MySql.Data.MySqlClient.MySqlConnection, MySql.Data">MySQL</asp:ListItem>
  <asp:ListItem Value="FenviRia.TurboDB.TurboDBConnection">TurboDB</asp:ListItem>
</asp:DropDownList></p>
<p><asp:RadioButton ID="UnsupportedDatabaseRadioButton" runat="server" GroupName="Db" Text="Other connection type" />
<asp:TextBox ID="UnsupportedDatabaseTextBox" runat="server" Columns="50" /></p>
<p>Connection string <asp:TextBox ID="ConnectionStringTextBox" runat="server" Columns="60" /></p>
<p>Named parameter prefix <asp:TextBox ID="NamedParameterPrefixTextBox" runat="server" /></p>
<p>Maintenance interval <asp:TextBox ID="AutomaticMaintenanceIntervalTextBox" runat="server" /></p>
<asp:ObjectDataSource ID="RegionDataSource" runat="server" TypeName="DatabaseService" SelectMethod="GetRegionList"></asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid" runat="server" DataSourceID="RegionDataSource" OnInitializeRow="UltraWebGrid_InitializeRow">
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Wildmat" BaseColumnName="Wildmat"><Header Caption="Wildmat" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Path" BaseColumnName="Path"><Header Caption="Path" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Size" BaseColumnName="Size"><Header Caption="Size" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="MinArticleSize" BaseColumnName="MinArticleSize"><Header Caption="Minimum article size" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:HyperLink runat="server" NavigateUrl="EditLafsLocation.aspx">Add a region</asp:HyperLink>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
