/*
 * Shows the last recorded exception. A "LastException" cookie names a cache key, and the cached
 * exception's message is shown HTML-encoded. Its full text, a timestamp and a Base64 stack trace
 * go into hidden inputs of the form, which posts to a new window.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;

public partial class Error_Exception : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		string strID = null;
		HttpCookie lastException = Request.Cookies["LastException"];

		Exception ex = null;

		Form.Target = "_blank";

		if (lastException != null)
		{
			strID = lastException.Value;
			ex = (Exception)Cache[strID];
		}

		// A missing cookie and an absent or expired cache entry both end here with a generic
		// message.
		if (ex == null)
		{
			ErrorLiteral.Text = "An unknown error occurred";

			return;
		}

		// Page-level failures arrive wrapped in HttpUnhandledException, so one level is unwrapped
		// to show the underlying cause.
		if (ex is HttpUnhandledException)
		{
			ex = ex.InnerException;
		}

		ErrorLiteral.Text = HttpUtility.HtmlEncode(ex.Message).Replace("\r\n", "<br />");

		StringBuilder sb = new StringBuilder();

		sb.AppendFormat("<input type=\"hidden\" name=\"description\" value=\"{0}\" />", HttpUtility.HtmlEncode(ex.ToString()));
		// The "s" format yields a sortable local time of the form yyyy-MM-ddTHH:mm:ss.
		sb.AppendFormat("<input type=\"hidden\" name=\"date\" value=\"{0}\" />", HttpUtility.HtmlEncode(DateTime.Now.ToString("s")));
		sb.AppendFormat("<input type=\"hidden\" name=\"data\" value=\"{0}\" />", HttpUtility.HtmlEncode(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(ex.StackTrace))));

		HelpLiteral.Text = sb.ToString();
	}
}
