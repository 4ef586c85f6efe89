<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_EditPermission" Title="Permission" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Name <asp:TextBox ID="permissionNameTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="RequiredFieldValidator" runat="server" ControlToValidate="permissionNameTextBox" ErrorMessage="Required" />
<p>Newsgroups <uc:WildmatEditor ID="wildmatEditor" runat="server" /></p>
<p><asp:CheckBox ID="readCheckBox" runat="server" Text="Read" /></p>
<p><asp:CheckBox ID="postCheckBox" runat="server" Text="Post" /></p>
<p><asp:CheckBox ID="replyCheckBox" runat="server" Text="Reply" /></p>
<p><asp:CheckBox ID="feedCheckBox" runat="server" Text="Feed" /></p>
<igtbl:UltraWebGrid ID="newsgroupPermissionsWebGrid" runat="server">
  <DisplayLayout AllowUpdateDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="Enabled" BaseColumnName="Enabled"><Header Caption="Enabled" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Description" BaseColumnName="Description" AllowUpdate="No"><Header Caption="Description" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="WebAdmin.UsersService" SelectMethod="GetPermissionMemberList">
  <SelectParameters>
    <asp:QueryStringParameter Name="id" QueryStringField="id" DbType="Guid" DefaultValue="00000000-0000-0000-0000-000000000000" />
    <asp:Parameter Name="selectedOnly" Type="Boolean" DefaultValue="false" />
  </SelectParameters>
</asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="membersWebGrid" runat="server" DataSourceID="ObjectDataSource1" OnInitializeRow="membersWebGrid_InitializeRow">
  <DisplayLayout AllowUpdateDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Selected" BaseColumnName="Selected"><Header Caption="Selected" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Description" BaseColumnName="Description" AllowUpdate="No"><Header Caption="Description" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
