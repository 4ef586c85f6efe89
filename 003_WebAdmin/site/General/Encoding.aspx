<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="WebAdmin.General.Encoding" Title="Encodings" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:ObjectDataSource ID="ObjectDataSource" runat="server" TypeName="GeneralService" SelectMethod="GetDefaultEncodingList"></asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid" runat="server" DataSourceID="ObjectDataSource" OnInitializeRow="UltraWebGrid_InitializeRow" OnUpdateCell="UltraWebGrid_UpdateCell" OnDeleteRow="UltraWebGrid_DeleteRow">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Newsgroups" BaseColumnName="Newsgroups"><Header Caption="Newsgroups" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Encoding" BaseColumnName="Encoding"><Header Caption="Encoding" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details" AllowUpdate="No"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="EditEncoding.aspx">Add an encoding</asp:HyperLink>
</asp:Content>
