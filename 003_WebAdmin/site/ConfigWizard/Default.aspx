<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="ConfigWizard_Default" Title="Configuration wizard" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<asp:Wizard ID="Wizard" runat="server" OnNextButtonClick="Wizard_NextButtonClick" OnFinishButtonClick="Wizard_FinishButtonClick">
<WizardSteps>
<asp:WizardStep runat="server" Title="Server">
<p>Server name <asp:TextBox ID="ServerNameTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="ServerNameRequiredFieldValidator" runat="server" ControlToValidate="ServerNameTextBox" ErrorMessage="Required" />

<p>Message storage folder <uc:DirectoryBrowser ID="MessageStorageDirectoryBrowser" runat="server" /></p>
<p>Settings folder <uc:DirectoryBrowser ID="SettingsStorageDirectoryBrowser" runat="server" /></p>
</asp:WizardStep>
<asp:WizardStep runat="server" Title="Bindings">
<p>IP address <asp:DropDownList ID="IPAddressDropDownList" runat="server" /></p>
<p>NNTP port <asp:TextBox ID="NNTPPortTextBox" runat="server" Text="119" /></p>
<asp:CustomValidator ID="NNTPPortValidator" runat="server" ControlToValidate="NNTPPortTextBox" OnServerValidate="NNTPPortValidator_ServerValidate" ErrorMessage="The port is not free" />
<p>HTTP port <asp:TextBox ID="HTTPPortTextBox" runat="server" Text="80" /></p>
<asp:CustomValidator ID="HTTPPortValidator" runat="server" ControlToValidate="HTTPPortTextBox" OnServerValidate="HTTPPortValidator_ServerValidate" ErrorMessage="The port is not free" />
</asp:WizardStep>
<asp:WizardStep runat="server" Title="Newsgroups">
<igtbl:UltraWebGrid ID="NewsgroupsUltraWebGrid" runat="server">
  <DisplayLayout AllowAddNewDefault="Yes" AllowUpdateDefault="Yes" AllowDeleteDefault="Yes" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key="Name" BaseColumnName="Name"><Header Caption="Name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="FriendlyName" BaseColumnName="FriendlyName"><Header Caption="Friendly name" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key="Type" BaseColumnName="Type"><Header Caption="Type" /></igtbl:UltraGridColumn>
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
<asp:RequiredFieldValidator ID="NewsgroupNameRequiredFieldValidator" runat="server" ControlToValidate="ServerNameTextBox" Enabled="false" />
<asp:RegularExpressionValidator ID="NewsgroupNameRegularExpressionValidator" runat="server" ControlToValidate="ServerNameTextBox" Enabled="false" />
</asp:WizardStep>
<asp:WizardStep runat="server" Title="E-mail and administrator">
<p>SMTP server <asp:TextBox ID="SMTPServerTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="SMTPServerRequiredFieldValidator" runat="server" ControlToValidate="SMTPServerTextBox" ErrorMessage="Required" />
<p>E-mail address <asp:TextBox ID="EmailAddressTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="EmailAddressRequiredFieldValidator" runat="server" ControlToValidate="EmailAddressTextBox" ErrorMessage="Required" />
<p>SMTP user name <asp:TextBox ID="SMTPUsernameTextBox" runat="server" /></p>
<p>SMTP password <asp:TextBox ID="SMTPPasswordTextBox" runat="server" TextMode="Password" /></p>

<p>Administrator user name <asp:TextBox ID="AdminUsernameTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="AdminUsernameRequiredFieldValidator" runat="server" ControlToValidate="AdminUsernameTextBox" ErrorMessage="Required" />
<p>Administrator password <asp:TextBox ID="AdminPasswordTextBox" runat="server" TextMode="Password" /></p>
<asp:RequiredFieldValidator ID="AdminPasswordRequiredFieldValidator" runat="server" ControlToValidate="AdminPasswordTextBox" ErrorMessage="Required" />

</asp:WizardStep>
<asp:WizardStep runat="server" Title="Finished" StepType="Complete">
<p>The server is set up. Newsreaders: <asp:HyperLink ID="NewsreaderLink" runat="server" /></p>
<p>Web browsers: <asp:HyperLink ID="WebBrowserLink" runat="server" /></p>
<p><a href="../Default.aspx">Administration</a></p>
</asp:WizardStep>
</WizardSteps>
</asp:Wizard>
</asp:Content>
