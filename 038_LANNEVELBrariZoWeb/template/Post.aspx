<%@ Page Language="C#" ValidateRequest="false" %>
<%@ Import Namespace="LANNEVEL.BrariZo.Common" %>
<%@ Import Namespace="LANNEVEL.BrariZo.Web" %>
<%@ Import Namespace="LANNEVEL.BrariZo.Web.UI" %>
<script runat="server">
  // Post.aspx?group=<name>[&replyto=<message-id>]: the article is posted over the reader's own
  // connection, so the server's access rules and filters apply. Readers who are not logged in
  // type the letters of a captcha first.
  protected void Page_PreInit(object sender, EventArgs e)
  {
    // ArticlePost quotes and threads on ReplyTo as it initialises, before Page_Load.
    Article.ReplyTo = Request.QueryString["replyto"];
  }

  protected void Page_Load(object sender, EventArgs e)
  {
    CaptchaPanel.Visible = !Request.IsAuthenticated;
    if (!IsPostBack)
    {
      NewsArticle oReplyTo = String.IsNullOrEmpty(Article.ReplyTo) ? null : VirtualServer.Current.Articles[Article.ReplyTo];
      if (oReplyTo != null)
        Subject.Text = (oReplyTo.ClientArticle.Subject.StartsWith("Re: ") ? "" : "Re: ") + oReplyTo.ClientArticle.Subject;
      if (CaptchaPanel.Visible)
        NewCaptcha();
    }
  }

  private void NewCaptcha()
  {
    string strGuid = Guid.NewGuid().ToString("N");
    Cache.Insert(strGuid, new CaptchaImage(), null, DateTime.UtcNow.AddMinutes(20), System.Web.Caching.Cache.NoSlidingExpiration);
    CaptchaGuid.Value = strGuid;
    CaptchaPicture.ImageUrl = "~/CaptchaImage.ashx?guid=" + strGuid;
    CaptchaSound.NavigateUrl = "~/CaptchaSound.ashx?guid=" + strGuid;
    CaptchaText.Text = "";
  }

  protected void Send_Click(object sender, EventArgs e)
  {
    if (CaptchaPanel.Visible)
    {
      CaptchaImage oCaptcha = (CaptchaImage) Cache.Remove(CaptchaGuid.Value);
      if (oCaptcha == null || !String.Equals(oCaptcha.Text, CaptchaText.Text.Trim(), StringComparison.OrdinalIgnoreCase))
      {
        Result.Text = "The letters do not match the picture; please try again.";
        NewCaptcha();
        return;
      }
    }
    string strGroup = Request.QueryString["group"];
    NewsArticle oArticle = Article.GetArticle();
    oArticle.From = From.Text;
    oArticle.Subject = Subject.Text;
    oArticle.Newsgroups = strGroup;
    ConnectionData oConnection = BrariZoSession.Current;
    lock (oConnection)
    {
      oConnection.CurrentCommand = new CommandData("POST");
      oConnection.CurrentCommand.PostedArticle = oArticle;
      CoreService.Current.ProcessCommand(oConnection);
      if (oConnection.CurrentResponse.ResponseCode != ResponseCode.ArticlePosted)
      {
        Result.Text = HttpUtility.HtmlEncode(oConnection.CurrentResponse.ResponseLine);
        if (CaptchaPanel.Visible)
          NewCaptcha();
        return;
      }
    }
    Article.CleanUpFiles();
    Response.Redirect("/" + HttpUtility.UrlEncode(strGroup));
  }
</script>
<!DOCTYPE html>
<html>
<head><title>Post</title></head>
<body>
<form id="form1" runat="server">
<p><a href="/Default.aspx">Forums</a></p>
<p><asp:Label ID="Result" runat="server" EnableViewState="false" /></p>
<p>From: <asp:TextBox ID="From" runat="server" Columns="50" /></p>
<p>Subject: <asp:TextBox ID="Subject" runat="server" Columns="60" /></p>
<bz:ArticlePost ID="Article" runat="server" Html="false" />
<asp:Panel ID="CaptchaPanel" runat="server">
  <p><asp:Image ID="CaptchaPicture" runat="server" AlternateText="Captcha" />
  <asp:HyperLink ID="CaptchaSound" runat="server" Text="Listen" /></p>
  <p>Type the letters: <asp:TextBox ID="CaptchaText" runat="server" autocomplete="off" />
  <asp:HiddenField ID="CaptchaGuid" runat="server" /></p>
</asp:Panel>
<p><asp:Button ID="Send" runat="server" Text="Post" OnClick="Send_Click" /></p>
</form>
</body>
</html>
