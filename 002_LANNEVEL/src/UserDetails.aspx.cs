/*
 * Serves the page that adds or edits a user identified by the "id" GUID parameter, covering login
 * type, network limits, profile fields and group membership. On first load an existing user is
 * copied into the form; the login-type buttons are locked, and the password box is enabled only
 * for Generic users. On save the user is reloaded or created, overwritten from every field and
 * stored with UpdateUser. A new password is set only if one was typed, and the user is then added
 * to or removed from each group in the roles grid. A malformed id sends the browser back to the
 * user list.
 */
using System;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Common;
using System.Web.UI.WebControls;
using System.Web.UI;
using LANNEVEL.BrariZo.Web;

public class Users_Default2 : System.Web.UI.Page
{
    protected RadioButton brarizoAuthRadioButton;
    protected RadioButton windowsAuthRadioButton;
    protected RadioButton windowsUserGroupRadioButton;
    protected TextBox usernameTextBox;
    protected TextBox passwordTextBox;
    protected Table Table1;
    protected Infragistics.WebUI.WebDataInput.WebMaskEdit netAddressWebMaskEdit;
    protected Infragistics.WebUI.WebDataInput.WebMaskEdit subnetMaskWebMaskEdit;
    protected TextBox hostNameTextBox;
    protected UltraWebGrid RolesUltraWebGrid;
    protected LANNEVEL.BrariZo.Web.UI.ObjectDataSource RolesObjectDataSource;
    protected CheckBox EnableProfileCheckBox;
    protected Table Table2;
    protected TextBox displayNameTextBox;
    protected TextBox publicEmailAddressTextBox;
    protected TextBox realNameTextBox;
    protected TextBox realEmailAddressTextBox;
    protected RadioButton gravatarRadioButton;
    protected RadioButton avatarRadioButton;
    protected TextBox avatarTextBox;
    protected TextBox homepageTextBox;
    protected TextBox roleTextBox;
    protected TextBox descriptionTextBox;
    protected TextBox signatureTextBox;
    protected Button saveButton;
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            Title = "Add User";
            String guidString = Request["id"];
            UsersService users = new UsersService();
            User user = new User();

            if (!String.IsNullOrEmpty(guidString))
            {
                try
                {
                    Guid id = new Guid(guidString);
                    user = users.GetUserDetails(id);
                    Title = "Edit User";

                    // Membership
                    brarizoAuthRadioButton.Enabled = false;
                    windowsAuthRadioButton.Enabled = false;
                    windowsUserGroupRadioButton.Enabled = false;
                    // Only Generic users can have a password typed here; Windows users and Windows
                    // groups get a disabled box.
                    passwordTextBox.Enabled = user.Type == UserType.Generic;
                    brarizoAuthRadioButton.Checked = (user.Type == UserType.Generic);
                    windowsAuthRadioButton.Checked = (user.Type == UserType.WindowsUser);
                    windowsUserGroupRadioButton.Checked = (user.Type == UserType.WindowsGroup);
                    usernameTextBox.Text = user.Username;

                    // Stored addresses are turned into the mask editors' text form here; on save
                    // the editors' Value is read back as a string.
                    netAddressWebMaskEdit.Text = ObjectBinder.GetMaskedIPAddress(user.NetAddress);
                    subnetMaskWebMaskEdit.Text = ObjectBinder.GetMaskedIPAddress(user.SubnetMask);
                    hostNameTextBox.Text = user.HostName;

                    // Profile
                    EnableProfileCheckBox.Checked = user.ProfileEnabled;
                    displayNameTextBox.Text = user.DisplayName;
                    publicEmailAddressTextBox.Text = user.PublicEmailAddress;
                    realNameTextBox.Text = user.RealName;
                    realEmailAddressTextBox.Text = user.EmailAddress;
                    gravatarRadioButton.Checked = user.UseGravatar;
                    avatarRadioButton.Checked = !user.UseGravatar;
                    // The avatar URL box is blanked for Gravatar users, so their stored URL is not
                    // shown.
                    avatarTextBox.Text = (user.UseGravatar) ? "" : user.AvatarUrl;
                    homepageTextBox.Text = user.HomePage;
                    roleTextBox.Text = user.Role;
                    descriptionTextBox.Text = user.Comments;
                    signatureTextBox.Text = user.Signature;
                }
                catch (FormatException)
                {
                    Response.Redirect(ResolveClientUrl("~/Users/UserList.aspx"), true);
                }
            }
        }
    }
    protected void saveButton_Click(object sender, EventArgs e)
    {
        String guidString = Request["id"];
        UsersService users = new UsersService();
        User user = new User();
        if (!String.IsNullOrEmpty(guidString))
        {
            try
            {
                Guid id = new Guid(guidString);
                user = users.GetUserDetails(id);
            }
            catch (FormatException)
            {
                Response.Redirect(ResolveClientUrl("~/Users/UserList.aspx"), true);
            }
        }
        // If no type button is checked, Type keeps its loaded value, or the default of a new User.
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
        user.NetAddress = netAddressWebMaskEdit.Value.ToString();
        user.SubnetMask = subnetMaskWebMaskEdit.Value.ToString();
        user.HostName = hostNameTextBox.Text;
        user.ProfileEnabled = EnableProfileCheckBox.Checked;
        user.DisplayName = displayNameTextBox.Text;
        user.PublicEmailAddress = publicEmailAddressTextBox.Text;
        user.RealName = realNameTextBox.Text;
        user.EmailAddress = realEmailAddressTextBox.Text;
        user.UseGravatar = gravatarRadioButton.Checked;
        // The URL is saved from the box even when Gravatar is chosen, so a Gravatar user loaded
        // with a blank box is saved with an empty URL unless something is typed in.
        user.AvatarUrl = avatarTextBox.Text;
        user.HomePage = homepageTextBox.Text;
        user.Role = roleTextBox.Text;
        user.Comments = descriptionTextBox.Text;
        user.Signature = signatureTextBox.Text;
        // The ID returned by UpdateUser is used by the password and group calls below, so a new
        // user exists before either runs.
        user.ID = users.UpdateUser(user);
        // An empty password box leaves the current password unchanged.
        if (!String.IsNullOrEmpty(passwordTextBox.Text))
        {
            users.ChangePassword(user.ID, passwordTextBox.Text);
        }
        Guid groupID;
        bool selected;
        // Each roles-grid row is applied: a ticked row adds the user to that group ID and an
        // unticked row removes it; false marks the member as a user, not a group.
        foreach (UltraGridRow row in RolesUltraWebGrid.Rows)
        {
            groupID = (Guid)row.Cells.FromKey("ID").Value;
            selected = (bool)row.Cells.FromKey("Selected").Value;
            if (selected)
            {
                users.AddGroupMember(groupID, user.ID, false);
            }
            else
            {
                users.RemoveGroupMember(groupID, user.ID, false);
            }
        }
        Response.Redirect(ResolveClientUrl("~/Users/UserList.aspx"), true);
    }
    /// <summary>
    /// Renders the Description cell as an icon, an optional edit link and HTML-encoded text, the
    /// same as the member grids; rows without bound data are skipped.
    /// </summary>
    protected void RolesUltraWebGrid_InitializeRow(object sender, RowEventArgs e)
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
