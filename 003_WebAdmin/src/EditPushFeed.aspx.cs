/*
 * Edits an existing push feed, chosen by a GUID in the id query value, and serves two client
 * callbacks for that feed. Page_Load copies the feed into the form on the first request, and sends
 * the user back to the feed list when the id is missing or malformed. saveButton_Click reloads the
 * feed, overwrites it with the form values and saves it. For a callback, ASP.NET calls
 * RaiseCallbackEvent first, which stores the event name in fields, and then GetCallbackResult,
 * which reads those fields and acts on the same feed id.
 */
#region Using directives

using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Database;
using LANNEVEL.BrariZo.NewsFeeds;
using LANNEVEL.BrariZo.Filtering;

#endregion

public partial class NewsFeeds_EditPushFeed : System.Web.UI.Page, ICallbackEventHandler
{
    #region Private variables

    /// <summary>
    /// Callback event name, set by RaiseCallbackEvent and read by GetCallbackResult within the same
    /// callback request.
    /// </summary>
    private string _strCallbackEvent;
    /// <summary>
    /// Text after the first tab of the callback argument; it is left unset when the argument has no
    /// tab.
    /// </summary>
    private string _strCallbackParameter;

    #endregion

    #region Event handlers

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack) {
            string strID = Request["id"];
            NewsFeedsService newsFeedsService = new NewsFeedsService();
            VirtualServerService vsService = new VirtualServerService();

            // There is no add mode here: without an id the page redirects to the feed list.
            if (!string.IsNullOrEmpty(strID)) {
                try {
                    // new Guid throws FormatException for a malformed id, and the catch turns that
                    // into a redirect.
                    Guid id = new Guid(strID);
                    PushFeed pushFeed = newsFeedsService.GetPushFeed(id);

                    // A method other than IHAVE or POST leaves both radio buttons unchecked.
                    if (pushFeed.Method == LANNEVEL.BrariZo.NewsFeeds.PushFeed.PushMethod.IHAVE)
                        IHaveRadioButton.Checked = true;
                    else if (pushFeed.Method == LANNEVEL.BrariZo.NewsFeeds.PushFeed.PushMethod.POST)
                        PostRadioButton.Checked = true;
                    KeepOriginalHeadersCheckBox.Checked = pushFeed.KeepOriginalHeaders;
                    NumberingServerCheckBox.Checked = pushFeed.NumberingServer;

                    WildmatEditor.Wildmat = pushFeed.Wildmat;

                    PathTextBox.Text = pushFeed.Path;
                    // The numbers are shown with ToString and parsed back with int.TryParse on
                    // save.
                    WorkerCountTextBox.Text = pushFeed.WorkerCount.ToString();
                    RetryLimitTextBox.Text = pushFeed.RetryLimit.ToString();
                    RetryDelayTextBox.Text = pushFeed.RetryDelay.ToString();
                } catch (FormatException) {
                    Response.Redirect(ResolveClientUrl("~/NewsFeeds/Default.aspx"), true);
                }
            } else {
                Response.Redirect(ResolveClientUrl("~/NewsFeeds/Default.aspx"), true);
            }
        }
    }

    #endregion

    #region Controls event handlers

    protected void saveButton_Click(object sender, EventArgs e)
    {
        string strID = Request["id"];
        NewsFeedsService newsFeedsService = new NewsFeedsService();

        if (!string.IsNullOrEmpty(strID)) {
            try {
                Guid id = new Guid(strID);
                PushFeed pushFeed = newsFeedsService.GetPushFeed(id);

                // With neither button checked, the feed keeps the method it was loaded with.
                if (IHaveRadioButton.Checked)
                    pushFeed.Method = LANNEVEL.BrariZo.NewsFeeds.PushFeed.PushMethod.IHAVE;
                else if (PostRadioButton.Checked)
                    pushFeed.Method = LANNEVEL.BrariZo.NewsFeeds.PushFeed.PushMethod.POST;
                pushFeed.KeepOriginalHeaders = KeepOriginalHeadersCheckBox.Checked;
                pushFeed.NumberingServer = NumberingServerCheckBox.Checked;
                pushFeed.Wildmat = WildmatEditor.Wildmat;
                pushFeed.Path = PathTextBox.Text;
                int workerCount, retryLimit, retryDelay;
                // All three numbers must parse as whole numbers before any of them is assigned. If
                // one fails, an alert is queued for the next render and the method returns without
                // saving or redirecting, so the user can correct the form. For example, '3'
                // parses, but '3.5' or an empty box fails.
                if (!int.TryParse(WorkerCountTextBox.Text, out workerCount) ||
                    !int.TryParse(RetryLimitTextBox.Text, out retryLimit) ||
                    !int.TryParse(RetryDelayTextBox.Text, out retryDelay)) {
                    ClientScript.RegisterStartupScript(GetType(), "InvalidNumber",
                        "alert('Worker count, retry limit and retry delay must be whole numbers.');", true);
                    return;
                }
                pushFeed.WorkerCount = workerCount;
                pushFeed.RetryLimit = retryLimit;
                pushFeed.RetryDelay = retryDelay;

                // A malformed id raises FormatException before this call, so nothing is
                // saved and the redirect below still runs.
                newsFeedsService.UpdatePushFeed(id, pushFeed);
            } catch (FormatException) {
                // Continue
            }
        }

        // Reached after a save or after a malformed id; with no id at all, nothing is saved.
        Response.Redirect("~/NewsFeeds/Default.aspx", true);
    }

    #endregion

    #region ICallbackEventHandler Implementation

    /// <summary>
    /// Returns the detected server name for the DetectServerName event. The PushAll event starts
    /// pushing all messages and returns an empty string, as do an unknown event, a missing id and a
    /// malformed id.
    /// </summary>
    public string GetCallbackResult()
    {
        string strID = Request["id"];
        NewsFeedsService service = new NewsFeedsService();

        if (! string.IsNullOrEmpty(strID)) {
            try {
                Guid id = new Guid(strID);

                if (_strCallbackEvent == "DetectServerName") {
                    return service.DetectServerName(id);
                } else if(_strCallbackEvent == "PushAll") {
                    service.PushAllMessages(id);
                }
            } catch (FormatException) {
                // Continue
            }
        }

        return string.Empty;
    }

    public void RaiseCallbackEvent(string eventArgument)
    {
        // Splits at the first tab only. 'PushAll' gives event 'PushAll' and no parameter, while
        // 'A', tab, 'b', tab, 'c' gives event 'A' and parameter 'b', tab, 'c'.
        int param = eventArgument.IndexOf('\t');
        if (param == -1) {
            _strCallbackEvent = eventArgument;
            return;
        }

        _strCallbackEvent = eventArgument.Substring(0, param);
        _strCallbackParameter = eventArgument.Substring(param + 1);
    }

    #endregion
}
