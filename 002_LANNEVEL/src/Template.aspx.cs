/*
 * Page for choosing the directory used as the web interface template and for copying one of the
 * default templates. First load shows the current template path in the directory browser, stores
 * it in OriginalLocation and lists the default templates; Save stores the browsed path and updates
 * OriginalLocation. A client callback copies a default template named by its argument.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Web;

public partial class Web_Template : System.Web.UI.Page, ICallbackEventHandler
{
    private string _strCopyResult;

    /// <summary>
    /// Handles the <see cref="E:System.Web.UI.Control.Load"></see> event to initialize the page.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            WebInterfaceService oService = new WebInterfaceService();
            DirectoryBrowser.Path = oService.GetTemplate();
            // OriginalLocation keeps the last saved path and is set again on Save.
            OriginalLocation.Value = DirectoryBrowser.Path;

            // Setup the list of local templates
            foreach (string strName in oService.GetDefaultTemplates())
            {
                TemplatesListBox.Items.Add(strName);
            }
        }
    }

    protected void saveButton_Click(object sender, EventArgs e)
    {
        WebInterfaceService oService = new WebInterfaceService();
        oService.UpdateTemplate(DirectoryBrowser.Path);

        OriginalLocation.Value = DirectoryBrowser.Path;
    }

    #region ICallbackEventHandler Members

    string ICallbackEventHandler.GetCallbackResult()
    {
        return _strCopyResult;
    }

    /// <summary>
    /// The argument is passed to CopyDefaultTemplate; success leaves an empty result, while a
    /// failure stores the message and rethrows, so the callback fails.
    /// </summary>
    void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        try
        {
            WebInterfaceService oService = new WebInterfaceService();
            oService.CopyDefaultTemplate(eventArgument);

            _strCopyResult = "";
        }
        catch (Exception ex)
        {
            _strCopyResult = ex.Message;
            throw;
        }
    }

    #endregion
}
