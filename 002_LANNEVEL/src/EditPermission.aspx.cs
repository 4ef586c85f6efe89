/*
 * Serves the page that adds or edits a permission identified by the "id" GUID parameter. On first
 * load it fills the name, the wildmat and four right checkboxes from the stored PermissionDetails,
 * and builds one grid row for each available newsgroup permission, ticking the ones already held.
 * On save the same record, or a new one, is overwritten from the form. The ticked rows are read
 * back into NewsgroupPermissions, and UpdatePermission returns the ID. Each row of the members
 * grid is then added or removed under that ID. A malformed id redirects to the permission list.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.Shared;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Web.UI;

public class Users_EditPermission : System.Web.UI.Page
{
    protected TextBox permissionNameTextBox;
    protected RequiredFieldValidator RequiredFieldValidator;
    protected Controls_WildmatEditor wildmatEditor;

    protected CheckBox readCheckBox;
    protected CheckBox postCheckBox;
    protected CheckBox replyCheckBox;
    protected CheckBox feedCheckBox;

    protected UltraWebGrid newsgroupPermissionsWebGrid;
    protected LANNEVEL.BrariZo.Web.UI.ObjectDataSource ObjectDataSource1;
    protected UltraWebGrid membersWebGrid;

    protected Button saveButton;
    protected void Page_Load(object sender, EventArgs e)
    {
        // The grid rows are built only here; saveButton_Click reads them back without rebuilding
        // them.
        if (!Page.IsPostBack)
        {
            Title = "Add Permission";
            String guidString = Request["id"];
            UsersService users = new UsersService();
            PermissionDetails selections = new PermissionDetails();

            // With no id, selections stays a new PermissionDetails and the grid is still built
            // from it.
            if (!String.IsNullOrEmpty(guidString))
            {
                try
                {
                    Guid id = new Guid(guidString);
                    selections = users.GetPermissionDetails(id);
                    Title = "Edit Permission";
                    permissionNameTextBox.Text = selections.Name;
                    wildmatEditor.Wildmat = selections.Wildmat;
                    readCheckBox.Checked = selections.Read;
                    postCheckBox.Checked = selections.Post;
                    replyCheckBox.Checked = selections.Reply;
                    feedCheckBox.Checked = selections.Feed;
                }
                catch (FormatException)
                {
                    // A non-GUID id abandons the edit; ending the response also stops the grid
                    // from being built.
                    Response.Redirect(ResolveClientUrl("~/Users/PermissionList.aspx"), true);
                }
            }
            // add custom permission grid
            AddCustomPermissionRows(
                newsgroupPermissionsWebGrid.Rows, 
                users.GetAvailableNewsgroupPermissions(), 
                selections.NewsgroupPermissions);
        }
    }

    /// <summary>
    /// With no available options, a single disabled, unticked "&lt; None &gt;" row is added.
    /// Otherwise each option gets an enabled row, ticked if Array.IndexOf finds it in selected by
    /// an exact, case-sensitive match. For example, available {"a","b"} with selected {"b"} gives
    /// row a unticked and row b ticked.
    /// </summary>
    private void AddCustomPermissionRows(
        RowsCollection rows, string[] available, string[] selected)
    {
        if (available == null || available.Length == 0)
        {
            AddCustomPermissionRow(rows, false, false, "< None >");
        }
        else
        {
            foreach (string option in available)
            {
                AddCustomPermissionRow(
                    rows,
                    true,
                    (selected != null && Array.IndexOf(selected, option) > -1),
                    option);
            }
        }
    }

    /// <summary>
    /// Builds one row with cells keyed "Enabled" and "Description"; GetSelectedPermissions looks
    /// cells up by these keys, so the two must match. A row that is not enabled also gets a
    /// non-editable checkbox cell, and that is how the placeholder row is later skipped.
    /// </summary>
    private void AddCustomPermissionRow(
        RowsCollection rows, bool enabled, bool selected, string description)
    {
        UltraGridRow row = new UltraGridRow(enabled);

        // element 1 is the editable checkbox cell
        UltraGridCell c1 = new UltraGridCell();
        ((KeyedObjectBase)c1).Key = "Enabled";
        c1.Value = selected;
        c1.AllowEditing = enabled ? AllowEditing.Yes : AllowEditing.No;
        row.Cells.Add(c1);

        // element 2 is the description cell
        UltraGridCell c2 = new UltraGridCell();
        ((KeyedObjectBase)c2).Key = "Description";
        c2.Value = description;
        row.Cells.Add(c2);

        rows.Add(row);
    }

    /// <summary>
    /// Collects the description of each editable row whose Enabled cell converts to true. The "&lt;
    /// None &gt;" row is skipped because its cell is not editable, so when there are no options the
    /// result is an empty array.
    /// </summary>
    private string[] GetSelectedPermissions(RowsCollection rows)
    {
        List<string> permissions = new List<string>();
        foreach (UltraGridRow row in rows)
        {
            UltraGridCell checkCell = row.Cells.FromKey("Enabled");
            if (checkCell.AllowEditing == AllowEditing.Yes &&
                Convert.ToBoolean(checkCell.Value))
            {
                UltraGridCell descCell = row.Cells.FromKey("Description");
                permissions.Add((String)descCell.Value);
            }
        }
        return permissions.ToArray();
    }

    protected void saveButton_Click(object sender, EventArgs e)
    {
        String guidString = Request["id"];
        UsersService users = new UsersService();
        PermissionDetails selections = new PermissionDetails();
        // Same id handling as Page_Load: a malformed id redirects, and an absent id means a new
        // record.
        if (!String.IsNullOrEmpty(guidString))
        {
            try
            {
                Guid id = new Guid(guidString);
                selections = users.GetPermissionDetails(id);
            }
            catch (FormatException)
            {
                Response.Redirect(ResolveClientUrl("~/Users/PermissionList.aspx"), true);
            }
        }

        selections.Name = permissionNameTextBox.Text;
        selections.Wildmat = wildmatEditor.Wildmat;
        selections.Read = readCheckBox.Checked;
        selections.Post = postCheckBox.Checked;
        selections.Reply = replyCheckBox.Checked;
        selections.Feed = feedCheckBox.Checked;
        selections.NewsgroupPermissions =
            GetSelectedPermissions(newsgroupPermissionsWebGrid.Rows);

        // The returned ID is stored before the member loop, so a new permission has an ID by the
        // time members are attached to it.
        selections.ID = users.UpdatePermission(selections);

        bool selected;
        String description;
        // Every member row is written on each save: ticked rows are added and unticked rows
        // removed, keyed by the value of the Description cell.
        foreach (UltraGridRow row in membersWebGrid.Rows)
        {
            selected = (bool)row.Cells.FromKey("Selected").Value;
            description = (string)row.Cells.FromKey("Description").Value;
            if (selected)
            {
                users.AddPermissionMember(selections.ID, description);
            }
            else
            {
                users.RemovePermissionMember(selections.ID, description);
            }
        }
        Response.Redirect(ResolveClientUrl("~/Users/PermissionList.aspx"), true);
    }
    /// <summary>
    /// Rewrites each member's Description cell as HTML: a group or user icon, a link to its edit
    /// page when its ID is not empty, and the HTML-encoded description. This runs only on first
    /// load with bound data. For example, a user with ID g becomes an img tag, then &lt;a
    /// href="EditUser.aspx?id=g"&gt;, the encoded name and &lt;/a&gt;.
    /// </summary>
    protected void membersWebGrid_InitializeRow(object sender, RowEventArgs e)
    {
        if (e.Data == null || Page.IsPostBack)
        {
            return;
        }
        Member member = (Member)e.Data;
        string image = "";
        string link = "";
        string close = "";
        if (member.Group)
        {
            image = "~/Images/UserGroupSmall.png";
            if (member.GroupDetails != null && member.GroupDetails.ID != Guid.Empty)
            {
                link = "EditRole.aspx?id=" + member.GroupDetails.ID;
            }
        }
        else
        {
            image = "~/Images/UserSmall.png";
            if (member.UserDetails != null && member.UserDetails.ID != Guid.Empty)
            {
                link = "EditUser.aspx?id=" + member.UserDetails.ID;
            }
        }
        image = "<img src=\"" + ResolveClientUrl(image) + "\" align=\"absmiddle\"> ";
        if (!String.IsNullOrEmpty(link))
        {
            link = String.Format("<a href=\"{0}\">", link);
            close = "</a>";
        }
        e.Row.Cells.FromKey("Description").Value = image + link + Server.HtmlEncode(member.Description) + close;
    }
}
