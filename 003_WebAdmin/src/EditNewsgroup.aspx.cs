/*
 * Lets an administrator add, edit or delete one newsgroup, chosen by the name query value.
 * Page_Load fills the form from NewsgroupService only on the first request, and hides the delete
 * options when no name is given. The save, delete and delete-with-move handlers each read the name
 * from the request again, call the service and then redirect to the newsgroup list. Deleting with
 * a move runs page validation first, and the server validation handler checks the target picked in
 * the wildmat editor.
 */
#region Using directives

using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Database;

#endregion

public partial class Newsgroups_EditNewsgroup : System.Web.UI.Page
{
    #region Event handlers

    protected void Page_Load(object sender, EventArgs e)
    {
        // On a postback the form fields come back from posted data, so only the title is set and
        // the service is not queried again.
        if (Page.IsPostBack) {
            Title = "Edit Newsgroup";
            return;
        }

        Title = "Add Newsgroup";

        string strName = Request["name"];
        NewsgroupService newsgroupService = new NewsgroupService();
        Newsgroup newsgroup = new Newsgroup();

        // With no name the page is in add mode: there is nothing to delete, so the delete options
        // are hidden and the fields stay blank.
        if (string.IsNullOrEmpty(strName)) {
            deleteOptions.Visible = false;
            return;
        }

        newsgroup = newsgroupService.GetNewsgroupDetails(strName);

        Title = "Edit Newsgroup";
        nameTextBox.Text = newsgroup.Name;
        friendlyNameTextBox.Text = newsgroup.FriendlyName;
        descriptionTextBox.Text = newsgroup.Description;

        // Only the radio button that matches the loaded status is checked; a status outside these
        // three cases leaves every status button unchecked.
        switch (newsgroup.Status) {
            case GroupStatus.Active: activeRadioButton.Checked = true; break;
            case GroupStatus.Moderated: moderatedRadioButton.Checked = true; break;
            case GroupStatus.Archived: archivedRadioButton.Checked = true; break;
        }

        // As with status, a type outside these four cases leaves every type button unchecked.
        switch (newsgroup.Type) {
            case NewsgroupType.Forum: forumRadioButton.Checked = true; break;
            case NewsgroupType.Blog: blogRadioButton.Checked = true; break;
            case NewsgroupType.MediaLibrary: mediaLibraryRadioButton.Checked = true; break;
            case NewsgroupType.Binaries: binariesRadioButton.Checked = true; break;
        }
    }

    #endregion

    #region Controls event handlers

    protected void saveButton_Click(object sender, EventArgs e)
    {
        string strName = Request["name"];
        NewsgroupService newsgroupService = new NewsgroupService();
        Newsgroup newsgroup = new Newsgroup();

        // For an existing group the stored record is loaded first, so fields this form doesn't
        // edit keep their values; otherwise a new Newsgroup is filled in.
        if (! string.IsNullOrEmpty(strName))
            newsgroup = newsgroupService.GetNewsgroupDetails(strName);

        newsgroup.Name = nameTextBox.Text;
        newsgroup.FriendlyName = friendlyNameTextBox.Text;
        newsgroup.Description = descriptionTextBox.Text;

        // A blank friendly name falls back to the name. For example, name 'comp.test' with an
        // empty friendly name is saved with friendly name 'comp.test'.
        if (string.IsNullOrEmpty(newsgroup.FriendlyName))
            newsgroup.FriendlyName = newsgroup.Name;

        // Status becomes Active whenever neither Moderated nor Archived is checked.
        if (moderatedRadioButton.Checked)
            newsgroup.Status = GroupStatus.Moderated;
        else if (archivedRadioButton.Checked)
            newsgroup.Status = GroupStatus.Archived;
        else
            newsgroup.Status = GroupStatus.Active;

        // The checked type is applied; with none checked the loaded type, or the default of a new
        // Newsgroup, is kept.
        if (forumRadioButton.Checked)
            newsgroup.Type = NewsgroupType.Forum;
        else if (blogRadioButton.Checked)
            newsgroup.Type = NewsgroupType.Blog;
        else if (mediaLibraryRadioButton.Checked)
            newsgroup.Type = NewsgroupType.MediaLibrary;
        else if (binariesRadioButton.Checked)
            newsgroup.Type = NewsgroupType.Binaries;

        // The same call saves both a freshly built newsgroup and a loaded one.
        newsgroupService.UpdateNewsgroup(newsgroup);

        Response.Redirect(ResolveClientUrl("~/Newsgroups/Default.aspx"), true);
    }

    protected void deleteButton_Click(object sender, EventArgs e)
    {
        string strName = Request["name"];
        NewsgroupService newsgroupService = new NewsgroupService();

        // Unlike the move variant, no target group is passed, so only the group named in the query
        // is given to the service.
        newsgroupService.DeleteNewsgroup(strName);

        Response.Redirect(ResolveClientUrl("~/Newsgroups/Default.aspx"), true);
    }

    protected void deleteWithMoveButton_Click(object sender, EventArgs e)
    {
        // Validation is run and checked here, so the move only happens when the target passed
        // moveValidator; an invalid target leaves the user on this page.
        Page.Validate();
        if (! Page.IsValid)
            return;

        string strName = Request["name"];
        NewsgroupService newsgroupService = new NewsgroupService();

        newsgroupService.DeleteNewsgroupAndMoveMessages(strName, wildmatEditor.Wildmat);

        Response.Redirect(ResolveClientUrl("~/Newsgroups/Default.aspx"), true);
    }

    /// <summary>
    /// Accepts the target only if it is non-empty, differs from the current name when case is
    /// ignored, and is found in the core newsgroup cache. For example, moving 'Comp.Test' into
    /// 'comp.test' is rejected as the same group.
    /// </summary>
    protected void moveValidator_ServerValidate(object source, ServerValidateEventArgs args)
    {
        string strCurrentName = Request["name"];
        string strToGroupName = wildmatEditor.Wildmat;

        if (string.IsNullOrEmpty(strToGroupName)) {
            args.IsValid = false;
            return;
        }

        // Target must differ from the source group
        if (StringComparer.InvariantCultureIgnoreCase.Compare(strToGroupName, strCurrentName) == 0) {
            args.IsValid = false;
            return;
        }

        // Check for existance of target group
        if (CoreService.Current.NewsgroupCache[strToGroupName] == null) {
            args.IsValid = false;
            return;
        }

        args.IsValid = true;
    }

    #endregion
}
