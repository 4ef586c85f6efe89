using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.UI.HtmlControls;

public class Users_Default : System.Web.UI.Page
{
	protected DataList LinkRepeater;

	protected void Page_Load(object sender, EventArgs e)
	{
		// Bound only on the first load; postbacks keep the list from view state.
		if( ! this.Page.IsPostBack )
		{
			// Lists the child pages of this page's site map node.
			// The section's node comes from a module's site-map fragment, a hidden resource that may
			// be missing; the list is then empty.
			LinkRepeater.DataSource		= System.Web.SiteMap.CurrentNode == null ? null : System.Web.SiteMap.CurrentNode.ChildNodes;
			LinkRepeater.DataBind();
		}
	}
}
