/*
 * Binds the link list to the child nodes of the current site map node on every load, so the page
 * lists the pages directly beneath it.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public class Default : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.DataList LinkRepeater;

    protected void Page_Load(object sender, EventArgs e)
    {
        LinkRepeater.DataSource = SiteMap.CurrentNode.ChildNodes;
        LinkRepeater.DataBind();
    }
}
