<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Delete_EditRule" Title="Removal rule" %>
<%@ Register TagPrefix="uc" TagName="WildmatEditor" Src="~/Controls/WildmatEditor.ascx" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Newsgroups <uc:WildmatEditor ID="WildmatEditor" runat="server" /></p>
<p>Cancel <asp:DropDownList ID="CancelDropDownList" runat="server"><asp:ListItem>Deny</asp:ListItem><asp:ListItem>Authenticate</asp:ListItem><asp:ListItem>Allow</asp:ListItem></asp:DropDownList><br />
Replaces <asp:DropDownList ID="ReplacesDropDownList" runat="server"><asp:ListItem>Deny</asp:ListItem><asp:ListItem>Authenticate</asp:ListItem><asp:ListItem>Allow</asp:ListItem></asp:DropDownList><br />
Supersedes <asp:DropDownList ID="SupersedesDropDownList" runat="server"><asp:ListItem>Deny</asp:ListItem><asp:ListItem>Authenticate</asp:ListItem><asp:ListItem>Allow</asp:ListItem></asp:DropDownList></p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
</asp:Content>
