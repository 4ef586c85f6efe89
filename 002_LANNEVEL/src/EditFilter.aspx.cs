/*
 * Lets the user create or edit one filter, keeping the working Filter object in session under the
 * FILTER key while the user moves between this page, EditRule and EditAction. On first load a
 * non-empty GUID id loads the filter from the service, no id reuses the session copy, and
 * otherwise a filter with default settings is built; its fields then fill the form. The two grids
 * bind to the session filter's Rules and Actions arrays, and their delete events shrink those
 * arrays in place. The add buttons and Save copy the form back into the session filter first; Save
 * then hands it to the service, and both Save and Cancel clear the session entry.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Infragistics.WebUI.UltraWebGrid;

/// <summary>
/// Allows the user to edit an individule filter.
/// </summary>
public partial class Filtering_EditFilter : System.Web.UI.Page
{
    /// <summary>
    /// Same key string EditRule uses for its working rule; this page never reads it.
    /// </summary>
    private const string RULE = "{B7752E6C-DDAE-437c-9BE7-8D9406AA6AF4}";
    /// <summary>
    /// Session key for the filter being edited; EditRule reads and writes the same key, so the two
    /// strings must stay identical.
    /// </summary>
    private const string FILTER = "{ABFF6567-7327-4376-8B95-0144512D1CE8}";

    /// <summary>
    /// Performs the actual page load
    /// </summary>
    /// <param name="sender">Sender of event</param>
    /// <param name="e">Event object</param>
    protected void Page_Load(
        object sender,
        EventArgs e
    )
    {
        // Only on the first request: on postbacks the controls keep their own values and the
        // session filter already exists, so reloading here would discard the user's edits.
        if (!Page.IsPostBack)
        {
            Title = "Add Filter";

            // Populate current details
            string strFilterID = Request["id"];

            FilteringService oService = new FilteringService();
            // With no id in the query, the session copy is kept, which is how a return from
            // EditRule after its save shows the added or changed rule.
            Filter oFilter = Session[FILTER] as Filter;

            if (!string.IsNullOrEmpty(strFilterID))
            {
                try
                {
                    // Throws FormatException for text that is not a GUID, handled below by
                    // returning to the filter list.
                    Guid guidFilterID = new Guid(strFilterID);

                    // This needs to be from the database
                    if (guidFilterID != Guid.Empty)
                    {
                        oFilter = oService.GetFilterDetails(guidFilterID);
                    }
                    else
                    {
                        // The empty GUID discards any session copy so a fresh default filter is
                        // built below.
                        oFilter = null;
                    }
                }
                catch (FormatException)
                {
                    // Passing true ends the response, so nothing after this runs for a malformed
                    // id.
                    Response.Redirect(ResolveClientUrl("~/Filtering/Default.aspx"), true);
                }
            }

            if (oFilter == null)
            {
                oFilter = new Filter();

                // These are the defaults
                oFilter.Enabled = true;
                oFilter.Reject = true;
                oFilter.Message = "This message is not allowed";
            }

            // Stored even when just loaded, so the grid events, the button handlers and the rule
            // and action pages all work on this one object.
            Session[FILTER] = oFilter;

            if (oFilter.ID != Guid.Empty)
            {
                Title = "Edit Filter";
            }

            // Populate labels
            NameTextBox.Text = oFilter.Name;
            RejectRadioButton.Checked = oFilter.Reject;
            // The two radio buttons mirror Reject: one is checked when rejecting, the other when
            // running actions.
            ActionsRadioButton.Checked = !oFilter.Reject;
            MessageTextBox.Text = oFilter.Message;
        }
    }

    /// <summary>
    /// Relies on Page_Load having stored the filter; the grid shows whatever Rules holds now,
    /// including rules EditRule has added.
    /// </summary>
    protected void RulesUltraWebGrid_InitializeDataSource(object sender, UltraGridEventArgs e)
    {
        Filter oFilter = (Filter)Session[FILTER];
        RulesUltraWebGrid.DataSource = oFilter.Rules;
    }

    protected void ActionsUltraWebGrid_InitializeDataSource(object sender, UltraGridEventArgs e)
    {
        Filter oFilter = (Filter)Session[FILTER];
        ActionsUltraWebGrid.DataSource = oFilter.Actions;
    }

    /// <summary>
    /// Copies the editable fields into the filter; Enabled is not on the form and keeps its value,
    /// and checking the actions radio makes Reject false.
    /// </summary>
    private void UpdateFilter(Filter filter)
    {
        filter.Name = NameTextBox.Text;
        filter.Reject = RejectRadioButton.Checked;
        filter.Message = MessageTextBox.Text;
    }

    protected void saveButton_Click(object sender, EventArgs e)
    {
        // Service object
        FilteringService oService = new FilteringService();

        Filter oFilter = (Filter)Session[FILTER];
        // Form edits reach the session object only here, just before saving.
        UpdateFilter(oFilter);

        oService.UpdateFilter(oFilter);

        // Remove session data as we've saved
        Session.Remove(FILTER);

        // Redirect back to the main filtering editor
        Response.Redirect(ResolveClientUrl("~/Filtering/Default.aspx"), true);
    }

    protected void cancelButton_Click(object sender, EventArgs e)
    {
        // Remove session data
        Session.Remove(FILTER);

        // Just redirect back to the filtering editor - no changes
        Response.Redirect(ResolveClientUrl("~/Filtering/Default.aspx"), true);
    }

    /// <summary>
    /// Runs per row as the rules grid binds; the Description text is HTML-encoded before being
    /// written back as markup, and each row after the first gets a bold 'and' prefix, so rules A,
    /// B, C read A, and B, and C.
    /// </summary>
    protected void RulesUltraWebGrid_InitializeRow(object sender, RowEventArgs e)
    {
        if (e.Data == null)
        {
            // Header row
            return;
        }

        // Set the action to edit the rule
        e.Row.Cells.FromKey("Details").TargetURL =
            "EditRule.aspx?id=" + ((FilterItem)e.Data).ID.ToString();
        // Together with the link set above, the Details cell becomes an 'Edit Rule' link whose id
        // EditRule matches against the session filter's Rules.
        e.Row.Cells.FromKey("Details").Text = "Edit Rule";

        // Index 0 is the first data row, which gets no prefix.
        if (e.Row.Index > 0)
        {
            e.Row.Cells.FromKey("Description").Text =
                "<b>and</b> " +
                Server.HtmlEncode(e.Row.Cells.FromKey("Description").Text);
        }
        else
        {
            e.Row.Cells.FromKey("Description").Text =
                Server.HtmlEncode(e.Row.Cells.FromKey("Description").Text);
        }
    }

    /// <summary>
    /// Rebuilds Rules without the row's rule: each rule's ID is compared with the row's ID cell and
    /// the others are copied in order into an array one shorter, so deleting the second of three
    /// leaves the first and third. The change lives only in session until Save.
    /// </summary>
    protected void RulesUltraWebGrid_DeleteRow(object sender, RowEventArgs e)
    {
        // Service object
        FilteringService oService = new FilteringService();

        // Get all the details of the selected rule
        Guid guidID = (Guid)e.Row.Cells.FromKey("ID").Value;

        // Filter
        Filter oFilter = (Filter)Session[FILTER];

        // Remove the selected rule
        FilterItem[] oRules = new FilterItem[oFilter.Rules.Length - 1];

        // pos counts the rules kept so far and is the next free slot in the new array.
        int pos = 0;
        for (int i = 0; i < oFilter.Rules.Length; i++)
        {
            if (oFilter.Rules[i].ID != guidID)
            {
                oRules[pos] = oFilter.Rules[i];
                pos++;
            }
        }
        oFilter.Rules = oRules;
    }

    /// <summary>
    /// The form values are copied into the session filter first because the redirect discards this
    /// page's unsaved control values; EditRule opened without an id starts a new rule.
    /// </summary>
    protected void AddRuleButton_Click(object sender, EventArgs e)
    {
        Filter oFilter = (Filter)Session[FILTER];
        UpdateFilter(oFilter);

        Response.Redirect("EditRule.aspx", true);
    }

    /// <summary>
    /// Same handling as the rules grid, linking each row to EditAction instead.
    /// </summary>
    protected void ActionsUltraWebGrid_InitializeRow(object sender, RowEventArgs e)
    {
        if (e.Data == null)
        {
            // Header row
            return;
        }

        // Set the link to edit the action
        e.Row.Cells.FromKey("Details").TargetURL =
            "EditAction.aspx?id=" + ((FilterItem)e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit Action";

        if (e.Row.Index > 0)
        {
            e.Row.Cells.FromKey("Description").Text =
                "<b>and</b> " +
                Server.HtmlEncode(e.Row.Cells.FromKey("Description").Text);
        }
        else
        {
            e.Row.Cells.FromKey("Description").Text =
                Server.HtmlEncode(e.Row.Cells.FromKey("Description").Text);
        }
    }

    /// <summary>
    /// Same shrinking copy as for rules, applied to the Actions array.
    /// </summary>
    protected void ActionsUltraWebGrid_DeleteRow(object sender, RowEventArgs e)
    {
        // Service object
        FilteringService oService = new FilteringService();

        // Get all the details of the selected action
        Guid guidID = (Guid)e.Row.Cells.FromKey("ID").Value;

        // Filter
        Filter oFilter = (Filter)Session[FILTER];

        // Remove the selected action
        FilterItem[] oRules = new FilterItem[oFilter.Actions.Length - 1];

        int pos = 0;
        for (int i = 0; i < oFilter.Actions.Length; i++)
        {
            if (oFilter.Actions[i].ID != guidID)
            {
                oRules[pos] = oFilter.Actions[i];
                pos++;
            }
        }
        oFilter.Actions = oRules;
    }

    /// <summary>
    /// As with rules, the form is copied to session before EditAction opens without an id.
    /// </summary>
    protected void AddActionButton_Click(object sender, EventArgs e)
    {
        Filter oFilter = (Filter)Session[FILTER];
        UpdateFilter(oFilter);

        Response.Redirect("EditAction.aspx", true);
    }
}
