<%@ Page Language="C#" %>
<%@ Import Namespace="LANNEVEL.BrariZo.Common" %>
<%@ Import Namespace="LANNEVEL.BrariZo.AccessControl" %>
<%@ Import Namespace="LANNEVEL.BrariZo.Web" %>
<script runat="server">
  // Search.aspx?q=<words>: articles of the groups this reader may read (as the forum list shows
  // them) whose text holds the words.
  protected void Page_Load(object sender, EventArgs e)
  {
    string strWords = Request.QueryString["q"];
    if (!IsPostBack && !String.IsNullOrEmpty(strWords))
    {
      Words.Text = strWords;
      // Made by the engine, so that the query lives beside the index in the service's domain.
      AccessControlModule oAccess = (AccessControlModule)CoreService.Current.GetModule(typeof(AccessControlModule));
      LANNEVEL.Common.Collections.RemoteCollection<Newsgroup> oReadable = oAccess.GetAllowedNewsgroups(BrariZoSession.Current, NewsgroupPermission.Read, "*");
      Newsgroup[] aGroups = new Newsgroup[oReadable.Count];
      for (int i = 0; i < aGroups.Length; i++)
        aGroups[i] = oReadable[i];
      SearchQuery oQuery = CoreService.Current.SearchEngine.CreateQuery(aGroups);
      // Words the engine cannot parse give a FormatException, reported with no results.
      try
      {
        oQuery.SearchBody(strWords);
        Results.Query = oQuery;
      }
      catch (FormatException exception)
      {
        Problem.Text = "The words could not be searched: " + exception.Message;
      }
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
<p><asp:Literal ID="Problem" runat="server" Mode="Encode" /></p>
<bz:SearchResultsDisplay ID="Results" runat="server" />
</form>
</body>
</html>
