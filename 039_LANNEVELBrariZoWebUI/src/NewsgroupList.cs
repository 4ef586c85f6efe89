/*
 * Builds a forum index as a grouped Infragistics grid, all of it inside the constructor. The
 * ForumList app setting decides how newsgroups are split into NewsgroupGrouping entries. Each
 * grouping's wildmat goes to the access-control module, which returns the newsgroups the current
 * session may read. Every forum-type newsgroup then becomes a grid row under its grouping's name,
 * and NewsgroupDetails unpacks the remote property arrays and orders the rows by friendly name.
 * The rows are filled before any property can be assigned, so setting Groups or TimeZone
 * afterwards does not change the rendered grid.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.XPath;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.Common.Collections;
using LANNEVEL.Common.Net;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.Common;
using ViewType=Infragistics.WebUI.UltraWebGrid.ViewType;

namespace LANNEVEL.BrariZo.Web.UI
{
	[ToolboxData("<{0}:NewsgroupList runat=server></{0}:NewsgroupList>")]
	public class NewsgroupList : WebControl
	{
		private bool _bHeirarchical;
		private String _strRootHeirarchy;
		/// <summary>
		/// Defaults to the server's current time zone.
		/// </summary>
		private TimeZone _oTimeZone;
		/// <summary>
		/// Filled by the constructor and read back through Groups while the rows are built.
		/// </summary>
		private IList<NewsgroupGrouping> _oGroups;
		private UltraWebGrid _oGrid;
		
		public NewsgroupList() : base()
		{
			_oTimeZone = TimeZone.CurrentTimeZone;
			_oGroups = new List<NewsgroupGrouping>();
			// The setting is split on semicolons. The first item names the grouping type, and for
			// Manual the remaining items are name/wildmat pairs. Without the setting the list is
			// flat.
			String[] strForumList = (ConfigurationManager.AppSettings["ForumList"] ?? "Flat").Split(';');
			// Enum.Parse here is case-sensitive and throws ArgumentException when the first item
			// is not a NewsgroupGroupingType member name.
			NewsgroupGroupingType iListType = (NewsgroupGroupingType) Enum.Parse(typeof(NewsgroupGroupingType), strForumList[0]);


			// Build the groupings
			UrlHelper oHelper = new UrlHelper();
			if (iListType == NewsgroupGroupingType.Flat) {
				// A single grouping whose wildmat matches every newsgroup.
				_oGroups.Add(new NewsgroupGrouping("All Forums", "*"));
			}
			else if (iListType == NewsgroupGroupingType.Auto) {
				// Groupings come only from the first dotted part, because iLevel stays 0. A new
				// one starts whenever that part differs from the previous newsgroup's, or whenever
				// the name switches between ending there and having more parts.
				String strPreviousGroup = null;
				bool bPreviousGroupEnd = false;
				int iLevel = 0;
				foreach (Newsgroup group in CoreService.Current.NewsgroupCache) {
					String[] strParts = group.Name.Split('.');
					String strGroupPart = strParts[iLevel];
					bool bIsGroupEnd = (strParts.Length == iLevel+1);

					// Example with cache order comp, comp.lang, comp.os, rec.arts: "comp" is a
					// whole name and yields wildmat "comp", "comp.lang" yields "comp.*", "comp.os"
					// matches its neighbour and adds nothing, and "rec.arts" yields "rec.*". Only
					// neighbours are compared, so a prefix that returns after a different one gets
					// a second grouping.
					if (strPreviousGroup != strGroupPart || bPreviousGroupEnd != bIsGroupEnd) {
						String strGroup = String.Empty;
						for (int i=0; i<=iLevel; i++) {
							if (i > 0) strGroup += ".";
							strGroup += strParts[i];
						}
						if (!bIsGroupEnd) strGroup += ".*";
						_oGroups.Add(new NewsgroupGrouping(strGroup, strGroup));
						strPreviousGroup = strGroupPart;
						bPreviousGroupEnd = bIsGroupEnd;
					}
				}
			}
			else if (iListType == NewsgroupGroupingType.Manual) {
				// The items after the first are read as name, wildmat pairs.
				// "Manual;Tech;comp.*;Fun;rec.*" has five items and gives (Tech, comp.*) and (Fun,
				// rec.*). An unpaired last item is ignored.
				for (int i = 1; i < strForumList.Length-1; i += 2) {
					_oGroups.Add(new NewsgroupGrouping(strForumList[i], strForumList[i+1]));
				}
			}

			// Set up the grid
			_oGrid = InfragisticsHelper.CreateGrid(19);
			AccessControlModule module = (AccessControlModule) CoreService.Current.GetModule(typeof(AccessControlModule));
			// Rows are grouped by the Group column. The group-by box is hidden so it cannot be
			// used to regroup, and each group row's caption is just the value.
			_oGrid.DisplayLayout.ViewType = ViewType.OutlookGroupBy;
			_oGrid.DisplayLayout.GroupByBox.Hidden = true;
			_oGrid.DisplayLayout.GroupByRowDescriptionMaskDefault = "[value]";
			_oGrid.InitializeGroupByRow +=new InitializeGroupByRowEventHandler(InitializeGroupByRow);
			UltraGridBand band = new UltraGridBand();
			_oGrid.Bands.Add(band);
			UltraGridColumn column;
			column = new UltraGridColumn();
			column.Key = "Group";
			band.Columns.Add(column);
			// In Flat mode every row carries the same grouping name, so the column is hidden
			// rather than grouped on.
			if (iListType == NewsgroupGroupingType.Flat)
				column.Hidden = true;
			else
				column.IsGroupByColumn = true;
			column = new UltraGridColumn();
			column.Key = "Name";
			column.Header.Caption = "Forum";
			column.AllowUpdate = Infragistics.WebUI.UltraWebGrid.AllowUpdate.No;
			column.Width = new Unit(417, UnitType.Pixel);
			band.Columns.Add(column);
			column = new UltraGridColumn();
			column.Key = "LastPost";
			column.Header.Caption = "Last Post";
			column.AllowUpdate = Infragistics.WebUI.UltraWebGrid.AllowUpdate.No;
			column.Width = new Unit(185, UnitType.Pixel);
			column.CellStyle.BackColor = System.Drawing.Color.FromArgb(246, 246, 246);
			band.Columns.Add(column);
			column = new UltraGridColumn();
			column.Key = "Topics";
			column.Header.Caption = "Topics";
			column.AllowUpdate = Infragistics.WebUI.UltraWebGrid.AllowUpdate.No;
			column.Width = new Unit(74, UnitType.Pixel);
			column.CellStyle.BackColor = System.Drawing.Color.FromArgb(246, 246, 246);
			band.Columns.Add(column);
			column = new UltraGridColumn();
			column.Key = "Posts";
			column.Header.Caption = "Posts";
			column.AllowUpdate = Infragistics.WebUI.UltraWebGrid.AllowUpdate.No;
			column.Width = new Unit(74, UnitType.Pixel);
			column.CellStyle.BackColor = System.Drawing.Color.FromArgb(246, 246, 246);
			band.Columns.Add(column);
			foreach (NewsgroupGrouping group in this.Groups) {
				List<NewsgroupDetails> newsgroups = new List<NewsgroupDetails>();
				// Results are filtered by Read permission for the current session and by the
				// grouping's wildmat. Each result is flattened to an array in
				// NewsgroupDetails.Properties order, which its constructor reads by index.
				foreach (RemoteData data in module.GetAllowedNewsgroups(BrariZoSession.Current, NewsgroupPermission.Read, group.Wildmat).ToArray(NewsgroupDetails.Properties, RemoteArrayMethod.Expression)) {
					NewsgroupDetails details = new NewsgroupDetails((object[])data.Data);
					// Only forum-type newsgroups are listed.
					if (details.Type == NewsgroupType.Forum) {
						newsgroups.Add(details);
					}
				}
				// Orders rows by FriendlyName through NewsgroupDetails.CompareTo.
				newsgroups.Sort();
				foreach (NewsgroupDetails details in newsgroups) {
					UltraGridRow row = new UltraGridRow();
					UltraGridCell cell;
					// This first cell has no key and lines up with the Group column by position.
					// Its value is what the grid groups on.
					cell = new UltraGridCell();
					cell.Value = group.Name;
					row.Cells.Add(cell);
					cell = new UltraGridCell();
					cell.Key = "Name";
					// The cell holds raw markup, so the friendly name and description are
					// HTML-encoded and the newsgroup name is URL-encoded into an app-relative
					// link.
					cell.Value = String.Format("<span class=\"newsgroupName\"><a href=\"{0}\">{1}</a></span><br /><span class=\"newsgroupDescription\">{2}</span>",
						this.ResolveClientUrl("~/" + HttpUtility.UrlEncode(details.Name)),
						HttpUtility.HtmlEncode(details.FriendlyName),
						HttpUtility.HtmlEncode(details.Description));
					row.Cells.Add(cell);
					Overview oLastMessage;
					// Shows the latest thread's last reply when it has a subject, otherwise the
					// thread's opening message. If neither has a subject, the cell is left empty.
					if (details.LatestThread.LastReply.Subject != null)
						oLastMessage = details.LatestThread.LastReply;
					else
						oLastMessage = details.LatestThread.StartMessage;
					if (oLastMessage.Subject != null) {
						String strSubject = Overview.GetHeaderString(oLastMessage.Subject, details.Name, true);
						String strFrom = Overview.GetHeaderString(oLastMessage.Author, details.Name, false);
						String strDate = Overview.GetHeaderString(oLastMessage.Date, details.Name, true);						
						strFrom = oHelper.GetAuthorLink(this, strFrom);
						DateTimeTZ date = new DateTimeTZ(strDate);
						bool recent;
						// The recent flag picks the "dateRecent" CSS class instead of "date".
						String displayDate = DateHelper.FormatDate(date, out recent);
						// The link always points to the thread's starting message, even when a
						// reply is the one shown.
						String link = UrlHelper.GetArticleLink(this, details.LatestThread.StartMessage, details.Name);

						strSubject = String.Format("<a href=\"{0}\">{1}</a>", link, HttpUtility.HtmlEncode(strSubject));
						cell = new UltraGridCell();
						cell.Key = "LastPost";
						cell.Value = String.Format("<span class=\"lastPostSubject\">{0}</span><br /><span class=\"lastPostAuthor\">by {1}</span><br /><span class=\"{3}\">{2}</span>", strSubject, strFrom, displayDate, (recent ? "dateRecent" : "date"));
						row.Cells.Add(cell);
					}
					else {
						cell = new UltraGridCell();
						cell.Key = "LastPost";
						cell.Value = "";
						row.Cells.Add(cell);
					}
					cell = new UltraGridCell();
					cell.Key = "Topics";
					cell.Value = details.ThreadCount;
					row.Cells.Add(cell);
					cell = new UltraGridCell();
					cell.Key = "Posts";
					cell.Value = details.ArticleCount;
					row.Cells.Add(cell);
					_oGrid.Rows.Add(row);
				}
			}
			_oGrid.ExpandAll();
			this.Controls.Add(_oGrid);
		}

		/// <summary>
		/// Expands each group-by row as the grid initializes it, so forums are not hidden under
		/// collapsed groups.
		/// </summary>
		private void InitializeGroupByRow(object sender, RowEventArgs e)
		{
			e.Row.Expand(true);
		}
		
		public Boolean Heirarchical
		{
			get { return _bHeirarchical; }
			set { _bHeirarchical = value; }
		}
		public String RootHeirarchy
		{
			get { return _strRootHeirarchy; }
			set { _strRootHeirarchy = value; }
		}
		public TimeZone TimeZone
		{
			get { return _oTimeZone; }
			set { _oTimeZone = value; }
		}
		public IList<NewsgroupGrouping> Groups
		{
			get { return _oGroups; }
			set { _oGroups = value; }
		}
		protected override void RenderChildren(HtmlTextWriter writer)
		{
			base.RenderChildren(writer);
		}


		/// <summary>
		/// Typed view of one newsgroup's remote property array.
		/// </summary>
		private class NewsgroupDetails: IComparable {
			private String _strName;
			private String _strFriendlyName;
			private String _strDescription;
			private int _iArticleCount;
			private ThreadOverview _oLatestThread;
			private int _iThreadCount;
			private NewsgroupType _eType;

			/// <summary>
			/// The order matters because the constructor reads by index. Entry 4 arrives as the
			/// byte form of LatestThread and is rebuilt with ThreadOverview.FromArray.
			/// </summary>
			public static String[] Properties = {
				"Name", "FriendlyName", "Description", "ArticleCount",
				"LatestThread.ToArray()", "ThreadCount", "Type"
			};

			public NewsgroupDetails(Object[] data) {
				_strName = (String) data[0];
				_strFriendlyName = (String) data[1];
				_strDescription = (String) data[2];
				_iArticleCount = (int) data[3];
				_oLatestThread = ThreadOverview.FromArray((Byte[]) data[4]);
				_iThreadCount = (int) data[5];
				_eType = (NewsgroupType) data[6];
			}

			public String Name { get { return _strName; } }
			/// <summary>
			/// Falls back to Name when no friendly name was sent, so display and sorting always
			/// have text.
			/// </summary>
			public String FriendlyName { get { return _strFriendlyName ?? _strName; } }
			public String Description { get { return _strDescription; } }
			public int ArticleCount { get { return _iArticleCount; } }
			public ThreadOverview LatestThread { get { return _oLatestThread; } }
			public int ThreadCount { get { return _iThreadCount; } }
			public NewsgroupType Type { get { return _eType; } }

			/// <summary>
			/// Compares friendly names with culture-sensitive string comparison. Passing anything
			/// other than a NewsgroupDetails throws InvalidCastException.
			/// </summary>
			public int CompareTo(Object obj) {
				return FriendlyName.CompareTo(((NewsgroupDetails) obj).FriendlyName);
			}
		}
	}

	/// <summary>
	/// A named set of newsgroups selected by a wildmat pattern. It starts out expanded.
	/// </summary>
	public class NewsgroupGrouping
	{
		private String _strName;
		private String _strWildmat;
		private Wildmat _oWildmat;
		private bool _bExpanded;
		private String _strUrl;

		public NewsgroupGrouping(String name, String wildmat)
		{
			Name = name;
			Wildmat = wildmat;
			Expanded = true;
		}
		
		public String Name
		{
			get { return _strName; }
			set { _strName = value; }
		}
		public String Wildmat
		{
			get { return _strWildmat; }
			// Each assignment recompiles the pattern, keeping CompiledWildmat in step with
			// Wildmat.
			set {
				_strWildmat = value;
				_oWildmat = LANNEVEL.BrariZo.Common.Wildmat.Compile(value);
			}
		}
		public Wildmat CompiledWildmat
		{
			get { return _oWildmat; }
		}
		public bool Expanded
		{
			get { return _bExpanded; }
			set { _bExpanded = value; }
		}
		public String Url
		{
			get { return _strUrl; }
			set { _strUrl = value; }
		}
	}
}
