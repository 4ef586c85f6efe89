using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebNavigator;

using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Filtering;
using LANNEVEL.BrariZo.Logging;
using LANNEVEL.BrariZo.Web;

public partial class Error_FileNotFound : System.Web.UI.Page 
{
    /// <summary>
    /// Handles the <see cref="E:System.Web.UI.Control.Load"></see> event to initialize the page.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
