<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="Web_Template" Title="Web template" %>
<%@ Register TagPrefix="uc" TagName="DirectoryBrowser" Src="~/Controls/DirectoryBrowser.ascx" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<script type="text/javascript">
function copyTemplate(list) { <%= ClientScript.GetCallbackEventReference(this, "list.value", "copyDone", null) %>; return false; }
function copyDone(result) { alert(result == "" ? "Copied." : result); }
</script>
<p>Template folder <uc:DirectoryBrowser ID="DirectoryBrowser" runat="server" />
<asp:HiddenField ID="OriginalLocation" runat="server" /></p>
<asp:Button ID="saveButton" runat="server" Text="Save" OnClick="saveButton_Click" />
<p>Copy a default template into the folder:<br />
<asp:ListBox ID="TemplatesListBox" runat="server" />
<input type="button" value="Copy" onclick="copyTemplate(this.form.elements['<%= TemplatesListBox.UniqueID %>'])" /></p>
</asp:Content>
