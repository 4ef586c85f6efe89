<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Newsgroups_EditNewsgroup" Title="Newsgroup" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Name <asp:TextBox ID="nameTextBox" runat="server" /></p>
<asp:RequiredFieldValidator ID="RequiredFieldValidator" runat="server" ControlToValidate="nameTextBox" ErrorMessage="Required" />
<asp:RegularExpressionValidator ID="RegularExpressionValidator" runat="server" ControlToValidate="nameTextBox" ValidationExpression="^[^\s]+$" ErrorMessage="Not a valid name" />
<p>Friendly name <asp:TextBox ID="friendlyNameTextBox" runat="server" /></p>
<p>Description <asp:TextBox ID="descriptionTextBox" runat="server" /></p>
<p>Status
<asp:RadioButton ID="activeRadioButton" runat="server" GroupName="Status" Text="Active" Checked="true" />
<asp:RadioButton ID="moderatedRadioButton" runat="server" GroupName="Status" Text="Moderated" />
<asp:RadioButton ID="archivedRadioButton" runat="server" GroupName="Status" Text="Archived" /></p>
<p>Type
<asp:RadioButton ID="forumRadioButton" runat="server" GroupName="Type" Text="Forum" Checked="true" />
<asp:RadioButton ID="blogRadioButton" runat="server" GroupName="Type" Text="Blog" />
<asp:RadioButton ID="mediaLibraryRadioButton" runat="server" GroupName="Type" Text="Media library" />
<asp:RadioButton ID="binariesRadioButton" runat="server" GroupName="Type" Text="Binaries" /></p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />

<div id="deleteOptions" runat="server">
<asp:Button ID="deleteButton" runat="server" Text="Delete" OnClick="deleteButton_Click" CausesValidation="false" />
<p>Move messages to <uc:WildmatEditor ID="wildmatEditor" runat="server" SingleGroup="true" /></p>
<asp:Button ID="deleteWithMoveButton" runat="server" Text="Delete and move messages" OnClick="deleteWithMoveButton_Click" CausesValidation="false" />
<asp:CustomValidator ID="moveValidator" runat="server" OnServerValidate="moveValidator_ServerValidate" ErrorMessage="Choose an existing newsgroup" />
</div>
</asp:Content>
