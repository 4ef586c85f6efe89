/*
 * Page for creating or editing one rule of the filter held in session, using a FilterItemEditor
 * added at run time. The rule being edited lives in session under the RULE key and the parent
 * filter under FILTER. UpdatePropertiesDisplay rebuilds the editor from the session rule; on
 * postbacks it runs in Page_Init, so the editor exists before posted values are loaded. Saving
 * writes the edited rule back into the filter's Rules array and returns to the filter editor.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public partial class Filtering_EditRule : System.Web.UI.Page
{
	private const string RULE = "{B7752E6C-DDAE-437c-9BE7-8D9406AA6AF4}";
	private const string FILTER = "{ABFF6567-7327-4376-8B95-0144512D1CE8}";

	private FilterItemEditor _oEditor;

	protected void Page_Init(object sender, EventArgs e)
	{


		// Re-creating the dynamic editor during Init lets ASP.NET restore its posted values, and
		// it gives saveButton_Click an _oEditor to use.
		if (this.Page.IsPostBack)
		{
			UpdatePropertiesDisplay();
		}
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		if (!this.Page.IsPostBack)
		{
			this.RuleTypeDropDownList.DataBind();

			string id = Request["id"];
			FilterItem rule = null;
			if(!String.IsNullOrEmpty(id))
			{
				try
				{
					// A malformed id makes the Guid constructor throw FormatException, which is
					// handled like an unknown id: a new rule of the selected type is created.
					Guid guid = new Guid(id);
					Filter filter = (Filter)Session[FILTER];
					if(filter != null)
					{
						foreach(FilterItem item in filter.Rules)
						{
							if(item.ID == guid)
							{
								rule = item;
								break;
							}
						}
					}
				}
				catch(FormatException)
				{
				}
			}

			if(rule == null)
			{
				RuleTypeDropDownList_SelectedIndexChanged(this, EventArgs.Empty);
				return;
			}
			
			Session[RULE] = rule;
			// RuleID is stored only for an existing rule. When it is absent, saveButton_Click
			// falls back to the editor item's own ID.
			ViewState["RuleID"] = rule.ID;

			this.RuleTypeDropDownList.SelectedValue = rule.Type;
			
			UpdatePropertiesDisplay();
		}
	}

	protected void RuleTypeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
	{
		CreateNewRule();
		// The editor added in Init for the old type is removed before one is built for the new
		// rule.
		this.PlaceHolder.Controls.Clear();
		UpdatePropertiesDisplay();
	}

	private void CreateNewRule()
	{
		FilteringService service = new FilteringService();
		FilterItem rule = service.CreateRule(this.RuleTypeDropDownList.SelectedValue);
		Session[RULE] = rule;
	}

	private void UpdatePropertiesDisplay()
	{
		FilterItem rule = (FilterItem)Session[RULE];

		_oEditor = new FilterItemEditor();
		_oEditor.ID = "FilterEditor";
		this.PlaceHolder.Controls.Add(_oEditor);
		_oEditor.FilterItem = rule;
	}

	protected void saveButton_Click(object sender, EventArgs e)
	{
		_oEditor.ApplyChanges();

		FilteringService service = new FilteringService();
		_oEditor.FilterItem.Description = service.GetRuleDescription(_oEditor.FilterItem);

		Filter filter = (Filter)Session[FILTER];
		bool found = true;
		// A rule opened for editing keeps its original ID even if its type was changed.
		Guid targetId = ViewState["RuleID"] != null ? (Guid)ViewState["RuleID"] : _oEditor.FilterItem.ID;
		// Every rule with the target ID is replaced. If none matches, the array grows by one and
		// the rule is appended at the end.
		for(int i = 0 ; i < filter.Rules.Length; i++)
		{
			FilterItem item = filter.Rules[i];
			if(item.ID == targetId)
			{
				found = false;
				filter.Rules[i] = _oEditor.FilterItem;
			}
		}

		if(found)
		{
			FilterItem[] newRules = new FilterItem[filter.Rules.Length + 1];
			filter.Rules.CopyTo(newRules, 0);
			newRules[newRules.Length - 1] = _oEditor.FilterItem;
			filter.Rules = newRules;
		}

		Response.Redirect(this.ResolveClientUrl("~/Filtering/EditFilter.aspx"), true);
	}
}
