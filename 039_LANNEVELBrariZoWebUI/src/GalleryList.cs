/*
 * Builds, when the control is constructed, an Infragistics grid of the photo galleries the current
 * session may read, with the rows grouped by a grouping name. For each grouping, the access
 * control module supplies the newsgroups readable under that grouping's wildmat, and only gallery
 * indexes are kept. Each gallery becomes one row with four cells: the grouping, a linked name with
 * its description, a summary of the last change read from the gallery's overview storage, and a
 * photo count. The finished grid is added as the only child control, and rendering just renders
 * the children.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.Drawing;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.Common.Encoding;
using LANNEVEL.Common.Net;
using LANNEVEL.BrariZo.Web;

namespace LANNEVEL.BrariZo.Web.UI
{
    /// <summary>
    ///		Lists the photo galleries the current user may read.
    /// </summary>
    [ToolboxData("<{0}:GalleryList runat=server></{0}:GalleryList>")]
    public class GalleryList : WebControl
	{
        /// <summary>
        /// Whether to display in a heirarchical way
        /// </summary>
        private bool _bHeirarchical;
        /// <summary>
        /// Root heirarchy for when flat
        /// </summary>
        private string _strRootHeirarchy;
        /// <summary>
        /// Timezone for date formatting
        /// </summary>
        private System.TimeZone _oTimeZone;
        /// <summary>
        /// The current groupings of newsgroups to list
        /// </summary>
        private IList<NewsgroupGrouping> _oGroups;
        /// <summary>
        /// Web UI grid
        /// </summary>
        private UltraWebGrid _oGrid;

        /// <summary>
        /// Constructor
        /// </summary>
        public GalleryList()
        {
            _oTimeZone = System.TimeZone.CurrentTimeZone;
            _oGroups = new List<NewsgroupGrouping>();
            UrlHelper urlHelper = new UrlHelper();

            // The "*" wildmat selects every readable newsgroup, so this single grouping, labelled
            // "All Galleries", is the one the constructor's loop iterates.
            _oGroups.Add(new NewsgroupGrouping("All Galleries", "*"));

            _oGrid = InfragisticsHelper.CreateGrid(19);
            AccessControlModule module = (AccessControlModule)CoreService.Current.GetModule(typeof(AccessControlModule));
            // The OutlookGroupBy view groups rows by the Group column. Hiding the group-by box
            // stops users regrouping, and the "[value]" mask makes each group header show only the
            // grouping name.
            _oGrid.DisplayLayout.ViewType = ViewType.OutlookGroupBy;
            _oGrid.DisplayLayout.GroupByBox.Hidden = true;
            _oGrid.DisplayLayout.GroupByRowDescriptionMaskDefault = "[value]";
            _oGrid.InitializeGroupByRow += new Infragistics.WebUI.UltraWebGrid.InitializeGroupByRowEventHandler(InitializeGroupByRow);

            UltraGridBand band = new UltraGridBand();
            _oGrid.Bands.Add(band);

            // Each row's cells are added in the same order as these columns: Group, Name,
            // LastPost, Topics.
            UltraGridColumn column = new UltraGridColumn();
            column.Key = "Group";
            band.Columns.Add(column);
            column.IsGroupByColumn = true;

            column = new UltraGridColumn();
            column.Key = "Name";
            column.Header.Caption = "Gallery";
            column.AllowUpdate = AllowUpdate.No;
            column.Width = Unit.Pixel(491);
            band.Columns.Add(column);

            column = new UltraGridColumn();
            column.Key = "LastPost";
            column.Header.Caption = "Last Changed";
            column.AllowUpdate = AllowUpdate.No;
            column.Width = Unit.Pixel(185);
            // The Last Changed and Photo Count columns share a light grey background that sets
            // them apart from the gallery name.
            column.CellStyle.BackColor = Color.FromArgb(0xF6, 0xF6, 0xF6);
            band.Columns.Add(column);

            column = new UltraGridColumn();
            column.Key = "Topics";
            column.Header.Caption = "Photo Count";
            column.AllowUpdate = AllowUpdate.No;
            column.Width = Unit.Pixel(74);
            column.CellStyle.BackColor = Color.FromArgb(0xF6, 0xF6, 0xF6);
            band.Columns.Add(column);

            foreach (NewsgroupGrouping grouping in this.Groups)
            {
                // The module is asked for newsgroups with Read permission that match this
                // grouping's wildmat.
                System.Collections.Generic.IList<Newsgroup> newsgroups = module.GetAllowedNewsgroups(
                    BrariZoSession.Current, NewsgroupPermission.Read, grouping.Wildmat);

                foreach (Newsgroup newsgroup in newsgroups)
                {
                    // Only GalleryIndex newsgroups are listed, and any other type is skipped.
                    if (newsgroup.Type != NewsgroupType.GalleryIndex)
                        continue;

                    UltraGridRow row = new UltraGridRow();

                    UltraGridCell groupingCell = new UltraGridCell();
                    groupingCell.Value = grouping.Name;
                    row.Cells.Add(groupingCell);

                    // details about the gallery and its description
                    UltraGridCell cell = new UltraGridCell();
                    cell.Key = "Name";
                    // The newsgroup name is URL-encoded into a site-relative link, while the
                    // friendly name and description are HTML-encoded because the cell holds raw
                    // markup.
                    cell.Value = String.Format(
                        "<span class=\"newsgroupName\"><a href=\"{0}\">{1}</a></span><br />" +
                        "<span class=\"newsgroupDescription\">{2}</span>",
                        this.ResolveClientUrl("~/" + HttpUtility.UrlEncode(newsgroup.Name)),
                        HttpUtility.HtmlEncode(newsgroup.FriendlyName),
                        HttpUtility.HtmlEncode(newsgroup.Description));
                    row.Cells.Add(cell);

                    // information about the last change in the gallery
                    using (INewsgroupStorage storage = CoreService.Current.Storage.Open(newsgroup))
                    using (IOverviewStorage overview = storage.OpenOverview())
                    {
                        // start stays -1 unless a thread is found, and that value later selects a
                        // plain-text subject over a linked one.
                        Overview lastEntry = new Overview();
                        int start = -1;

                        string key = null;

                        IThreadedOverviewStorage threaded = overview as IThreadedOverviewStorage;
                        if (threaded != null)
                        {
                            // Only the first thread in date order is used, and the loop breaks
                            // after it. The last reply is shown when it has a subject, otherwise
                            // the start message. The link uses the start message's index and
                            // subject.
                            foreach (ThreadOverview thread in threaded.GetThreads(ThreadSortOrder.Date))
                            {
                                lastEntry = thread.LastReply.Subject != null ? thread.LastReply : thread.StartMessage;
                                start = thread.StartMessage.Index;

                                key = Overview.GetHeaderString(thread.StartMessage.Subject, newsgroup.Name, true);

                                break;
                            }
                        }
                        else
                        {
                            // Storage without threading is asked for the range from LastMessageID
                            // to LastMessageID, and the first entry returned is taken.
                            foreach (Overview entry in overview.GetOverview(newsgroup.LastMessageID, newsgroup.LastMessageID))
                            {
                                lastEntry = entry;
                                break;
                            }
                        }

                        // A null subject means no entry was found, so the LastPost cell is left
                        // empty.
                        if (lastEntry.Subject != null)
                        {
                            string subject = Overview.GetHeaderString(lastEntry.Subject, newsgroup.Name, true);
                            string author = Overview.GetHeaderString(lastEntry.Author, newsgroup.Name, false);
                            string date = Overview.GetHeaderString(lastEntry.Date, newsgroup.Name, true);

                            // The plain author header is replaced by the markup that the URL
                            // helper returns for it.
                            author = urlHelper.GetAuthorLink(this, author);

                            // The date header is parsed and always shown in UTC, which is why the
                            // displayed text ends in "UTC".
                            DateTimeTZ postedDate = new DateTimeTZ(date);
                            string time = postedDate.UtcDateTime.ToString("HH:mm");

                            string datePart;

                            bool recent;

                            // Days are compared in UTC. A change at 23:10 UTC on the previous UTC
                            // day shows as "Yesterday 23:10 UTC" with class dateRecent. An older
                            // change shows "dd MMM yyyy" with class date.
                            if (postedDate.UtcDateTime.Date == DateTime.UtcNow.Date)
                            {
                                datePart = "Today";
                                recent = true;
                            }
                            else if (postedDate.UtcDateTime.Date == DateTime.UtcNow.Date - TimeSpan.FromDays(1.0))
                            {
                                datePart = "Yesterday";
                                recent = true;
                            }
                            else
                            {
                                datePart = postedDate.UtcDateTime.ToString("dd MMM yyyy");
                                recent = false;
                            }

                            if (start != -1)
                            {
                                // For example, gallery "photos", start 12 and key "My Trip" give
                                // "~/photos/12/My+Trip.html", because UrlEncode turns spaces into
                                // '+', and the path is then resolved for the client.
                                string uri = this.ResolveClientUrl(String.Format(
                                    "~/{0}/{1}/{2}.html",
                                    HttpUtility.UrlEncode(newsgroup.Name),
                                    start,
                                    HttpUtility.UrlEncode(key)));
                            
                                subject = String.Format("<a href=\"{0}\">{1}</a>", uri, HttpUtility.HtmlEncode(subject));
                            }
                            else
                            {
                                subject = HttpUtility.HtmlEncode(subject);
                            }

                            cell = new UltraGridCell();
                            cell.Key = "LastPost";
                            // Placeholder {4} picks the CSS class, so changes from today or
                            // yesterday can be styled differently from older ones.
                            cell.Value = String.Format(
                                "<span class=\"lastPostSubject\">{0}</span><br />" +
                                "<span class=\"lastPostAuthor\">by {1}</span><br />" +
                                "<span class=\"{4}\">{2} {3} UTC</span>",
                                subject, author, datePart, time, recent ? "dateRecent" : "date");

                            row.Cells.Add(cell);
                        }
                        else
                        {
                            // An empty LastPost cell is still added so the Topics value that
                            // follows keeps its position in the row.
                            cell = new UltraGridCell();
                            cell.Key = "LastPost";
                            cell.Value = "";

                            row.Cells.Add(cell);
                        }

                        cell = new UltraGridCell();
                        cell.Key = "Topics";
                        // Only threaded storage reports a count, which is the number of threads.
                        // Other storage shows "-".
                        cell.Value = threaded != null ? threaded.ThreadCount.ToString() : "-";
                        row.Cells.Add(cell);
                    }


                    // The row is added only after all four cells exist, so every row has the same
                    // shape.
                    _oGrid.Rows.Add(row);
                }

            }
            // Every row is expanded after loading, in addition to the per-row expansion done when
            // group rows are initialized.
            _oGrid.ExpandAll();

            // The grid becomes a child control, so the base child rendering outputs it.
            this.Controls.Add(_oGrid);
        }

        private void InitializeGroupByRow(object sender, RowEventArgs e)
        {
            // Each group-by row is expanded as the grid creates it, so its galleries are visible
            // without a click.
            e.Row.Expand(true);
        }

        /// <summary>
        /// Flat or heirarchical display
        /// </summary>
        public bool Heirarchical
        {
            get { return _bHeirarchical; }
            set { _bHeirarchical = value; }
        }

        /// <summary>
        /// Root heirarchy for the tree
        /// </summary>
        public string RootHeirarchy
        {
            get { return _strRootHeirarchy; }
            set { _strRootHeirarchy = value; }
        }

        /// <summary>
        /// Timezone for date formatting
        /// </summary>
        public TimeZone TimeZone
        {
            get { return _oTimeZone; }
            set { _oTimeZone = value; }
        }

        /// <summary>
        /// Current groupings for the newsgroups displayed
        /// </summary>
        public IList<NewsgroupGrouping> Groups
        {
            // Replacing or changing this list after construction does not rebuild the grid,
            // because the grid was filled from the groupings present when the constructor ran.
            get { return _oGroups; }
            set { _oGroups = value; }
        }

		protected override void RenderChildren(HtmlTextWriter writer)
		{
			// Rendering adds nothing of its own and defers to the base class, which writes out the
			// grid child.
			base.RenderChildren (writer);
		}
	}
}
