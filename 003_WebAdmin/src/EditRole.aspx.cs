/*
 * Adds or edits a user group, chosen by a GUID in the id query value, and manages its members
 * through a grid. On the first load the form is filled from UsersService; with no id, the member
 * grid and availableMembers are hidden and saveRequired is shown instead. Saving loads the
 * existing group when there is one, copies the form fields onto it and stores it. The grid
 * handlers add or remove one member per edited cell, and render each member's description as an
 * icon with an optional link.
 */
#region Using directives

using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Database;
using LANNEVEL.BrariZo.Web.UI;
using WebAdmin;

#endregion

public partial class Users_EditRole : System.Web.UI.Page
{
    #region Event handlers

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack) {
            Title = "Add User Group";

            string strID = Request["id"];
            UsersService usersService = new UsersService();
            Group group = new Group();

            // A new group has no id to add members to, so the member parts are hidden until it is
            // saved.
            if (string.IsNullOrEmpty(strID)) {
                availableMembers.Visible = false;
                membersWebGrid.Visible = false;
                saveRequired.Visible = true;
                return;
            }

            try {
                Guid id = new Guid(strID);
                group = usersService.GetGroupDetails(id);

                Title = "Edit User Group";
                groupNameTextBox.Text = group.Name;
                defaultCheckBox.Checked = group.Default;
                // The group named Administrators can't be renamed from here, because its name box
                // is disabled.
                if (group.Name == "Administrators")
                    groupNameTextBox.Enabled = false;
            } catch (FormatException) {
                // A malformed id sends the user back to the group list; the redirect ends the
                // request, so the form stays unfilled.
                Response.Redirect(ResolveClientUrl("~/Users/RoleList.aspx"), true);
            }
        }
    }

    #endregion

    #region Controls event handlers

    protected void saveButton_Click(object sender, EventArgs e)
    {
        string strID = Request["id"];
        UsersService usersService = new UsersService();
        Group group = new Group();

        // As in Page_Load, a malformed id redirects before any update; without an id, a new Group
        // is saved.
        if (!string.IsNullOrEmpty(strID)) {
            try {
                Guid id = new Guid(strID);
                group = usersService.GetGroupDetails(id);
            } catch (FormatException) {
                Response.Redirect(ResolveClientUrl("~/Users/RoleList.aspx"), true);
            }
        }

        group.Name = groupNameTextBox.Text;
        group.Default = defaultCheckBox.Checked;
        
        // UpdateGroup returns the group's ID, which is stored back on the object.
        group.ID = usersService.UpdateGroup(group);

        Response.Redirect(ResolveClientUrl("~/Users/RoleList.aspx"), true);
    }

    #endregion

    #region Ultra WebGrid event handlers

    protected void UltraWebGrid1_UpdateCell(object sender, CellEventArgs e)
    {
        UsersService usersService = new UsersService();

        // Needs a valid GUID in the id query value; the Guid constructor throws otherwise.
        Guid groupId = new Guid(Request["id"]);
        Guid memberId = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;
        bool isGroup = (bool)e.Cell.Row.Cells.FromKey("Group").Value;
        // The edited cell's text is converted to a bool. A true value adds the row's user or group
        // to this group, and a false value removes it; the Group column tells the service which
        // kind of member it is.
        bool isMember = (bool)Convert.ChangeType(e.Cell.Text, typeof(System.Boolean));

        if (isMember)
            usersService.AddGroupMember(groupId, memberId, isGroup);
        else
            usersService.RemoveGroupMember(groupId, memberId, isGroup);
    }

    protected void UltraWebGrid1_InitializeRow(object sender, RowEventArgs e)
    {
        if (e.Data == null) {
            return;
        }

        Member member = (Member)e.Data;
        string image = "";
        string prefix = "";
        string postfix = "";

        if (member.Group) {
            image = "~/Images/UserGroupSmall.png";
            // A link is built only when the details exist and carry a non-empty ID; a member with
            // an empty ID shows its icon and text but no anchor.
            if (member.GroupDetails != null && member.GroupDetails.ID != Guid.Empty)
                prefix = "EditRole.aspx?id=" + member.GroupDetails.ID.ToString();
        } else {
            image = "~/Images/UserSmall.png";
            if (member.UserDetails != null && member.UserDetails.ID != Guid.Empty)
                prefix = "EditUser.aspx?id=" + member.UserDetails.ID.ToString();
        }

        // The icon path is resolved for the client, and a trailing space separates the icon from
        // the text.
        image = "<img src=\"" + ResolveClientUrl(image) + "\" align=\"absmiddle\"> ";
        if (!string.IsNullOrEmpty(prefix)) {
            prefix = string.Format("<a href=\"{0}\">", prefix);
            postfix = "</a>";
        }

        // Only the description is HTML-encoded, not the icon and anchor markup, so a name like
        // 'R&D' is shown as text inside the link rather than being read as markup.
        e.Row.Cells.FromKey("Description").Value = image + prefix + HttpUtility.HtmlEncode(member.Description) + postfix;
    }

    #endregion
}
