<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="EventLog_Default" Title="Event log" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:ObjectDataSource ID="ObjectDataSource" runat="server" TypeName="EventLogService" SelectMethod="GetRecentEntryList">
  <SelectParameters>
    <asp:Parameter Name="count" Type="Int32" DefaultValue="100" />
  </SelectParameters>
</asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid" runat="server" DataSourceID="ObjectDataSource" OnInitializeRow="UltraWebGrid_InitializeRow">
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="Date" BaseColumnName="Date"><Header Caption="Date" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Severity" BaseColumnName="Severity"><Header Caption="Severity" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Description" BaseColumnName="Description"><Header Caption="Description" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Identifier" BaseColumnName="Identifier"><Header Caption="Identifier" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Data" BaseColumnName="Data" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<script type="text/javascript">function igtbl_getElementById(id) { return document.getElementById(id); }</script>
</asp:Content>
