<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_Default2" Title="User" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:RadioButton ID="brarizoAuthRadioButton" runat="server" GroupName="Type" Text="Server user" Checked="true" />
<asp:RadioButton ID="windowsAuthRadioButton" runat="server" GroupName="Type" Text="Windows user" />
<asp:RadioButton ID="windowsUserGroupRadioButton" runat="server" GroupName="Type" Text="Windows group" />
<asp:Table ID="Table1" runat="server">
  <asp:TableRow><asp:TableCell>User name</asp:TableCell><asp:TableCell><asp:TextBox ID="usernameTextBox" runat="server" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell>Password</asp:TableCell><asp:TableCell><asp:TextBox ID="passwordTextBox" runat="server" TextMode="Password" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell>IP address</asp:TableCell><asp:TableCell><igtxt:WebMaskEdit ID="netAddressWebMaskEdit" runat="server" Text="255.255.255.255" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell>Subnet mask</asp:TableCell><asp:TableCell><igtxt:WebMaskEdit ID="subnetMaskWebMaskEdit" runat="server" Text="0.0.0.0" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell>Host name</asp:TableCell><asp:TableCell><asp:TextBox ID="hostNameTextBox" runat="server" /></asp:TableCell></asp:TableRow>
</asp:Table>
<igtbl:UltraWebGrid ID="RolesUltraWebGrid" runat="server" DataSourceID="RolesObjectDataSource" OnInitializeRow="RolesUltraWebGrid_InitializeRow">
  <DisplayLayout AllowUpdateDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True" />
    <igtbl:UltraGridColumn Key="Selected" BaseColumnName="Selected"><Header Caption="Member" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Description" BaseColumnName="Description" AllowUpdate="No"><Header Caption="User group" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<brz:ObjectDataSource ID="RolesObjectDataSource" runat="server" TypeName="UsersService" SelectMethod="GetUserRoleList">
  <SelectParameters>
    <asp:QueryStringParameter Name="id" QueryStringField="id" DbType="Guid" DefaultValue="00000000-0000-0000-0000-000000000000" />
    <asp:Parameter Name="selectedOnly" Type="Boolean" DefaultValue="false" />
  </SelectParameters>
</brz:ObjectDataSource>
<asp:CheckBox ID="EnableProfileCheckBox" runat="server" Text="Profile" />
<asp:Table ID="Table2" runat="server">
  <asp:TableRow><asp:TableCell>Display name</asp:TableCell><asp:TableCell><asp:TextBox ID="displayNameTextBox" runat="server" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell>Public e-mail</asp:TableCell><asp:TableCell><asp:TextBox ID="publicEmailAddressTextBox" runat="server" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell>Real name</asp:TableCell><asp:TableCell><asp:TextBox ID="realNameTextBox" runat="server" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell>Real e-mail</asp:TableCell><asp:TableCell><asp:TextBox ID="realEmailAddressTextBox" runat="server" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell>Avatar</asp:TableCell><asp:TableCell><asp:RadioButton ID="gravatarRadioButton" runat="server" GroupName="Avatar" Text="Gravatar" /> <asp:RadioButton ID="avatarRadioButton" runat="server" GroupName="Avatar" Text="Picture at" Checked="true" /> <asp:TextBox ID="avatarTextBox" runat="server" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell>Home page</asp:TableCell><asp:TableCell><asp:TextBox ID="homepageTextBox" runat="server" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell>Role</asp:TableCell><asp:TableCell><asp:TextBox ID="roleTextBox" runat="server" /></asp:TableCell></asp:TableRow>
</asp:Table>
<%-- Outside the table, whose cells Mono's writer indents, so a multi-line text comes back as it was. --%>
<p>Description <asp:TextBox ID="descriptionTextBox" runat="server" TextMode="MultiLine" /></p>
<p>Signature <asp:TextBox ID="signatureTextBox" runat="server" TextMode="MultiLine" /></p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
