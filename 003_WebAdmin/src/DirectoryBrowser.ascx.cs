/*
 * User control that lets a user pick a server-side path from a tree of the machine's fixed drives,
 * with folders loaded lazily as nodes expand. Page_Load builds only the drive roots on first load
 * and wires the dropdown image to a client script that shows or hides the tree.
 * heirarchyWebTree_DemandLoad then fills each node's children from its DataPath. Setting
 * FileExtension makes matching files appear as leaves beside the folders; it lives in a plain
 * field, so it has to be set again on every request.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebNavigator;

public partial class Controls_DirectoryBrowser : System.Web.UI.UserControl
{
	private bool		_bEnabled;
	private string		_strFileExtension;

	protected void Page_Load(object sender, EventArgs e)
	{
		this.Page.ClientScript.RegisterClientScriptInclude(this.GetType(), "x", this.Page.ResolveClientUrl("~/Controls/DirectoryBrowser.js"));

		this.dropdownImage.Attributes["onclick"] = string.Format("dirbrowse_ShowHideTree('{0}', '{1}', '{2}', '{3}', '{4}')",
			this.pathTextBox.ClientID,
			this.container.ClientID,
			this.iframe.ClientID,
			this.dropdownImage.ClientID,
			this.heirarchyWebTree.ClientID.Replace("_", ""));

		if(!this.Page.IsPostBack)
		{
			foreach(System.IO.DriveInfo type in System.IO.DriveInfo.GetDrives())
			{
				try
				{
					// Only fixed drives are listed. A drive that throws IOException while its root
					// is being read is skipped.
					if(type.DriveType == System.IO.DriveType.Fixed)
					{
						Node node = this.heirarchyWebTree.Nodes.Add(type.Name);
						// Backslashes are doubled in DataPath and DataKey, and DemandLoad hands
						// DataPath to the Directory calls in that form.
						node.DataPath = type.Name.Replace("\\", "\\\\");
						node.DataKey = type.Name.Replace("\\", "\\\\");
						node.ShowExpand = type.RootDirectory.GetDirectories().Length > 0;
					}
				}
				catch(System.IO.IOException)
				{
				}
			}
		}
	}



	protected void heirarchyWebTree_DemandLoad(object sender, WebTreeNodeEventArgs e)
	{
		string dirPath = e.Node.DataPath;
		foreach(string subDirPath in System.IO.Directory.GetDirectories(dirPath))
		{
			Node node = e.Node.Nodes.Add(System.IO.Path.GetFileName(subDirPath));
			node.DataPath = subDirPath.Replace("\\", "\\\\");
			node.DataKey = subDirPath.Replace("\\", "\\\\");
			try
			{
				// A folder is expandable if it has subfolders or, when FileExtension is set, files
				// matching "*" plus that extension, e.g. "*.dll". A folder the process may not
				// read is shown as a leaf.
				node.ShowExpand = System.IO.Directory.GetDirectories(subDirPath).Length > 0 || (!string.IsNullOrEmpty(this.FileExtension) && System.IO.Directory.GetFiles(subDirPath, "*" + this.FileExtension).Length > 0);
			}
			catch(UnauthorizedAccessException)
			{
				node.ShowExpand = false;
			}
		}

		// Files are listed only when an extension is set, and they always come after the folders.
		if(!string.IsNullOrEmpty(this.FileExtension))
		{
			foreach(string filePath in System.IO.Directory.GetFiles(dirPath, "*" + this.FileExtension))
			{
				Node node = e.Node.Nodes.Add(System.IO.Path.GetFileName(filePath));
				node.DataPath = filePath.Replace("\\", "\\\\");
				node.DataKey = filePath.Replace("\\", "\\\\");
			}
		}
	}

	public bool Enabled
	{
		get { return _bEnabled; }
		set
		{
			_bEnabled = value;
			this.pathTextBox.Enabled = value;
			this.dropdownImage.Visible = value;
		}
	}

	public string Path
	{
		get { return this.pathTextBox.Text; }
		set { this.pathTextBox.Text = value; }
	}

	public string FileExtension
	{
		get { return _strFileExtension; }
		set { _strFileExtension = value; }
	}

	public bool Required
	{
		get { return RequiredFieldValidator.Enabled; }
		set { RequiredFieldValidator.Enabled = value; }
	}
}
