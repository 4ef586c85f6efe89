<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Notifications_Default" Title="Notifications" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Subject <asp:TextBox ID="NotifySubjectTextBox" runat="server" />
<asp:RequiredFieldValidator ID="NotifySubjectRequiredFieldValidator" runat="server" ControlToValidate="NotifySubjectTextBox" ErrorMessage="Required" /><br />
Sender address <asp:TextBox ID="FromAddressTextBox" runat="server" /><br />
Sender name <asp:TextBox ID="FromNameTextBox" runat="server" /><br />
Host name <asp:TextBox ID="NotifyHostTextBox" runat="server" /></p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
<brz:ObjectDataSource ID="ObjectDataSource" runat="server" TypeName="MailGatewayService" SelectMethod="GetNotificationList" />
<igtbl:UltraWebGrid ID="UltraWebGrid" runat="server" DataSourceID="ObjectDataSource" OnUpdateCell="UltraWebGrid_UpdateCell" OnDeleteRow="UltraWebGrid_DeleteRow">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True" />
    <igtbl:UltraGridColumn Key="Enabled" BaseColumnName="Enabled"><Header Caption="Enabled" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="EmailAddress" BaseColumnName="EmailAddress"><Header Caption="Address" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Newsgroup" BaseColumnName="Newsgroup"><Header Caption="Newsgroup" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Subject" BaseColumnName="Subject"><Header Caption="Subject" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
</asp:Content>
