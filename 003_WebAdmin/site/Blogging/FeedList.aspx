<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Blogging_FeedList" Title="Blog feeds" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<bz:ObjectDataSource ID="FeedDataSource" runat="server" TypeName="BloggingService" SelectMethod="GetFeedList"></bz:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid1" runat="server" DataSourceID="FeedDataSource" OnInitializeRow="UltraWebGrid1_InitializeRow" OnUpdateCell="UltraWebGrid1_UpdateCell" OnDeleteRow="UltraWebGrid1_DeleteRow">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Enabled" BaseColumnName="Enabled"><Header Caption="Enabled" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Name" BaseColumnName="Name"><Header Caption="Name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Newsgroup" BaseColumnName="Newsgroup"><Header Caption="Newsgroup" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="PullUrl" BaseColumnName="PullUrl"><Header Caption="Pull URL" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Interval" BaseColumnName="Interval"><Header Caption="Interval" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details" AllowUpdate="No"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:HyperLink runat="server" NavigateUrl="EditFeed.aspx">Add a blog feed</asp:HyperLink>
</asp:Content>
