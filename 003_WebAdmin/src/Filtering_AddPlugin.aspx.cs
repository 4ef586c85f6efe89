/*
 * Page for registering a filtering plugin, either imported from a .plugin config file or built
 * from a source or assembly file plus references. The type dropdown holds the PluginType names
 * plus an extra Import entry. That choice sets the extension the directory browser filters on and
 * whether the references editor is shown. Saving an import hands the path to FilteringService.
 * Otherwise the plugin is probed through PluginsService and added only once exactly one type name
 * is known; when the file holds several types, a grid of candidates is shown. The request's type
 * parameter chooses between rule and action plugins.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANNEVEL.BrariZo.Filtering;
using System.IO;
using Infragistics.WebUI.UltraWebGrid;
using System.Reflection;
using System.Collections.Generic;

public partial class Filtering_AddPlugin : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		// The type grid, its prompt and the error text start hidden on every request, and
		// saveButton_Click shows them again when they are needed.
		this.TypeListUltraWebGrid.Visible = false;
		this.SelectType.Visible = false;
		this.ErrorText.Visible = false;

		if(!this.Page.IsPostBack)
		{
			this.TypeDropDownList.DataSource = Enum.GetNames(typeof(PluginType));
			this.TypeDropDownList.DataBind();
			this.TypeDropDownList.Items.Add("Import");
			
			// Runs the change handler once so the references panel and the file extension match
			// the default selection.
			TypeDropDownList_SelectedIndexChanged(sender, e);

			// Both buttons run the client-side AddReference with the chosen file path or GAC entry
			// and return false, so no postback happens. The path box ID is the browser control's
			// ClientID plus "_pathTextBox".
			AddFileReferenceButton.OnClientClick = "AddReference(document.getElementById('" + AssemblyReferenceDirectoryBrowser.ClientID + "_pathTextBox').value); return false;";
			AddGACReferenceButton.OnClientClick = "AddReference(document.getElementById('" + GACDropDownList.ClientID + "').value); return false;";
	
		}

		// FileExtension is a plain field on the browser control and is lost between requests, so
		// it is reset on every load, postbacks included.
		SelectFileExtension();

	}

	private void SelectFileExtension()
	{
		// Import is checked first because it is not a PluginType name, and Enum.Parse would throw
		// on it.
		if(this.TypeDropDownList.SelectedValue == "Import")
		{
			this.FileNameDirectoryBrowser.FileExtension = ".plugin";
			return;
		}

		switch((PluginType)Enum.Parse(typeof(PluginType), this.TypeDropDownList.SelectedValue))
		{
			case PluginType.Assembly:
				this.FileNameDirectoryBrowser.FileExtension = ".dll";
				break;

			case PluginType.CSharp:
				this.FileNameDirectoryBrowser.FileExtension = ".cs";
				break;

			case PluginType.JScript:
				this.FileNameDirectoryBrowser.FileExtension = ".js";
				break;

			case PluginType.VbScript:
				this.FileNameDirectoryBrowser.FileExtension = ".vbs";
				break;
		}
	}

	protected void TypeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
	{
		if(this.TypeDropDownList.SelectedValue == "Import")
		{
			this.References.Visible = false;
		}
		else
		{
			switch((PluginType)Enum.Parse(typeof(PluginType), this.TypeDropDownList.SelectedValue))
			{
				case PluginType.Assembly:
					this.References.Visible = false;
					break;

				case PluginType.CSharp:
					this.References.Visible = true;
					break;

				case PluginType.JScript:
					this.References.Visible = true;
					break;

				case PluginType.VbScript:
					this.References.Visible = true;
					break;
			}
		}

		// Changing the type clears the chosen path, since a file of the old kind would not match
		// the new extension.
		this.FileNameDirectoryBrowser.Path = "";
		SelectFileExtension();
	}

	protected void saveButton_Click(object sender, EventArgs e)
	{
		bool reselectType = false;

		if(this.TypeDropDownList.SelectedValue == "Import")
		{
			try
			{
				FilteringService service = new FilteringService();
				if(Request["type"] == "rule")
				{
					service.AddRulePluginFromConfig(this.FileNameDirectoryBrowser.Path);
				}
				else
				{
					service.AddActionPluginFromConfig(this.FileNameDirectoryBrowser.Path);
				}
				this.Response.Redirect(this.ResolveClientUrl("~/Filtering/Plugins.aspx"), true);
			}
			catch(Exception x)
			{
				this.ErrorText.InnerHtml = "There was an error importing the plugin. Please review this message " +
					"and correct any errors, then try again.<br /><strong>" +
					System.Web.HttpUtility.HtmlEncode(x.Message) + "</strong>";
				this.ErrorText.Visible = true;
				return;
			}
		}
		else
		{
			Plugin plugin = new Plugin();
			plugin.Type = (PluginType)Enum.Parse(typeof(PluginType), this.TypeDropDownList.SelectedValue);
			plugin.FileName = this.FileNameDirectoryBrowser.Path;
			
			// A row selected in a grid bound during an earlier save supplies the type name the
			// user picked.
			if(this.TypeListUltraWebGrid.Rows.Count > 0)
			{
				foreach(UltraGridRow row in this.TypeListUltraWebGrid.Rows)
				{
					if(row.Selected)
					{
						plugin.TypeName = row.Cells.FromKey("Name").Value.ToString();
						break;
					}
				}
			}

			List<PluginReference> references = new List<PluginReference>();
			// ReferencesField holds one reference per line. Splitting on both CR and LF yields
			// empty strings between the pairs, and those are skipped.
			string[] lines = this.ReferencesField.Value.Split('\r', '\n');
			foreach(string line in lines)
			{
				if(!string.IsNullOrEmpty(line))
				{
					// found stays true while the line is not yet in ReferencesListBox. Only such
					// lines are added, so the list box holds no duplicates.
					bool found = true;
					foreach(ListItem item in this.ReferencesListBox.Items)
					{
						if(item.Value == line)
						{
							found = false;
							break;
						}
					}

					if(found)
					{
						this.ReferencesListBox.Items.Add(line);
					}

					Assembly assembly = null;
					PluginReference reference = new PluginReference();
					// Each reference is first loaded as an assembly display name and then as a
					// file path. A line that loads neither way is left out of plugin.References,
					// though it still shows in the list box.
					try
					{
						assembly = Assembly.Load(line);
						reference.Name = line;
					}
					catch
					{
						try
						{
							assembly = Assembly.LoadFile(line);
							reference.Name = line;
						}
						catch
						{
						}
					}
					
					if(assembly != null)
					{
						references.Add(reference);
					}
				}
			}
			plugin.References = references.ToArray();


			try
			{
				PluginsService service = new PluginsService();
				System.Collections.Generic.IList<PluginDetails> plugins = service.GetAvailablePluginList(plugin, (Request["type"] == "rule") ? typeof(LANNEVEL.BrariZo.Filtering.Rule) : typeof(LANNEVEL.BrariZo.Filtering.Action));
				
				// reselectType marks the plugin as ready to add. It is set when the earlier pick
				// is among the types found, or when the file holds exactly one type.
				if(!string.IsNullOrEmpty(plugin.TypeName))
				{
					foreach(PluginDetails item in plugins)
					{
						if(item.Name == plugin.TypeName)
						{
							reselectType = true;
							break;
						}
					}
				}
				
				if(!reselectType)
				{
					// Zero types is reported through the catch below. Several types bind the grid
					// in single-row select mode with read-only 200-pixel columns, and the user
					// then picks one and saves again.
					if(plugins.Count == 0)
					{
						throw new Exception("This file does not contain any valid plugins.");
					}
					else if(plugins.Count == 1)
					{
						plugin.TypeName = plugins[0].Name;
						reselectType = true;
					}
					else
					{
						this.TypeListUltraWebGrid.DataSource = plugins;
						this.TypeListUltraWebGrid.DataBind();

						this.TypeListUltraWebGrid.Bands[0].SelectTypeRow = Infragistics.WebUI.UltraWebGrid.SelectType.Single;
						foreach(Infragistics.WebUI.UltraWebGrid.UltraGridColumn column in this.TypeListUltraWebGrid.Columns)
						{
							column.AllowUpdate = Infragistics.WebUI.UltraWebGrid.AllowUpdate.No;
							column.Width = new Unit(200);
						}

						this.TypeListUltraWebGrid.Visible = true;
						this.SelectType.Visible = true;
					}
				}
			}
			catch(Exception x)
			{
				this.ErrorText.InnerHtml = "There was an error loading the plugin. Please review this message " +
					"and correct any errors, then try again.<br /><strong>" +
					System.Web.HttpUtility.HtmlEncode(x.Message) + "</strong>";
				this.ErrorText.Visible = true;
			}

			// Adding happens outside the try, so a failure here is not turned into the error text.
			if(reselectType)
			{
				FilteringService service = new FilteringService();
				if(Request["type"] == "rule")
				{
					service.AddRulePlugin(plugin);
				}
				else
				{
					service.AddActionPlugin(plugin);
				}
				this.Response.Redirect(this.ResolveClientUrl("~/Filtering/Plugins.aspx"), true);
			}
		}
	}
}
