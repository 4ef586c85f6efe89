/*
 * Sends the browser to the configuration wizard when the virtual server cache yields no entries;
 * otherwise binds the link repeater to the current site map node's child nodes.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;

public partial class Default : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if(CoreService.Current.VirtualServerCache.GetEnumerator().MoveNext() == false)
		{
			Response.Redirect("~/ConfigWizard/Default.aspx", true);
		}

		this.LinkRepeater.DataSource = SiteMap.CurrentNode.ChildNodes;
		this.LinkRepeater.DataBind();
	}
}
