public partial class Filtering_Default
{

    /// <summary>
    /// AddNewHyperLink control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::System.Web.UI.WebControls.HyperLink AddNewHyperLink;

    /// <summary>
    /// UltraWebGrid control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid;

    /// <summary>
    /// ObjectDataSource control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    ///</remarks>
    protected global::LANNEVEL.BrariZo.Web.UI.ObjectDataSource ObjectDataSource;
}
