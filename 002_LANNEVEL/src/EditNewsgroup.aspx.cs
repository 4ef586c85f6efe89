/*
 * Serves an admin page that creates, edits, deletes or removes a newsgroup named by the "name"
 * request parameter. On first load an existing group's details are copied into the text boxes and
 * into one status radio button and one type radio button. On save the group is fetched again, or a
 * fresh Newsgroup is used when there is no name, then overwritten from the form and passed to
 * UpdateNewsgroup. Each action ends by redirecting to the newsgroup list with the response ended,
 * so no code after the redirect runs. Delete-with-move validates the page first, which runs
 * moveValidator_ServerValidate to check the target typed into the wildmat editor.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Common;

public class Newsgroups_EditNewsgroup : System.Web.UI.Page
{
    protected TextBox nameTextBox;
    protected RegularExpressionValidator RegularExpressionValidator;
    protected RequiredFieldValidator RequiredFieldValidator;
    protected TextBox friendlyNameTextBox;
    protected TextBox descriptionTextBox;
    protected RadioButton activeRadioButton;
    protected RadioButton moderatedRadioButton;
    protected RadioButton archivedRadioButton;
    protected RadioButton forumRadioButton;
    protected RadioButton blogRadioButton;
    protected RadioButton mediaLibraryRadioButton;
    protected RadioButton binariesRadioButton;

    protected Button saveButton;
    
    protected HtmlGenericControl deleteOptions;
    protected Button deleteButton;
    protected Button deleteWithMoveButton;

    protected Controls_WildmatEditor wildmatEditor;
    protected CustomValidator moveValidator;
    protected Button removeButton;

    protected void Page_Load(object sender, EventArgs e)
    {
        // On postback the controls keep their posted values, so only the title is set and the
        // reload below is skipped.
        if (Page.IsPostBack)
        {
            Title = "Edit Newsgroup";
            return;
        }
        else
        {
            Title = "Add Newsgroup";
        }
        String name = Request["name"];
        NewsgroupService newsgroups = new NewsgroupService();
        Newsgroup group = new Newsgroup();
        // A missing or empty name means a new group, so the blank form is left as it is.
        if (String.IsNullOrEmpty(name))
        {
            // hide options for new groups
            deleteOptions.Visible = false;
            return;
        }

        group = newsgroups.GetNewsgroupDetails(name);
        Title = "Edit Newsgroup";

        nameTextBox.Text = group.Name;
        friendlyNameTextBox.Text = group.FriendlyName;
        descriptionTextBox.Text = group.Description;

        // A status outside these three cases leaves every status button unchecked.
        switch (group.Status)
        {
            case GroupStatus.Moderated:
                moderatedRadioButton.Checked = true;
                break;

            case GroupStatus.Archived:
                archivedRadioButton.Checked = true;
                break;

            case GroupStatus.Active:
                activeRadioButton.Checked = true;
            break;
        }

        // As with status, a type outside these four cases leaves every type button unchecked.
        switch (group.Type)
        {
            case NewsgroupType.Forum:
                forumRadioButton.Checked = true;
                break;

            case NewsgroupType.Blog:
                blogRadioButton.Checked = true;
                break;

            case NewsgroupType.MediaLibrary:
                mediaLibraryRadioButton.Checked = true;
                break;

            case NewsgroupType.Binaries:
                binariesRadioButton.Checked = true;
                break;
        }
    }
    protected void saveButton_Click(object sender, EventArgs e)
    {
        String name = Request["name"];
        NewsgroupService newsgroups = new NewsgroupService();
        Newsgroup group = new Newsgroup();
        // Loading the stored group first means the update starts from the existing record rather
        // than from a blank Newsgroup.
        if (!String.IsNullOrEmpty(name))
        {
            group = newsgroups.GetNewsgroupDetails(name);
        }

        // update existing details
        group.Name = nameTextBox.Text;
        group.FriendlyName = friendlyNameTextBox.Text;
        group.Description = descriptionTextBox.Text;
        // An empty friendly name falls back to the group name, so a group named "alt.test" with a
        // blank box is saved with friendly name "alt.test".
        if (String.IsNullOrEmpty(group.FriendlyName))
        {
            group.FriendlyName = group.Name;
        }
        // Moderated is checked first, then Archived; anything else, including no button checked,
        // saves Active.
        if (moderatedRadioButton.Checked)
        {
            group.Status = GroupStatus.Moderated;
        }
        else if (archivedRadioButton.Checked)
        {
            group.Status = GroupStatus.Archived;
        }
        else
        {
            group.Status = GroupStatus.Active;
        }
        // The checked type is written back.
        if (forumRadioButton.Checked)
        {
            group.Type = NewsgroupType.Forum;
        }
        else if (blogRadioButton.Checked)
        {
            group.Type = NewsgroupType.Blog;
        }
        else if (mediaLibraryRadioButton.Checked)
        {
            group.Type = NewsgroupType.MediaLibrary;
        }
        else if (binariesRadioButton.Checked)
        {
            group.Type = NewsgroupType.Binaries;
        }
        // If no type button is checked, Type keeps its loaded value, or the default of a new
        // Newsgroup.
        newsgroups.UpdateNewsgroup(group);

        Response.Redirect(ResolveClientUrl("~/Newsgroups/Default.aspx"), true);
    }
    protected void deleteButton_Click(object sender, EventArgs e)
    {
        String name = Request["name"];
        NewsgroupService newsgroups = new NewsgroupService();
        newsgroups.DeleteNewsgroup(name);

        Response.Redirect(ResolveClientUrl("~/Newsgroups/Default.aspx"), true);
    }
    protected void deleteWithMoveButton_Click(object sender, EventArgs e)
    {
        // Validate is called explicitly so that moveValidator runs on this click; if the target is
        // rejected, the method returns before anything is deleted.
        Page.Validate();
        if (!Page.IsValid)
        {
            return;
        }

        String name = Request["name"];
        NewsgroupService newsgroups = new NewsgroupService();
        // The text of the wildmat editor is passed as the destination for the messages of the
        // deleted group.
        newsgroups.DeleteNewsgroupAndMoveMessages(name, wildmatEditor.Wildmat);

        Response.Redirect(ResolveClientUrl("~/Newsgroups/Default.aspx"), true);
    }
    protected void removeButton_Click(object sender, EventArgs e)
    {
        String name = Request["name"];
        NewsgroupService newsgroups = new NewsgroupService();
        newsgroups.RemoveNewsgroup(name);

        Response.Redirect(ResolveClientUrl("~/Newsgroups/Default.aspx"), true);
    }
    protected void moveValidator_ServerValidate(object source, ServerValidateEventArgs args)
    {
        // disallow:
        // - empty input
        // - move target = current newsgroup
        // - move target doesn't exist
        String name = Request["name"];
        // The checks run in order, and the first one that fails rejects the target.
        if (String.IsNullOrEmpty(wildmatEditor.Wildmat))
        {
            args.IsValid = false;
        }
        else if (StringComparer.InvariantCultureIgnoreCase.Compare(wildmatEditor.Wildmat, name) == 0)
        {
            // The comparison ignores case under the invariant culture, so the target "Alt.Test" is
            // rejected while editing "alt.test".
            args.IsValid = false;
        }
        else if (VirtualServer.Current.Newsgroups[wildmatEditor.Wildmat] == null)
        {
            // The target must resolve through the newsgroup indexer of the current virtual server;
            // a null result rejects it.
            args.IsValid = false;
        }
        else
        {
            args.IsValid = true;
        }
    }
}
