public partial class Moderation_Queue
{
    protected global::System.Web.UI.WebControls.DropDownList NewsgroupsDropDownList;
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid QueueWebGrid;
}
