/*
 * Shows one page of threads from the session's current newsgroup in a paged grid. Each row has the
 * subject and starter, the last poster with a UTC date, and the reply count. Rows are filled only
 * by DataBind or a page change. PageIndexChanged stores the new index before refilling, because
 * the fill reads it. Each fill fetches only one page of threads, newest replies first, and sets
 * the page count from the total the group reports.
 */
using System;
using System.Web.UI.WebControls;
using System.Drawing;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.Shared;
using LANNEVEL.BrariZo.Web.UI;
using System.Web;
using System.Web.UI;
using LANNEVEL.Common.Net;

namespace LANNEVEL.BrariZo.Web.UI
{
	[ToolboxData("<{0}:TopicList runat=server></{0}:TopicList>")]
	public class TopicList : WebControl
	{
		string _strNewsgroup;
		TimeZone _oTimeZone;
		UltraWebGrid _oGrid;

		public TopicList()
		{
			// The time zone defaults to the server's current zone.
			_oTimeZone = TimeZone.CurrentTimeZone;
			_oGrid = InfragisticsHelper.CreateGrid(37);

			UltraGridBand oAllBand = new UltraGridBand();
			_oGrid.Bands.Add(oAllBand);

			UltraGridColumn oThreadNameColumn = new UltraGridColumn();
			oThreadNameColumn.Key = "Subject";
			oThreadNameColumn.Header.Caption = "Thread";
			oThreadNameColumn.Width = new Unit(515, UnitType.Pixel);
			oAllBand.Columns.Add(oThreadNameColumn);

			UltraGridColumn oThreadUpdatedByColumn = new UltraGridColumn();
			oThreadUpdatedByColumn.Key = "LastPost";
			oThreadUpdatedByColumn.Header.Caption = "Last Post";
			oThreadUpdatedByColumn.Width = new Unit(180, UnitType.Pixel);
			oThreadUpdatedByColumn.CellStyle.HorizontalAlign = HorizontalAlign.Right;
			oThreadUpdatedByColumn.CellStyle.BackColor = Color.FromArgb(246, 246, 246);
			oAllBand.Columns.Add(oThreadUpdatedByColumn);

			UltraGridColumn oNumRepliesColumn = new UltraGridColumn();
			oNumRepliesColumn.Key = "Replies";
			oNumRepliesColumn.Header.Caption = "Replies";
			oNumRepliesColumn.Width = new Unit(55, UnitType.Pixel);
			oNumRepliesColumn.CellStyle.HorizontalAlign = HorizontalAlign.Center;
			oNumRepliesColumn.CellStyle.BackColor = Color.FromArgb(246, 246, 246);
			oAllBand.Columns.Add(oNumRepliesColumn);

			_oGrid.DisplayLayout.Pager.StyleMode = PagerStyleMode.QuickPages;
			_oGrid.DisplayLayout.Pager.AllowPaging = true;
			// Custom paging means the grid holds only the current page's rows, so PageCount must
			// be set by hand in PopulateGrid.
			_oGrid.DisplayLayout.Pager.AllowCustomPaging = true;
			_oGrid.DisplayLayout.Pager.PageSize = 25;

			_oGrid.PageIndexChanged += new PageIndexChangedEventHandler(PageIndexChanged);

			Controls.Add(_oGrid);
		}

		/// <summary>
		/// PageSize also sets how many threads each fill requests.
		/// </summary>
		public int PageSize
		{
			get
			{
				return _oGrid.DisplayLayout.Pager.PageSize;
			}

			set
			{
				_oGrid.DisplayLayout.Pager.PageSize = value;
			}
		}

		public override void DataBind()
		{
			base.DataBind();
			// The grid is filled only after the base binding has run.
			PopulateGrid();
		}

		private void PageIndexChanged(object sender, PageEventArgs e)
		{
			// The index must be stored first, because PopulateGrid computes its start record from
			// CurrentPageIndex.
			_oGrid.DisplayLayout.Pager.CurrentPageIndex = e.NewPageIndex;
			PopulateGrid();
		}

