<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_RoleList" Title="User groups" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="EditRole.aspx">Add a user group</asp:HyperLink>
<igtbl:UltraWebGrid ID="UltraWebGrid1" runat="server" DataSourceID="ObjectDataSource" OnInitializeRow="UltraWebGrid1_InitializeRow" OnUpdateCell="UltraWebGrid1_UpdateCell" OnDeleteRow="UltraWebGrid1_DeleteRow">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True" />
    <igtbl:UltraGridColumn Key="Name" BaseColumnName="Name"><Header Caption="Name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Default" BaseColumnName="Default"><Header Caption="Default" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details" AllowUpdate="No" />
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<brz:ObjectDataSource ID="ObjectDataSource" runat="server" TypeName="UsersService" SelectMethod="GetGroupList" />
</asp:Content>
