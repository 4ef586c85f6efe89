<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="MailingLists_Default" Title="Mailing lists" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<brz:ObjectDataSource ID="ObjectDataSource" runat="server" TypeName="MailGatewayService" SelectMethod="GetMailingListList" />
<igtbl:UltraWebGrid ID="UltraWebGrid" runat="server" DataSourceID="ObjectDataSource" OnInitializeRow="UltraWebGrid_InitializeRow" OnUpdateCell="UltraWebGrid_UpdateCell" OnDeleteRow="UltraWebGrid_DeleteRow">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True" />
    <igtbl:UltraGridColumn Key="Enabled" BaseColumnName="Enabled"><Header Caption="Enabled" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Name" BaseColumnName="Name"><Header Caption="Name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Newsgroup" BaseColumnName="Newsgroup"><Header Caption="Newsgroup" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details" AllowUpdate="No"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<p><a href="EditMailingList.aspx">Add a mailing list</a> | <a href="IpAddress.aspx">SMTP bindings</a></p>
</asp:Content>
