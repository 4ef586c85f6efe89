<%@ Page Language="C#" %>
<%@ Import Namespace="LANNEVEL.BrariZo.Web" %>
<%@ Import Namespace="LANNEVEL.BrariZo.Web.UI" %>
<script runat="server">
  // NewsgroupHandler rewrites "/<group>/<number>/<subject>.html" to this page after reading the
  // article; the thread holding it is shown.
  protected void Page_Load(object sender, EventArgs e)
  {
    Thread.Newsgroup = BrariZoSession.CurrentGroup.Name;
    Thread.StartIndex = BrariZoSession.CurrentMessage;
    Thread.DataBind();
  }
</script>
<!DOCTYPE html>
<html>
<head><title><%= HttpUtility.HtmlEncode(BrariZoSession.CurrentArticle.ClientArticle.Subject) %></title>
<style>.quote { border-left: solid 2px gray; padding-left: 1em; }</style></head>
<body>
<form id="form1" runat="server">
<p><a href="/Default.aspx">Forums</a> &gt; <a href="/<%= HttpUtility.UrlEncode(BrariZoSession.CurrentGroup.Name) %>"><%= HttpUtility.HtmlEncode(BrariZoSession.CurrentGroup.Name) %></a></p>
<bz:ThreadDisplay ID="Thread" runat="server">
  <FirstMessageTemplate>
    <h1><%# HttpUtility.HtmlEncode(Container.Article.ClientArticle.Subject) %></h1>
    <div class="message">
      <img alt="" src="<%# UrlHelper.GetAvatarLink(Container, Container.Article, Container.Newsgroup) %>" />
      <span class="threadAuthor">by <%# new UrlHelper().GetAuthorLink(Container, Container.Article) %></span>
      <bz:ArticleDisplay runat="server" Article="<%# Container.Article %>" />
      <a href="/Post.aspx?group=<%# HttpUtility.UrlEncode(Container.Newsgroup) %>&amp;replyto=<%# HttpUtility.UrlEncode(Container.Article.MessageID) %>">Reply</a>
    </div>
  </FirstMessageTemplate>
  <ReplyTemplate>
    <div class="message">
      <img alt="" src="<%# UrlHelper.GetAvatarLink(Container, Container.Article, Container.Newsgroup) %>" />
      <span class="replyAuthor"><%# HttpUtility.HtmlEncode(Container.Article.ClientArticle.Subject) %> by <%# new UrlHelper().GetAuthorLink(Container, Container.Article) %></span>
      <bz:ArticleDisplay runat="server" Article="<%# Container.Article %>" />
      <a href="/Post.aspx?group=<%# HttpUtility.UrlEncode(Container.Newsgroup) %>&amp;replyto=<%# HttpUtility.UrlEncode(Container.Article.MessageID) %>">Reply</a>
    </div>
  </ReplyTemplate>
</bz:ThreadDisplay>
</form>
</body>
</html>
