<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_PermissionList" Title="Permissions" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="EditPermission.aspx">Add a permission</asp:HyperLink>
<igtbl:UltraWebGrid ID="UltraWebGrid1" runat="server" DataSourceID="ObjectDataSource1" OnInitializeRow="UltraWebGrid1_InitializeRow" OnUpdateCell="UltraWebGrid1_UpdateCell" OnDeleteRow="UltraWebGrid1_DeleteRow" OnInitializeBand="UltraWebGrid1_InitializeBand">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True" />
    <igtbl:UltraGridColumn Key="Name" BaseColumnName="Name"><Header Caption="Name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Wildmat" BaseColumnName="Wildmat"><Header Caption="Newsgroups" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Read" BaseColumnName="Read"><Header Caption="Read" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Post" BaseColumnName="Post"><Header Caption="Post" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Reply" BaseColumnName="Reply"><Header Caption="Reply" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Feed" BaseColumnName="Feed"><Header Caption="Feed" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details" AllowUpdate="No" />
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="UsersService" SelectMethod="GetPermissionList" />
</asp:Content>
