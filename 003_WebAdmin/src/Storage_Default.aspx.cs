/*
 * Page that lists the available storage providers and saves a new selection as soon as the
 * dropdown changes. On first load each entry shows a provider's name with its type as the value,
 * and the provider flagged Selected is preselected; if several are flagged, the last one wins.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Storage_Default : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if(!Page.IsPostBack)
		{
			// The links are the site map's child nodes of this page.
			this.LinkRepeater.DataSource = SiteMap.CurrentNode.ChildNodes;
			this.LinkRepeater.DataBind();

			StorageService service = new StorageService();

			foreach(StorageProvider provider in service.GetAvailableProviders())
			{
				this.SelectedProviderDropDownList.Items.Add(new System.Web.UI.WebControls.ListItem(provider.Name, provider.Type));
				if(provider.Selected)
				{
					this.SelectedProviderDropDownList.SelectedValue = provider.Type;
				}
			}
		}
	}

	protected void SelectedProviderDropDownList_SelectedIndexChanged(object sender, EventArgs e)
	{
		StorageService service = new StorageService();
		service.UpdateSelectedProvider(this.SelectedProviderDropDownList.SelectedValue);
	}
}
