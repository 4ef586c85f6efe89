/*
 * Edits one action of a filter kept in session state. The filter is stored under the FILTER key
 * and the action being edited under the ACTION key, and both must survive across postbacks. On
 * first load the page finds the action by the id query value, or creates a new one of the selected
 * type, then hosts a FilterItemEditor for it in the placeholder. The editor is a dynamic control,
 * so Page_Init adds it again on every postback before state is loaded. Saving writes the edited
 * action back into the filter's Actions array, by replacing or appending, and then returns to the
 * filter editor.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANNEVEL.BrariZo.Filtering;
using LANNEVEL.BrariZo.Web.UI;
using Infragistics.WebUI.UltraWebGrid;

public class Filtering_EditAction : System.Web.UI.Page
{
    /// <summary>
    /// Session key for the action being edited; every method here reads or writes this one slot.
    /// </summary>
    private const string ACTION = "{3A946BC6-6683-4701-950B-0BF3F3EFB4A6}";
    private const string FILTER = "{ABFF6567-7327-4376-8B95-0144512D1CE8}";

    /// <summary>
    /// Built by UpdatePropertiesDisplay on each request; saveButton_Click depends on Page_Init
    /// having created it during the same postback.
    /// </summary>
    private FilterItemEditor _oEditor;

    protected System.Web.UI.WebControls.DropDownList ActionTypeDropDownList;
    protected System.Web.UI.WebControls.ObjectDataSource ObjectDataSource;
    protected System.Web.UI.WebControls.PlaceHolder PlaceHolder;
    protected System.Web.UI.WebControls.Button saveButton;

    protected void Page_Init(object sender, EventArgs e)
    {
        // Adding the editor here, before view state and form values are loaded, lets the dynamic
        // control receive its posted values. On first load Page_Load builds it instead, so it is
        // added once per request.
        if (Page.IsPostBack)
        {
            UpdatePropertiesDisplay();
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            // Binding fills the list first, so the selected value used for a new action comes from
            // the bound items.
            ActionTypeDropDownList.DataBind();

            string strId = Request["id"];
            FilterItem oAction = null;
            if (!string.IsNullOrEmpty(strId))
            {
                try
                {
                    // A malformed id throws FormatException and falls through to the new-action
                    // path, as does an id that matches no action or a missing filter.
                    Guid oId = new Guid(strId);
                    
                    Filter oFilter = (Filter) Session[FILTER];
                    if (oFilter != null)
                    {
                        foreach (FilterItem oItem in oFilter.Actions)
                        {
                            if (oItem.ID == oId)
                            {
                                oAction = oItem;
                                break;
                            }
                        }
                    }
                }
                catch (FormatException)
                {
                    // Action ID is invalid.  Treat as new action.
                }
            }

            if (oAction == null)
            {
                ActionTypeDropDownList_SelectedIndexChanged(this, EventArgs.Empty);
            }
            else
            {
                Session[ACTION] = oAction;
                // The original ID is kept in view state so saving can find the slot to replace,
                // even when a type change creates a new action object with a different ID.
                ViewState["ActionID"] = oAction.ID;
                ActionTypeDropDownList.SelectedValue = oAction.Type;

                UpdatePropertiesDisplay();
            }
        }
    }

    protected void ActionTypeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
    {
        // FilterAction selection was changed.  Create the approtiate
        // action object.
        CreateNewAction();

        // On a postback Page_Init has already added an editor for the old action; clearing first
        // avoids two controls with the same ID.
        PlaceHolder.Controls.Clear();
        UpdatePropertiesDisplay();
    }

    private void CreateNewAction()
    {
        FilteringService oService = new FilteringService();

        // The service builds an action of the chosen type and replaces whatever was in the session
        // slot, so earlier unsaved edits are dropped.
        FilterItem oAction = oService.CreateAction(ActionTypeDropDownList.SelectedValue);
        Session[ACTION] = oAction;
    }

    private void UpdatePropertiesDisplay()
    {
        FilterItem oItem = (FilterItem) Session[ACTION];

        _oEditor = new FilterItemEditor();
        _oEditor.ID = "FilterEditor";

        PlaceHolder.Controls.Add(_oEditor);
        _oEditor.FilterItem = oItem;
    }

    protected void saveButton_Click(object sender, EventArgs e)
    {
        // ApplyChanges copies the editor's fields into its FilterItem before the description is
        // computed from them.
        _oEditor.ApplyChanges();

        FilteringService oService = new FilteringService();
        _oEditor.FilterItem.Description = oService.GetActionDescription(_oEditor.FilterItem);

        Filter oFilter = (Filter) Session[FILTER];

        // Determine whether we're updating or creating a new action.
        bool bNew = true;
        // An action opened for editing keeps its original ID even if its type was changed.
        Guid oTargetId = ViewState["ActionID"] != null ? (Guid) ViewState["ActionID"] : _oEditor.FilterItem.ID;
        // The loop doesn't stop at the first match, so every action with the target ID is
        // replaced.
        for (int i = 0; i < oFilter.Actions.Length; i++)
        {
            FilterItem oAction = oFilter.Actions[i];

            if (oAction.ID == oTargetId)
            {
                bNew = false;

                oFilter.Actions[i] = _oEditor.FilterItem;
            }
        }

        if (bNew)
        {
            // Create a new array with the action added to the end.
            FilterItem[] oActions = new FilterItem[oFilter.Actions.Length + 1];
            // Example: a filter with three actions gets a four-element array, with the old actions
            // at 0 to 2 and the new action at index 3.
            oFilter.Actions.CopyTo(oActions, 0);

            oActions[oActions.Length - 1] = _oEditor.FilterItem;
            oFilter.Actions = oActions;
        }

        // Passing true ends the response here, so nothing after the redirect runs.
        Response.Redirect(ResolveClientUrl("~/Filtering/EditFilter.aspx"), true);
    }
}
