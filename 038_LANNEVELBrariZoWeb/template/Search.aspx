<%@ Page Language="C#" %>
<%@ Import Namespace="LANNEVEL.BrariZo.Common" %>
<script runat="server">
  // Search.aspx?q=<words>: articles of this server's groups whose text holds the words.
  protected void Page_Load(object sender, EventArgs e)
  {
    string strWords = Request.QueryString["q"];
    if (!IsPostBack && !String.IsNullOrEmpty(strWords))
    {
      Words.Text = strWords;
      // Made by the engine, so that the query lives beside the index in the service's domain.
      SearchQuery oQuery = CoreService.Current.SearchEngine.CreateQuery(VirtualServer.Current);
      oQuery.SearchBody(strWords);
      Results.Query = oQuery;
    }
  }

  protected void Find_Click(object sender, EventArgs e)
  {
    Response.Redirect("~/Search.aspx?q=" + HttpUtility.UrlEncode(Words.Text));
  }
</script>
<!DOCTYPE html>
<html>
<head><title>Search</title></head>
<body>
<form id="form1" runat="server">
<p><a href="/Default.aspx">Forums</a></p>
<p><asp:TextBox ID="Words" runat="server" /> <asp:Button ID="Find" runat="server" Text="Search" OnClick="Find_Click" /></p>
<bz:SearchResultsDisplay ID="Results" runat="server" />
</form>
</body>
</html>
