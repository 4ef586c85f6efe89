/*
 * Edits a filter that stays in session while the user moves between this page and the rule and
 * action pages it links to. On first load, an id in the query string loads that filter from
 * FilteringService, an id of Guid.Empty starts over, and no id reuses the filter in session.
 * Returning from a rule or action page therefore keeps unsaved work, and a missing filter becomes
 * a new enabled, rejecting one. The two grids bind to the session filter's Rules and Actions, and
 * deleting a row rebuilds the array without it. Save copies the form onto the filter, stores it
 * and clears the session; cancel only clears it.
 */
using System;
using System.Collections.Generic;
using LANNEVEL.BrariZo.Storage;
using System.Web.UI;

public partial class Filtering_EditFilter : System.Web.UI.Page
{
    private const string RULE = "{B7752E6C-DDAE-437c-9BE7-8D9406AA6AF4}";
    /// <summary>
    /// FILTER has the same value as in Filtering_EditAction, so both pages read and write one
    /// Filter object.
    /// </summary>
    private const string FILTER = "{ABFF6567-7327-4376-8B95-0144512D1CE8}";

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            Title = "Add Filter";

            string id = Request["id"];
            FilteringService service = new FilteringService();
            Filter filter = Session[FILTER] as Filter;
            if (!String.IsNullOrEmpty(id))
            {
                try
                {
                    Guid oid = new Guid(id);
                    // An id equal to Guid.Empty drops the filter from session, and a new one is
                    // made below.
                    if (oid != Guid.Empty)
                        filter = service.GetFilterDetails(oid);
                    else
                        filter = null;
                }
                catch (FormatException)
                {
                    // invalid filter ID, redirect to filter list
                    Response.Redirect(this.ResolveClientUrl("~/Filtering/Default.aspx"), true);
                }
            }

            // A new filter starts enabled and rejecting, with a fixed rejection message.
            if (filter == null)
            {
                filter = new Filter();
                filter.Enabled = true;
                filter.Reject = true;
                filter.Message = "This message is not allowed";
            }

            // store the filter in the session
            Session[FILTER] = filter;

            // The title changes to "Edit Filter" only when the filter has a non-empty ID.
            if (filter.ID != Guid.Empty)
                Title = "Edit Filter";

            NameTextBox.Text = filter.Name;            
            RejectRadioButton.Checked = filter.Reject;
            ActionsRadioButton.Checked = !filter.Reject;
            MessageTextBox.Text = filter.Message;
        }
    }

    protected void RulesUltraWebGrid_InitializeDataSource(object sender, Infragistics.WebUI.UltraWebGrid.UltraGridEventArgs e)
    {
        // Each grid reads the filter from session when it asks for data, so changes made on the
        // rule and action pages appear here.
        Filter filter = (Filter)Session[FILTER];
        RulesUltraWebGrid.DataSource = filter.Rules;
    }

    protected void ActionsUltraWebGrid_InitializeDataSource(object sender, Infragistics.WebUI.UltraWebGrid.UltraGridEventArgs e)
    {
        Filter filter = (Filter)Session[FILTER];
        ActionsUltraWebGrid.DataSource = filter.Actions;
    }

    /// <summary>
    /// Copies only the name, reject flag and message; Enabled is not on this form and keeps its
    /// value.
    /// </summary>
    private void UpdateFilter(Filter filter)
    {
        filter.Name = NameTextBox.Text;
        filter.Reject = RejectRadioButton.Checked;
        filter.Message = MessageTextBox.Text;
    }

    protected void saveButton_Click(object sender, EventArgs e)
    {
        FilteringService svc = new FilteringService();
        Filter filter = (Filter)Session[FILTER];
        UpdateFilter(filter);

        svc.UpdateFilter(filter);
        // After a save the session filter is removed, so a later visit without an id starts a new
        // filter instead of reusing this one.
        Session.Remove(FILTER);
        Response.Redirect(this.ResolveClientUrl("~/Filtering/Default.aspx"), true);
    }
    protected void cancelButton_Click(object sender, EventArgs e)
    {
        Session.Remove(FILTER);
        Response.Redirect(this.ResolveClientUrl("~/Filtering/Default.aspx"), true);
    }

    protected void RulesUltraWebGrid_InitializeRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
    {
        if (e.Data == null)
            return;

        // Each rule row links to EditRule.aspx with that rule's ID.
        e.Row.Cells.FromKey("Details").TargetURL = "EditRule.aspx?id=" + ((FilterItem)e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit Rule";
        
        // Every row after the first is prefixed with "and", since all rules or actions apply
        // together; the existing text of every row is HTML-encoded.
        if (e.Row.Index > 0)
            e.Row.Cells.FromKey("Description").Text = "<b>and</b> " + System.Web.HttpUtility.HtmlEncode(e.Row.Cells.FromKey("Description").Text);
        else
            e.Row.Cells.FromKey("Description").Text = System.Web.HttpUtility.HtmlEncode(e.Row.Cells.FromKey("Description").Text);
    }

    protected void RulesUltraWebGrid_DeleteRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
    {
        FilteringService service = new FilteringService();
        Guid id = (Guid)e.Row.Cells.FromKey("ID").Value;

        Filter filter = (Filter) Session[FILTER];
        // The new array is one shorter, so exactly one rule is expected to have the deleted ID; 3
        // rules with one match become 2.
        FilterItem[] nrules = new FilterItem[filter.Rules.Length - 1];
        int j = 0;
        for (int i = 0; i < filter.Rules.Length; i++)
        {
            if (filter.Rules[i].ID != id)
            {
                nrules[j] = filter.Rules[i];
                j++;
            }
        }

        filter.Rules = nrules;
    }
    protected void AddRuleButton_Click(object sender, EventArgs e)
    {
        Filter filter = (Filter)Session[FILTER];
        // Typed values are copied onto the session filter before leaving, so they are still there
        // on return from the rule page.
        UpdateFilter(filter);

        // redirect
        Response.Redirect("EditRule.aspx", true);
    }

    protected void ActionsUltraWebGrid_InitializeRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
    {
        if (e.Data == null)
            return;

        // Each action row links to EditAction.aspx with that action's ID, which
        // Filtering_EditAction looks up in the session filter.
        e.Row.Cells.FromKey("Details").TargetURL = "EditAction.aspx?id=" + ((FilterItem)e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit Action";
        
        if (e.Row.Index > 0)
            e.Row.Cells.FromKey("Description").Text = "<b>and</b> " + System.Web.HttpUtility.HtmlEncode(e.Row.Cells.FromKey("Description").Text);
        else
            e.Row.Cells.FromKey("Description").Text = System.Web.HttpUtility.HtmlEncode(e.Row.Cells.FromKey("Description").Text);
    }

    protected void ActionsUltraWebGrid_DeleteRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
    {
        FilteringService service = new FilteringService();
        Guid id = (Guid)e.Row.Cells.FromKey("ID").Value;

        Filter filter = (Filter)Session[FILTER];
        // As with rules, exactly one action is expected to have the deleted ID.
        FilterItem[] nactions = new FilterItem[filter.Actions.Length - 1];
        int j = 0;
        for (int i = 0; i < filter.Actions.Length; i++)
        {
            if (filter.Actions[i].ID != id)
            {
                nactions[j] = filter.Actions[i];
                j++;
            }
        }

        filter.Actions = nactions;
    }
    protected void AddActionButton_Click(object sender, EventArgs e)
    {
        Filter filter = (Filter)Session[FILTER];
        // Typed values are kept on the session filter while the action page is open.
        UpdateFilter(filter);

        // redirect
        Response.Redirect("EditAction.aspx", true);
    }
}
