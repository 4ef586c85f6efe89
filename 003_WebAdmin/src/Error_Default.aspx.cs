/*
 * Adds the last server error's text to the support link, one URL-encoded body parameter per line.
 * A three-line trace therefore adds three "&body=" pieces.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LANNEVEL.BrariZo.Common;

public partial class Error_Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        Exception exception = Server.GetLastError();

        if (exception != null)
        {
            // Clunky but works!
            string[] detailLines = exception.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.None);

            foreach (string detailLine in detailLines)
            {
                SupportLink.HRef += "&body=" + HttpUtility.UrlEncode(detailLine);
            }
        }
    }
}
