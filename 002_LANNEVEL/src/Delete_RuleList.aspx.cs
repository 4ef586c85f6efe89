/*
 * Shows removal rules in a grid where each bound row links to the rule's edit page, and sends
 * in-grid cell edits and row deletions to a new RemovalService, keyed by the Guid in the row's ID
 * cell.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Web.UI;
using LANNEVEL.BrariZo.Removal;

public partial class Delete_RuleList : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
    protected void UltraWebGrid_InitializeRow(object sender, RowEventArgs e)
    {
        // Rows with no bound rule object get no edit link.
        if (e.Data == null) return;

        e.Row.Cells.FromKey("Details").TargetURL = "EditRule.aspx?id=" + ((RemovalRule)e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit Rule";
    }

    protected void UltraWebGrid_UpdateCell(object sender, CellEventArgs e)
    {
        RemovalService service = new RemovalService();
        // The ID cell must hold a Guid or the cast throws. The rule is reloaded so ObjectBinder
        // changes only the edited cell before UpdateRule saves the whole rule.
        Guid id = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;

        RemovalRule rule = service.GetRuleDetails(id);

        // stick the updated values in
        ObjectBinder.ApplyUpdatedCell(rule, e);

        service.UpdateRule(rule);
    }

    protected void UltraWebGrid_DeleteRow(object sender, RowEventArgs e)
    {
        RemovalService service = new RemovalService();
        Guid id = (Guid)e.Row.Cells.FromKey("ID").Value;

        service.DeleteRule(id);
    }
}
