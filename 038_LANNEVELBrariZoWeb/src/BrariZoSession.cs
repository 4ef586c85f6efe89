using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Web
{
	/// <summary>
	/// Contains per-session data for BrariZo
	/// </summary>
	public class BrariZoSession : IHttpModule
	{
		private const string CONNECTION_NAME = "{5E410D96-56C9-4eda-8F52-8C7D2F0D308C}";
		private const string REJECT_AUTHORIZATION = "{27690531-AE54-461f-A6AF-47FC40A8B1C9}";
		private const string LAST_SESSION_END = ".BrariZo_LastSessionEnd";
		private const string SESSION_START = ".BrariZo_SessionStart";
		private const string SESSION_END = ".BrariZo_SessionEnd";

		/// <summary>
		/// Thread-static copies of the connection state; they hold whatever UpdateSessionState last
		/// stored on this thread, so readers see stale or null values until it is called.
		/// </summary>
		[ThreadStatic]
		private static Newsgroup _oCurrentGroup;
		[ThreadStatic]
		private static NewsArticle _oCurrentArticle;
		[ThreadStatic]
		private static int _iCurrentMessage;

		/// <summary>
		/// The server connection for the current session
		/// </summary>
		public static ConnectionData Current
		{
			get
			{
				if (HttpContext.Current == null)
					return null;

				// The response cookie wins over the request cookie, so a connection created
				// earlier in this same request is reused rather than a second one being opened.
				HttpCookie oResponseCookie = HttpContext.Current.Response.Cookies[CONNECTION_NAME];
				if(oResponseCookie == null || String.IsNullOrEmpty(oResponseCookie.Value))
				{
					oResponseCookie = HttpContext.Current.Request.Cookies[CONNECTION_NAME];
					if (oResponseCookie != null && !String.IsNullOrEmpty(oResponseCookie.Value))
					{
						// The request cookie is copied into the response so every page re-sends
						// the connection key to the browser.
						HttpContext.Current.Response.Cookies.Remove(CONNECTION_NAME);
						HttpContext.Current.Response.Cookies.Add(oResponseCookie);
					}
				}

				ConnectionData connection = null;
				int key;
				if (oResponseCookie != null && Int32.TryParse(oResponseCookie.Value, out key))
				{
					connection = WebConnectionCache.Current.GetConnection(key);
					// A storage change starts the virtual server cache again with new server
					// objects, so a connection made before it belongs to no current server.
					VirtualServerCache oServers = CoreService.Current.VirtualServerCache;
					if (connection != null && connection.VirtualServer != oServers.MainServer && connection.VirtualServer != oServers[connection.VirtualServer.ID])
						connection = null;
				}
				// A missing, unparsable or expired key all end here: a fresh connection is opened
				// and its key written to both request and response, so later reads in this request
				// find it.
				if (connection == null)
				{
					// Requests with no virtual server fall back to the main server.
					int id = WebConnectionCache.Current.CreateConnection(HttpContext.Current.Request.UserHostAddress, VirtualServer.Current ?? CoreService.Current.VirtualServerCache.MainServer);
					connection = WebConnectionCache.Current.GetConnection(id);
					HttpContext.Current.Request.Cookies.Remove(CONNECTION_NAME);
					HttpContext.Current.Response.Cookies.Remove(CONNECTION_NAME);
					oResponseCookie = new HttpCookie(CONNECTION_NAME, id.ToString());
					HttpContext.Current.Request.Cookies.Add(oResponseCookie);
					HttpContext.Current.Response.Cookies.Add(oResponseCookie);
				}
				return connection;
			}
		}

		internal static void UpdateSessionState()
		{
			if (Current == null)
			{
				_oCurrentGroup = null;
				_oCurrentArticle = null;
				_iCurrentMessage = 0;
			}
			else
			{
				_oCurrentGroup = Current.CurrentGroup;
				_oCurrentArticle = (Current.CurrentResponse == null ? null : Current.CurrentResponse.RetrievedArticle);
				_iCurrentMessage = Current.CurrentMessage;
			}
		}

		internal static void ResetSessionState()
		{
			_oCurrentGroup = null;
			_oCurrentArticle = null;
		}

		/// <summary>
		/// The current group
		/// </summary>
		public static Newsgroup CurrentGroup
		{
			get { return _oCurrentGroup; }
		}

		/// <summary>
		/// The current article
		/// </summary>
		public static NewsArticle CurrentArticle
		{
			get { return _oCurrentArticle; }
		}

		/// <summary>
		/// The current message
		/// </summary>
		public static int CurrentMessage
		{
			get { return _iCurrentMessage; }
		}

		/// <summary>
		/// Time when the last user session terminated
		/// </summary>
		public static DateTime LastSessionEnd
		{
			get
			{
				HttpCookie oResponseCookie = HttpContext.Current.Request.Cookies[LAST_SESSION_END];
				DateTime t;
				if (oResponseCookie != null && !String.IsNullOrEmpty(oResponseCookie.Value) && DateTime.TryParse(oResponseCookie.Value, out t))
					return t;

				// With no readable cookie, everything from the last day counts as new.
				return DateTime.UtcNow - TimeSpan.FromDays(1.0);
			}
		}

		#region IHttpModule Members

		/// <summary>
		/// IHttpModule implementation - does nothing
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// IHttpModule implementation - hooks request cycle
		/// </summary>
		/// <param name="context"></param>
		public void Init(HttpApplication context)
		{
			context.BeginRequest += new EventHandler(BeginRequest);
			context.PostAuthenticateRequest += new EventHandler(PostAuthenticateRequest);
			context.PostAuthorizeRequest += new EventHandler(AuthorizeRequest);
			context.PreRequestHandlerExecute += new EventHandler(PreRequestHandlerExecute);

			// Mono keeps the application's module list empty when a module reads it during Init,
			// and raises End only to global.asax: there idle connections go by
			// WebConnectionCache's cleanup.
			if (Type.GetType("Mono.Runtime") != null)
				return;
			SessionStateModule module = (SessionStateModule)context.Modules["Session"];
			module.End += new EventHandler(SessionEnd);
		}

		private void BeginRequest(object sender, EventArgs e)
		{
			//First we update the last session end cookie
			HttpCookie oResponseSessionEnd = HttpContext.Current.Request.Cookies[SESSION_END];
			HttpCookie oResponseLastSessionEnd = HttpContext.Current.Request.Cookies[LAST_SESSION_END];
			// LAST_SESSION_END is only set when absent, so it keeps the end of the previous visit
			// while SESSION_END moves forward on every request.
			if (oResponseSessionEnd != null && !String.IsNullOrEmpty(oResponseSessionEnd.Value))
			{
				if (oResponseLastSessionEnd == null || String.IsNullOrEmpty(oResponseLastSessionEnd.Value))
				{
					HttpContext.Current.Request.Cookies.Remove(LAST_SESSION_END);
					HttpContext.Current.Response.Cookies.Remove(LAST_SESSION_END);
					oResponseLastSessionEnd = new HttpCookie(LAST_SESSION_END, oResponseSessionEnd.Value);
					HttpContext.Current.Request.Cookies.Add(oResponseLastSessionEnd);
					HttpContext.Current.Response.Cookies.Add(oResponseLastSessionEnd);
				}
			}
			else if (oResponseSessionEnd == null || String.IsNullOrEmpty(oResponseSessionEnd.Value))
			{
				// First visit with no session-end cookie: treat the last session as ending one day
				// ago.
				oResponseLastSessionEnd = new HttpCookie(LAST_SESSION_END, (DateTime.Now - TimeSpan.FromDays(1.0)).ToString());
				HttpContext.Current.Request.Cookies.Add(oResponseLastSessionEnd);
				HttpContext.Current.Response.Cookies.Add(oResponseLastSessionEnd);
			}

			//Then we update the session end cookie
			HttpContext.Current.Request.Cookies.Remove(SESSION_END);
			HttpContext.Current.Response.Cookies.Remove(SESSION_END);
			// Rewritten on every request with a one-year expiry, so it records the time of the
			// latest request; "s" gives a sortable, culture-independent timestamp.
			oResponseSessionEnd = new HttpCookie(SESSION_END, DateTime.UtcNow.ToString("s"));
			oResponseSessionEnd.Expires = DateTime.Now + TimeSpan.FromDays(365.0);
			HttpContext.Current.Request.Cookies.Add(oResponseSessionEnd);
			HttpContext.Current.Response.Cookies.Add(oResponseSessionEnd);
		}

		private void PostAuthenticateRequest(Object sender, EventArgs e)
		{
			//Check to see if user has already logged in
			if (HttpContext.Current.User != null && HttpContext.Current.User.Identity.Name != Current.UserName && Current.UserName != null)
			{
				//Logged in with a mismatching user name, remove connection for session and restart over
				HttpCookie oResponseCookie = HttpContext.Current.Request.Cookies[CONNECTION_NAME];
				if(oResponseCookie == null || String.IsNullOrEmpty(oResponseCookie.Value))
				{
					oResponseCookie = HttpContext.Current.Response.Cookies[CONNECTION_NAME];
				}
				HttpContext.Current.Request.Cookies.Remove(CONNECTION_NAME);
				HttpContext.Current.Response.Cookies.Remove(CONNECTION_NAME);
				if(oResponseCookie != null && !String.IsNullOrEmpty(oResponseCookie.Value))
				{
					// Convert throws on a non-numeric cookie value, unlike the TryParse used in
					// Current.
					int id = System.Convert.ToInt32(oResponseCookie.Value);
					WebConnectionCache.Current.CloseConnection(id);
					string path = HttpContext.Current.Request.ApplicationPath;
					if (!path.EndsWith("/"))
						path = path + "/";
					HttpContext.Current.Response.Redirect(path, true);
					//This block silences a server thread exception in .Net 2 that only occurs under asp.net development server
					//Due to the security permissions for the asp.net account, most likely asp.net will still function correctly with the exception
					HttpContext.Current.ApplicationInstance.CompleteRequest();
				}
			}
			else if (HttpContext.Current.User.Identity.Name != "" && Current.UserName == null)
			{
				//Rejected login - height of stupidity
				HttpApplication app = (HttpApplication)sender;
				app.Context.Items.Add(REJECT_AUTHORIZATION, true);
			}
		}

		private void PreRequestHandlerExecute(Object sender, EventArgs e)
		{
			if (HttpContext.Current != null && HttpContext.Current.Session != null)
			{
				HttpCookie oResponseCookie = HttpContext.Current.Request.Cookies[CONNECTION_NAME];
				if (oResponseCookie != null)
				{
					// The key is copied into session state so SessionEnd, which has no request
					// cookies, can close the connection.
					HttpContext.Current.Session[CONNECTION_NAME] = oResponseCookie.Value;
				}
				else
				{
					HttpContext.Current.Session.Remove(CONNECTION_NAME);
				}
			}
		}

		private void AuthorizeRequest(object sender, EventArgs e)
		{
			HttpApplication app = (HttpApplication)sender;
			// Expiring the forms cookie and returning 401 forces the browser back to the login
			// page; the extra cookie tells the login page why.
			if (app.Context.Items.Contains(REJECT_AUTHORIZATION))
			{
				//Expire forms authentication
				HttpCookie oResponseCookie = new HttpCookie(System.Web.Security.FormsAuthentication.FormsCookieName, "");
				oResponseCookie.Expires = DateTime.Now.AddYears(-30);
				app.Context.Response.SetCookie(oResponseCookie);
				HttpCookie tempCookie = new HttpCookie("BrariZoLoginExpired", "true");
				app.Context.Response.SetCookie(tempCookie);
				app.Context.Response.StatusCode = 401;
				LANNEVEL.Common.WebAuthentication.FormsAuthenticationDispositionModule.ForceFormsAuth(app.Context);
				app.CompleteRequest();
			}
		}

		private void SessionEnd(object sender, EventArgs e)
		{
			HttpApplication app = (HttpApplication)sender;
			object key = app.Session[BrariZoSession.CONNECTION_NAME];
			if (key != null)
			{
				int ikey = Convert.ToInt32(key);
				WebConnectionCache.Current.CloseConnection(ikey);
			}
		}

		#endregion
	}
}
