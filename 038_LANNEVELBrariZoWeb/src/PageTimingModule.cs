/*
 * Times each request and reports the result inside the page itself. At the start of a request the
 * start time goes into that request's Items collection under a fixed key. At the end of the
 * request, the elapsed time is appended as an HTML comment, but only to successful HTML responses
 * that are not page callbacks.
 */
using System;
using System.Web;

namespace LANNEVEL.BrariZo.Web
{
	/// <summary>
	/// Provides an HttpModule for tracking page execution time
	/// </summary>
	public class PageTimingModule : IHttpModule
	{
		private const string START_TIME = "{CAA1DE7D-0664-40c4-B877-3FEBDAEF132E}";

		/// <summary>
		/// IHttpModule implementation
		/// </summary>
		/// <param name="context"></param>
		public void Init(HttpApplication context)
		{
			context.BeginRequest += new EventHandler(OnBeginRequest);
			context.EndRequest += new EventHandler(OnEndRequest);
		}

		private void OnBeginRequest(object sender, EventArgs e)
		{
			HttpApplication app = (HttpApplication)sender;

			// Items lives for one request only, so requests running at the same time never
			// overwrite each other's start time.
			app.Context.Items[START_TIME] = DateTime.Now;
		}

		private void OnEndRequest(object sender, EventArgs e)
		{
			HttpApplication app = (HttpApplication)sender;

			// Only status 200 with a content type of exactly "text/html" is touched, so redirects,
			// errors, images and other content types go out unchanged.
			if (app.Response.StatusCode == 200 && app.Response.ContentType == "text/html")
			{
				System.Web.UI.Page page = app.Context.Handler as System.Web.UI.Page;
				// A callback response is read by client script, so extra text would break it. A
				// handler that is not a Page passes this test.
				if (page == null || !page.IsCallback)
				{
					// The unboxing relies on OnBeginRequest having stored a DateTime for this same
					// request.
					DateTime start = (DateTime)app.Context.Items[START_TIME];
					DateTime end = DateTime.Now;
					// The TimeSpan prints in its default form, e.g. a 0.25 s request gives
					// "00:00:00.2500000".
					app.Response.Write(String.Format("<!-- Page generated in {0} -->", end - start));
				}
			}
		}

		/// <summary>
		/// IHttpModule implementation
		/// </summary>
		public void Dispose()
		{
		}
	}
}
