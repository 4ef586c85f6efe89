/*
 * Shows the last exception recorded for the user and prepares its details for posting to a help
 * page. The exception is found by reading a key from the LastException cookie and looking it up in
 * the ASP.NET cache. It is shown only while that key still maps to a cached Exception.
 */
#region Using directives

using System;
using System.Web;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Database;

#endregion

public partial class Error_Exception : System.Web.UI.Page
{
    #region Event handlers

    protected void Page_Load(object sender, EventArgs e)
    {
        HttpCookie exceptionCookie;
        string exceptionKey;
        Exception exception = null;

        // A missing cookie and an expired cache entry both lead to the generic message.
        exceptionCookie = Request.Cookies["LastException"];
        if (exceptionCookie != null) {
            exceptionKey = exceptionCookie.Value;
            exception = (Exception)Cache[exceptionKey];
        }

        // The form posts into a new window, so submitting the details keeps this page open.
        Form.Target = "_blank";

        if (exception == null) {
            ErrorLiteral.Text = "An unknown error occurred";
            return;
        }

        // When the cached exception is an HttpUnhandledException, its inner exception is reported
        // instead.
        if (exception is HttpUnhandledException) {
            exception = exception.InnerException;
        }

        // The message is encoded first and line breaks then become <br />, so it keeps its lines
        // without letting markup through.
        ErrorLiteral.Text = HttpUtility.HtmlEncode(exception.Message).Replace("\r\n", "<br />");

        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("<input type=\"hidden\" name=\"description\" value=\"{0}\" />", HttpUtility.HtmlEncode(exception.ToString()));
        sb.AppendFormat("<input type=\"hidden\" name=\"date\" value=\"{0}\" />", HttpUtility.HtmlEncode(DateTime.Now.ToString("s")));
        // The stack trace is UTF-8 encoded and then Base64 encoded, so it travels as one field
        // value without line breaks.
        sb.AppendFormat("<input type=\"hidden\" name=\"data\" value=\"{0}\" />", HttpUtility.HtmlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(exception.StackTrace))));

        HelpLiteral.Text = sb.ToString();
    }

    #endregion
}
