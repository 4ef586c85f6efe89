<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Users_Default2" Title="User" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p><asp:RadioButton ID="brarizoAuthRadioButton" runat="server" GroupName="Auth" Text="BrariZo user" Checked="true" />
<asp:RadioButton ID="windowsAuthRadioButton" runat="server" GroupName="Auth" Text="Windows user" />
<asp:RadioButton ID="windowsUserGroupRadioButton" runat="server" GroupName="Auth" Text="Windows group" /></p>
<p>User name <asp:TextBox ID="usernameTextBox" runat="server" /></p>
<p>Password <asp:TextBox ID="passwordTextBox" runat="server" TextMode="Password" /></p>

<p>Address <igtxt:WebMaskEdit ID="netAddressWebMaskEdit" runat="server" /> Mask <igtxt:WebMaskEdit ID="subnetMaskWebMaskEdit" runat="server" /></p>
<p>Host name <asp:TextBox ID="hostNameTextBox" runat="server" /></p>
<p><asp:CheckBox ID="EnableProfileCheckBox" runat="server" Text="Profile" /></p>
<p>Display name <asp:TextBox ID="displayNameTextBox" runat="server" /></p>
<p>Public e-mail <asp:TextBox ID="publicEmailAddressTextBox" runat="server" /></p>
<p>Real name <asp:TextBox ID="realNameTextBox" runat="server" /></p>
<p>Real e-mail <asp:TextBox ID="realEmailAddressTextBox" runat="server" /></p>

<p><asp:RadioButton ID="gravatarRadioButton" runat="server" GroupName="Avatar" Text="Gravatar" />
<asp:RadioButton ID="avatarRadioButton" runat="server" GroupName="Avatar" Text="Avatar" Checked="true" /> <asp:TextBox ID="avatarTextBox" runat="server" /></p>
<p>Home page <asp:TextBox ID="homepageTextBox" runat="server" /></p>
<p>Role <asp:TextBox ID="roleTextBox" runat="server" /></p>
<p>Description <asp:TextBox ID="descriptionTextBox" runat="server" TextMode="MultiLine" /></p>
<p>Signature <asp:TextBox ID="signatureTextBox" runat="server" TextMode="MultiLine" /></p>
<asp:ObjectDataSource ID="RolesObjectDataSource" runat="server" TypeName="WebAdmin.UsersService" SelectMethod="GetUserRoleList">
  <SelectParameters>
    <asp:QueryStringParameter Name="id" QueryStringField="id" DbType="Guid" DefaultValue="00000000-0000-0000-0000-000000000000" />
    <asp:Parameter Name="selectedOnly" Type="Boolean" DefaultValue="false" />
  </SelectParameters>
</asp:ObjectDataSource>
<igtbl:UltraWebGrid ID="RolesUltraWebGrid" runat="server" DataSourceID="RolesObjectDataSource" OnInitializeRow="RolesUltraWebGrid_InitializeRow">
  <DisplayLayout AllowUpdateDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="ID" BaseColumnName="ID" Hidden="True"></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Selected" BaseColumnName="Selected"><Header Caption="Selected" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Description" BaseColumnName="Description" AllowUpdate="No"><Header Caption="Description" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
