<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_EditRole" Title="Group" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Name <asp:TextBox ID="groupNameTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="RequiredFieldValidator" runat="server" ControlToValidate="groupNameTextBox" ErrorMessage="Required" />
<p><asp:CheckBox ID="defaultCheckBox" runat="server" Text="Default group" /></p>
<p id="saveRequired" runat="server" visible="false">Save the group before choosing its members.</p>
<div id="availableMembers" runat="server">
<bz:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="WebAdmin.UsersService" SelectMethod="GetGroupMemberList">
  <SelectParameters>
    <asp:QueryStringParameter Name="id" QueryStringField="id" DbType="Guid" DefaultValue="00000000-0000-0000-0000-000000000000" />
    <asp:Parameter Name="selectedOnly" Type="Boolean" DefaultValue="false" />
  </SelectParameters>
</bz:ObjectDataSource>
<igtbl:UltraWebGrid ID="membersWebGrid" runat="server" DataSourceID="ObjectDataSource1" OnUpdateCell="UltraWebGrid1_UpdateCell" OnInitializeRow="UltraWebGrid1_InitializeRow">
  <DisplayLayout AllowUpdateDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Group" BaseColumnName="Group" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Selected" BaseColumnName="Selected"><Header Caption="Selected" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Description" BaseColumnName="Description" AllowUpdate="No"><Header Caption="Description" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
</div>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
