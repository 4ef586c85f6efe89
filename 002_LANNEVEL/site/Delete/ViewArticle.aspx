<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Delete_ViewArticle" Title="Article" %>
<%@ Register TagPrefix="uc" TagName="WildmatEditor" Src="~/Controls/WildmatEditor.ascx" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<script type="text/javascript">
function articleCommand(arg) { <%= ClientScript.GetCallbackEventReference(this, "arg", "articleDone", null) %>; return false; }
function articleDone() { location.reload(); }
</script>
<p>Subject: <asp:Literal ID="SubjectLiteral" runat="server" /><br />
From: <asp:Literal ID="AuthorLiteral" runat="server" /></p>
<p><asp:ListBox ID="NewsgroupsListBox" runat="server" />
<asp:Button ID="RemoveButton" runat="server" Text="Remove from the newsgroup" OnClientClick="return articleCommand('remove ' + this.form.elements[this.name.replace('RemoveButton', 'NewsgroupsListBox')].value);" /><br />
<uc:WildmatEditor ID="WildmatEditor" runat="server" />
<asp:Button ID="AddButton" runat="server" Text="Add to the newsgroup" OnClientClick="return articleCommand('add ' + this.form.elements[this.name.replace('AddButton', 'WildmatEditor$wildmatTextBox')].value);" /></p>
<brz:ArticleDisplay ID="ArticleDisplay" runat="server" />
<asp:Button ID="DeleteButton" runat="server" Text="Delete the article" OnClick="DeleteButton_Click" />
</asp:Content>
