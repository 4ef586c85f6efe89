/*
 * Lists the site-map children of the current page as links, binding once on first load; when the
 * site map has no current node, the list is bound to null.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public class Moderation_Default : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.DataList LinkRepeater;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            LinkRepeater.DataSource = SiteMap.CurrentNode?.ChildNodes;
            LinkRepeater.DataBind();
        }
    }
}
