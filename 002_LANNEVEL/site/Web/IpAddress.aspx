<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Web_IpAddress" Title="HTTP bindings" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<div id="serverAdmin" runat="server">Only a host administrator may change the bindings.</div>
<div id="hostAdmin" runat="server">
<asp:ObjectDataSource ID="EndpointDataSource" runat="server" TypeName="WebInterfaceService" SelectMethod="GetEndpointList" />
<igtbl:UltraWebGrid ID="bindingsWebGrid" runat="server" DataSourceID="EndpointDataSource">
  <DisplayLayout AllowUpdateDefault="Yes" AllowAddNewDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="Address" BaseColumnName="Address"><Header Caption="Address" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Port" BaseColumnName="Port"><Header Caption="Port" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Ssl" BaseColumnName="Ssl"><Header Caption="SSL" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</div>
</asp:Content>
