/*
 * Serves XML-RPC blogging calls over HTTP and turns them into commands on the current news
 * session. New posts become POST, post lookups become ARTICLE, and the blog list comes from LIST.
 * ProcessRequest deserialises the call against this class's XmlRpcMethod methods, takes an
 * optional newsgroup from the request path and invokes the method by reflection. Each method logs
 * the session in with AUTHINFO USER and PASS when needed, and turns a non-success news response
 * into an XML-RPC fault carrying its code and line.
 */
using CookComputing.XmlRpc;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Web;
using System;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using System.Xml;

namespace LANNEVEL.BrariZo.Blogging.RSS
{
  public class MetaWeblog : IHttpHandler
  {
    /// <summary>
    /// The field is per thread because IsReusable lets one handler instance serve concurrent
    /// requests. ProcessRequest sets it from the URL path before invoking a method.
    /// </summary>
    [ThreadStatic]
    private static string _strNewsgroup;

    public struct BlogDetails
    {
      public string blogID;
      public string blogName;
      public string url;
    }

    /// <summary>
    /// Collects one BlogDetails for each line of a LIST response and passes the line through
    /// unchanged.
    /// </summary>
    public class BlogDetailsParser : MarshalByRefObject, IMultilineResponseFilter
    {
      private string _strBaseUrl;
      private ArrayList _oDetails;

      public BlogDetailsParser(string baseUrl, ArrayList details)
      {
        this._strBaseUrl = baseUrl;
        this._oDetails = details;
      }

      #region IMultilineResponseFilter Members

      public byte[] FilterLine(byte[] line)
      {
        string strLine = System.Text.Encoding.UTF8.GetString(line);
        // Only the first space-separated token, the group name, is used. For the line "group.name
        // 10 1 y", the ID and name are both "group.name", and the URL is the base plus the
        // URL-encoded name.
        string[] groups = strLine.Split(' ');
        string group = groups[0];

        BlogDetails details = new BlogDetails();
        details.blogID = group;
        details.blogName = group;
        details.url = this._strBaseUrl + HttpUtility.UrlEncode(group);

        this._oDetails.Add(details);

        return line;
      }

      #endregion
    }

    [XmlRpcMethod("blogger.newPost")]
    public string BloggerNewPost(string appkey, string blogid, string username, string password, string content, bool publish)
    {
      string strTitle = String.Empty;
      string strDescription = content;

      try
      {
        XmlDocument document = new XmlDocument();
        // Wrapping the content in one root element lets a leading title element be parsed out.
        // Content that is not well-formed XML throws, and the empty catch then keeps the whole
        // content as the description with an empty title.
        document.LoadXml("<item>" + content + "</item>");

        XmlNode node = document.SelectSingleNode("/item/title");
        if (node != null)
        {
          strTitle = node.InnerText;
          XmlNode item = document.SelectSingleNode("/item");
          item.RemoveChild(node);
          // For "<title>Hi</title>Body text", this yields the title "Hi" and the description "Body
          // text".
          strDescription = item.InnerXml;
        }
      }
      catch (Exception)
      {
      }

      XmlRpcStruct item2 = new XmlRpcStruct();

      item2["description"] = strDescription;
      item2["title"] = strTitle;

      return this.NewPost(blogid, username, password, item2, publish);
    }

    [XmlRpcMethod("metaWeblog.newPost")]
    public string NewPost(string blogid, string username, string password, XmlRpcStruct item, bool publish)
    {
      // The session logs in again only when its user differs or is not validated; whether the
      // login worked is judged by the later POST response.
      if (BrariZoSession.Current.UserName != username || !BrariZoSession.Current.UserNameValid)
      {
        BrariZoSession.Current.CurrentCommand = new CommandData("AUTHINFO USER " + username);
        CoreService.Current.ProcessCommand(BrariZoSession.Current);
        BrariZoSession.Current.CurrentCommand = new CommandData("AUTHINFO PASS " + password);
        CoreService.Current.ProcessCommand(BrariZoSession.Current);
      }

      string author = (string)item["author"];
      if (author == null)
        author = username;

      // A newsgroup taken from the URL path overrides the blogid argument.
      string blogidToUse = _strNewsgroup;
      if (blogidToUse == null)
        blogidToUse = blogid;

      string title = (string)item["title"];
      string date;

      // "r" gives RFC 1123 form, and a client-supplied dateCreated replaces the current UTC time.
      date = DateTime.UtcNow.ToString("r");
      if (item.ContainsKey("dateCreated"))
        date = ((DateTime)item["dateCreated"]).ToString("r");

      string description = (string)item["description"];

      NewsArticle oArticle = new NewsArticle(VirtualServer.Current);
      oArticle.From = author;
      oArticle.Newsgroups = blogidToUse;
      oArticle.Subject = title;
      oArticle.Date = date;
      // Line breaks become <br /> because the body is sent as HTML.
      oArticle.Body = description.Replace("\r\n", "<br />");
      oArticle.SetHeaderValue("Content-Type", "text/html");

      BrariZoSession.Current.CurrentCommand = new CommandData("POST");
      BrariZoSession.Current.CurrentCommand.PostedArticle = oArticle;

      CoreService.Current.ProcessCommand(BrariZoSession.Current);

      // On success, the article's Message-ID is returned as the post ID; any other response
      // becomes a fault with the news response code and text.
      if (BrariZoSession.Current.CurrentResponse.ResponseCode == ResponseCode.ArticlePosted)
        return oArticle.MessageID;
      else
        throw new XmlRpcFaultException((int)BrariZoSession.Current.CurrentResponse.ResponseCode, BrariZoSession.Current.CurrentResponse.ResponseLine);
    }

