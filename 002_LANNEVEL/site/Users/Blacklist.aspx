<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="ServerAdmin.Users.Blacklist_Page" Title="Blacklist" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<igtbl:UltraWebGrid ID="UltraWebGrid" runat="server" DataSourceID="ObjectDataSource">
  <DisplayLayout AllowAddNewDefault="Yes" AllowDeleteDefault="Yes" AllowUpdateDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="NetAddress" BaseColumnName="NetAddress"><Header Caption="Address" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="SubnetMask" BaseColumnName="SubnetMask"><Header Caption="Subnet mask" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:ObjectDataSource ID="ObjectDataSource" runat="server" TypeName="UsersService" SelectMethod="GetBlacklistList" />
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
