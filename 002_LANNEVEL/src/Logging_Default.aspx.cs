/*
 * Lists the available log dates, links to a download of the selected day, and widens the grid's
 * data query as the grid requests more rows.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Infragistics.WebUI.UltraWebGrid;

public partial class Logging_Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            // The dates are loaded only on the first request, and view state keeps the list items
            // across postbacks.
            LoggingService service = new LoggingService();
            foreach (DateTime date in service.GetLogFiles())
            {
                DateListBox.Items.Add(date.ToShortDateString());
            }
        }
        // The link is rebuilt on every request, so it follows the current selection and is hidden
        // when nothing is selected.
        if (!string.IsNullOrEmpty(DateListBox.SelectedValue))
        {
            DownloadHyperLink.NavigateUrl = "~/Logging/Download.ashx?Date=" + DateListBox.SelectedValue;
            DownloadHyperLink.Visible = true;
        }
        else
        {
            DownloadHyperLink.Visible = false;
        }
    }
    protected void UltraWebGrid_XmlHTTPRequest(object sender, XmlHTTPRequestEventArgs e)
    {
        if (e.Type == XmlHTTPRequestType.AfterSetXmlData)
            ObjectDataSource.SelectParameters["count"].DefaultValue = (e.RowNo + UltraWebGrid.DisplayLayout.RowsRange + 1).ToString();
    }
}
