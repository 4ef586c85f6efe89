/*
 * Shows the current site-map node's children as links, along with the setting that requires
 * Windows authentication, read from WebInterfaceService on first load. Saving writes the checkbox
 * value back and keeps the user on the page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANNEVEL.BrariZo.Web;

public class Web_Default : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.DataList LinkRepeater;
    protected System.Web.UI.WebControls.CheckBox RequireWindowsAuthCheckBox;
    protected System.Web.UI.WebControls.Button saveButton;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            // With no current site-map node, the list is bound to null.
            LinkRepeater.DataSource = SiteMap.CurrentNode?.ChildNodes;
            LinkRepeater.DataBind();
            
            WebInterfaceService oService = new WebInterfaceService();
            
            RequireWindowsAuthCheckBox.Checked = oService.GetRequireWindowsAuth();
        }
    }

    protected void saveButton_Click(object sender, EventArgs e)
    {
        WebInterfaceService oService = new WebInterfaceService();
        
        oService.UpdateRequireWindowsAuth(RequireWindowsAuthCheckBox.Checked);
    }
}
