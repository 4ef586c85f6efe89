<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Moderation_Queue" Title="Moderation queue" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:DropDownList ID="NewsgroupsDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="NewsgroupsDropDownList_SelectedIndexChanged" />
<asp:ObjectDataSource ID="QueueDataSource" runat="server" TypeName="ModerationService" SelectMethod="GetModerationQueueList">
  <SelectParameters><asp:ControlParameter Name="newsgroup" ControlID="NewsgroupsDropDownList" PropertyName="SelectedValue" Type="String" /></SelectParameters>
</asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="QueueWebGrid" runat="server" DataSourceID="QueueDataSource" OnInitializeRow="QueueWebGrid_InitializeRow" OnDeleteRow="QueueWebGrid_DeleteRow">
  <DisplayLayout AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True" />
    <igtbl:UltraGridColumn Key="Subject" BaseColumnName="Subject"><Header Caption="Subject" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
</asp:Content>
