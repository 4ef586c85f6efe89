<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="MailingLists_Subscribers" Title="Subscribers" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<h3>Subscribers</h3>
<brz:ObjectDataSource ID="SubscriberDataSource" runat="server" TypeName="MailGatewayService" SelectMethod="GetSubscriberList">
  <SelectParameters><asp:QueryStringParameter Name="id" QueryStringField="id" DbType="Guid" DefaultValue="00000000-0000-0000-0000-000000000000" /><asp:Parameter Name="digest" Type="Boolean" DefaultValue="false" /></SelectParameters>
</brz:ObjectDataSource>
<igtbl:UltraWebGrid ID="SubscriberUltraWebGrid" runat="server" DataSourceID="SubscriberDataSource" OnDeleteRow="SubscriberUltraWebGrid_DeleteRow">
  <DisplayLayout AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="Address" BaseColumnName="Address"><Header Caption="Address" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:TextBox ID="SubscribeTextBox" runat="server" TextMode="MultiLine" Rows="4" />
<asp:Button ID="AddSubscriberButton" runat="server" Text="Subscribe" OnClick="AddSubscriberButton_Click" />
<h3>Digest subscribers</h3>
<brz:ObjectDataSource ID="DigestDataSource" runat="server" TypeName="MailGatewayService" SelectMethod="GetSubscriberList">
  <SelectParameters><asp:QueryStringParameter Name="id" QueryStringField="id" DbType="Guid" DefaultValue="00000000-0000-0000-0000-000000000000" /><asp:Parameter Name="digest" Type="Boolean" DefaultValue="true" /></SelectParameters>
</brz:ObjectDataSource>
<igtbl:UltraWebGrid ID="DigestUltraWebGrid" runat="server" DataSourceID="DigestDataSource" OnDeleteRow="DigestUltraWebGrid_DeleteRow">
  <DisplayLayout AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="Address" BaseColumnName="Address"><Header Caption="Address" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:TextBox ID="DigestTextBox" runat="server" TextMode="MultiLine" Rows="4" />
<asp:Button ID="AddBatchSubscriberButton" runat="server" Text="Subscribe to the digest" OnClick="AddBatchSubscriberButton_Click" />
</asp:Content>
