<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_ModeratedUserList" Title="Sign-up requests" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:CheckBox ID="ModerateSignupRequestsCheckBox" runat="server" Text="Sign-ups need approval" /><br />
Moderator address: <asp:TextBox ID="SignupModeratorAddressTextBox" runat="server" />
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
<igtbl:UltraWebGrid ID="UltraWebGrid1" runat="server" DataSourceID="ObjectDataSource1" OnDeleteRow="UltraWebGrid1_DeleteRow">
  <DisplayLayout AllowDeleteDefault="Yes" SelectTypeRowDefault="Single" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True" />
    <igtbl:UltraGridColumn Key="Username" BaseColumnName="Username"><Header Caption="User name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="EmailAddress" BaseColumnName="EmailAddress"><Header Caption="E-mail" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<brz:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="UsersService" SelectMethod="GetModeratedUserList">
  <SelectParameters>
    <asp:Parameter Name="start" Type="Int32" DefaultValue="0" />
    <asp:Parameter Name="count" Type="Int32" DefaultValue="1000" />
  </SelectParameters>
</brz:ObjectDataSource>
<asp:Button ID="ApproveButton" runat="server" Text="Approve" OnClick="approveButton_Click" />
<asp:Button ID="RejectButton" runat="server" Text="Reject" OnClick="rejectButton_Click" />
</asp:Content>
