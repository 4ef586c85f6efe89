using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

/// <summary>
/// Allows the user to edit individual rules on a filter.
/// </summary>
public partial class Filtering_EditRule : System.Web.UI.Page
{
    /// <summary>
    /// Session keys shared with EditFilter.aspx; both pages must use the same values or the rule
    /// and filter edited here will not be found.
    /// </summary>
    private const string RULE = "{B7752E6C-DDAE-437c-9BE7-8D9406AA6AF4}";
    private const string FILTER = "{ABFF6567-7327-4376-8B95-0144512D1CE8}";

    private FilterItemEditor _oEditor;

    /// <summary>
    /// Update properties panel if this IS a postback
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Init(object sender, EventArgs e)
    {
        // Dynamic controls must be recreated in Init on every postback so view state and posted
        // values can be restored into the editor before Load and the click handlers run.
        if (Page.IsPostBack)
        {
            UpdatePropertiesDisplay();
        }
    }

    /// <summary>
    /// Page Load Event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            // Bind the dropdown list
            RuleTypeDropDownList.DataBind();

            // Find the rule
            string strRuleID = Request["id"];
            FilterItem oItem = null;

            // A missing, non-GUID or unmatched id falls through to creating a new rule of the
            // currently selected type.
            if (!string.IsNullOrEmpty(strRuleID))
            {
                try
                {
                    Guid guidRuleID = new Guid(strRuleID);
                    Filter oFilter = (Filter)Session[FILTER];

                    if (oFilter != null)
                    {
                        foreach (FilterItem oTest in oFilter.Rules)
                        {
                            if (oTest.ID == guidRuleID)
                            {
                                oItem = oTest;
                                break;
                            }
                        }
                    }
                }
                catch (FormatException)
                {
                    // Ignore it - id is not a guid
                }
            }

            if (oItem == null)
            {
                // This item displayed for the first time
                RuleTypeDropDownList_SelectedIndexChanged(
                    this,
                    EventArgs.Empty
                );
            }
            else
            {
                // Edit the selected item
                Session[RULE] = oItem;
                ViewState["RuleID"] = oItem.ID;
                // Selecting the type before building the editor keeps the dropdown in step with
                // the edited rule; setting SelectedValue does not raise SelectedIndexChanged, so
                // the rule is not replaced.
                RuleTypeDropDownList.SelectedValue = oItem.Type;

                // Update UI
                UpdatePropertiesDisplay();
            }
        }
    }

    protected void RuleTypeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Changing the type discards the rule being edited and starts a fresh one from the
        // service.
        CreateNewRule();

        // The editor added during Init still holds controls for the old type; clearing it avoids a
        // second editor with the same ID.
        PlaceHolder.Controls.Clear();

        // Update UI
        UpdatePropertiesDisplay();
    }

    private void CreateNewRule()
    {
        // Create the new rule
        FilteringService oService = new FilteringService();
        FilterItem oItem = oService.CreateRule(RuleTypeDropDownList.SelectedValue);

        // Store it in our session
        Session[RULE] = oItem;
    }

    private void UpdatePropertiesDisplay()
    {
        FilterItem oItem = (FilterItem)Session[RULE];

        // Create the editor
        _oEditor = new FilterItemEditor();
        _oEditor.ID = "FilterEditor";
        PlaceHolder.Controls.Add(_oEditor);

        // Update UI
        _oEditor.FilterItem = oItem;
    }

    protected void saveButton_Click(object sender, EventArgs e)
    {
        // Copies the posted control values into the rule's option values before its description is
        // recomputed from them.
        _oEditor.ApplyChanges();

        // Set description
        FilteringService oService = new FilteringService();
        _oEditor.FilterItem.Description = oService.GetRuleDescription(_oEditor.FilterItem);

        // Copy it back to the filter
        Filter oParent = (Filter)Session[FILTER];

        // Stays true only when no existing rule has this ID, meaning the rule was created on this
        // page and must be appended.
        bool bDone = true;
        // A rule opened for editing keeps its original ID even if its type was changed.
        Guid oTargetId = ViewState["RuleID"] != null ? (Guid) ViewState["RuleID"] : _oEditor.FilterItem.ID;
        for (int i = 0; i < oParent.Rules.Length; i++)
        {
            FilterItem oItem = oParent.Rules[i];
            if (oItem.ID == oTargetId)
            {
                bDone = false;
                oParent.Rules[i] = _oEditor.FilterItem;
            }
        }

        if (bDone)
        {
            // This rule is new
            FilterItem[] oRules = new FilterItem[oParent.Rules.Length + 1];
            // Arrays are fixed length, so adding one rule copies all existing rules into an array
            // one larger, e.g. 3 rules become 4 with the new one last.
            oParent.Rules.CopyTo(oRules, 0);
            oRules[oRules.Length - 1] = _oEditor.FilterItem;
            oParent.Rules = oRules;
        }

        Response.Redirect(ResolveClientUrl("~/Filtering/EditFilter.aspx"), true);
    }
}
