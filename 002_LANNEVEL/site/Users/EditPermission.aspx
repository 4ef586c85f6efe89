<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_EditPermission" Title="Permission" %>
<%@ Register TagPrefix="uc" TagName="WildmatEditor" Src="~/Controls/WildmatEditor.ascx" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
Name: <asp:TextBox ID="permissionNameTextBox" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator" runat="server" ControlToValidate="permissionNameTextBox" ErrorMessage="Required" /><br />
Newsgroups: <uc:WildmatEditor ID="wildmatEditor" runat="server" /><br />
<asp:CheckBox ID="readCheckBox" runat="server" Text="Read" />
<asp:CheckBox ID="postCheckBox" runat="server" Text="Post" />
<asp:CheckBox ID="replyCheckBox" runat="server" Text="Reply" />
<asp:CheckBox ID="feedCheckBox" runat="server" Text="Feed" />
<igtbl:UltraWebGrid ID="newsgroupPermissionsWebGrid" runat="server">
  <DisplayLayout AllowUpdateDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="Enabled"><Header Caption="Allowed" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Description" AllowUpdate="No"><Header Caption="Newsgroup permission" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<igtbl:UltraWebGrid ID="membersWebGrid" runat="server" DataSourceID="ObjectDataSource1" OnInitializeRow="membersWebGrid_InitializeRow">
  <DisplayLayout AllowUpdateDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True" />
    <igtbl:UltraGridColumn Key="Group" BaseColumnName="Group" Hidden="True" />
    <igtbl:UltraGridColumn Key="Selected" BaseColumnName="Selected"><Header Caption="Member" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Description" BaseColumnName="Description" AllowUpdate="No"><Header Caption="User or group" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<brz:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="UsersService" SelectMethod="GetPermissionMemberList">
  <SelectParameters>
    <asp:QueryStringParameter Name="id" QueryStringField="id" DbType="Guid" DefaultValue="00000000-0000-0000-0000-000000000000" />
    <asp:Parameter Name="selectedOnly" Type="Boolean" DefaultValue="false" />
  </SelectParameters>
</brz:ObjectDataSource>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
