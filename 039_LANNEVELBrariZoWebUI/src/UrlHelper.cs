/*
 * Builds URLs and HTML links for articles, attachments, avatars and author profiles. The instance
 * methods cache author-to-member and metadata-to-principal lookups for the lifetime of one helper,
 * so reusing one instance across a page avoids repeated membership queries. Article, attachment
 * and avatar links use the article's link to the requested newsgroup, or else its first linked
 * newsgroup. They build paths of the form newsgroup/ID/... under the application root.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using LANNEVEL.Common.MIME;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.Common.Encoding;
using System.Text.RegularExpressions;
using System.Text;
using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Web.UI
{
  public class UrlHelper
  {
    /// <summary>
    /// The key is the raw author header. The value pairs the matching member, or null when none
    /// exists, with the decoded display name.
    /// </summary>
    IDictionary<string, KeyValuePair<MembershipUser, string>> _oAuthorToUser;
    /// <summary>
    /// The key is the metadata header value; a null principal is cached as well.
    /// </summary>
    IDictionary<string, IPrincipalMetaData> _oMetaDataToUser;

    /// <summary>
    /// An app-relative path such as "~/x.aspx" is first made app-absolute. Only the current
    /// request's scheme and host are then prefixed; no port is added.
    /// </summary>
    public static string GetAbsoluteUrl(string url)
    {
      // A null url is returned unchanged.
      if (url == null)
      {
        return url;
      }

      // Convert to Apps Relative
      if (VirtualPathUtility.IsAppRelative(url))
      {
        url = VirtualPathUtility.ToAbsolute(url);
      }

      // Convert to Absolute
      string strHost = HttpContext.Current.Request.Url.Host;
      string strProtocol = HttpContext.Current.Request.Url.Scheme;

      return strProtocol + "://" + strHost + url;
    }

    public string GetAuthorLink(Control control, string author)
    {
      return GetAuthorLink(control, author, @"<a href=""{0}"">{1}</a>");
    }

    public string GetAuthorLink(Control control, string author, string template)
    {
      if (_oAuthorToUser == null)
      {
        _oAuthorToUser = new Dictionary<string, KeyValuePair<MembershipUser, string>>();
      }

      KeyValuePair<MembershipUser, string> data;
      // On a miss, the author is decoded into a name and address, and the address is matched to a
      // member by email.
      if (!_oAuthorToUser.TryGetValue(author, out data))
      {
        string strName, strAddress;
        Message.DecodeAddress(author, out strName, out strAddress);

        string strUserName = Membership.GetUserNameByEmail(strAddress);
        if(strUserName != null)
        {
          data = new KeyValuePair<MembershipUser, string>(Membership.GetUser(strUserName, false), strName);
        }
        else
        {
          data = new KeyValuePair<MembershipUser, string>(null, strName);
        }

        // The entry is cached even when no member matches, so the same author is never looked up
        // twice by this instance.
        _oAuthorToUser.Add(author, data);
      }

      if (data.Key != null)
      {
        // Members link to their profile through ProviderUserKey.
        return GetAuthorLinkWorker(control, data.Key.ProviderUserKey.ToString(), data.Value, template);
      }
      else
      {
        // Non-members get only their encoded display name, with no link.
        return HttpUtility.HtmlEncode(data.Value);
      }
    }

    public string GetAuthorLink(Control control, NewsArticle article)
    {
      return GetAuthorLink(control, article, @"<a href=""{0}"">{1}</a>");
    }

    public string GetAuthorLink(Control control, NewsArticle article, string template)
    {
      // The metadata header takes precedence; when it is missing or empty, the From header path is
      // used instead.
      string strMetaData = article.GetSingleHeaderString("X-BrariZo-UserMetaData");
      if (String.IsNullOrEmpty(strMetaData))
      {
        return GetAuthorLink(control, article.From, template);
      }

      if (_oMetaDataToUser == null)
      {
        _oMetaDataToUser = new Dictionary<string, IPrincipalMetaData>();
      }

      IPrincipalMetaData principal;
      if (!_oMetaDataToUser.TryGetValue(strMetaData, out principal))
      {
        AccessControlModule module = (AccessControlModule)CoreService.Current.GetModule(typeof(AccessControlModule));
        principal = module.GetUserMetaData(strMetaData, VirtualServer.Current);
        _oMetaDataToUser.Add(strMetaData, principal);
      }

      if (principal == null)
      {
        // With no principal, the article's From name is shown unlinked.
        return HttpUtility.HtmlEncode(article.ClientArticle.FromName);
      }

      return GetAuthorLinkWorker(control, principal.MetaDataID, article.ClientArticle.FromName, template);
    }

    string GetAuthorLinkWorker(Control control, string id, string name, string template)
    {
      // The id is URL-encoded into the profile query string. The template receives the URL as {0}
      // and the encoded name as {1}.
      string strUserLink = control.ResolveClientUrl(@"~/Users/Profile.aspx?id=") + HttpUtility.UrlEncode(id);

      return string.Format(template, strUserLink, HttpUtility.HtmlEncode(name));
    }

    public static string GetArticleLink(Control control, NewsArticle article, Newsgroup newsgroup)
    {
      NewsArticleNewsgroupLink link = null;
      // An exact newsgroup match wins immediately; otherwise the first link seen is kept.
      foreach (NewsArticleNewsgroupLink l in article.LinkedNewsgroups)
      {
        if (l.Newsgroup == newsgroup)
        {
          link = l;
          break;
        }

        if (link == null)
        {
          link = l;
        }
      }

      return GetArticleLink(control, newsgroup.Name, link.ID, article.ClientArticle.Subject);
    }

    public static string GetArticleLink(Control control, Overview overview, Newsgroup newsgroup)
    {
      return GetArticleLink(control, overview, newsgroup.Name);
    }

    public static string GetArticleLink(Control control, Overview overview, string newsgroup)
    {
      // The raw subject bytes are decoded as UTF-8, then header-unescaped before being turned into
      // a slug.
      return GetArticleLink(control, newsgroup, overview.Index, MessageEncoder.UnescapeHeader(Encoding.UTF8.GetString(overview.Subject), false));
    }

    public static string GetArticleLink(Control control, string newsgroup, int index, string subject)
    {
      // Every character outside letters, digits, underscore and hyphen becomes a hyphen; for
      // example, "Re: Hi!" becomes "Re--Hi-".
      subject = Regex.Replace(subject, @"[^a-zA-Z0-9_-]", @"-");

      if (subject.Length > 50)
      {
        // Slugs are cut to 50 characters.
        subject = subject.Substring(0, 50).Trim();
      }

      // The result has the shape newsgroup/index/slug.html.
      string url = HttpUtility.UrlEncode(newsgroup) + @"/" + index.ToString() + @"/" + HttpUtility.UrlEncode(subject) + @".html";

      if (control == null)
      {
        // Without a control, the path is returned relative and unresolved.
        return url;
      }

      return control.ResolveClientUrl(@"~/" + url);
    }

    public static string GetAttachmentLink(Control control, NewsArticle article, Newsgroup newsgroup, int attachmentIndex)
    {
      NewsArticleNewsgroupLink link = null;
      foreach (NewsArticleNewsgroupLink l in article.LinkedNewsgroups)
      {
        if (l.Newsgroup == newsgroup)
        {
          link = l;
          break;
        }
        if (link == null)
        {
          link = l;
        }
      }

      // An article with no linked newsgroups yields an empty string.
      if (link == null)
      {
        return @"";
      }

      // attachmentIndex indexes directly into the article's attachment list, and the same index
      // appears in the URL.
      ClientNewsArticleAttachment attachment = article.ClientArticle.Attachments[attachmentIndex];

      return control.ResolveUrl(@"~/" + HttpUtility.UrlEncode(link.Newsgroup.Name) + @"/" + link.ID.ToString() + @"/" + "attachments/" + attachmentIndex.ToString() + @"/" + HttpUtility.UrlEncode(attachment.FileName));
    }

    public static string GetAvatarLink(Control control, NewsArticle article, string newsgroup)
    {
      // The newsgroup name is resolved through the core service's newsgroup cache.
      return GetAvatarLink(control, article, CoreService.Current.NewsgroupCache[newsgroup]);
    }

    public static string GetAvatarLink(Control control, NewsArticle article, Newsgroup newsgroup)
    {
      NewsArticleNewsgroupLink link = null;
      foreach (NewsArticleNewsgroupLink l in article.LinkedNewsgroups)
      {
        if (l.Newsgroup == newsgroup)
        {
          link = l;
          break;
        }
        if (link == null)
        {
          link = l;
        }
      }

      if (link == null)
      {
        return @"";
      }

      // The avatar is addressed as metadata/avatar.png under the article's newsgroup and ID.
      return control.ResolveClientUrl(@"~/" + HttpUtility.UrlEncode(link.Newsgroup.Name) + @"/" + link.ID.ToString() + @"/" + @"metadata/avatar.png");
    }
  }
}
