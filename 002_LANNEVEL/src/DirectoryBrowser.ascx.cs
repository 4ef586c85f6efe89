/*
 * A user control that lets a user pick a path from a tree that loads on demand, with the chosen
 * path held in a text box. On the first request, the tree gets root nodes: the server's virtual
 * file system root when VirtualServer.Current has one, otherwise every fixed local drive.
 * Expanding a node raises DemandLoad, which lists that node's subdirectories and, when
 * FileExtension is set, its matching files. It reads from the same source chosen for the roots.
 * Node paths are stored with every backslash doubled, and DirectoryBrowser.js shows and hides the
 * tree.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebNavigator;
using LANNEVEL.BrariZo.Common;
using System.IO;

public class Controls_DirectoryBrowser : System.Web.UI.UserControl {
    protected System.Web.UI.HtmlControls.HtmlGenericControl container;
    protected Infragistics.WebUI.UltraWebNavigator.UltraWebTree heirarchyWebTree;
    protected System.Web.UI.HtmlControls.HtmlGenericControl iframe;
    protected System.Web.UI.WebControls.TextBox pathTextBox;
    protected System.Web.UI.HtmlControls.HtmlImage dropdownImage;
    protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator;
    /// <summary>
    /// Backing value for Enabled. The setter also drives the text box and the dropdown image.
    /// </summary>
    private bool _bEnabled;
    /// <summary>
    /// Suffix appended to "*" to form the file search pattern, so ".xml" gives "*.xml". When it is
    /// null or empty, files are never listed.
    /// </summary>
    private string _strFileExtension;

    protected void Page_Load(object sender, EventArgs e) {
        // The script include is registered on every request. The onclick handler passes the client
        // IDs the script works with, and the tree's ID is passed with its underscores removed.
        Page.ClientScript.RegisterClientScriptInclude(GetType(), "x", Page.ResolveClientUrl("~/Controls/DirectoryBrowser.js"));
        dropdownImage.Attributes["onclick"] = String.Format("dirbrowse_ShowHideTree('{0}', '{1}', '{2}', '{3}', '{4}')", pathTextBox.ClientID, container.ClientID, iframe.ClientID, dropdownImage.ClientID, heirarchyWebTree.ClientID.Replace("_", ""));
        // Roots are added only on the first request; postbacks add none again.
        if(!Page.IsPostBack) {
            if(VirtualServer.Current.VirtualFileSystem != null) {
                Node root1 = heirarchyWebTree.Nodes.Add(VirtualServer.Current.VirtualFileSystem.Name);
                root1.DataPath = VirtualServer.Current.VirtualFileSystem.Name.Replace("\\", "\\\\");
                root1.DataKey = VirtualServer.Current.VirtualFileSystem.Name.Replace("\\", "\\\\");
                // The root gets an expander only when it has at least one subdirectory. Files do
                // not count here, unlike for child nodes in DemandLoad.
                root1.ShowExpand = VirtualServer.Current.VirtualFileSystem.GetDirectories().Count > 0;
            }
            else {
                foreach(DriveInfo oDI in DriveInfo.GetDrives()) {
                    // A drive whose root listing throws IOException is left out of the tree, and
                    // the loop moves on to the next drive.
                    try {
                        if(oDI.DriveType == DriveType.Fixed) {
                            Node rootnode = heirarchyWebTree.Nodes.Add(oDI.Name);
                            rootnode.DataPath = oDI.Name.Replace("\\", "\\\\");
                            rootnode.DataKey = oDI.Name.Replace("\\", "\\\\");
                            rootnode.ShowExpand = oDI.RootDirectory.GetDirectories().Length > 0;
                        }
                    }
                    catch(IOException) {
                    }
                }
            }
        }
    }

    /// <summary>
    /// Disabling also hides the dropdown image, so the tree cannot be opened, besides disabling the
    /// text box.
    /// </summary>
    public bool Enabled { get { return _bEnabled; } set { _bEnabled = value; pathTextBox.Enabled = value; dropdownImage.Visible = value; } }
    public string Path { get { return pathTextBox.Text; } set { pathTextBox.Text = value; } }
    public string FileExtension { get { return _strFileExtension; } set { _strFileExtension= value; } }
    /// <summary>
    /// Required maps straight to the validator's Enabled flag, with no field of its own.
    /// </summary>
    public bool Required { get { return RequiredFieldValidator.Enabled; } set { RequiredFieldValidator.Enabled = value; } }

    protected void heirarchyWebTree_DemandLoad(object sender, WebTreeNodeEventArgs e) {
        // The path is split on single backslashes or slashes; the empty parts that doubled
        // separators leave between names are dropped.
        string text = ((Leaf) e.Node).DataPath;

        if(VirtualServer.Current.VirtualFileSystem != null) {
            VirtualFileSystemInfo dir = VirtualServer.Current.VirtualFileSystem;
            string[] parts = text.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            // Walks down from the root. Part 0 must equal the root name, and each later part
            // selects a child by case-insensitive name. For parts ["Root","A","B"], i=0 checks
            // "Root" and moves to A, i=1 moves to B, and i=2 is last, so dir stays at B and B's
            // children are listed. A wrong root name or a missing child returns without adding any
            // nodes.
            for(int i = 0; i < parts.Length; i++) {
                if(i == 0 && StringComparer.InvariantCultureIgnoreCase.Compare(dir.Name, parts[i]) != 0) {
                    return;
                }
                if(i < parts.Length -1) {
                    bool found = false;
                    foreach(VirtualFileSystemInfo child in dir.GetDirectories()) {
                        if(StringComparer.InvariantCultureIgnoreCase.Compare(child.Name, parts[i + 1]) == 0) {
                            dir = child;
                            found = true;
                            break;
                        }
                    }
                    if(!found) {
                        return;
                    }
                }
            }

            foreach(VirtualFileSystemInfo directory in dir.GetDirectories()) {
                Node node = e.Node.Nodes.Add(directory.Name);
                node.DataPath = directory.FullName.Replace("\\", "\\\\");			// set a unique path value
                node.DataKey = directory.FullName.Replace("\\", "\\\\");			// setting Datakey is used to track the last loaded path, not required for unique path calculation
                // A subdirectory gets an expander when it has subdirectories or, with
                // FileExtension set, matching files.
                node.ShowExpand = directory.GetDirectories().Count > 0 || (!string.IsNullOrEmpty(FileExtension) && directory.GetFiles("*" + FileExtension).Count > 0);	//determine if the node needs a collapse option.
            }
            if(!string.IsNullOrEmpty(FileExtension)) {
                // File nodes get no expander and have nothing to demand-load.
                foreach(VirtualFileSystemInfo file in dir.GetFiles("*" + FileExtension)) {
                    Node node = e.Node.Nodes.Add(file.Name);
                    node.DataPath = file.FullName.Replace("\\", "\\\\");			// set a unique path value
                    node.DataKey = file.FullName.Replace("\\", "\\\\");			// setting Datakey is used to track the last loaded path, not required for unique path calculation
                }
            }
        }
        else {
            // In this branch the path is read from the local file system. Files are fetched up
            // front with "*" plus FileExtension but are listed only when FileExtension is
            // non-empty.
            string[] files = Directory.GetFiles(text, "*" + FileExtension);
            foreach(string d in Directory.GetDirectories(text)) {
                Node node = e.Node.Nodes.Add(System.IO.Path.GetFileName(d));
                node.DataPath = d.Replace("\\", "\\\\");			// set a unique path value
                node.DataKey = d.Replace("\\", "\\\\");			// setting Datakey is used to track the last loaded path, not required for unique path calculation
                // A subdirectory that cannot be read still appears in the tree, but without an
                // expander.
                try {
                    node.ShowExpand = Directory.GetDirectories(d).Length > 0 || (!string.IsNullOrEmpty(FileExtension) && Directory.GetFiles(d, "*" + FileExtension).Length > 0);	//determine if the node needs a collapse option.
                }
                catch(UnauthorizedAccessException) {
                    node.ShowExpand = false;
                }
            }
            if(!string.IsNullOrEmpty(FileExtension)) {
                foreach(string f in files) {
                    Node node = e.Node.Nodes.Add(System.IO.Path.GetFileName(f));
                    node.DataPath = f.Replace("\\", "\\\\");			// set a unique path value
                    node.DataKey = f.Replace("\\", "\\\\");			// setting Datakey is used to track the last loaded path, not required for unique path calculation
                }
            }
        }
    }
}
