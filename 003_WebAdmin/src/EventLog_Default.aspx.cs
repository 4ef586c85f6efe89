/*
 * Decorates each event log grid row as it is bound. The Date cell gets a severity icon placed
 * before its text. The Details cell gets a small hidden form carrying the row's description,
 * identifier, severity, date and optional data, and a link in that cell posts the form to an
 * online help page in a new window.
 */
#region Using directives

using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Database;

#endregion

public partial class EventLog_Default : System.Web.UI.Page
{
    #region Event handlers

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    #endregion

    #region UltraWebGrid event handlers

    protected void UltraWebGrid_InitializeRow(object sender, RowEventArgs e)
    {
        // A new GUID for each row gives every generated form a distinct element id, so the link in
        // one row submits only its own form.
        Guid guid = Guid.NewGuid();
        string strScriptID = "_event_" + guid.ToString("N");
        string description = (string)e.Row.Cells.FromKey("Description").Value;
        long identifier = (long)e.Row.Cells.FromKey("Identifier").Value;
        EventLogEntrySeverity severity = (EventLogEntrySeverity)e.Row.Cells.FromKey("Severity").Value;
        DateTime date = (DateTime)e.Row.Cells.FromKey("Date").Value;
        string data = (string)e.Row.Cells.FromKey("Data").Value;

        // The icon file name is the severity name followed by 'Small.png' in the Images folder.
        e.Row.Cells.FromKey("Date").Text = "<img src=\"../Images/" + severity.ToString() + "Small.png\" width=\"16\" height=\"16\" alt=\"" + severity.ToString() + "\" />" + e.Row.Cells.FromKey("Date").Text;

        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("<form id=\"{0}\" action=\"http://www.support.example/news/EventLogDetails.aspx\" method=\"post\" target=\"_blank\">", strScriptID);
        sb.AppendFormat("<input type=\"hidden\" name=\"description\" value=\"{0}\" />", HttpUtility.HtmlEncode(description));
        sb.AppendFormat("<input type=\"hidden\" name=\"identifier\" value=\"{0}\" />", identifier);
        sb.AppendFormat("<input type=\"hidden\" name=\"severity\" value=\"{0}\" />", severity);
        // The date is written in the sortable 's' pattern, so it does not depend on the display
        // culture.
        sb.AppendFormat("<input type=\"hidden\" name=\"date\" value=\"{0}\" />", HttpUtility.HtmlEncode(date.ToString("s")));
        // A null Data cell leaves the data field out entirely.
        if (data != null)
            sb.AppendFormat("<input type=\"hidden\" name=\"data\" value=\"{0}\" />", HttpUtility.HtmlEncode(data));
        // The link finds the form by its id through the grid's client script helper and submits
        // it.
        sb.AppendFormat("<a href=\"javascript:igtbl_getElementById('{0}').submit()\">Online Help</a>", strScriptID);
        sb.Append("</form>");
        e.Row.Cells.FromKey("Details").Text = sb.ToString();
    }

    #endregion
}
