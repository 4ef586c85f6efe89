/*
 * Edits the TradIndex storage root directory and lists its storage locations in a grid. The
 * directory is read from TradIndexService on the first load and written back on save. Grid rows
 * are identified by their Wildmat value, both for deletion and for the edit link.
 */
#region Using directives

using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Database;

#endregion

public partial class Storage_TradIndex : System.Web.UI.Page
{
    #region Event handlers

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Page.IsPostBack)
            return;

        TradIndexService tradIndexStorageService = new TradIndexService();

        directoryBrowser.Path = tradIndexStorageService.GetRootDirectory();
    }

    #endregion

    #region Controls event handlers

    protected void saveButton_Click(object sender, EventArgs e)
    {
        TradIndexService tradIndexStorageService = new TradIndexService();

        // Saving stays on this page; no redirect follows.
        tradIndexStorageService.UpdateRootDirectory(directoryBrowser.Path);
    }

    #endregion

    #region UltraWebGrid event handlers

    protected void UltraWebGrid_DeleteRow(object sender, RowEventArgs e)
    {
        // The Wildmat cell identifies the location to delete.
        string strWildmat = (string)e.Row.Cells.FromKey("Wildmat").Value;
        TradIndexService tradIndexStorageService = new TradIndexService();

        tradIndexStorageService.DeleteStorageLocation(strWildmat);
    }

    protected void UltraWebGrid_InitializeRow(object sender, RowEventArgs e)
    {
        if (e.Data == null)
            return;

        // The wildmat is URL-encoded into the query so that characters such as spaces or '&' don't
        // break the link; for example, 'a b' becomes 'a+b'.
        e.Row.Cells.FromKey("Details").TargetURL = "EditTradIndexLocation.aspx?Wildmat=" + HttpUtility.UrlEncode(((TradIndexStorage)e.Data).Wildmat);
        e.Row.Cells.FromKey("Details").Text = "Edit Location";
    }

    #endregion
}