    [XmlRpcMethod("metaWeblog.editPost")]
    public bool EditPost(string postid, string username, string password, XmlRpcStruct item, bool publish)
    {
      return false;
    }

    [XmlRpcMethod("metaWeblog.getPost")]
    public XmlRpcStruct GetPost(string postid, string username, string password)
    {
      if (BrariZoSession.Current.UserName != username || !BrariZoSession.Current.UserNameValid)
      {
        BrariZoSession.Current.CurrentCommand = new CommandData("AUTHINFO USER " + username);
        CoreService.Current.ProcessCommand(BrariZoSession.Current);
        BrariZoSession.Current.CurrentCommand = new CommandData("AUTHINFO PASS " + password);
        CoreService.Current.ProcessCommand(BrariZoSession.Current);
      }

      BrariZoSession.Current.CurrentCommand = new CommandData("ARTICLE " + postid);

      CoreService.Current.ProcessCommand(BrariZoSession.Current);

      if (BrariZoSession.Current.CurrentResponse.ResponseCode == ResponseCode.ArticleRetrieved)
      {
        NewsArticle article = BrariZoSession.Current.VirtualServer.Articles[postid];

        // The permalink is built from the host, the URL-encoded name of the first linked group,
        // the article's number in that group, and the URL-encoded subject plus ".html". The guid,
        // link and comments fields all use it.
        string guid = HostHelper.GetProtocolAndHost() + "/" + HttpUtility.UrlEncode(article.LinkedNewsgroups[0].Newsgroup.Name) + "/" + article.LinkedNewsgroups[0].ID + "/" + HttpUtility.UrlEncode(article.ClientArticle.Subject) + ".html";

        string html = article.ClientArticle.Html;

        // Plain text is returned when the article has no HTML part.
        if (String.IsNullOrEmpty(html))
          html = article.ClientArticle.Text;

        XmlRpcStruct item = new XmlRpcStruct();

        item["guid"] = guid;
        item["title"] = article.ClientArticle.Subject;
        item["pubDate"] = article.Date;
        item["link"] = guid;
        item["comments"] = guid;
        item["author"] = article.ClientArticle.FromEMail;
        item["description"] = html;

        return item;
      }
      else
        throw new XmlRpcFaultException((int)BrariZoSession.Current.CurrentResponse.ResponseCode, BrariZoSession.Current.CurrentResponse.ResponseLine);
    }

    [XmlRpcMethod("blogger.getUsersBlogs")]
    public BlogDetails[] GetBlogs(string key, string username, string password)
    {
      if (BrariZoSession.Current.UserName != username || !BrariZoSession.Current.UserNameValid)
      {
        BrariZoSession.Current.CurrentCommand = new CommandData("AUTHINFO USER " + username);
        CoreService.Current.ProcessCommand(BrariZoSession.Current);
        BrariZoSession.Current.CurrentCommand = new CommandData("AUTHINFO PASS " + password);
        CoreService.Current.ProcessCommand(BrariZoSession.Current);
      }

      BrariZoSession.Current.CurrentCommand = new CommandData("LIST");

      ArrayList details = new ArrayList();

      // The filter must be attached before LIST runs so that it sees each line of the group list.
      BrariZoSession.Current.CurrentResponse.AddMultilineResponseFilter(new BlogDetailsParser(HostHelper.GetProtocolAndHost() + "/", details));

      CoreService.Current.ProcessCommand(BrariZoSession.Current);

      // Only a NewsgroupList response returns the collected blogs; anything else becomes a fault.
      if (BrariZoSession.Current.CurrentResponse.ResponseCode == ResponseCode.NewsgroupList)
        return (BlogDetails[])details.ToArray(typeof(BlogDetails));
      else
        throw new XmlRpcFaultException((int)BrariZoSession.Current.CurrentResponse.ResponseCode, BrariZoSession.Current.CurrentResponse.ResponseLine);
    }

    #region IHttpHandler Members

    public bool IsReusable
    {
      get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
      context.Response.ContentType = "text/xml";

      XmlRpcSerializer serializer = new XmlRpcSerializer();

      try
      {
        XmlRpcRequest request = serializer.DeserializeRequest(context.Request.InputStream, this.GetType());

        // The newsgroup is whatever follows the second slash of the path: for "/blog/some.group"
        // the index is 5 and the group is "some.group". A path with only one segment sets nothing.
        int i = context.Request.Url.AbsolutePath.IndexOf('/', 1);
        if (i != -1)
          _strNewsgroup = context.Request.Url.AbsolutePath.Substring(i + 1);

        try
        {
          // Reflection wraps exceptions thrown by the method in TargetInvocationException, so
          // XML-RPC faults are unwrapped and serialised, while any other inner exception
          // propagates.
          XmlRpcResponse response = new XmlRpcResponse(request.mi.Invoke(this, request.args));
          serializer.SerializeResponse(context.Response.OutputStream, response);
        }
        catch (TargetInvocationException e)
        {
          if (e.InnerException is XmlRpcFaultException)
            serializer.SerializeFaultResponse(context.Response.OutputStream, (XmlRpcFaultException)e.InnerException);
          else
            throw;
        }
        catch (XmlRpcFaultException e)
        {
          serializer.SerializeFaultResponse(context.Response.OutputStream, e);
        }
      }
      catch (XmlRpcUnsupportedMethodException e)
      {
        // A call to a method that this class does not expose becomes fault code 2.
        serializer.SerializeFaultResponse(context.Response.OutputStream, new XmlRpcFaultException(2, e.Message));
      }
    }

    #endregion
  }
}
