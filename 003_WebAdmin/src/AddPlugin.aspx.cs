/*
 * Lets an administrator register a plugin file. The page picks a plugin type, limits the file
 * browser to that type's extension and collects assembly references. On save it asks the plugins
 * service which types in the file match the access-control provider interface. If exactly one
 * matches, or the user has already picked one from the grid, the plugin is added through the users
 * service and the browser goes to the plugin list. With several candidates the grid is shown so
 * the user can pick one and save again.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Reflection;
using System.Collections.Generic;
using WebAdmin;

public partial class Users_AddPlugin : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		// Both messages are hidden at the start of every request, and saveButton_Click turns them
		// back on only when it needs them, so an old error or type prompt does not carry into the
		// next postback.
		SelectType.Visible = false;
		ErrorText.Visible = false;

		if (!Page.IsPostBack)
		{
			// saveButton_Click treats a visible grid as the sign that the user was asked to pick a
			// type on the previous save.
			TypeListUltraWebGrid.Visible = false;
			TypeDropDownList.DataSource = Enum.GetNames(typeof(PluginType));
			TypeDropDownList.DataBind();
			// Called directly so the reference panel and file extension match the first item,
			// because the change event does not fire for the default selection.
			TypeDropDownList_SelectedIndexChanged(sender, e);

			// The script reads the path box rendered inside the directory browser, whose client id
			// is the browser's ClientID plus _pathTextBox, and hands the value to AddReference;
			// return false keeps the click on the client.
			AddFileReferenceButton.OnClientClick = "AddReference(document.getElementById('" + AssemblyReferenceDirectoryBrowser.ClientID + "_pathTextBox').value); return false;";
			AddGACReferenceButton.OnClientClick = "AddReference(document.getElementById('" + GACDropDownList.ClientID + "').value); return false;";
		}

		SelectFileExtension();
    }

	private void SelectFileExtension()
	{
		// The dropdown is filled from Enum.GetNames, so its value parses back to a PluginType; a
		// type not listed here leaves the extension unchanged.
		switch ((PluginType)Enum.Parse(typeof(PluginType), TypeDropDownList.SelectedValue))
		{
			case PluginType.Assembly:
				FileNameDirectoryBrowser.FileExtension = ".dll";
				break;

			case PluginType.CSharp:
				FileNameDirectoryBrowser.FileExtension = ".cs";
				break;

			case PluginType.JScript:
				FileNameDirectoryBrowser.FileExtension = ".js";
				break;

			case PluginType.VbScript:
				FileNameDirectoryBrowser.FileExtension = ".vbs";
				break;
		}
	}
	protected void TypeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Assembly hides the reference panel, and the three source or script types show it.
		switch ((PluginType)Enum.Parse(typeof(PluginType), TypeDropDownList.SelectedValue))
		{
			case PluginType.Assembly:
				References.Visible = false;
				break;

			case PluginType.CSharp:
				References.Visible = true;
				break;

			case PluginType.JScript:
				References.Visible = true;
				break;

			case PluginType.VbScript:
				References.Visible = true;
				break;
		}

		// Clearing the path stops a file chosen for the old type, with the old extension, from
		// being kept.
		FileNameDirectoryBrowser.Path = "";
		SelectFileExtension();
	}
	protected void saveButton_Click(object sender, EventArgs e)
    {
		bool bAdd = false;
        Plugin oPlugin = new Plugin();

        oPlugin.Type = (PluginType)Enum.Parse(typeof(PluginType), TypeDropDownList.SelectedValue);
        oPlugin.FileName = FileNameDirectoryBrowser.Path;

        // The selected row's Name cell becomes the type name and the grid is hidden again; if no
        // row is selected, TypeName stays unset and the type check below runs again.
        if (TypeListUltraWebGrid.Visible)
        {
            foreach (Infragistics.WebUI.UltraWebGrid.UltraGridRow oRow in TypeListUltraWebGrid.Rows)
            {
                if (oRow.Selected)
                {
                    oPlugin.TypeName = oRow.Cells.FromKey("Name").Value.ToString();
                    break;
                }
            }
            TypeListUltraWebGrid.Visible = false;
        }

		{
			List<PluginReference> oRefs = new List<PluginReference>();
			bool bNew;
			Assembly oAssembly;
			PluginReference oRef;

			// ReferencesField holds one reference per line; "a\r\nb" splits into "a", "" and "b",
			// and the empty entry is skipped. Each reference goes into the list box only once.
			foreach (string strRef in ReferencesField.Value.Split(new char[] { '\r', '\n' }))
			{
				if (!string.IsNullOrEmpty(strRef))
				{
					bNew = true;

					foreach (ListItem oItem in ReferencesListBox.Items)
					{
						if (oItem.Value == strRef)
						{
							bNew = false;
							break;
						}
					}

					if (bNew)
					{
						ReferencesListBox.Items.Add(strRef);
					}

					// A reference is kept only if it loads, first by assembly name and then as a
					// file path; if both loads throw, it still shows in the list box but is left
					// out of oPlugin.References.
					oAssembly = null;
					oRef = new PluginReference();

					try
					{
						// First, try to load it from the GAC...
						oAssembly = Assembly.Load(strRef);
						oRef.Name = strRef;
					}
					catch
					{
						// Couldn't find it there, so maybe it's a file...
						try
						{
							oAssembly = Assembly.LoadFile(strRef);
							oRef.Name = strRef;
						}
						catch
						{
						}
					}

					if (oAssembly != null)
					{
						oRefs.Add(oRef);
					}
				}
			}

			oPlugin.References = oRefs.ToArray();
		}

		try
		{
			PluginsService oPlugins = new PluginsService();
			// Any exception from here on, including the ones thrown below, ends in the error
			// message rather than a save.
			IList<PluginDetails> oTypes = oPlugins.GetAvailablePluginList(oPlugin, typeof(LANNEVEL.BrariZo.AccessControl.IAccessControlProvider));
			
			// A type picked from the grid is accepted only if it is still among the returned
			// types.
			if (!string.IsNullOrEmpty(oPlugin.TypeName))
			{
				foreach (PluginDetails oType in oTypes)
				{
					if (oType.Name == oPlugin.TypeName)
					{
						bAdd = true;
						break;
					}
				}
			}

			if (!bAdd)
			{
				// With no accepted type, zero candidates is an error, one is taken automatically,
				// and two or more are bound to the grid with single-row selection and read-only
				// 200-pixel columns.
				if (oTypes.Count == 0)
				{
					throw new Exception("This file does not contain any valid plugins.");
				}
				else if (oTypes.Count == 1)
				{
					oPlugin.TypeName = oTypes[0].Name;
					bAdd = true;
				}
				else
				{
					TypeListUltraWebGrid.DataSource = oTypes;
					TypeListUltraWebGrid.DataBind();
					TypeListUltraWebGrid.Bands[0].SelectTypeRow = Infragistics.WebUI.UltraWebGrid.SelectType.Single;
					foreach (Infragistics.WebUI.UltraWebGrid.UltraGridColumn oColumn in TypeListUltraWebGrid.Columns)
					{
						oColumn.AllowUpdate = Infragistics.WebUI.UltraWebGrid.AllowUpdate.No;
						oColumn.Width = Unit.Pixel(200);
					}
					TypeListUltraWebGrid.Visible = true;
					SelectType.Visible = true;
				}
			}
		}
		catch (Exception oEx)
		{
			// The exception message is HTML-encoded before it goes into InnerHtml.
			ErrorText.InnerHtml = "There was an error loading the plugin. Please review this message and correct any errors, then try again.<br /><strong>" + HttpUtility.HtmlEncode(oEx.Message) + "</strong>";
			ErrorText.Visible = true;
		}

		if (bAdd)
		{
			UsersService oUsers = new UsersService();
			oUsers.AddPlugin(oPlugin);

			// Passing true ends the response, so nothing after the redirect runs.
			Response.Redirect(ResolveClientUrl("~/Users/Plugins.aspx"), true);
		}
	}
}
