<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="General_Admin" Title="Administration bindings" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:ObjectDataSource ID="EndpointDataSource" runat="server" TypeName="AdminService" SelectMethod="GetEndpointList"></asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="bindingsWebGrid" runat="server" DataSourceID="EndpointDataSource">
  <DisplayLayout AllowUpdateDefault="Yes" AllowAddNewDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="Address" BaseColumnName="Address"><Header Caption="Address" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Port" BaseColumnName="Port"><Header Caption="Port" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Ssl" BaseColumnName="Ssl"><Header Caption="SSL" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<p>SSL certificate <asp:DropDownList ID="SslCertificateDropDownList" runat="server" /></p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
