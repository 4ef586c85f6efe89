/*
 * Edits one action of the filter being edited, a Filter kept in session under FILTER. The action
 * itself is kept in session under ACTION. Page_Load finds it among the filter's Actions by the id
 * in the query string, or otherwise asks FilteringService for a new action of the selected type.
 * UpdatePropertiesDisplay adds a FilterItemEditor for the action to the placeholder, and Page_Init
 * repeats this on postbacks so the dynamic control exists again before its posted values are
 * loaded. saveButton_Click applies the editor's changes, replaces the matching action in the
 * filter or appends it, and returns to the filter page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LANNEVEL.BrariZo.Storage;

public partial class Filtering_EditAction : System.Web.UI.Page
{
    /// <summary>
    /// Session keys. FILTER has the same value as in Filtering_EditFilter, so both pages work on
    /// one Filter object.
    /// </summary>
    private const string ACTION = "{3A946BC6-6683-4701-950B-0BF3F3EFB4A6}";
    private const string FILTER = "{ABFF6567-7327-4376-8B95-0144512D1CE8}";

    /// <summary>
    /// Set by UpdatePropertiesDisplay on each request; saveButton_Click depends on it.
    /// </summary>
    private FilterItemEditor _oEditor;

    protected void Page_Init(object sender, EventArgs e)
    {
        if (this.Page.IsPostBack)
            UpdatePropertiesDisplay();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            ActionTypeDropDownList.DataBind();

            string id = Request["id"];
            FilterItem action = null;

            if (!String.IsNullOrEmpty(id))
            {
                try
                {
                    Guid oid = new Guid(id);
                    // If the filter is missing from session, or no action has this id, action
                    // stays null and a new action is created below.
                    Filter filter = (Filter)Session[FILTER];
                    if (filter != null)
                    {
                        foreach (FilterItem item in filter.Actions)
                        {
                            if (item.ID == oid)
                            {
                                action = item;
                                break;
                            }
                        }
                    }
                }
                catch (FormatException)
                {
                }
            }

            if (action == null)
            {
                // Starts a new action of the type currently selected in the dropdown.
                this.ActionTypeDropDownList_SelectedIndexChanged(this, EventArgs.Empty);
                return;
            }

            Session[ACTION] = action;
            // ViewState keeps the edited action's ID across postbacks. A type change then replaces
            // the session action with a new item, and the save still overwrites the original
            // entry.
            ViewState["ActionID"] = action.ID;
            ActionTypeDropDownList.SelectedValue = action.Type;

            UpdatePropertiesDisplay();
        }
    }

    protected void ActionTypeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.CreateNewAction();
        // The editor added during Page_Init is removed first, so the placeholder never holds two
        // controls with the ID "FilterEditor".
        PlaceHolder.Controls.Clear();
        this.UpdatePropertiesDisplay();
    }

    private void CreateNewAction()
    {
        FilteringService service = new FilteringService();
        FilterItem item = service.CreateAction(ActionTypeDropDownList.SelectedValue);
        Session[ACTION] = item;
    }

    private void UpdatePropertiesDisplay()
    {
        FilterItem item = (FilterItem)Session[ACTION];

        _oEditor = new FilterItemEditor();
        _oEditor.ID = "FilterEditor";
        PlaceHolder.Controls.Add(_oEditor);

        _oEditor.FilterItem = item;
    }

    protected void saveButton_Click(object sender, EventArgs e)
    {
        _oEditor.ApplyChanges();
        FilteringService service = new FilteringService();
        // The description shown in the filter's actions grid is rebuilt from the edited values.
        _oEditor.FilterItem.Description = service.GetActionDescription(_oEditor.FilterItem);

        Filter filter = (Filter)Session[FILTER];
        bool added = true;
        // An action opened for editing keeps its original ID even if its type was changed.
        Guid targetId = ViewState["ActionID"] != null ? (Guid)ViewState["ActionID"] : _oEditor.FilterItem.ID;
        // Every action whose ID equals targetId is replaced. If none matches, the array is copied
        // into one a slot longer with the new action last, so 2 actions become 3.
        for (int i = 0; i < filter.Actions.Length; i++)
        {
            FilterItem item = filter.Actions[i];
            if (item.ID == targetId)
            {
                added = false;
                filter.Actions[i] = _oEditor.FilterItem;
            }
        }

        if (added)
        {
            FilterItem[] nactions = new FilterItem[filter.Actions.Length+1];
            filter.Actions.CopyTo(nactions, 0);
            nactions[nactions.Length-1] = _oEditor.FilterItem;
            filter.Actions = nactions;
        }

        Response.Redirect(this.ResolveClientUrl("~/Filtering/EditFilter.aspx"), true);
    }
}
