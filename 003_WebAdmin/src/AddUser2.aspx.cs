/*
 * Shows a form that adds a user or, when the request carries an id, loads that user through
 * UsersService and fills the fields for editing. Page_Load fills the controls only on the first
 * request. saveButton_Click reloads the same user from the id, copies the form values back onto it
 * and saves it. It then sets a password if one was typed and writes group membership from the
 * roles grid. RolesUltraWebGrid_InitializeRow builds each grid row's HTML from an icon and the
 * member's encoded description, linked to its edit page when an ID is known.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using WebAdmin;

public partial class Users_Default2 : Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // The controls are filled only on the first request, so values restored on postback are
        // not overwritten.
        if (!this.Page.IsPostBack)
        {
            Title = "Add User";

            string id = Request["id"];
            UsersService service = new UsersService();
            // With no id this empty User stays in place, so the form opens blank for adding.
            User user = new User();
            if (!String.IsNullOrEmpty(id))
            {
                try
                {
                    // new Guid throws FormatException for text that is not a GUID, such as "abc";
                    // the catch below then redirects to the user list and ends the request.
                    Guid oid = new Guid(id);
                    user = service.GetUserDetails(oid);

                    Title = "Edit User";
                    // Once a user exists all three authentication choices are locked, so the type
                    // cannot be changed while editing.
                    brarizoAuthRadioButton.Enabled = false;
                    windowsAuthRadioButton.Enabled = false;
                    windowsUserGroupRadioButton.Enabled = false;

                    // A password can be typed only for Generic users; for Windows users and groups
                    // the box stays disabled.
                    passwordTextBox.Enabled = user.Type == UserType.Generic;
                    brarizoAuthRadioButton.Checked = user.Type == UserType.Generic;
                    windowsAuthRadioButton.Checked = user.Type == UserType.WindowsUser;
                    windowsUserGroupRadioButton.Checked = user.Type == UserType.WindowsGroup;
                    usernameTextBox.Text = user.Username;
                    netAddressWebMaskEdit.Text = ObjectBinder.GetMaskedIPAddress(user.NetAddress);
                    subnetMaskWebMaskEdit.Text = ObjectBinder.GetMaskedIPAddress(user.SubnetMask);
                    hostNameTextBox.Text = user.HostName;
                    EnableProfileCheckBox.Checked = user.ProfileEnabled;
                    displayNameTextBox.Text = user.DisplayName;
                    publicEmailAddressTextBox.Text = user.PublicEmailAddress;
                    realNameTextBox.Text = user.RealName;
                    realEmailAddressTextBox.Text = user.EmailAddress;
                    gravatarRadioButton.Checked = user.UseGravatar;
                    avatarRadioButton.Checked = !user.UseGravatar;
                    // When Gravatar is chosen the custom avatar box is left empty instead of
                    // showing the stored URL.
                    avatarTextBox.Text = user.UseGravatar ? "" : user.AvatarUrl;
                    homepageTextBox.Text = user.HomePage;
                    roleTextBox.Text = user.Role;
                    descriptionTextBox.Text = user.Comments;
                    signatureTextBox.Text = user.Signature;
                }
                catch (FormatException)
                {
                    // invalid user ID, redirect to user list
                    Response.Redirect(this.ResolveClientUrl("~/Users/UserList.aspx"), true);
                }
            }
        }
    }

    /// <summary>
    /// The user is loaded again from the id rather than kept from the first request. With no id a
    /// new User is filled in and saved.
    /// </summary>
    protected void saveButton_Click(object sender, EventArgs e)
    {
        string id = Request["id"];
        UsersService service = new UsersService();
        User user = new User();
        if (!String.IsNullOrEmpty(id))
        {
            try
            {
                Guid oid = new Guid(id);
                user = service.GetUserDetails(oid);
            }
            catch (FormatException)
            {
                // invalid user ID, redirect to user list
                Response.Redirect(this.ResolveClientUrl("~/Users/UserList.aspx"), true);
            }
        }

        // If no type button is checked, Type keeps the loaded value, or the new User's default.
        if (brarizoAuthRadioButton.Checked)
        {
            user.Type = UserType.Generic;
        }
        else if (windowsAuthRadioButton.Checked)
        {
            user.Type = UserType.WindowsUser;
        }
        else if (windowsUserGroupRadioButton.Checked)
        {
            user.Type = UserType.WindowsGroup;
        }

        user.Username = usernameTextBox.Text;
        // The masked IP fields are read through Value here, while Page_Load writes them through
        // Text.
        user.NetAddress = netAddressWebMaskEdit.Value.ToString();
        user.SubnetMask = subnetMaskWebMaskEdit.Value.ToString();
        user.HostName = hostNameTextBox.Text;
        user.ProfileEnabled = EnableProfileCheckBox.Checked;
        user.DisplayName = displayNameTextBox.Text;
        user.PublicEmailAddress = publicEmailAddressTextBox.Text;
        user.RealName = realNameTextBox.Text;
        user.EmailAddress = realEmailAddressTextBox.Text;
        user.UseGravatar = gravatarRadioButton.Checked;
        user.AvatarUrl = avatarTextBox.Text;
        user.HomePage = homepageTextBox.Text;
        user.Role = roleTextBox.Text;
        user.Comments = descriptionTextBox.Text;
        user.Signature = signatureTextBox.Text;

        // UpdateUser's return value becomes the ID, and the password and membership calls below
        // use it; this gives a newly added user a usable ID.
        user.ID = service.UpdateUser(user);

        // An empty password box leaves the password unchanged.
        if (!String.IsNullOrEmpty(passwordTextBox.Text))
        {
            service.ChangePassword(user.ID, passwordTextBox.Text);
        }

        Guid id2;
        bool selected;
        // Each row holds a group ID and a Selected flag. Checked rows add the user to that group
        // and unchecked rows remove the user, so every listed group is written on each save.
        foreach (Infragistics.WebUI.UltraWebGrid.UltraGridRow row in RolesUltraWebGrid.Rows)
        {
            id2 = (Guid) row.Cells.FromKey("ID").Value;
            selected = (bool) row.Cells.FromKey("Selected").Value;

            if (selected)
                service.AddGroupMember(id2, user.ID, false);
            else
                service.RemoveGroupMember(id2, user.ID, false);
        }

        // go back
        Response.Redirect(this.ResolveClientUrl("~/Users/UserList.aspx"), true);
    }

    /// <summary>
    /// Rows with no bound data are left as they are.
    /// </summary>
    protected void RolesUltraWebGrid_InitializeRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
    {
        if (e.Data == null)
            return;

        Member member = (Member)e.Data;
        string icon = "";
        string edit_url = "";
        string url_post = "";
        // Groups link to EditRole.aspx and users to EditUser.aspx; no link is made when the
        // details are null or their ID is Guid.Empty.
        if (member.Group)
        {
            icon = "~/Images/UserGroupSmall.png";
            if (member.GroupDetails != null && member.GroupDetails.ID != Guid.Empty)
                edit_url = "EditRole.aspx?id=" + member.GroupDetails.ID.ToString();
        }
        else
        {
            icon = "~/Images/UserSmall.png";
            if (member.UserDetails != null && member.UserDetails.ID != Guid.Empty)
                edit_url = "EditUser.aspx?id=" + member.UserDetails.ID.ToString();
        }

        icon = "<img src=\"" + this.ResolveClientUrl(icon) + "\" align=\"absmiddle\"> ";
        if (!String.IsNullOrEmpty(edit_url))
        {
            edit_url = String.Format("<a href=\"{0}\">", edit_url);
            url_post = "</a>";
        }

        // Only the description is HTML-encoded, because the icon and anchor are markup built here.
        // For example, a group named "A&B" with a known ID shows the icon, then A&amp;B inside a
        // link to EditRole.aspx?id= followed by its ID.
        e.Row.Cells.FromKey("Description").Value = icon + edit_url + HttpUtility.HtmlEncode(member.Description) + url_post;
    }
}
