/*
 * Lists moderation rules in a grid with a link on each row to its editor. Inline cell edits reload
 * the rule, apply the one changed cell and save it. Deleted rows are removed through
 * ModerationService by their ID cell.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANNEVEL.BrariZo.Moderation;
using Infragistics.WebUI.UltraWebGrid;

public class Moderation_RuleList : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.HyperLink HyperLink1;
    protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid1;
    protected System.Web.UI.WebControls.ObjectDataSource ObjectDataSource1;

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    protected void UltraWebGrid1_InitializeRow(object sender, RowEventArgs e)
    {
        // Rows without a bound Rule get no link.
        if (e.Data == null)
        {
            return;
        }

        e.Row.Cells.FromKey("Details").TargetURL =
            "EditRule.aspx?id=" + ((Rule)e.Data).ID.ToString();
        e.Row.Cells.FromKey("Details").Text = "Edit Rule";
    }

    protected void UltraWebGrid1_UpdateCell(object sender, CellEventArgs e)
    {
        ModerationService oService = new ModerationService();

        Guid oRuleID = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;
        // The ID cell must hold a Guid; the rule is fetched fresh, so only the edited property
        // changes.
        Rule oDetails = oService.GetRuleDetails(oRuleID);

        ObjectBinder.ApplyUpdatedCell(oDetails, e);

        oService.UpdateRule(oDetails);
    }

    protected void UltraWebGrid1_DeleteRow(object sender, RowEventArgs e)
    {
        ModerationService oService = new ModerationService();

        Guid oRuleID = (Guid)e.Row.Cells.FromKey("ID").Value;

        oService.DeleteRule(oRuleID);
    }
}
