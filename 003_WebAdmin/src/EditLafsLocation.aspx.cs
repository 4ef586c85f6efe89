/*
 * Edits one storage region identified by a Guid in the ID query value, and loads its wildmat, path
 * and sizes into the form on first load. Saving reloads the same region so it is updated in place.
 * When ID is absent or not a Guid, saving starts a new region instead. Either way the page then
 * returns to the database storage page.
 */
using System;

public partial class Storage_EditLafsLocation : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            DatabaseService service = new DatabaseService();

            string strID = Request["ID"];

            if (strID != null)
            {
                try
                {
                    // A malformed ID throws FormatException, which is swallowed, so the form
                    // simply stays empty.
                    Guid guid = new Guid(strID);

                    LafsRegion region = service.GetRegionDetails(guid);

                    wildmatEditor.Wildmat = region.Wildmat;
                    directoryBrowser.Path = region.Path;
                    MinArticleSizeTextBox.Text = region.MinArticleSize.ToString();
                    SizeTextBox.Text = region.Size.ToString();
                }
                catch (FormatException)
                {
                }
            }
        }
    }

    protected void saveButton_Click(object sender, EventArgs e)
    {
        DatabaseService service = new DatabaseService();

        string strID = Request["ID"];

        LafsRegion region = new LafsRegion();

        if (strID != null)
        {
            try
            {
                Guid guid = new Guid(strID);

                region = service.GetRegionDetails(guid);
            }
            catch (FormatException)
            {
            }
        }
        
        region.Wildmat = wildmatEditor.Wildmat;
        region.Path = directoryBrowser.Path;

        int minArticleSize;
        // A non-numeric entry fails TryParse and stores 0; for example "12k" becomes 0.
        int.TryParse(MinArticleSizeTextBox.Text, out minArticleSize);
        region.MinArticleSize = minArticleSize;

        int size;
        int.TryParse(SizeTextBox.Text, out size);
        region.Size = size;

        service.UpdateRegion(region);

        Response.Redirect("~/Storage/Database.aspx", true);
    }
}
