/*
 * Creates or edits a default encoding for a set of newsgroups. Without an id the page is in new
 * mode; with one it loads the record by Guid and fills the wildmat and encoding fields. Save
 * builds a fresh DefaultEncoding, sets its ID only when an id is present, and passes it to the
 * service.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace WebAdmin.General
{
	public partial class EditEncoding : System.Web.UI.Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				if (Request["id"] == null)
				{
					Title = "New Default Encoding";

					// Returning early leaves both fields empty for a new entry.
					return;
				}

				try
				{
					Title = "Edit Default Encoding";

					Guid oGuid = new Guid(Request["id"]);
					GeneralService oService = new GeneralService();

					DefaultEncoding oEncoding = oService.GetEncoding(oGuid);

					WildmatEditor.Wildmat = oEncoding.Newsgroups;
					EncodingTextBox.Text = oEncoding.Encoding;
				}
				catch (FormatException)
				{
					// A malformed id sends the browser back to the encoding list, and passing true
					// ends the response.
					Response.Redirect(ResolveClientUrl("~/General/Encoding.aspx"), true);
				}
			}
		}
		protected void SaveButton_Click(object sender, EventArgs e)
		{
			GeneralService oService = new GeneralService();
			DefaultEncoding oEncoding = new DefaultEncoding();

			if (Request["id"] != null)
			{
				oEncoding.ID = new Guid(Request["id"]);
			}

			oEncoding.Newsgroups = WildmatEditor.Wildmat;
			oEncoding.Encoding = EncodingTextBox.Text;

			oService.UpdateEncoding(oEncoding);

			Response.Redirect(ResolveClientUrl("~/General/Encoding.aspx"), true);
		}
	}
}
