/*
 * Lets a user add or edit a removal rule. On first load an "id" query value selects an existing
 * rule, and its wildmat and three removal options fill the form. Saving writes the form back
 * through RemovalService and returns to the rule list. Both handlers read "id" on their own, so
 * the query string must still carry it on postback for an edit to update instead of add.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Removal;

public partial class Delete_EditRule : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		// Controls are filled only on the first request so that postbacks keep the user's edits.
		if (!IsPostBack)
		{
			Title = "Add Rule";
			string strID = (string)Request["id"];
			RemovalService _admin = new RemovalService();
			RemovalRule _rule = new RemovalRule();

			if (!String.IsNullOrEmpty(strID))
			{
				try
				{
					Guid _removalRuleID = new Guid(strID);

					_rule = _admin.GetRuleDetails(_removalRuleID);

					Title = "Edit Rule";

					WildmatEditor.Wildmat = _rule.Wildmat;
					// Dropdown values must be RemovalOption names, because ToString here and
					// Enum.Parse on save convert between the two.
					CancelDropDownList.SelectedValue = _rule.Cancel.ToString();
					ReplacesDropDownList.SelectedValue = _rule.Replaces.ToString();
					SupersedesDropDownList.SelectedValue = _rule.Supersedes.ToString();
				}
				catch (FormatException)
				{
					// An id that is not a valid Guid sends the user back to the list; the true
					// argument ends the response, so nothing after it runs.
					Response.Redirect(ResolveClientUrl("~/Delete/RuleList.aspx"), true);
				}
			}
		}
	}

	protected void saveButton_Click(object sender, EventArgs e)
	{
		string strID = (string)Request["id"];
		RemovalService _admin = new RemovalService();
		RemovalRule _rule = new RemovalRule();

		if (!String.IsNullOrEmpty(strID))
		{
			try
			{
				Guid _removalRuleID = new Guid(strID);
	
				_rule = _admin.GetRuleDetails(_removalRuleID);
			}
			catch (FormatException)
			{
				Response.Redirect(ResolveClientUrl("~/Delete/RuleList.aspx"), true);
			}
		}
		else
		{
			// A rule without an id is new and starts enabled; an edited rule keeps its stored
			// Enabled value.
			_rule.Enabled = true;
		}

		_rule.Wildmat = WildmatEditor.Wildmat;
		_rule.Cancel = (RemovalOption)Enum.Parse(typeof(RemovalOption), CancelDropDownList.SelectedValue);
		_rule.Replaces = (RemovalOption)Enum.Parse(typeof(RemovalOption), ReplacesDropDownList.SelectedValue);
		_rule.Supersedes = (RemovalOption)Enum.Parse(typeof(RemovalOption), SupersedesDropDownList.SelectedValue);

		_rule.ID = _admin.UpdateRule(_rule);

		Response.Redirect(ResolveClientUrl("~/Delete/RuleList.aspx"), true);
	}
}
