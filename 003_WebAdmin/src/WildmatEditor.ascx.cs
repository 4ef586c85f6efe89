/*
 * A user control for entering a wildmat, with a drop-down tree of newsgroup hierarchies to help
 * build it. The text box holds the value exposed by Wildmat. The tree is filled with root
 * hierarchies on the first load, and with children either on server-side demand loads or through a
 * client callback. A callback sends the current wildmat and a group path: RaiseCallbackEvent
 * stores them in fields, and GetCallbackResult then lists that group's subhierarchies and whether
 * each one matches the wildmat. SingleGroup switches the tree from checkboxes to plain node clicks
 * and only takes effect if set before the first load.
 */
#region Using directives

using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebNavigator;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Database;

#endregion

public partial class Controls_WildmatEditor : System.Web.UI.UserControl, ICallbackEventHandler
{
    #region Private variables

    /// <summary>
    /// Wildmat text from the last callback argument, compiled in GetCallbackResult.
    /// </summary>
    private string _strWildmat;
    /// <summary>
    /// Group path from the callback, with any trailing '.*' removed.
    /// </summary>
    private string _strGroup;
    /// <summary>
    /// Backing value for Enabled; the property setter also updates the text box and the image.
    /// </summary>
    private bool _bEnabled;
    private bool _bSingleGroup;

    #endregion

    #region Event handlers

    protected void Page_Load(object sender, System.EventArgs e)
    {
        // The script is registered under one key for the control type, so several editors on one
        // page share a single include.
        Page.ClientScript.RegisterClientScriptInclude(GetType(), "x", Page.ResolveClientUrl("~/Controls/WildmatEditor.js"));

        // The client handler gets the client IDs of the parts it toggles plus this control's
        // UniqueID; the tree's client ID is passed with its underscores removed.
        dropdownImage.Attributes["onclick"] = string.Format("wildmat_ShowHideTree('{0}', '{1}', '{2}', '{3}', '{4}', '{5}')",
            wildmatTextBox.ClientID, container.ClientID, iframe.ClientID, dropdownImage.ClientID, heirarchyWebTree.ClientID.Replace("_", ""), UniqueID);

        if (!Page.IsPostBack) {
            NewsgroupService newsgroupService = new NewsgroupService();

            foreach (Heirarchy heirarchy in newsgroupService.GetRootHeirarchies()) {
                Node node = heirarchyWebTree.Nodes.Add(heirarchy.ShortName);
                node.DataPath = heirarchy.Name;
                node.DataKey = heirarchy.Name;

                // Non-group nodes show an expander so that their children can be fetched when the
                // node is opened.
                if (!heirarchy.IsGroup)
                    node.ShowExpand = true;
            }

            // Read only during the first load, so setting SingleGroup later has no effect on the
            // tree.
            if (SingleGroup) {
                heirarchyWebTree.CheckBoxes = false;
                heirarchyWebTree.ClientSideEvents.NodeChecked = null;
                heirarchyWebTree.ClientSideEvents.NodeExpand = null;
                heirarchyWebTree.ClientSideEvents.NodeClick = "wildmat_heirarchyWebTree_NodeClick";
            }
        }
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Setting false disables the text box and hides the drop-down image.
    /// </summary>
    public bool Enabled
    {
        get { return _bEnabled; }
        set {
            _bEnabled = value;
            wildmatTextBox.Enabled = value;
            dropdownImage.Visible = value;
        }
    }

    public bool SingleGroup
    {
        get { return _bSingleGroup; }
        set { _bSingleGroup = value; }
    }

    /// <summary>
    /// Kept on the validator rather than in a field, so it always follows the validator's own
    /// Enabled state.
    /// </summary>
    public bool Required
    {
        get { return RequiredFieldValidator.Enabled; }
        set { RequiredFieldValidator.Enabled = value; }
    }

    /// <summary>
    /// Backed directly by the text box, so on a postback the getter returns the value the browser
    /// posted.
    /// </summary>
    public string Wildmat
    {
        get { return wildmatTextBox.Text; }
        set { wildmatTextBox.Text = value; }
    }

    #endregion

    #region UltraWebTree event handlers

    protected void heirarchyWebTree_DemandLoad(object sender, WebTreeNodeEventArgs e)
    {
        string strPath = e.Node.DataPath;
        NewsgroupService newsgroupService = new NewsgroupService();

        // The last two characters are dropped before the children are fetched, so 'comp.*' becomes
        // 'comp'; a DataPath shorter than two characters makes Substring throw.
        strPath = strPath.Substring(0, strPath.Length - 2);

        foreach (Heirarchy heirarchy in newsgroupService.GetSubHeirarchies(strPath)) {
            Node node = e.Node.Nodes.Add(heirarchy.ShortName);
            node.DataPath = heirarchy.Name;
            node.DataKey = heirarchy.Name;
            if (!heirarchy.IsGroup)
                node.ShowExpand = true;
        }
    }

    #endregion

    #region ICallbackEventHandler Members

    string ICallbackEventHandler.GetCallbackResult()
    {
        // Compiled once and reused to test each subhierarchy name.
        LANNEVEL.BrariZo.Common.Wildmat wildmat = LANNEVEL.BrariZo.Common.Wildmat.Compile(_strWildmat);
        string strResult = string.Empty;
        NewsgroupService newsgroupService = new NewsgroupService();

        // Each subhierarchy adds four lines: full name, short name, True or False for IsGroup, and
        // True or False for a wildmat match. Records are separated by a single newline, so two
        // subhierarchies give eight lines and none gives an empty string.
        foreach (Heirarchy heirarchy in newsgroupService.GetSubHeirarchies(_strGroup)) {
            if (!string.IsNullOrEmpty(strResult))
                strResult += "\n";

            strResult += heirarchy.Name + "\n";
            strResult += heirarchy.ShortName + "\n";
            strResult += heirarchy.IsGroup.ToString() + "\n";

            if (wildmat.Match(heirarchy.Name))
                strResult += "True";
            else
                strResult += "False";
        }

        return strResult;
    }

    void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        // The argument must hold the wildmat and the group path separated by a newline; with no
        // newline, strParameters has one item and reading index 1 throws.
        string[] strParameters = eventArgument.Split('\n');

        _strWildmat = strParameters[0];
        _strGroup = strParameters[1];

        // For example, 'alt.*' becomes 'alt', while 'alt' is kept as it is.
        if (_strGroup.EndsWith(".*"))
            _strGroup = _strGroup.Substring(0, _strGroup.Length - 2);
    }

    #endregion
}
