/*
 * Adds or edits a moderation rule of one of two kinds. A LocalRule has notify-to and notify-from
 * addresses; an EmailRule has a moderator address; both cover the newsgroups given by a wildmat.
 * On first load an id in the query loads the rule, checks the radio button for its kind and
 * disables the other, so its kind can't be switched. Saving reloads the existing rule or creates
 * one of the chosen kind, copies the form into it and stores it through ModerationService.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANNEVEL.BrariZo.Moderation;
using LANNEVEL.BrariZo.Web.UI;

public class Moderation_EditRule : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.RadioButton LocalRadioButton;
    protected System.Web.UI.WebControls.TextBox LocalNotificationToTextBox;
    protected System.Web.UI.WebControls.TextBox LocalNotificationFromTextBox;
    protected System.Web.UI.WebControls.RadioButton EmailRadioButton;
    protected System.Web.UI.WebControls.TextBox EmailToTextBox;
    protected Controls_WildmatEditor WildmatEditor;
    protected System.Web.UI.WebControls.Button saveButton;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            string strId = Request["id"];
            Title = "Add Rule";

            if (!String.IsNullOrEmpty(strId))
            {
                try
                {
                    // A malformed id is ignored, and the page stays in add mode with empty fields.
                    Guid oId = new Guid(strId);

                    ModerationService oModerationService = new ModerationService();
                    Rule oRule = oModerationService.GetRuleDetails(oId);

                    // For a local rule the email text box is disabled as well; for an email rule
                    // only the local radio button is disabled.
                    if (oRule is LocalRule)
                    {
                        LocalRadioButton.Checked = true;
                        LocalNotificationToTextBox.Text = ((LocalRule) oRule).NotifyToAddress;
                        LocalNotificationFromTextBox.Text = ((LocalRule) oRule).NotifyFromAddress;

                        EmailRadioButton.Checked = false;
                        EmailRadioButton.Enabled = false;
                        EmailToTextBox.Enabled = false;
                    }
                    else if (oRule is EmailRule)
                    {
                        LocalRadioButton.Checked = false;
                        LocalRadioButton.Enabled = false;

                        EmailRadioButton.Checked = true;
                        EmailToTextBox.Text = ((EmailRule) oRule).ModeratorEmail;
                    }

                    WildmatEditor.Wildmat = oRule.Newsgroups;
                    Title = "Edit Rule";
                }
                catch (FormatException)
                {
                }
            }
        }
    }

    protected void saveButton_Click(object sender, EventArgs e)
    {
        string strID = Request["id"];

        ModerationService oService = new ModerationService();

        Rule oRule;
        if (!string.IsNullOrEmpty(strID))
        {
            try
            {
                // A malformed id ends the save without a redirect and leaves the form as posted.
                Guid oId = new Guid(strID);

                oRule = oService.GetRuleDetails(oId);
            }
            catch (FormatException)
            {
                return;
            }
        }
        else
        {
            // Only a new rule takes its kind from the radio buttons.
            if (LocalRadioButton.Checked)
            {
                oRule = new LocalRule();
            }
            else
            {
                oRule = new EmailRule();
            }

            oRule.Enabled = true;
        }

        oRule.Newsgroups = WildmatEditor.Wildmat;
        
        // The cast follows the checked radio. For an existing rule, Page_Load disabled the other
        // kind's radio, so the checked one matches the stored rule's type.
        if (LocalRadioButton.Checked)
        {
            ((LocalRule)oRule).NotifyToAddress = LocalNotificationToTextBox.Text;
            ((LocalRule)oRule).NotifyFromAddress = LocalNotificationFromTextBox.Text;
        }
        else
        {
            ((EmailRule)oRule).ModeratorEmail = EmailToTextBox.Text;
        }

        // All done. Save changes.
        oService.UpdateRule(oRule);

        // Returns to the rule list after saving.
        Response.Redirect(ResolveClientUrl("~/Moderation/RuleList.aspx"), true);
    }
}
