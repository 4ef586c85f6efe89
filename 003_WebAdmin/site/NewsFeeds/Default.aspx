<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="NewsFeeds_Default" Title="News feeds" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Cross-reference master <asp:TextBox ID="XrefMasterTextBox" runat="server" /></p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
<asp:ObjectDataSource ID="FeedDataSource" runat="server" TypeName="NewsFeedsService" SelectMethod="GetFeedList"></asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid1" runat="server" DataSourceID="FeedDataSource" OnInitializeRow="UltraWebGrid1_InitializeRow" OnUpdateCell="UltraWebGrid1_UpdateCell" OnDeleteRow="UltraWebGrid1_DeleteRow">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Name" BaseColumnName="Name"><Header Caption="Name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Enabled" BaseColumnName="Enabled"><Header Caption="Enabled" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Server" BaseColumnName="Server"><Header Caption="Server" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Port" BaseColumnName="Port"><Header Caption="Port" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details" AllowUpdate="No"><Header Caption="Details" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="PullFeed" AllowUpdate="No"><Header Caption="Pull" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="PushFeed" AllowUpdate="No"><Header Caption="Push" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:HyperLink runat="server" NavigateUrl="EditFeed.aspx">Add a feed</asp:HyperLink>
</asp:Content>
