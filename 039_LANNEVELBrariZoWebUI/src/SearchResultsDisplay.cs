/*
 * Shows search results in a two-band hierarchical grid. Each match becomes a parent row with a
 * linked subject, an author and a UTC date, plus one child row holding the highlighted extract.
 * Assigning Query clears the grid and refills it at once, so the grid always reflects the last
 * query set. Each match is looked up by message ID. When its newsgroup's overview storage is
 * threaded, the link points at the thread's first message rather than the matched article.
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
  [ToolboxData("<{0}:SearchResultsDisplay runat=server></{0}:SearchResultsDisplay>")]
  public class SearchResultsDisplay : WebControl
  {
    LANNEVEL.BrariZo.Common.SearchQuery _oQuery;
    UltraWebGrid _oGrid;

    public SearchResultsDisplay()
    {
      _oGrid = InfragisticsHelper.CreateGrid(37);
      // The hierarchical view is what lets each result carry its extract as a child row in the
      // second band.
      _oGrid.DisplayLayout.ViewType = ViewType.Hierarchical;

      UltraGridBand oAllBand = new UltraGridBand();
      _oGrid.Bands.Add(oAllBand);

      UltraGridColumn oThreadNameColumn = new UltraGridColumn();
      oThreadNameColumn.Key = "Subject";
      oThreadNameColumn.Header.Caption = "Thread";
      oThreadNameColumn.Width = new Unit(570, UnitType.Pixel);
      oAllBand.Columns.Add(oThreadNameColumn);

      UltraGridColumn oThreadUpdatedByColumn = new UltraGridColumn();
      oThreadUpdatedByColumn.Key = "Date";
      oThreadUpdatedByColumn.Header.Caption = "Date";
      oThreadUpdatedByColumn.Width = new Unit(180, UnitType.Pixel);
      oThreadUpdatedByColumn.CellStyle.HorizontalAlign = HorizontalAlign.Right;
      oThreadUpdatedByColumn.CellStyle.BackColor = Color.FromArgb(246, 246, 246);
      oAllBand.Columns.Add(oThreadUpdatedByColumn);

      // The second band holds only the child rows created for extracts in PopulateGrid.
      UltraGridBand oExtractBand = new UltraGridBand();
      _oGrid.Bands.Add(oExtractBand);

      UltraGridColumn oExtractColumn = new UltraGridColumn();
      oExtractColumn.Key = "Extract";
      oExtractColumn.Header.Caption = "Extract";
      oExtractColumn.Width = new Unit(750, UnitType.Pixel);
      oExtractColumn.CellStyle.Wrap = true;
      oExtractColumn.CellStyle.Padding.Bottom = new Unit(1, UnitType.Em);
      // With no headers and zero indentation, the extract lines up under its parent row like a
      // plain text block.
      oExtractBand.ColHeadersVisible = ShowMarginInfo.No;
      oExtractBand.IndentationType = IndentationType.Custom;
      oExtractBand.Indentation = 0;
      oExtractBand.Columns.Add(oExtractColumn);

      Controls.Add(_oGrid);
    }

    public LANNEVEL.BrariZo.Common.SearchQuery Query
    {
      get
      {
        return _oQuery;
      }

      set
      {
        // The setter repopulates immediately, so callers need no separate bind step.
        _oQuery = value;
        PopulateGrid();
      }
    }

    void PopulateGrid()
    {
      _oGrid.Rows.Clear();
      // A null or invalid query leaves the grid empty, because the rows were already cleared.
      if (_oQuery == null || !_oQuery.Valid) return;

      UrlHelper oUrlHelper = new UrlHelper();

      foreach (LANNEVEL.BrariZo.Common.SearchResult oResult in _oQuery.FindMatches(true))
      {
        string strSubject = oResult.Subject;
        LANNEVEL.BrariZo.Common.ArticleIndex[] entries = LANNEVEL.BrariZo.Common.CoreService.Current.Storage.ArticleLookup.FindArticle(oResult.MessageID);
        // Matches whose message ID maps to no stored article are skipped; otherwise only the first
        // entry is used.
        if (entries.Length == 0) continue;

        // These defaults point at the matched article itself and apply when the storage is not
        // threaded.
        int nIndex = entries[0].Index;
        string strExactSubject = strSubject;

        // Both storages are disposed as soon as the thread lookup finishes, before any row is
        // built.
        using (LANNEVEL.BrariZo.Common.INewsgroupStorage newsgroup = LANNEVEL.BrariZo.Common.CoreService.Current.Storage.Open(LANNEVEL.BrariZo.Common.VirtualServer.Current.Newsgroups[entries[0].Newsgroup]))
        using (LANNEVEL.BrariZo.Common.IOverviewStorage overview = newsgroup.OpenOverview())
        {
          if (overview is LANNEVEL.BrariZo.Common.IThreadedOverviewStorage)
          {
            LANNEVEL.BrariZo.Common.ThreadOverview thread = ((LANNEVEL.BrariZo.Common.IThreadedOverviewStorage)overview).GetThreadFromArticle(entries[0].Index);
            nIndex = thread.StartMessage.Index;
            // The thread's start subject is used only to build the link; the visible text keeps
            // the search result's subject.
            strExactSubject = LANNEVEL.BrariZo.Common.Overview.GetHeaderString(thread.StartMessage.Subject, entries[0].Newsgroup, true);
          }
        }

        UltraGridRow oRow = new UltraGridRow();

        string strLink = UrlHelper.GetArticleLink(this, entries[0].Newsgroup, nIndex, strExactSubject);

        string strAuthor = oUrlHelper.GetAuthorLink(this, oResult.Author);

        UltraGridCell oIconCell = new UltraGridCell();
        oIconCell.Key = "Subject";
        // The subject is HTML-encoded here, while the author text comes back from GetAuthorLink
        // already encoded or wrapped in a link.
        oIconCell.Value = string.Format(@"<span class=""threadTopic""><a href=""{0}"">{1}</a></span><br /><span class=""threadAuthor"">by {2}</span>", strLink, HttpUtility.HtmlEncode(strSubject), strAuthor);
        oRow.Cells.Add(oIconCell);

        DateTimeTZ dt = new DateTimeTZ(oResult.Date);

        string strTime = dt.UtcDateTime.ToString("HH:mm");

        string strDate;
        bool bIsRecent;
        // Dates are compared by UTC calendar day. For example, if it is now 10 Mar UTC, an article
        // from 9 Mar shows "Yesterday", and both that case and today count as recent.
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
          // Anything older than yesterday shows a full date such as "05 Jan 2010" and uses the
          // plain style.
          strDate = dt.UtcDateTime.ToString("dd MMM yyyy");
          bIsRecent = false;
        }

        UltraGridCell oDateCell = new UltraGridCell();
        oDateCell.Key = "Date";
        oDateCell.Value = string.Format(@"<span class=""{2}"">{0} {1} UTC</span>", strDate, strTime, bIsRecent ? "dateRecent" : "date");
        oRow.Cells.Add(oDateCell);

        _oGrid.Rows.Add(oRow);

        UltraGridRow oExtractRow = new UltraGridRow();
        UltraGridCell oExtractCell = new UltraGridCell();
        oExtractCell.Key = "Extract";
        // The highlight is assigned unencoded, so any markup it contains reaches the page as is.
        oExtractCell.Value = oResult.Highlight;
        oExtractRow.Cells.Add(oExtractCell);
        oRow.Rows.Add(oExtractRow);

        // The row is expanded so the extract is visible without a click.
        oRow.Expand(true);
      }
    }
  }
}