		private void PopulateGrid()
		{
			_oGrid.Rows.Clear();

			// The page index is treated as 1-based. For example, with 25 per page, page 1 starts
			// at record 0 and page 3 starts at record 50.
			int nRecStartIndex = _oGrid.DisplayLayout.Pager.PageSize * (_oGrid.DisplayLayout.Pager.CurrentPageIndex - 1);
			int nTotalRecords;
			LANNEVEL.BrariZo.Common.ThreadOverview[] results = BrariZoSession.CurrentGroup.GetThreadOverview(LANNEVEL.BrariZo.Common.ThreadSortOrder.RecentRepliesFirst, nRecStartIndex, _oGrid.DisplayLayout.Pager.PageSize, out nTotalRecords);

			// The page count is rounded up. For example, 51 threads at 25 per page gives
			// ceil(2.04) = 3 pages, and 0 threads gives 0 pages.
			_oGrid.DisplayLayout.Pager.PageCount = (int)Math.Ceiling((float)nTotalRecords / _oGrid.DisplayLayout.Pager.PageSize);

			UrlHelper oUrlHelper = new UrlHelper();
			foreach (LANNEVEL.BrariZo.Common.ThreadOverview oThread in results)
			{
				UltraGridRow oRow = new UltraGridRow();

				// The author header is decoded for the current group, then turned into a profile
				// link or encoded plain text.
				string strAuthor = LANNEVEL.BrariZo.Common.Overview.GetHeaderString(oThread.StartMessage.Author, BrariZoSession.CurrentGroup.Name, false);

				strAuthor = oUrlHelper.GetAuthorLink(this, strAuthor);

				string strSubject = LANNEVEL.BrariZo.Common.Overview.GetHeaderString(oThread.StartMessage.Subject, BrariZoSession.CurrentGroup.Name, true);
				string strLink = UrlHelper.GetArticleLink(this, oThread.StartMessage, BrariZoSession.CurrentGroup);
				UltraGridCell oIconCell = new UltraGridCell();
				oIconCell.Key = "Subject";
				oIconCell.Value = string.Format(@"<span class=""threadTopic""><a href=""{0}"">{1}</a></span><br /><span class=""threadAuthor"">by {2}</span>", strLink, HttpUtility.HtmlEncode(strSubject), strAuthor);
				oRow.Cells.Add(oIconCell);

				LANNEVEL.BrariZo.Common.Overview oLastReply;
				// A thread without a dated last reply falls back to its start message, so
				// unanswered threads show the starter's name and date.
				if (oThread.LastReply.Date != null)
				{
					oLastReply = oThread.LastReply;
				}
				else
				{
					oLastReply = oThread.StartMessage;
				}

				strAuthor = LANNEVEL.BrariZo.Common.Overview.GetHeaderString(oLastReply.Author, BrariZoSession.CurrentGroup.Name, false);
				strAuthor = oUrlHelper.GetAuthorLink(this, strAuthor);

				// The date header is decoded to a string, then parsed into a time-zone-aware
				// value.
				DateTimeTZ dt = new DateTimeTZ(LANNEVEL.BrariZo.Common.Overview.GetHeaderString(oLastReply.Date, BrariZoSession.CurrentGroup.Name, true));

				string strDate;
				string strTime = dt.UtcDateTime.ToString("HH:mm");

				bool bIsRecent;
				// The same Today/Yesterday rule as the search results applies: both count as
				// recent, and older dates use "dd MMM yyyy".
				if (dt.UtcDateTime.Date == DateTime.UtcNow.Date)
				{
					strDate = "Today";
					bIsRecent = true;
				}
				else if (dt.UtcDateTime.Date == DateTime.UtcNow.Date - TimeSpan.FromDays(1))
				{
					strDate = "Yesterday";
					bIsRecent = true;
				}
				else
				{
					strDate = dt.UtcDateTime.ToString("dd MMM yyyy");
					bIsRecent = false;
				}

				UltraGridCell oLastPostCell = new UltraGridCell();
				oLastPostCell.Key = "LastPost";
				oLastPostCell.Value = string.Format(@"<span class=""replyAuthor"">by {0}</span><br /><span class=""{3}"">{1} {2} UTC</span>", strAuthor, strDate, strTime, bIsRecent ? "dateRecent" : "date");
				oRow.Cells.Add(oLastPostCell);

				UltraGridCell oNumRepliesCell = new UltraGridCell();
				oNumRepliesCell.Key = "Replies";
				// The reply count is stored as the raw value, unformatted.
				oNumRepliesCell.Value = oThread.NumReplies;
				oRow.Cells.Add(oNumRepliesCell);

				_oGrid.Rows.Add(oRow);
			}
		}

		public string Newsgroup
		{
			get
			{
				return _strNewsgroup;
			}
			set
			{
				_strNewsgroup = value;
			}
		}

		public TimeZone TimeZone
		{
			get
			{
				return _oTimeZone;
			}
			set
			{
				_oTimeZone = value;
			}
		}
	}
}
