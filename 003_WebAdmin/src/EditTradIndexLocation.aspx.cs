/*
 * Edits a storage location keyed by the Wildmat query value. On first load, a location whose
 * wildmat matches fills in the path and locks the wildmat editor. Saving updates that location's
 * path; when none matches, it adds a new location using the editor's wildmat. The page then
 * returns to the index page.
 */
using System;

public partial class Storage_EditTradIndexLocation : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            TradIndexService service = new TradIndexService();

            string wildmat = Request["Wildmat"];

            wildmatEditor.Wildmat = wildmat;

            foreach (TradIndexStorage location in service.GetStorageLocations())
            {
                if (location.Wildmat == wildmat)
                {
                    directoryBrowser.Path = location.Path;
                    // Locking the editor keeps an existing location's key fixed, because saving
                    // matches on the query value, not on the edited text.
                    wildmatEditor.Enabled = false;
                    return;
                }
            }
        }
    }

    protected void saveButton_Click(object sender, EventArgs e)
    {
        TradIndexService service = new TradIndexService();

        string strWildmat = Request["Wildmat"];

        bool found = false;

        foreach (TradIndexStorage location in service.GetStorageLocations())
        {
            if (location.Wildmat == strWildmat) 
            {
                location.Path = directoryBrowser.Path;
                service.UpdateStorageLocation(location);
                found = true;
                break;
            }
        }

        if (!found)
        {
            TradIndexStorage location = new TradIndexStorage();
            location.Wildmat = wildmatEditor.Wildmat;
            location.Path = directoryBrowser.Path;
            service.AddStorageLocation(location);
        }
        
        Response.Redirect("~/Storage/TradIndex.aspx", true);
    }
}
