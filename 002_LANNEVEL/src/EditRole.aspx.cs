/*
 * Serves the page that adds or edits a user group identified by the "id" GUID parameter. For a new
 * group, the members grid is hidden and a note says the group must be saved first. For an existing
 * group, the name and default flag are loaded. Ticking or unticking a member's Selected cell adds
 * or removes that member through the grid's UpdateCell handler, not on save. The save button
 * writes only the name and the default flag, then returns to the group list.
 */
using System;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Common;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI;

public class Users_EditRole : System.Web.UI.Page
{
    protected TextBox groupNameTextBox;
    protected RequiredFieldValidator RequiredFieldValidator;
    protected CheckBox defaultCheckBox;
    protected HtmlGenericControl saveRequired;
    protected HtmlGenericControl availableMembers;
    protected UltraWebGrid membersWebGrid;
    protected LANNEVEL.BrariZo.Web.UI.ObjectDataSource ObjectDataSource1;
    protected Button saveButton;
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            Title = "Add User Group";
            String guidString = Request["id"];
            UsersService users = new UsersService();
            Group group = new Group();

            if (String.IsNullOrEmpty(guidString))
            {
                // hide members for non existant groups, show save note
                availableMembers.Visible = false;
                membersWebGrid.Visible = false;
                saveRequired.Visible = true;
            }
            else
            {
                try
                {
                    Guid id = new Guid(guidString);
                    group = users.GetGroupDetails(id);
                    Title = "Edit User Group";
                    if (!Page.IsPostBack)
                    {
                        groupNameTextBox.Text = group.Name;
                        defaultCheckBox.Checked = group.Default;
                        // The match is exact and case-sensitive, so only the name "Administrators"
                        // locks the name box.
                        if (group.Name == "Administrators")
                        {
                            // Don't allow edit on Administrators group
                            // just in case
                            groupNameTextBox.Enabled = false;
                        }
                    }
                }
                catch (FormatException)
                {
                    Response.Redirect(ResolveClientUrl("~/Users/RoleList.aspx"), true);
                }
            }
        }
    }
    /// <summary>
    /// Only edits to the Selected column act; the ID and Group cells of the same row say which
    /// member it is and whether that member is a group. An absent id does nothing, and a malformed
    /// one is ignored.
    /// </summary>
    protected void membersWebGrid_UpdateCell(object sender, CellEventArgs e)
    {
        if (e.Cell.Key != "Selected")
        {
            return;
        }

        string guidString = Request["id"];
        UsersService users = new UsersService();
        if (!String.IsNullOrEmpty(guidString))
        {
            try
            {
                Guid id = new Guid(guidString);
                Guid memberID = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;
                bool group = (bool)e.Cell.Row.Cells.FromKey("Group").Value;
                bool selected = (bool)e.Cell.Value;
                if (selected)
                {
                    users.AddGroupMember(id, memberID, group);
                }
                else
                {
                    users.RemoveGroupMember(id, memberID, group);
                }
            }
            catch (FormatException)
            {
                // don't know the groups guid
            }
        }
    }
    /// <summary>
    /// A new group gets its ID from UpdateGroup; membership is not changed here.
    /// </summary>
    protected void saveButton_Click(object sender, EventArgs e)
    {
        String guidString = Request["id"];
        UsersService users = new UsersService();
        Group group = new Group();
        if (!String.IsNullOrEmpty(guidString))
        {
            try
            {
                Guid id = new Guid(guidString);
                group = users.GetGroupDetails(id);
            }
            catch (FormatException)
            {
                Response.Redirect(ResolveClientUrl("~/Users/RoleList.aspx"), true);
            }
        }
        group.Name = groupNameTextBox.Text;
        group.Default = defaultCheckBox.Checked;
        group.ID = users.UpdateGroup(group);

        Response.Redirect(ResolveClientUrl("~/Users/RoleList.aspx"), true);
    }
    /// <summary>
    /// Reacts to any edited cell and converts the cell's Text with Convert.ChangeType, so the text
    /// must read as a boolean such as "True" or "False"; the id is parsed without a guard.
    /// </summary>
    protected void UltraWebGrid1_UpdateCell(object sender, CellEventArgs e)
    {
        UsersService users = new UsersService();
        Guid id = new Guid(Request["id"]);
        Guid memberID = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;
        bool group = (bool)e.Cell.Row.Cells.FromKey("Group").Value;
        bool selected = (bool)Convert.ChangeType(e.Cell.Text, typeof(bool));
        if (selected)
        {
            users.AddGroupMember(id, memberID, group);
        }
        else
        {
            users.RemoveGroupMember(id, memberID, group);
        }
    }
    /// <summary>
    /// Renders the Description cell as an icon, an optional edit link and HTML-encoded text, like
    /// the permission page's member grid, but it also runs on postbacks whenever row data is
    /// present.
    /// </summary>
    protected void UltraWebGrid1_InitializeRow(object sender, RowEventArgs e)
    {
        if (e.Data == null)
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
