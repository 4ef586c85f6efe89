<%@ Page Language="C#" MasterPageFile="~/admin.master" Inherits="General_Headers" Title="Headers" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
<p>Maximum article size <asp:TextBox ID="MaxArticleSizeTextBox" runat="server" />
<asp:DropDownList ID="MaxArticleSizeUnitDropDownList" runat="server">
  <asp:ListItem Value="1">bytes</asp:ListItem><asp:ListItem Value="1024">KB</asp:ListItem><asp:ListItem Value="1048576">MB</asp:ListItem>
</asp:DropDownList></p>
<p>Path header <asp:TextBox ID="PathTextBox" runat="server" /></p>
<p><asp:CheckBox ID="NNTPPostingHostCheckBox" runat="server" Text="Add NNTP-Posting-Host" /></p>
<p>Newsgroups with weak headers <uc:WildmatEditor ID="WeakHeaderWildmatEditor" runat="server" /></p>
<p>PGP folder <uc:DirectoryBrowser ID="PGPDirectoryBrowser" runat="server" /></p>
<asp:Button ID="SaveButton" runat="server" Text="Save" OnClick="SaveButton_Click" />
</asp:Content>
