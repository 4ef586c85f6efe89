<%@ Page Language="C#" %>
<%@ Import Namespace="LANNEVEL.BrariZo.Web" %>
<script runat="server">
  // NewsgroupHandler rewrites "/<group>" to this page after selecting the group.
  protected void Page_Load(object sender, EventArgs e)
  {
    if (!IsPostBack)
      Topics.DataBind();
  }
</script>
<!DOCTYPE html>
<html>
<head><title><%= HttpUtility.HtmlEncode(BrariZoSession.CurrentGroup.Name) %></title></head>
<body>
<form id="form1" runat="server">
<p><a href="/Default.aspx">Forums</a></p>
<h1><%= HttpUtility.HtmlEncode(BrariZoSession.CurrentGroup.Name) %></h1>
<p><a href="/Post.aspx?group=<%= HttpUtility.UrlEncode(BrariZoSession.CurrentGroup.Name) %>">New topic</a></p>
<bz:TopicList ID="Topics" runat="server" />
</form>
</body>
</html>
