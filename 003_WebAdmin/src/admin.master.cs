using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

/// <summary>
/// Shared frame for admin pages: it shows the page title, an image from the site map, and the
/// anonymous or signed-in panel.
/// </summary>
public class admin : System.Web.UI.MasterPage
{
	protected HtmlForm form1;
	protected SiteMapPath SiteMapPath1;
	protected HtmlImage TitleImage;
	protected Literal TitleLiteral;
	protected ContentPlaceHolder BodyPlaceHolder;
	protected HtmlGenericControl Anonymous;
	protected HtmlGenericControl Authenticated;
	protected LoginName LoginName;
	protected HtmlAnchor A1;
	protected TreeView TreeView;
	protected SiteMapDataSource SiteMapDataSource;

	protected void Page_Load(object sender, EventArgs e)
	{
		TitleLiteral.Text = this.Page.Title;

		// Get the current sitemap node
		SiteMapNode node	= SiteMap.CurrentNode;

		// If the node does not exist, or the title does not exist, try the parent.
		while( node != null && string.IsNullOrEmpty(node["largeImageUrl"]) )
		{
			node = node.ParentNode;
		}

		// If the node is still null, or the title does not still exist, no sitemap node was found.
		if( node != null && !string.IsNullOrEmpty(node["largeImageUrl"]) )
		{
			TitleImage.Src		= node["largeImageUrl"];
		}
		else
		{
			// Used when the page has no site map node or no ancestor sets an image.
			TitleImage.Src		= "~/Images/LogoSmall.png";
		}

		if( !this.Page.User.Identity.IsAuthenticated )
		{
			Anonymous.Visible		= true;
			Authenticated.Visible	= false;
		}
		else
		{
			Anonymous.Visible		= false;
			Authenticated.Visible	= true;
		}
	}
}
