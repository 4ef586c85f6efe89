<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_EditRole" Title="User group" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
Name: <asp:TextBox ID="groupNameTextBox" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator" runat="server" ControlToValidate="groupNameTextBox" ErrorMessage="Required" /><br />
<asp:CheckBox ID="defaultCheckBox" runat="server" Text="New users join this group" /><br />
<p id="saveRequired" runat="server" visible="false">Save the group to choose its members.</p>
<div id="availableMembers" runat="server">Members:</div>
<igtbl:UltraWebGrid ID="membersWebGrid" runat="server" DataSourceID="ObjectDataSource1" OnInitializeRow="UltraWebGrid1_InitializeRow" OnUpdateCell="membersWebGrid_UpdateCell">
  <DisplayLayout AllowUpdateDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True" />
    <igtbl:UltraGridColumn Key="Group" BaseColumnName="Group" Hidden="True" />
    <igtbl:UltraGridColumn Key="Selected" BaseColumnName="Selected"><Header Caption="Member" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Description" BaseColumnName="Description" AllowUpdate="No"><Header Caption="User or group" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<brz:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="UsersService" SelectMethod="GetGroupMemberList">
  <SelectParameters>
    <asp:QueryStringParameter Name="id" QueryStringField="id" DbType="Guid" DefaultValue="00000000-0000-0000-0000-000000000000" />
    <asp:Parameter Name="selectedOnly" Type="Boolean" DefaultValue="false" />
  </SelectParameters>
</brz:ObjectDataSource>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
