/*
 * Adds or edits a mailing list through MailGatewayService. The list has a name, a newsgroup
 * wildmat, internal or external mode, posting settings, POP3 pull-feed settings, a subject tag and
 * push-feed subscription settings. On first load an id in the query loads the list and fills every
 * field; a malformed id returns the user to the list overview. Both buttons call Save, which loads
 * or creates the list, copies the form into it and stores it. Save then returns the ID, which the
 * Subscribers button uses to open that list's subscriber page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANNEVEL.Common.Scripting;
using LANNEVEL.BrariZo.MailGateway;
using LANNEVEL.BrariZo.Moderation;
using LANNEVEL.BrariZo.Web.UI;

public class MailingLists_EditMailingList : System.Web.UI.Page
{
    protected Controls_WildmatEditor NewsgroupWildmatEditor;
    protected System.Web.UI.WebControls.Button AutoConfigureButton;
    protected System.Web.UI.WebControls.TextBox NameTextBox;
    protected System.Web.UI.WebControls.RequiredFieldValidator NameRequiredFieldValidator;
    protected System.Web.UI.HtmlControls.HtmlInputRadioButton InternalRadioButton;
    protected System.Web.UI.HtmlControls.HtmlGenericControl InternalLabel;
    protected System.Web.UI.HtmlControls.HtmlInputRadioButton ExternalRadioButton;
    protected System.Web.UI.HtmlControls.HtmlGenericControl ExternalLabel;
    protected System.Web.UI.WebControls.Panel InternalPanel;
    protected System.Web.UI.WebControls.TextBox SmtpReceiveAddressTextBox;
    protected System.Web.UI.WebControls.CheckBox SubscriptionRequiredCheckBox;
    protected System.Web.UI.WebControls.CheckBox BypassAccessControlCheckBox;
    protected System.Web.UI.WebControls.Panel ExternalPanel;
    protected System.Web.UI.WebControls.TextBox POP3ServerTextBox;
    protected System.Web.UI.WebControls.TextBox POP3PortTextBox;
    protected System.Web.UI.WebControls.RequiredFieldValidator PortRequiredFieldValidator;
    protected System.Web.UI.WebControls.RegularExpressionValidator PortRegularExpressionValidator;
    protected System.Web.UI.WebControls.TextBox POP3UsernameTextBox;
    protected System.Web.UI.WebControls.TextBox POP3PasswordTextBox;
    protected System.Web.UI.WebControls.TextBox POP3IntervalTextBox;
    protected System.Web.UI.WebControls.RequiredFieldValidator IntervalRequiredFieldValidator;
    protected System.Web.UI.WebControls.RegularExpressionValidator IntervalRegularExpressionValidator;
    protected System.Web.UI.WebControls.TextBox SubjectTagTextBox;
    protected System.Web.UI.WebControls.CheckBox RemoveSubjectTagCheckBox;
    protected System.Web.UI.WebControls.Panel SubscriptionPanel;
    protected System.Web.UI.WebControls.TextBox SubscribeAddressTextBox;
    protected System.Web.UI.WebControls.TextBox UnsubscribeAddressTextBox;
    protected System.Web.UI.WebControls.CheckBox ReplyToListCheckBox;
    protected System.Web.UI.WebControls.TextBox WelcomeMessageTextBox;
    protected System.Web.UI.WebControls.TextBox GoodbyeMessageTextBox;
    protected System.Web.UI.WebControls.Button SubscribersButton;
    protected System.Web.UI.WebControls.Button saveButton;

    protected void Page_Load(object sender, EventArgs e)
    {
        // The label targets are set on every request because ClientID is known only at run time;
        // this lets a click on a label select its radio button.
        InternalLabel.Attributes.Add("for", InternalRadioButton.ClientID);
        ExternalLabel.Attributes.Add("for", ExternalRadioButton.ClientID);

        if (!Page.IsPostBack)
        {
            // The title stays "Add Mailing List" unless an id loads an existing list below.
            Title = "Add Mailing List";

            string strId = Request["id"];

            MailGatewayService oModerationService = new MailGatewayService();

            MailingList oMailingList = new MailingList();
            if (!String.IsNullOrEmpty(strId))
            {
                try
                {
                    // Any FormatException raised in this block, including one from the Guid
                    // constructor, sends the user back to the list overview.
                    Guid oId = new Guid(strId);

                    oMailingList = oModerationService.GetMailingListDetails(oId);
                    Title = "Edit Mailing List";

                    NewsgroupWildmatEditor.Wildmat = oMailingList.Newsgroup;

                    NameTextBox.Text = oMailingList.Name;

                    // Only the external case changes the controls, so the markup's defaults must
                    // show the internal choice and panel. Here the radios are swapped, the
                    // internal panel is hidden and the external one is shown by removing its
                    // style.
                    if (!oMailingList.Internal)
                    {
                        InternalRadioButton.Checked = false;
                        ExternalRadioButton.Checked = true;

                        InternalPanel.Attributes.Add("style", "display: none");
                        ExternalPanel.Attributes.Remove("style");
                    }

                    SmtpReceiveAddressTextBox.Text = oMailingList.Posting.ReceiveAddress;
                    SubscriptionRequiredCheckBox.Checked = oMailingList.Posting.SubscriptionRequired;
                    BypassAccessControlCheckBox.Checked = oMailingList.Posting.BypassAccessControl;

                    POP3ServerTextBox.Text = oMailingList.PullFeed.Server;
                    // Port and interval are numbers on the object and are shown as text; Save
                    // parses them back.
                    POP3PortTextBox.Text = oMailingList.PullFeed.Port.ToString();
                    POP3UsernameTextBox.Text = oMailingList.PullFeed.Username;
                    POP3PasswordTextBox.Text = oMailingList.PullFeed.Password;
                    POP3IntervalTextBox.Text = oMailingList.PullFeed.Interval.ToString();

                    SubjectTagTextBox.Text = oMailingList.SubjectTag;
                    RemoveSubjectTagCheckBox.Checked = oMailingList.RemoveSubjectTag;

                    SubscribeAddressTextBox.Text = oMailingList.PushFeed.SubscribeAddress;
                    UnsubscribeAddressTextBox.Text = oMailingList.PushFeed.UnsubscribeAddress;
                    ReplyToListCheckBox.Checked = oMailingList.PushFeed.ReplyToList;
                    WelcomeMessageTextBox.Text = oMailingList.PushFeed.WelcomeMessage;
                    GoodbyeMessageTextBox.Text = oMailingList.PushFeed.GoodbyeMessage;
                }
                catch (FormatException)
                {
                    Response.Redirect(ResolveClientUrl("~/MailingLists/Default.aspx"), true);
                }

            }
        }
    }

    /// <summary>
    /// Builds the list from the form and stores it, returning the ID the service reports; both
    /// button handlers go through here.
    /// </summary>
    private Guid Save()
    {
        string strID = Request["id"];

        MailGatewayService oService = new MailGatewayService();

        MailingList oMailingList = new MailingList();
        // An existing list is reloaded first, so properties the form doesn't show keep their
        // stored values; only a new list is marked enabled.
        if (!string.IsNullOrEmpty(strID))
        {
            Guid oId = new Guid(strID);
            oMailingList = oService.GetMailingListDetails(oId);
        }
        else
        {
            oMailingList.Enabled = true;
        }

        oMailingList.Newsgroup = NewsgroupWildmatEditor.Wildmat;
        oMailingList.Name = NameTextBox.Text;

        // Internal is true only when the internal radio is checked; the posting settings and the
        // pull-feed settings are both written whichever mode is chosen.
        oMailingList.Internal = InternalRadioButton.Checked;
        oMailingList.Posting.ReceiveAddress = SmtpReceiveAddressTextBox.Text;
        oMailingList.Posting.SubscriptionRequired = SubscriptionRequiredCheckBox.Checked;
        oMailingList.Posting.BypassAccessControl = BypassAccessControlCheckBox.Checked;

        oMailingList.PullFeed.Server = POP3ServerTextBox.Text;
        // int.Parse throws on empty or non-numeric text, so the port and interval fields must hold
        // whole numbers when Save runs; for example "110" gives 110.
        oMailingList.PullFeed.Port = int.Parse(POP3PortTextBox.Text);
        oMailingList.PullFeed.Username = POP3UsernameTextBox.Text;
        oMailingList.PullFeed.Password = POP3PasswordTextBox.Text;
        oMailingList.PullFeed.Interval = int.Parse(POP3IntervalTextBox.Text);

        oMailingList.SubjectTag = SubjectTagTextBox.Text;
        oMailingList.RemoveSubjectTag = RemoveSubjectTagCheckBox.Checked;

        oMailingList.PushFeed.SubscribeAddress = SubscribeAddressTextBox.Text;
        oMailingList.PushFeed.UnsubscribeAddress = UnsubscribeAddressTextBox.Text;
        oMailingList.PushFeed.ReplyToList = ReplyToListCheckBox.Checked;
        oMailingList.PushFeed.WelcomeMessage = WelcomeMessageTextBox.Text;
        oMailingList.PushFeed.GoodbyeMessage = GoodbyeMessageTextBox.Text;

        // All done. Save changes.
        Guid oID = oService.UpdateMailingList(oMailingList);
        
        return oID;
    }

    protected void saveButton_Click(object sender, EventArgs e)
    {
        Save();

        // Saving always returns to the list overview.
        Response.Redirect(ResolveClientUrl("~/MailingLists/Default.aspx"), true);
    }

    protected void SubscribersButton_Click(object sender, EventArgs e)
    {
        // The ID returned by Save is used rather than the query value, so a list created on this
        // page can go straight to its subscribers.
        Guid oID = Save();

        Response.Redirect(ResolveClientUrl("~/MailingLists/Subscribers.aspx?id=" + oID.ToString()), true);
    }
}
