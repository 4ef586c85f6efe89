/*
 * Edits a wildmat pattern with the help of a dropdown tree of newsgroup hierarchies. The tree is
 * filled with root hierarchies on first load and expanded on demand from NewsgroupService. Client
 * script calls back through ICallbackEventHandler: RaiseCallbackEvent stores the pattern and group
 * from the argument, then GetCallbackResult lists that group's sub-hierarchies with whether each
 * matches the pattern. SingleGroup switches the tree from checkboxes to single-node clicks.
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
using System.Text.RegularExpressions;

public partial class Controls_WildmatEditor : System.Web.UI.UserControl, System.Web.UI.ICallbackEventHandler
{
    private string _strWildmat;
    private string _strGroup;

    private bool _bEnabled;
    private bool _bSingleGroup;

    protected void Page_Load(object sender, EventArgs e)
    {
        Page.ClientScript.RegisterClientScriptInclude(GetType(), "x", Page.ResolveClientUrl("~/Controls/WildmatEditor.js"));

        // Clientside scripts have to be refreshed each time, because they need
        // to call method in this instance
        dropdownImage.Attributes["onclick"] = string.Format(
            "wildmat_ShowHideTree('{0}', '{1}', '{2}', '{3}', '{4}', '{5}')",
            wildmatTextBox.ClientID, container.ClientID, iframe.ClientID,
            dropdownImage.ClientID, heirarchyWebTree.ClientID.Replace("_", ""),
            UniqueID
            );

        if (!Page.IsPostBack)
        {
            NewsgroupService service = new NewsgroupService();
            foreach (Heirarchy node in service.GetRootHeirarchies())
            {
                Node webNode = heirarchyWebTree.Nodes.Add(node.ShortName);
                webNode.DataPath = node.Name;
                webNode.DataKey = node.Name;

                // Only nodes that are not groups show an expand control, so only hierarchies can
                // be expanded.
                if (node.IsGroup == false)
                    webNode.ShowExpand = true;
            }

            // SingleGroup is read only on the first, non-postback load, so it must be set before
            // then to take effect.
            if (SingleGroup)
            {
                heirarchyWebTree.CheckBoxes = false;
                heirarchyWebTree.ClientSideEvents.NodeChecked = null;
                heirarchyWebTree.ClientSideEvents.NodeExpand = null;
                heirarchyWebTree.ClientSideEvents.NodeClick = "wildmat_heirarchyWebTree_NodeClick";
            }
        }
    }

    /// <summary>
    /// The setter also disables the text box and hides the dropdown image. Required and Wildmat
    /// likewise pass straight through to the validator and the text box.
    /// </summary>
    public bool Enabled
    {
        get { return _bEnabled; }
        set
        {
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

    public bool Required
    {
        get { return RequiredFieldValidator.Enabled; }
        set { RequiredFieldValidator.Enabled = value; }
    }

    public string Wildmat
    {
        get { return wildmatTextBox.Text; }
        set { wildmatTextBox.Text = value; }
    }

    protected void heirarchyWebTree_DemandLoad(object sender, WebTreeNodeEventArgs e)
    {
        string path = ((Leaf)e.Node).DataPath;

        NewsgroupService service = new NewsgroupService();

        // remove the trailing .*
        path = path.Substring(0, path.Length - 2);
        foreach (Heirarchy node in service.GetSubHeirarchies(path))
        {
            Node webNode = e.Node.Nodes.Add(node.ShortName);
            webNode.DataPath = node.Name;
            webNode.DataKey = node.Name;

            if (node.IsGroup == false)
                webNode.ShowExpand = true;
        }
    }

    #region ICallbackEventHandler Members

    string System.Web.UI.ICallbackEventHandler.GetCallbackResult()
    {
        // Uses the _strWildmat and _strGroup fields set by RaiseCallbackEvent, which ASP.NET calls
        // first in the same callback request.
        LANNEVEL.BrariZo.Common.Wildmat exp = LANNEVEL.BrariZo.Common.Wildmat.Compile(_strWildmat);
        string strReturn = string.Empty;

        NewsgroupService service = new NewsgroupService();

        // Records are joined by single newlines and each has exactly four lines, so the client
        // reads the result in groups of four. For a hierarchy a.b that matches and a group a.c
        // that does not, with short names b and c, the result is
        // "a.b\nb\nFalse\nTrue\na.c\nc\nTrue\nFalse".
        foreach (Heirarchy node in service.GetSubHeirarchies(_strGroup))
        {
            // add a \n if we need it
            if (!string.IsNullOrEmpty(strReturn))
                strReturn += "\n";

            // Add the following in this order
            // name
            // displayname
            // isgroup
            // matched (True / False)
            strReturn += node.Name + "\n";
            strReturn += node.ShortName + "\n";
            strReturn += node.IsGroup.ToString() + "\n";

            if (exp.Match(node.Name))
                strReturn += "True";
            else
                strReturn += "False";
        }

        return strReturn;
    }

    void System.Web.UI.ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        // The argument must be the pattern, a newline, then the group; without a newline, arg[1]
        // throws IndexOutOfRangeException. A trailing ".*" on the group is dropped, so "comp.*"
        // lists the sub-hierarchies of "comp".
        string[] arg = eventArgument.Split('\n');
        _strWildmat = arg[0];
        _strGroup = arg[1];

        if (_strGroup.EndsWith(".*"))
            _strGroup = _strGroup.Substring(0, _strGroup.Length - 2);
    }

    #endregion
}
