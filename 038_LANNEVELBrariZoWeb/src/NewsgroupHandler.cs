/*
 * Maps newsgroup-style URLs onto handler pages configured per newsgroup type, working as an
 * ASP.NET HTTP module. BeginRequest parses the path and issues GROUP and ARTICLE commands through
 * CoreService against the current BrariZoSession. From the results it answers 404s, sends
 * attachments directly, redirects bare or legacy addresses, or rewrites the path to the configured
 * handler after saving the raw URL in the request items. PreInit restores that URL before the page
 * runs, PostAuthorizeRequest turns a rejected command into a 401, and EndRequest corrects login
 * redirects and resets session state. The two item keys below carry state between these events
 * within one request.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;

using LANNEVEL.Common.WebAuthentication;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Web
{
	public class NewsgroupHandler : IHttpModule
	{
		/// <summary>
		/// Key into HttpContext.Items for the raw URL saved before rewriting; PreInit and
		/// EndRequest read it back.
		/// </summary>
		private const string ORIGINAL_REQUEST_URL      = "{D8C32CB5-5D48-44cb-8F3B-A5E14391F785}";
		/// <summary>
		/// Marker set when GROUP or ARTICLE returns an unhandled code; AuthorizeRequest checks only
		/// whether the key is present, not its value.
		/// </summary>
		private const string REJECT_AUTHORIZATION      = "{35A6FC9F-3DD0-4e13-8857-EEB36087A34F}";
		private static readonly Regex _oNewsgroupRegex;
		private static readonly Regex _oMessageRegex;
		private static readonly Regex _oAttachmentRegex;
		private static readonly Regex _oMetaDataRegex;
		private static readonly IDictionary<NewsgroupType, string> _oNewsgroupHandlers;
		private static readonly IDictionary<NewsgroupType, string> _oMessageHandlers;

		static NewsgroupHandler()
		{
			// Characters allowed after the first character of a name part. '/' is among them, so a
			// captured group name can end in a slash.
			string sChars = @"a-zA-Z0-9\+\-_/=\?";
			// Group 1 is the newsgroup name: an alphanumeric first character, then dot-separated
			// parts such as "comp.lang".
			_oNewsgroupRegex = new Regex (@"^/([a-zA-Z0-9]["+sChars+@"]*(\.["+sChars+@"]+)*)$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
			// Group 3 is the article number; the optional tail takes text such as "/Subject.html".
			_oMessageRegex   = new Regex (@"^/([a-zA-Z0-9]["+sChars+@"]*(\.["+sChars+@"]+)*)/([0-9]+)(/.*)?$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
			// Group 4 is the attachment number, so "/comp.lang/42/attachments/0" gives article 42
			// and attachment 0.
			_oAttachmentRegex = new Regex (@"^/([a-zA-Z0-9]["+sChars+@"]*(\.["+sChars+@"]+)*)/([0-9]+)/attachments/([0-9]+)(/.*)?$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
			// Has no end anchor, so any path below "/metadata/" matches.
			_oMetaDataRegex  = new Regex (@"^/([a-zA-Z0-9]["+sChars+@"]*(\.["+sChars+@"]+)*)/([0-9]+)/metadata/", RegexOptions.Compiled | RegexOptions.CultureInvariant);
			_oNewsgroupHandlers = new Dictionary<NewsgroupType, string>();
			_oMessageHandlers = new Dictionary<NewsgroupType, string>();
			// Each newsgroup type's name is the key in the config section; a missing key stores a
			// null handler path.
			NameValueCollection oConfig = (NameValueCollection) WebConfigurationManager.GetSection ("lannevel.brarizo.newsgrouphandlers");
			GetNewsgroupHandler(oConfig, NewsgroupType.Forum);
			GetNewsgroupHandler(oConfig, NewsgroupType.Blog);
			GetNewsgroupHandler(oConfig, NewsgroupType.MediaLibrary);
			GetNewsgroupHandler(oConfig, NewsgroupType.Binaries);
			oConfig = (NameValueCollection) WebConfigurationManager.GetSection ("lannevel.brarizo.messagehandlers");
			GetMessageHandler(oConfig, NewsgroupType.Forum);
			GetMessageHandler(oConfig, NewsgroupType.Blog);
			GetMessageHandler(oConfig, NewsgroupType.MediaLibrary);
			GetMessageHandler(oConfig, NewsgroupType.Binaries);
		}

		/// <summary>
		/// Uses Add, so each type can be registered only once; the static constructor calls it once
		/// per type.
		/// </summary>
		private static void GetNewsgroupHandler(NameValueCollection config, NewsgroupType type)
		{
			string sResult = config[type.ToString()];
			_oNewsgroupHandlers.Add(type, sResult);
		}

		private static void GetMessageHandler(NameValueCollection config, NewsgroupType type)
		{
			string sResult = config[type.ToString()];
			_oMessageHandlers.Add(type, sResult);
		}

		/// <summary>
		/// Across these events, the pipeline runs BeginRequest, then PostAuthorizeRequest, then
		/// PreRequestHandlerExecute, then EndRequest.
		/// </summary>
		public void Init(HttpApplication context)
		{
			context.BeginRequest += BeginRequest;
			context.PreRequestHandlerExecute += PreRequestHandlerExecute;
			context.PostAuthorizeRequest += AuthorizeRequest;
			context.EndRequest += EndRequest;
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Tries the most specific pattern first, because the message pattern's optional tail would
		/// also match attachment and metadata paths. Index 0 means no message and attachmentIndex
		/// -1 means no attachment. For example, "/comp.lang/42/metadata/x" yields "comp.lang", 42
		/// and metaData true.
		/// </summary>
		internal static void ParseUrl(string url, out string newsgroup, out int index, out int attachmentIndex, out bool metaData)
		{
			newsgroup = null;
			index = 0;
			attachmentIndex = -1;
			metaData = false;
			Match oMatch = _oAttachmentRegex.Match(url);
			if (oMatch.Success) {
				newsgroup = oMatch.Groups[1].Value;
				index = int.Parse(oMatch.Groups[3].Value);
				attachmentIndex = int.Parse(oMatch.Groups[4].Value);
				return;
			}
			oMatch = _oMetaDataRegex.Match(url);
			if (oMatch.Success) {
				newsgroup = oMatch.Groups[1].Value;
				index = int.Parse(oMatch.Groups[3].Value);
				metaData = true;
				return;
			}
			oMatch = _oMessageRegex.Match(url);
			if (oMatch.Success) {
				newsgroup = oMatch.Groups[1].Value;
				index = int.Parse(oMatch.Groups[3].Value);
				return;
			}
			oMatch = _oNewsgroupRegex.Match(url);
			if (oMatch.Success) {
				newsgroup = oMatch.Groups[1].Value;
				// Needed because '/' is an allowed character, so "/comp.lang/" captures
				// "comp.lang/".
				if (newsgroup.EndsWith("/"))
					newsgroup = newsgroup.Substring(0, newsgroup.Length - 1);
			}
		}

		private void BeginRequest(object sender, EventArgs e)
		{
			// Holds the session for the whole step; the nested lock on the same object below
			// re-enters without blocking.
			lock (BrariZoSession.Current) {
				try {
					HttpApplication oApplication = (HttpApplication) sender;
					// Existing physical files are served as they are and leave no current group.
					if (System.IO.File.Exists(oApplication.Context.Request.PhysicalPath)) {
						BrariZoSession.Current.CurrentGroup = null;
						return;
					}
					if (this.RedirectBrariZo4Url(oApplication))
						return;
					string sNewsgroup;
					int iIndex, iAttachmentIndex;
					bool fMetaData;
					ParseUrl(oApplication.Context.Request.Url.AbsolutePath, out sNewsgroup, out iIndex, out iAttachmentIndex, out fMetaData);

					// An unknown group clears the current group, so the block below is skipped and
					// the request passes on unchanged.
					if (sNewsgroup == null || VirtualServer.Current.Newsgroups[sNewsgroup] == null) {
						BrariZoSession.Current.CurrentGroup = null;
					}
					else if (BrariZoSession.Current.CurrentGroup == null || StringComparer.InvariantCultureIgnoreCase.Compare(BrariZoSession.Current.CurrentGroup.Name, sNewsgroup) != 0) {
						lock (BrariZoSession.Current) {
							BrariZoSession.Current.CurrentCommand = new CommandData("GROUP " + sNewsgroup);
							CoreService.Current.ProcessCommand(BrariZoSession.Current);
							ResponseCode iResponseCode = BrariZoSession.Current.CurrentResponse.ResponseCode;
							switch (iResponseCode)
							{
							case ResponseCode.GroupSelected: 
								break;

							case ResponseCode.BadNewsgroup:
								oApplication.Context.Response.StatusCode = (int) System.Net.HttpStatusCode.NotFound;
								oApplication.CompleteRequest();
								return;
								
							default:
								// Only marks the request here; the 401 is produced later in
								// AuthorizeRequest.
								oApplication.Context.Items[REJECT_AUTHORIZATION] = true;
								break;
							}
						}
					}
				
					// Runs only when the session's group equals the URL's group, whether it was
					// selected now or by an earlier request.
					if (BrariZoSession.Current.CurrentGroup != null && StringComparer.InvariantCultureIgnoreCase.Compare(BrariZoSession.Current.CurrentGroup.Name, sNewsgroup) == 0) {
						if (iIndex != 0) {
							BrariZoSession.Current.CurrentCommand = new CommandData("ARTICLE " + iIndex.ToString());
							CoreService.Current.ProcessCommand(BrariZoSession.Current);
							ResponseCode iResponseCode = BrariZoSession.Current.CurrentResponse.ResponseCode;
							switch (iResponseCode)
							{
							case ResponseCode.ArticleRetrieved: 
								// The attachment path ends in "/attachments/N", which may equal
								// the message number, so the request ends here once an
								// attachment is sent.
								if (iAttachmentIndex != -1) {
									this.SendAttachment(oApplication, iAttachmentIndex);
									oApplication.CompleteRequest();
									return;
								}
								// A bare message address such as "/comp.lang/42" or
								// "/comp.lang/42/" is redirected to "/comp.lang/42/Subject.html"
								// so the page address carries the subject.
								// The subject is written as the old-style links write it: Mono refuses a
								// path holding ':' (any "Re:" subject) as a virtual path.
								if (oApplication.Context.Request.Url.AbsolutePath.TrimEnd('/').EndsWith("/" + iIndex.ToString())) {
									// Each character outside letters, digits, '_' and '-' becomes
									// '-', so the subject "Re: Hello" becomes "Re--Hello.html".
									oApplication.Context.Response.Redirect(oApplication.Context.Request.Url.AbsolutePath.TrimEnd('/') + "/" + Regex.Replace(BrariZoSession.Current.CurrentResponse.RetrievedArticle.ClientArticle.Subject, "[^a-zA-Z0-9_-]", "-") + ".html", true);
									oApplication.CompleteRequest();							
								}
								break;
								
							case ResponseCode.BadArticleNumber:
								oApplication.Context.Response.StatusCode = (int) System.Net.HttpStatusCode.NotFound;
								oApplication.CompleteRequest();
								return;

							default:
								oApplication.Context.Items[REJECT_AUTHORIZATION] = true;
								break;
							}
						}
						else {
							if (oApplication.Context.Request.Url.AbsolutePath.EndsWith("/")) {
								// A group page with a trailing slash is redirected without it, so
								// "/comp.lang/" goes to "/comp.lang".
								oApplication.Context.Response.Redirect(oApplication.Context.Request.Url.AbsolutePath.Substring(0, oApplication.Context.Request.Url.AbsolutePath.Length-1), true);
								oApplication.CompleteRequest();							
							}
						}

						string sHandler;
						// Metadata requests are left unrewritten and go on to the pipeline with
						// their own path.
						if (!fMetaData) {
							if (iIndex == 0)
								sHandler = _oNewsgroupHandlers[BrariZoSession.Current.CurrentGroup.Type];
							else
								sHandler = _oMessageHandlers[BrariZoSession.Current.CurrentGroup.Type];
						
							// Saved so that PreInit and EndRequest can put the client's address
							// back after the rewrite.
							oApplication.Context.Items[ORIGINAL_REQUEST_URL] = oApplication.Context.Request.RawUrl;
							oApplication.Context.RewritePath(sHandler, false);
						}
					}
				}
				finally {
					// Runs on every exit, including early returns and redirects.
					BrariZoSession.UpdateSessionState();
				}
			}
		}

		/// <summary>
		/// Serves the older query-string addresses; "/readgroup?group=comp.lang" redirects to
		/// "/comp.lang". Returning true makes BeginRequest skip URL parsing.
		/// </summary>
		private bool RedirectBrariZo4Url(HttpApplication app)
		{
			switch (app.Request.Url.AbsolutePath) {
				case "/readgroup":
					app.Response.Redirect("/"  + HttpUtility.UrlEncode(app.Request.QueryString["group"]), true);
					return true;

				case "/readmessage":
					// An unknown article id gives a 404; otherwise the redirect uses the article's
					// first linked newsgroup and that link's ID.
					NewsArticle oArticle = VirtualServer.Current.Articles[app.Request.QueryString["id"]];
					if (oArticle == null) {
						app.Response.StatusCode = (int) System.Net.HttpStatusCode.NotFound;
						return true;
					}
					app.Response.Redirect("/" + HttpUtility.UrlEncode(oArticle.LinkedNewsgroups[0].Newsgroup.Name) + "/" + oArticle.LinkedNewsgroups[0].ID + "/" + System.Text.RegularExpressions.Regex.Replace(oArticle.ClientArticle.Subject, "[^a-zA-Z0-9_-]", "-") + ".html", true);
					return true;

				case "/post":
					app.Response.Redirect("/Post.aspx?group=" + HttpUtility.UrlEncode(app.Request.QueryString["group"]), true);
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Reads the article that BeginRequest's ARTICLE command left in the session response.
		/// </summary>
		private void SendAttachment(HttpApplication app, int index)
		{
			NewsArticle oArticle = BrariZoSession.Current.CurrentResponse.RetrievedArticle;
			// Attachment positions run from 0, so a count equal to the index is also out of
			// range.
			if (oArticle == null || oArticle.ClientArticle.Attachments.Count <= index) {
				app.Context.Response.StatusCode = (int) System.Net.HttpStatusCode.NotFound;
				return;
			}
			ClientNewsArticleAttachment oAttachment = oArticle.ClientArticle.Attachments[index];
			app.Context.Response.ContentType = oAttachment.MimeType;
			// A download header with the file name is added only when the attachment has no
			// identifier.
			if (String.IsNullOrEmpty(oAttachment.Identifier))
				app.Context.Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(oAttachment.FileName));
			byte[] abData = oAttachment.Data;
			app.Context.Response.OutputStream.Write(abData, 0, abData.Length);
		}

		/// <summary>
		/// Hooks PreInit only for handlers that are pages.
		/// </summary>
		private void PreRequestHandlerExecute(object sender, EventArgs e)
		{
			HttpApplication oApplication = (HttpApplication) sender;
			System.Web.UI.Page oPage = oApplication.Context.CurrentHandler as System.Web.UI.Page;
			if (oPage != null)
				oPage.PreInit += PreInit;
		}

		private void PreInit(object sender, EventArgs e)
		{
			// Restores the raw URL so the page works with the address the client used rather than
			// the handler path.
			if (HttpContext.Current.Items.Contains (ORIGINAL_REQUEST_URL)) {
				HttpContext.Current.RewritePath((string) HttpContext.Current.Items[ORIGINAL_REQUEST_URL]);
				System.Web.UI.Page oPage = HttpContext.Current.CurrentHandler as System.Web.UI.Page;
				if (oPage != null && HttpContext.Current.Request.RequestType == "POST" && !oPage.IsPostBack && oPage.Request["__PREVIOUSPAGE"] != null && !oPage.IsCrossPagePostBack) {
					// HACK: This is a hack to fix a strange problem with Page.IsPostBack and
					// Page.IsCrossPagePostBack. Normally this _pageFlags[8] should not be set,
					// but because our page is handled by a different physical page URL, the flag
					// is wrongly set (for example for old cross-page login link). We fix this by
					// clearing this flag (_pageFlags[8] / PageFlags.IsCrossPagePostBack).
					System.Reflection.FieldInfo oInfoFlags = typeof (System.Web.UI.Page).GetField ("_pageFlags", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
					// Mono's Page has no such field, and its flag is not set wrongly there.
					if (oInfoFlags == null) return;
					object oPageFlagsCollection = oInfoFlags.GetValue(oPage);
					System.Reflection.MethodInfo oClearMethodInfo = oInfoFlags.FieldType.GetMethod("Clear", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
					oClearMethodInfo.Invoke(oPageFlagsCollection, new object[] { 8 });
					// The write-back is needed if the field holds a value type, because GetValue
					// then returns a boxed copy.
					oInfoFlags.SetValue(oPage, oPageFlagsCollection);
				}
			}
		}

		/// <summary>
		/// Acts only on requests that BeginRequest marked with the rejection key.
		/// </summary>
		private void AuthorizeRequest(object sender, EventArgs e)
		{
			HttpApplication oApplication = (HttpApplication) sender;
			if (oApplication.Context.Items.Contains (REJECT_AUTHORIZATION)) {
				oApplication.Context.Response.StatusCode = (int) System.Net.HttpStatusCode.Unauthorized;
				FormsAuthenticationDispositionModule.ForceFormsAuth(oApplication.Context);
				oApplication.CompleteRequest();
			}
		}

		/// <summary>
		/// When a rewritten request is redirected to the login page without the original URL in the
		/// redirect, restores the original path and redirects again. RedirectToLoginPage then
		/// builds its return address from the client's URL.
		/// </summary>
		private void EndRequest(object sender, EventArgs e)
		{
			try {
				HttpApplication oApplication = (HttpApplication) sender;
				if (oApplication.Response.StatusCode == (int) System.Net.HttpStatusCode.Redirect && HttpContext.Current.Items.Contains (ORIGINAL_REQUEST_URL)) {
					// HACK: This fixes a similar issue to the hack above...
					string sUrl = (string) (HttpContext.Current.Items[ORIGINAL_REQUEST_URL]);
					if (oApplication.Response.RedirectLocation.StartsWith(FormsAuthentication.LoginUrl)
						&& !oApplication.Response.RedirectLocation.Contains (HttpUtility.UrlEncode (sUrl))) 
					{
						HttpContext.Current.RewritePath((string) HttpContext.Current.Items[ORIGINAL_REQUEST_URL]);
						FormsAuthentication.RedirectToLoginPage();
					}
				}
			}
			finally {
				// Always runs, and pairs with the update made at the end of BeginRequest.
				BrariZoSession.ResetSessionState();
			}
		}
	}
}
