/*
 * Page for editing general article settings through GeneralService: maximum article size, Path,
 * the posting-host flag, weak-header newsgroups and the PGP path. The size is stored as a plain
 * number and shown as a count of a dropdown unit that divides it exactly.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class General_Headers : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!this.Page.IsPostBack)
		{
			GeneralService service = new GeneralService();

			int size = (int)service.GetMaxArticleSize();
			// Items are scanned from the last one down, and the first factor that divides the size
			// exactly wins. For example, with items 1, 1024 and 1048576 in that order, a size of
			// 3072 shows as 3 in the 1024 unit. A size of 0, or one that no factor divides, leaves
			// the text box empty.
			for (int i = this.MaxArticleSizeUnitDropDownList.Items.Count - 1; i >= 0; i--)
			{
				int factor = int.Parse(this.MaxArticleSizeUnitDropDownList.Items[i].Value);
				if (size / factor >= 1 && size % factor == 0)
				{
					this.MaxArticleSizeTextBox.Text = (size / factor).ToString();
					this.MaxArticleSizeUnitDropDownList.SelectedIndex = i;
					break;
				}
			}

			this.PathTextBox.Text = service.GetPath();
			this.NNTPPostingHostCheckBox.Checked = service.GetAddPostingHost();
			this.WeakHeaderWildmatEditor.Wildmat = service.GetWeakHeaderNewsgroups();
			this.PGPDirectoryBrowser.Path = service.GetPGP();
		}
	}

	protected void SaveButton_Click(object sender, EventArgs e)
	{
		GeneralService service = new GeneralService();

		// The stored size is the entered count times the unit factor, e.g. 3 with factor 1024
		// gives 3072. Non-numeric text makes int.Parse throw.
		int factor = int.Parse(this.MaxArticleSizeUnitDropDownList.SelectedValue);
		int size = int.Parse(this.MaxArticleSizeTextBox.Text);
		service.UpdateMaxArticleSize(size * factor);

		service.UpdatePath(this.PathTextBox.Text);
		service.UpdateAddPostingHost(this.NNTPPostingHostCheckBox.Checked);
		service.UpdateWeakHeaderNewsgroups(this.WeakHeaderWildmatEditor.Wildmat);
		service.UpdatePGP(this.PGPDirectoryBrowser.Path);

		Response.Redirect(this.ResolveClientUrl("~/General/Default.aspx"), true);
	}
}
