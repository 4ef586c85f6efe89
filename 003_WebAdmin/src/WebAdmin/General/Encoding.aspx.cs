using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Filtering;
using LANNEVEL.BrariZo.Logging;
using LANNEVEL.BrariZo.Web;

namespace WebAdmin.General
{
    public partial class Encoding : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }

        protected void UltraWebGrid_DeleteRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
        {
            // The hidden ID column carries the record key; the row must have one for the cast to
            // succeed.
            Guid id = (Guid)e.Row.Cells.FromKey("ID").Value;

            // Create proxy service for accessing remote methods
            GeneralService proxy = new GeneralService();

            // Delete the specified encoding
            proxy.DeleteEncoding(id);
        }

        /// <summary>
        /// Each cell edit fetches the current record, changes only that property and saves it, so
        /// edits to other columns are not overwritten with stale grid values.
        /// </summary>
        protected void UltraWebGrid_UpdateCell(object sender, Infragistics.WebUI.UltraWebGrid.CellEventArgs e)
        {
            // Create proxy service for accessing remote methods
            GeneralService proxy = new GeneralService();

            // Get identifier for record being updated
            Guid id = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;

            // Get a live instance of the specified record
            DefaultEncoding item = proxy.GetEncoding(id);
            
            // Update the datarow property representing the specified cell
            ObjectBinder.ApplyUpdatedCell(item, e);

            // Send the data back to the server to save it in the database
            proxy.UpdateEncoding(item);
        }

        protected void UltraWebGrid_InitializeRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
        {
            // Only bound rows get an edit link pointing at EditEncoding.aspx with the record's ID.
            if (e.Data == null)
            {
                // Row is the add row or template row
                return;
            }

            e.Row.Cells.FromKey("Details").TargetURL
                = @"EditEncoding.aspx?id=" + ((DefaultEncoding)e.Data).ID.ToString();
            e.Row.Cells.FromKey("Details").Text = @"Edit";
        }
    }
}
