<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Logging_Default" Title="Activity logs" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:ListBox ID="DateListBox" runat="server" AutoPostBack="true" Rows="8" />
<asp:HyperLink ID="DownloadHyperLink" runat="server">Download</asp:HyperLink>
<asp:ObjectDataSource ID="ObjectDataSource" runat="server" TypeName="LoggingService" SelectMethod="GetRecentEntryList">
  <SelectParameters>
    <asp:ControlParameter Name="date" ControlID="DateListBox" PropertyName="SelectedValue" Type="DateTime" DefaultValue="2000-01-01" />
    <asp:Parameter Name="start" Type="Int32" DefaultValue="0" />
    <asp:Parameter Name="count" Type="Int32" DefaultValue="100" />
  </SelectParameters>
</asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid" runat="server" DataSourceID="ObjectDataSource" OnXmlHTTPRequest="UltraWebGrid_XmlHTTPRequest">
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="Date" BaseColumnName="Date"><Header Caption="Date" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Severity" BaseColumnName="Severity"><Header Caption="Severity" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="IPAddress" BaseColumnName="IPAddress"><Header Caption="Address" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Host" BaseColumnName="Host"><Header Caption="Host" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Command" BaseColumnName="Command"><Header Caption="Command" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="MessageID" BaseColumnName="MessageID"><Header Caption="Message-ID" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
</asp:Content>
