using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class General_Default : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!Page.IsPostBack)
		{
			// Bind the link repeater to the child nodes
			// The section's node comes from a module's site-map fragment, a hidden resource that may
			// be missing; the list is then empty.
			LinkRepeater.DataSource = System.Web.SiteMap.CurrentNode == null ? null : System.Web.SiteMap.CurrentNode.ChildNodes;
			LinkRepeater.DataBind();
		}
	}
}
