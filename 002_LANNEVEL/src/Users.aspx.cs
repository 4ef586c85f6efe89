/*
 * On first load, binds the site map's child links for the current page and shows two
 * authentication flags from UsersService. Saving writes both flags back and stays on the page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using LANNEVEL.BrariZo.Web.UI;

public class Users_Default : System.Web.UI.Page
{
	protected DataList LinkRepeater;
	protected CheckBox AllowPlaintextCheckBox;
	protected CheckBox AllowNtlmCheckBox;
	protected Button saveButton;

	protected void Page_Load(object sender, EventArgs e)
	{
		if (!Page.IsPostBack)
		{
			// With no current site map node, the data source is null and the list binds nothing.
			LinkRepeater.DataSource = System.Web.SiteMap.CurrentNode?.ChildNodes;
			LinkRepeater.DataBind();

			UsersService s = new UsersService();

			AllowPlaintextCheckBox.Checked = s.GetAllowPlaintextAuth();
			AllowNtlmCheckBox.Checked = s.GetAllowNTLMAuth();
		}
	}

	protected void saveButton_Click(object sender, EventArgs e)
	{
		UsersService s = new UsersService();
		s.SetAllowPlaintextAuth(AllowPlaintextCheckBox.Checked);
		s.SetAllowNTLMAuth(AllowNtlmCheckBox.Checked);
	}
}
