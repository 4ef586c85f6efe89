/*
 * Lets an administrator add or edit one expiry rule. On first load, an id in the request selects
 * an existing rule whose newsgroups pattern and max age fill the form. Saving sends the form
 * values through ExpiryService.UpdateRule and returns to the expiry list.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Expiry_EditRule : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!Page.IsPostBack)
		{
			this.Title = "Add Rule";

			string ruleId = Request["id"];

			ExpiryService expiryService = new ExpiryService();

			ExpiryRule rule = new ExpiryRule();
			if (!string.IsNullOrEmpty(ruleId))
			{
				// A malformed id makes the Guid constructor throw FormatException, which redirects
				// to the expiry list; a well-formed id for a missing rule makes GetRuleDetails
				// throw ArgumentOutOfRangeException instead.
				try
				{
					// We're editing an existing rule
					Guid id = new Guid(ruleId);
					rule = expiryService.GetRuleDetails(id);

					this.Title = "Edit Rule";

					// Populate the edit boxes
					WildmatEditor.Wildmat = rule.Newsgroups;
					this.MaxAgeTextBox.Text = rule.MaxAge.ToString();
				}
				catch (FormatException){Response.Redirect(ResolveClientUrl("~/Expiry/Default.aspx"), true);}
			}
		}
	}

	protected void saveButton_Click(object sender, EventArgs e)
	{
		ExpiryService expiryService = new ExpiryService();

		// Get an existing rule or create a new one
		ExpiryRule rule = new ExpiryRule();

		string ruleId = Request["id"];
		if (!string.IsNullOrEmpty(ruleId))
		{
			// Without an id, ID stays Guid.Empty, which makes UpdateRule create and add a new rule
			// rather than look one up.
			rule.ID = new Guid(ruleId);
		}

		// Update the rule values
		rule.Newsgroups = WildmatEditor.Wildmat;
		// Non-numeric text makes Int32.Parse throw here, before UpdateRule runs, so nothing is
		// saved.
		rule.MaxAge = Int32.Parse(this.MaxAgeTextBox.Text);

		expiryService.UpdateRule(rule);

		Response.Redirect(this.ResolveClientUrl("~/Expiry/Default.aspx"), true);
	}
}
