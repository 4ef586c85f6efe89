<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_UserList" Title="Users" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="EditUser.aspx">Add a user</asp:HyperLink><br />
User name: <asp:TextBox ID="UsernameTextBox" runat="server" /> E-mail: <asp:TextBox ID="EmailAddressTextBox" runat="server" />
<asp:Button ID="SearchButton" runat="server" Text="Search" />
<asp:CheckBox ID="ShowHideIPAddress" runat="server" Text="Show IP addresses" Checked="true" />
<igtbl:UltraWebGrid ID="UltraWebGrid1" runat="server" DataSourceID="ObjectDataSource1" OnInitializeRow="UltraWebGrid1_InitializeRow" OnUpdateCell="UltraWebGrid1_UpdateCell" OnDeleteRow="UltraWebGrid1_DeleteRow" OnPageIndexChanged="UltraWebGrid1_PageIndexChanged">
  <DisplayLayout AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True" />
    <igtbl:UltraGridColumn Key="Enabled" BaseColumnName="Enabled"><Header Caption="Enabled" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Username" BaseColumnName="Username" AllowUpdate="No"><Header Caption="User name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="EmailAddress" BaseColumnName="EmailAddress" AllowUpdate="No"><Header Caption="E-mail" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="NetAddress" BaseColumnName="NetAddress" AllowUpdate="No" CellStyle-CssClass="IPAddress"><Header Caption="IP address" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Details" AllowUpdate="No" />
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<brz:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="UsersService" SelectMethod="GetUserList">
  <SelectParameters>
    <asp:Parameter Name="start" Type="Int32" DefaultValue="0" />
    <asp:Parameter Name="count" Type="Int32" DefaultValue="1000" />
    <asp:ControlParameter Name="username" ControlID="UsernameTextBox" Type="String" />
    <asp:ControlParameter Name="email" ControlID="EmailAddressTextBox" Type="String" />
  </SelectParameters>
</brz:ObjectDataSource>
</asp:Content>
