/*
 * Moderation queue page. A dropdown lists newsgroups with their queued-message counts, and picking
 * one rebinds the grid of queued articles. Each row links to a review page, deleting a row rejects
 * that message, and an ASP.NET client callback approves one. The callback takes two calls on the
 * same page instance: RaiseCallbackEvent stores the message ID, then GetCallbackResult approves
 * it.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Web;

public partial class Moderation_Queue : System.Web.UI.Page, ICallbackEventHandler
{
	/// <summary>
	/// Carries the callback argument from RaiseCallbackEvent to GetCallbackResult within a single
	/// callback request.
	/// </summary>
	private string _strApproveMessageID;

	#region Page actions

	protected void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
		{
			ModerationService _admin = new ModerationService();

			// The placeholder has an empty value, so no newsgroup counts as selected until one is
			// picked; real items show "name (count)" but keep the bare name as value, e.g.
			// "alt.test (3)" with value "alt.test".
			NewsgroupsDropDownList.Items.Add(new ListItem("< Select Newsgroup >", ""));
			
			foreach (Newsgroup _newsgroup in _admin.GetNewsgroupQueueList())
			{
				NewsgroupsDropDownList.Items.Add(new ListItem(String.Format("{0} ({1})", _newsgroup.Name, _newsgroup.MessageCount), _newsgroup.Name));
			}
		}
	}

	#endregion

	#region Grid events

	protected void QueueWebGrid_InitializeRow(Object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
	{
		if (e.Data == null) return;

		// The link carries the selected newsgroup, URL-encoded, and the article's Index so the
		// review page can locate it.
		e.Row.Cells.FromKey("Details").TargetURL = ResolveClientUrl("~/Moderation/ReviewArticle.aspx?newsgroup=" + HttpUtility.UrlEncode(NewsgroupsDropDownList.SelectedValue) + "&id=" + ((ArticleOverview)e.Data).Index);
		e.Row.Cells.FromKey("Details").Text = "Review";
	}

	protected void NewsgroupsDropDownList_SelectedIndexChanged(object sender, EventArgs e)
	{
		QueueWebGrid.DataBind();
	}

	protected void QueueWebGrid_DeleteRow(object sender, RowEventArgs e)
	{
		ModerationService _admin = new ModerationService();
		// Rejects by the row's ID cell, passing null as the second argument.
		_admin.Reject((string)e.Row.Cells.FromKey("ID").Value, null);
	}

	#endregion

	#region Client callbacks

	public string GetCallbackResult()
	{
		ModerationService _admin = new ModerationService();
		_admin.Approve(_strApproveMessageID, null);

		// Always returns an empty string, so the client gets no status back from the approval.
		return "";
	}

	public void RaiseCallbackEvent(string eventArgument)
	{
		_strApproveMessageID = eventArgument;
	}

	#endregion
}
