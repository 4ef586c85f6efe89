<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_UserList" Title="Users" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>User name <asp:TextBox ID="UsernameTextBox" runat="server" /> E-mail <asp:TextBox ID="EmailAddressTextBox" runat="server" />
<asp:Button ID="SearchButton" runat="server" Text="Search" /></p>
<p><asp:CheckBox ID="ShowHideIPAddress" runat="server" Text="Show IP addresses" AutoPostBack="true" /></p>
<bz:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="WebAdmin.UsersService" SelectMethod="GetUserList">
  <SelectParameters>
    <asp:Parameter Name="start" Type="Int32" DefaultValue="0" />
    <asp:Parameter Name="count" Type="Int32" DefaultValue="1000" />
    <asp:ControlParameter Name="username" ControlID="UsernameTextBox" PropertyName="Text" Type="String" />
    <asp:ControlParameter Name="email" ControlID="EmailAddressTextBox" PropertyName="Text" Type="String" />
  </SelectParameters>
</bz:ObjectDataSource>
<igtbl:UltraWebGrid ID="UltraWebGrid1" runat="server" DataSourceID="ObjectDataSource1" OnInitializeRow="UltraWebGrid1_InitializeRow" OnUpdateCell="UltraWebGrid1_UpdateCell" OnDeleteRow="UltraWebGrid1_DeleteRow">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Username" BaseColumnName="Username"><Header Caption="User name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Enabled" BaseColumnName="Enabled"><Header Caption="Enabled" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="NetAddress" BaseColumnName="NetAddress"><Header Caption="Address" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="SubnetMask" BaseColumnName="SubnetMask"><Header Caption="Mask" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="HostName" BaseColumnName="HostName"><Header Caption="Host" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Roles" BaseColumnName="Roles" AllowUpdate="No"><Header Caption="Roles" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details" AllowUpdate="No"><Header Caption="Details" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="EditUser.aspx">Add a user</asp:HyperLink>
</asp:Content>
