/*
 * Manages message expiry: the automatic flag, the period, and a grid of expiry rules. Page_Load
 * fills the two settings on the first load only. The grid handlers save or delete one rule per
 * edit, looked up by its ID column. The two buttons either save the settings or run expiry at once
 * through ExpiryService.
 */
#region Using directives

using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Database;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Web.UI;

#endregion

public partial class Expiry_Default : System.Web.UI.Page
{
    #region Event handlers

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack) {
            ExpiryService expiryService = new ExpiryService();

            // Loaded only on the first request, so postbacks keep the values being edited.
            AutoExpireCheckBox.Checked = expiryService.GetAutomatic();
            ExpiryIntervalTextBox.Text = expiryService.GetPeriod().ToString();
        }
    }

    #endregion

    #region UltraWebGrid event handlers

    protected void UltraWebGrid1_InitializeRow(object sender, RowEventArgs e)
    {
        if (e.Data == null) {
            return;
        }

        // Rows bound to a data item get a link that edits that rule by ID; rows without one are
        // left as they are.
        e.Row.Cells.FromKey("Details").TargetURL = "EditRule.aspx?id=" + ((ExpiryRule)e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit Rule";
    }

    protected void UltraWebGrid1_UpdateCell(object sender, CellEventArgs e)
    {
        ExpiryService expiryService = new ExpiryService();

        Guid id = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;
        ExpiryRule rule = expiryService.GetRuleDetails(id);
        // The stored rule is loaded fresh and the grid's edited cell is applied to it through
        // ObjectBinder before saving, so a single cell edit saves the whole rule.
        ObjectBinder.ApplyUpdatedCell(rule, e);
        expiryService.UpdateRule(rule);
    }

    protected void UltraWebGrid1_DeleteRow(object sender, RowEventArgs e)
    {
        ExpiryService expiryService = new ExpiryService();

        Guid id = (Guid)e.Row.Cells.FromKey("ID").Value;
        expiryService.DeleteRule(id);
    }

    #endregion

    #region Controls event handlers

    protected void saveButton_Click(object sender, EventArgs e)
    {
        ExpiryService expiryService = new ExpiryService();

        expiryService.UpdateAutomatic(AutoExpireCheckBox.Checked);
        // int.Parse throws on text that isn't a whole number: '7' saves 7, but '7 days' raises
        // FormatException.
        expiryService.UpdatePeriod(int.Parse(ExpiryIntervalTextBox.Text));

        Response.Redirect(ResolveClientUrl("~/Default.aspx"), true);
    }

    protected void Button1_Click(object sender, EventArgs e)
    {
        ExpiryService expiryService = new ExpiryService();

        // Runs expiry at once and stays on the page, unlike save, which redirects home.
        expiryService.ExpireNow();
    }

    #endregion
}
