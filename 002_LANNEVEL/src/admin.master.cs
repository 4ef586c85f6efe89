/*
 * Fills the admin master page on each request. It registers Common.js, shows the virtual server's
 * name, copies the content page's title and picks a header image from the site map. It also shows
 * whether the server is running and switches between the anonymous and signed-in panels.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public class admin : System.Web.UI.MasterPage
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected System.Web.UI.WebControls.Literal ServerName;
    protected System.Web.UI.WebControls.SiteMapPath SiteMapPath;
    protected System.Web.UI.HtmlControls.HtmlImage TitleImage;
    protected System.Web.UI.WebControls.Literal TitleLiteral;
    protected System.Web.UI.WebControls.ContentPlaceHolder BodyPlaceHolder;
    protected System.Web.UI.HtmlControls.HtmlGenericControl Anonymous;
    protected System.Web.UI.HtmlControls.HtmlGenericControl Authenticated;
    protected System.Web.UI.WebControls.LoginName LoginName;
    protected System.Web.UI.HtmlControls.HtmlAnchor A1;
    protected System.Web.UI.WebControls.TreeView TreeView;
    protected System.Web.UI.WebControls.SiteMapDataSource SiteMapDataSource;
    protected System.Web.UI.HtmlControls.HtmlGenericControl HostAdmin;
    protected System.Web.UI.WebControls.Literal ServerStatus;

    protected void Page_Load(object sender, EventArgs e)
    {
        Page.ClientScript.RegisterClientScriptInclude("Common.js",
            ResolveClientUrl("~/Common.js"));

        ServerName.Text = LANNEVEL.BrariZo.Common.VirtualServer.Current.Name;

        TitleLiteral.Text = Page.Title;

        SiteMapNode currentNode = SiteMap.CurrentNode;

        // Walks up from the current node to the nearest one with a largeImageUrl. For example, a
        // child page without one uses its parent's image; if no ancestor has one, the walk ends at
        // null and the default logo is used.
        while ((currentNode != null) &&
            string.IsNullOrEmpty(currentNode["largeImageUrl"]))
        {
            currentNode = currentNode.ParentNode;
        }

        if ((currentNode != null) &&
            !string.IsNullOrEmpty(currentNode["largeImageUrl"]))
        {
            TitleImage.Src = currentNode["largeImageUrl"];
        }
        else
        {
            TitleImage.Src = "~/Images/LogoSmall.png";
        }

        ServerDetailsService serverDetailsService =
            new ServerDetailsService();
        // The status is queried on every page load, postbacks included.
        bool serverRunning = serverDetailsService.GetServerStatus();

        if (serverRunning)
        {
            // The markup is set as Literal text and rendered as-is.
            ServerStatus.Text = "<span style=\"color: green\">Running</span>";
        }
        else
        {
            ServerStatus.Text = "<span style=\"color: red\">Stopped</span>";
        }

        if (!Page.User.Identity.IsAuthenticated)
        {
            Anonymous.Visible = true;
            Authenticated.Visible = false;

            // Returning here leaves HostAdmin with whatever visibility the markup gives it for
            // anonymous users.
            return;
        }

        Anonymous.Visible = false;
        Authenticated.Visible = true;

        // The host-admin section is shown only to users in the role checked here, the same role
        // string the NNTP page checks.
        if (Page.User.IsInRole("Host\0Administrators"))
        {
            HostAdmin.Visible = true;
        }
        else
        {
            HostAdmin.Visible = false;
        }
    }
}
