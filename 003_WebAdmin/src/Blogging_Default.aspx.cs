/*
 * Edits blog settings: the first load fills the title-type list and reads the maximum message
 * count, MIME-type flag and title type from the blogging service, and save writes all three back
 * and returns to the home page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LANNEVEL.BrariZo.Blogging;

public partial class Blogging_Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
			TitleTypeDropDownList.DataSource = Enum.GetValues(typeof(BlogTitleType));
			TitleTypeDropDownList.DataBind();

			BloggingService oBlogging = new BloggingService();
			NumMessagesTextBox.Text = oBlogging.GetMaxMessages().ToString();
			// The radio buttons are set as a pair; save reads only ApplicationFormatRadioButton,
			// so checked means use the correct MIME type.
			if (oBlogging.GetUseCorrectMimeType())
			{
				TextFormatRadioButton.Checked = false;
				ApplicationFormatRadioButton.Checked = true;

			}
			else
			{
				TextFormatRadioButton.Checked = true;
				ApplicationFormatRadioButton.Checked = false;
			}
			TitleTypeDropDownList.SelectedValue = oBlogging.GetTitleType().ToString();
		}
    }
	protected void SaveButton_Click(object sender, EventArgs e)
	{
		BloggingService oBlogging = new BloggingService();
		// Int32.Parse throws on a blank or non-numeric count before any update call, so no setting
		// is saved in that case.
		oBlogging.UpdateMaxMessages(Int32.Parse(NumMessagesTextBox.Text));
		oBlogging.UpdateUseCorrectMimeType(ApplicationFormatRadioButton.Checked);
		oBlogging.UpdateTitleType((BlogTitleType)Enum.Parse(typeof(BlogTitleType), TitleTypeDropDownList.SelectedValue));
		Response.Redirect(ResolveClientUrl("~/Default.aspx"), true);
	}
}
