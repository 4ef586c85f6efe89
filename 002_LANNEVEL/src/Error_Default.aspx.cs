/*
 * Adds the text of the server's last unhandled exception to the support link on the error page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Error_Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        Exception x = Server.GetLastError();
        if (x != null)
        {
            // Each line of the exception text becomes its own URL-encoded body parameter. When
            // there is no error, the link keeps its declared address.
            string[] lines = x.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (string line in lines)
                SupportLink.HRef += "&body=" + HttpUtility.UrlEncode(line);
        }
    }
}
