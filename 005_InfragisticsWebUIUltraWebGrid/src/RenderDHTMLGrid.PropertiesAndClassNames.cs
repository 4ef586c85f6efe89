/*
 * Builds the grid's client-side settings as one JavaScript array literal string.
 * RenderGridPropertiesArray first scans the bands: in OutlookGroupBy view it counts group-by
 * columns and band-label slots, and in any view it turns client sorting off when a column merges
 * cells. It then works out the page count and return URL and concatenates many layout values in a
 * fixed order. The row, alternate-row, row-label, expansion-area and group-by class names are
 * built once by the Get*ClassName methods and kept in fields for later calls on the same renderer.
 * The return URL is escaped so it can sit inside a quoted script string.
 */
using System;
using System.Drawing.Design;
using System.Text;
using System.Globalization;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;

namespace Infragistics.WebUI.UltraWebGrid
{
    internal partial class RenderDHTMLGrid : Infragistics.WebUI.UltraWebGrid.GridRendererBase
	{
		/// <summary>
		/// Emitted as true or false in the array; nothing shown here sets it to anything but false.
		/// </summary>
		internal bool useFixedHeaders = false;
        /// <summary>
        /// Each resolved* field stays null until its Get*ClassName method first runs, and that
        /// method then returns the stored value. An empty string counts as resolved, so
        /// GetAltClassName does not rebuild it.
        /// </summary>
        private String resolvedItemClassName = null;
        private String resolvedAltClassName = null;
        private String resolvedRowLabelClassName = null;
        private String resolvedRowExpAreaClassName = null;
        private String resolvedGroupClassName = null;
		/// <summary>
		/// Starts true and becomes false in RenderGridPropertiesArray once any column has
		/// MergeCells. Nothing shown sets it back to true, so it stays false for the rest of this
		/// renderer's life.
		/// </summary>
		protected internal bool allowClientSort = true;

		/// <summary>
		/// The array has no keys, so a value's meaning is its position. Inserting or removing an
		/// entry shifts every later index the client reads.
		/// </summary>
		internal override string RenderGridPropertiesArray()
		{	
			// Outside OutlookGroupBy view this stays 0. Inside it, it counts group-by columns plus
			// one slot per band label that ShowBandLabels allows.
			int colCounter = 0;
			if ( lo.ViewType == ViewType.OutlookGroupBy )
			{
				for ( int bandIndex = 0; bandIndex < lo.Bands.Count; bandIndex++)
				{
					// Records the count before this band, so a difference afterwards means the
					// band added at least one group-by column.
					int prevColCounter = colCounter;
					for ( int colIndex = 0; colIndex < lo.Bands[bandIndex].Columns.Count; colIndex++ )
					{
						if ( lo.Bands[bandIndex].Columns[colIndex].IsGroupByColumn )
							colCounter++;

						// This branch scans every column and has no early exit, unlike the loop in
						// the else branch.
						if (lo.Bands[bandIndex].Columns[colIndex].MergeCells)
							allowClientSort = false;
					}

					// Example with two bands, where band 0 has 2 group-by columns and band 1 has
					// none. All gives 2+1+0+1=4. AllWithGroupByColumnsOnly gives 2+1=3, because
					// band 1 added nothing.
					if ( lo.GroupByBox.ShowBandLabels == ShowBandLabels.All )
						colCounter++;
					else if ( lo.GroupByBox.ShowBandLabels == ShowBandLabels.AllWithGroupByColumnsOnly )
					{
						if ( colCounter != prevColCounter )
							colCounter++;
					}
					else if ( ( lo.GroupByBox.ShowBandLabels == ShowBandLabels.IntermediateBandsOnly ) ||
						( lo.GroupByBox.ShowBandLabels == ShowBandLabels.None ) )
					{
						// Here the last band never gets a label slot. In the two-band example,
						// band 0 is not last (0 < 1), so the count is 3. If only band 1 had
						// group-by columns, the count would stay at their number.
						if ( colCounter != prevColCounter && bandIndex < lo.Bands.Count - 1 )
							colCounter++;
					}
				}
			}
			else
			{
				// Stops at the first column with merged cells, since allowClientSort is part of
				// both loop conditions.
				for ( int bandIndex = 0; bandIndex < lo.Bands.Count && allowClientSort; bandIndex++ )
				{
					for ( int colIndex = 0; colIndex < lo.Bands[bandIndex].Columns.Count && allowClientSort; colIndex++ )
					{
						if (lo.Bands[bandIndex].Columns[colIndex].MergeCells)
							allowClientSort = false;
					}
				}
			}

			// A PageCount of -1 triggers CalculatePageCount before PageCount is written into the
			// array below, and only when paging is on.
			if (lo.Pager.AllowPaging && lo.Pager.PageCount == -1)
			{
				lo.Grid.CalculatePageCount();
			}
			// Stays empty at design time or when there is no Page. An empty value passes through
			// EncodeScriptStringContent unchanged.
			String returnURL = string.Empty;
			if (!lo.Grid.IsDesign && lo.Grid.Page != null)
			{
				returnURL = this.lo.Grid.Page.Request.Url.AbsoluteUri;
				// When the executing file differs from the requested one, the path in the URL is
				// swapped for the executing file. For example, a request for /a.aspx running
				// /b.aspx yields .../b.aspx. Replace changes every occurrence of the path text,
				// not just the first.
				if (!this.lo.Grid.Page.Request.FilePath.Equals(this.lo.Grid.Page.Request.CurrentExecutionFilePath))
				{
					returnURL = returnURL.Replace(lo.Grid.Page.Request.FilePath, lo.Grid.Page.Request.CurrentExecutionFilePath);
				}
			}
			// Written to the array as "1" or "0" rather than as a JavaScript boolean.
			bool s508Compliant = this.lo.Section508Compliant;
			
			// Enum settings are written as their int values and texts inside QUOTE. The activation
			// entry is a nested array whose last element is a 12-entry array: four colours, four
			// styles, four widths. Empty colours and NotSet styles become "". The culture entry
			// joins currency group and decimal separators with "|", for example ",|." under en-US.
			// StationaryMargins is emitted only for IE5, IE6 or an uplevel Netscape browser,
			// otherwise 0. Without a Page, the progress image falls back to a fixed file name.
			return ( "[" + 
				this.addNewIncl.ToString().ToLower() + COMMA + 
				((int)this.lo.AddNewBox.View) + COMMA + 
				((int)this.lo.AllowAddNewDefault) + COMMA + 
				((int)this.lo.AllowColSizingDefault) + COMMA + 
				((int)this.lo.AllowDeleteDefault) + COMMA + 
				((int)this.lo.AllowSortingDefault) + COMMA + 
				QUOTE + GetItemClassName() + QUOTE + COMMA +
				QUOTE + GetAltClassName() + QUOTE + COMMA +
				((int)this.lo.AllowUpdateDefault) + COMMA + 
				((int)this.lo.CellClickActionDefault) + COMMA + 
				QUOTE + (this.lo.HasEditCellStyleDefault ? (this.lo.EditCellStyleDefault.CssClass != null && this.lo.EditCellStyleDefault.CssClass.Length > 0 ? (this.lo.EditCellStyleDefault.CssClass + " " ) : "") + lo.Name + DASH + this.editCellClassStr : "") + 
                QUOTE + COMMA +
				((int)this.lo.ExpandableDefault) + COMMA +
                QUOTE + GetStyleName(this.lo.FooterStyleMerged, this.lo.Name + Infragistics.WebUI.UltraWebGrid.GridRendererBase.DASH + this.footerClassStr)  + QUOTE + COMMA + 
                QUOTE + GetGroupClassName() + QUOTE + COMMA +
                colCounter.ToString() + COMMA +
                QUOTE + GetStyleName(this.lo.HeaderStyleMerged, this.lo.Name + Infragistics.WebUI.UltraWebGrid.GridRendererBase.DASH + this.headerClassStr) + QUOTE + COMMA + 
				((int)this.lo.HeaderClickActionDefault) + COMMA + 
				this.lo.IndentationDefault + COMMA + 
				QUOTE + this.lo.NullTextDefault + QUOTE + COMMA + 
                QUOTE + GetRowExpAreaClassName() + QUOTE + COMMA +
				QUOTE + GetRowLabelClassName() + QUOTE + COMMA + 
                QUOTE + GetStyleName(this.lo.SelectedGroupByRowStyleMerged, this.lo.Name + Infragistics.WebUI.UltraWebGrid.GridRendererBase.DASH + this.selectedGroupByRowClassStr) + QUOTE + COMMA +
                QUOTE + GetStyleName(this.lo.SelectedHeaderStyleMerged, this.lo.Name + Infragistics.WebUI.UltraWebGrid.GridRendererBase.DASH + this.selectedHeaderClassStr) + QUOTE + COMMA +
                QUOTE + GetStyleName(this.lo.SelectedRowStyleMerged, this.lo.Name + Infragistics.WebUI.UltraWebGrid.GridRendererBase.DASH + this.selectedItemClassStr) + QUOTE + COMMA +
				((int)this.lo.RowSizingDefault) + COMMA + 
				((int)this.lo.SelectTypeCellDefault) + COMMA + 
				((int)this.lo.SelectTypeColDefault) + COMMA + 
				((int)this.lo.SelectTypeRowDefault) + COMMA + 
				((int)this.lo.GroupByBox.ShowBandLabels) + COMMA + 
				((int)this.lo.ViewType) + COMMA + 
				(this.lo.Pager.AllowPaging ? "true" : "false") + COMMA + 
				this.lo.Pager.PageCount + COMMA + 
				this.lo.Pager.CurrentPageIndex + COMMA + 
				this.lo.Pager.PageSize + COMMA + 				
				QUOTE + lo.ImageUrls.CollapseImageResolved + QUOTE + COMMA + 
				QUOTE + lo.ImageUrls.ExpandImageResolved + QUOTE + COMMA + 
				QUOTE + lo.ImageUrls.CurrentRowImageResolved + QUOTE + COMMA + 
				QUOTE + lo.ImageUrls.CurrentEditRowImageResolved + QUOTE + COMMA + 
				QUOTE + lo.ImageUrls.NewRowImageResolved + QUOTE + COMMA +
				QUOTE + lo.ImageUrls.BlankImageResolved + QUOTE + COMMA +
				QUOTE + lo.ImageUrls.SortAscendingResolved + QUOTE + COMMA + 
				QUOTE + lo.ImageUrls.SortDescendingResolved + QUOTE + 
				//activation object begins
				COMMA + "[" +
				(lo.ActivationObject.AllowActivation ? "true" : "false") + COMMA +
				QUOTE + "#" + (tohex(lo.ActivationObject.BorderColor.ToArgb())) + QUOTE + COMMA + 
				QUOTE + (lo.ActivationObject.BorderStyle == BorderStyle.NotSet ? "" : lo.ActivationObject.BorderStyle.ToString()) + QUOTE + COMMA + 
				QUOTE + lo.ActivationObject.BorderWidth.ToString() + QUOTE + COMMA + 
				"[" +
				QUOTE + (lo.ActivationObject.BorderDetails.ColorLeft.IsEmpty ? "" : ("#" +(tohex(lo.ActivationObject.BorderDetails.ColorLeft.ToArgb()))))  + QUOTE + COMMA +
				QUOTE + (lo.ActivationObject.BorderDetails.ColorTop.IsEmpty ? "" : ("#" + (tohex(lo.ActivationObject.BorderDetails.ColorTop.ToArgb())))) + QUOTE + COMMA +
				QUOTE + (lo.ActivationObject.BorderDetails.ColorRight.IsEmpty ? "" : ("#" + (tohex(lo.ActivationObject.BorderDetails.ColorRight.ToArgb())))) + QUOTE + COMMA +
				QUOTE + (lo.ActivationObject.BorderDetails.ColorBottom.IsEmpty ? "" : ("#" + (tohex(lo.ActivationObject.BorderDetails.ColorBottom.ToArgb())))) + QUOTE + COMMA +
				QUOTE + (lo.ActivationObject.BorderDetails.StyleLeft == BorderStyle.NotSet ? "" : lo.ActivationObject.BorderDetails.StyleLeft.ToString()) + QUOTE + COMMA +
				QUOTE + (lo.ActivationObject.BorderDetails.StyleTop == BorderStyle.NotSet ? "" : lo.ActivationObject.BorderDetails.StyleTop.ToString()) + QUOTE + COMMA +
				QUOTE + (lo.ActivationObject.BorderDetails.StyleRight == BorderStyle.NotSet ? "" : lo.ActivationObject.BorderDetails.StyleRight.ToString()) + QUOTE + COMMA +
				QUOTE + (lo.ActivationObject.BorderDetails.StyleBottom == BorderStyle.NotSet ? "" : lo.ActivationObject.BorderDetails.StyleBottom.ToString()) + QUOTE + COMMA +
				QUOTE + lo.ActivationObject.BorderDetails.WidthLeft.ToString()+ QUOTE + COMMA +
				QUOTE + lo.ActivationObject.BorderDetails.WidthTop.ToString()+ QUOTE + COMMA +
				QUOTE + lo.ActivationObject.BorderDetails.WidthRight.ToString()+ QUOTE + COMMA +
				QUOTE + lo.ActivationObject.BorderDetails.WidthBottom.ToString()+ QUOTE + 
				"]" + //border details array over
				"]" + // activation array over
				//end of activation object properties
				COMMA + QUOTE +				
				CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator + "|" + 
				CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + QUOTE + COMMA +
				((int)this.lo.RowSelectorsDefault) + COMMA +
				QUOTE + this.lo.Grid.UniqueID + QUOTE + COMMA +
				((this.lo.Browser==BrowserTarget.IE6 || this.lo.Browser == BrowserTarget.IE5 || this.lo.IsNetscapeUpLevelBrowser()) ? ((int)this.lo.StationaryMargins) : 0) + COMMA + 
				((int)this.lo.LoadOnDemand) + COMMA +
				QUOTE + ( this.lo.ImageUrls.RowLabelBlankImage == null ? "" : this.lo.ImageUrls.RowLabelBlankImageResolved) + QUOTE + COMMA +
				(this.lo.EnableInternalRowsManagement ? "true" : "false") + COMMA +
				((int)this.lo.TabDirection) + COMMA + 				
				QUOTE + this.lo.Grid.ClientID + QUOTE + COMMA + 
				this.lo.DefaultCentury + COMMA +
				(this.useFixedHeaders ? "true" : "false") + COMMA +
				((int)this.lo.FixedHeaderIndicatorDefault) + COMMA +
				QUOTE + this.lo.ImageUrls.FixedHeaderOnImageResolved + QUOTE + COMMA + 
				QUOTE + this.lo.ImageUrls.FixedHeaderOffImageResolved + QUOTE + COMMA +
				((int)this.lo.FixedColumnScrollType) + COMMA +
				((int)this.lo.TableLayout) + COMMA +
				((int)this.lo.AllowRowNumberingDefault) + COMMA +
				(this.lo.EnableClientSideRenumbering ? "1": "0") + COMMA +
				((int)this.lo.XmlLoadOnDemandType) + COMMA +
				(s508Compliant ? "1" : "0") + COMMA +
				QUOTE + SR.GetString("Section508RowTooltipFormat") + QUOTE + COMMA +
                QUOTE + SR.GetString("Section508ChildRowTooltipFormat") + QUOTE + COMMA +
                QUOTE + (this.lo.FilterOptionsDefault.HasFilterDropDownStyle ? GetStyleName(this.lo.FilterOptionsDefault.FilterDropDownStyle, this.lo.Name + Infragistics.WebUI.UltraWebGrid.GridRendererBase.DASH + this.filterDropDownClassString) : "") + QUOTE + COMMA +
                QUOTE + (this.lo.FilterOptionsDefault.HasFilterHighlightRowStyle ? GetStyleName(this.lo.FilterOptionsDefault.FilterHighlightRowStyle, this.lo.Name + Infragistics.WebUI.UltraWebGrid.GridRendererBase.DASH + this.filterHighlightRowClassString) : "") + QUOTE + COMMA +
                QUOTE + this.lo.ImageUrls.FilterImageResolved + QUOTE + COMMA +
                QUOTE + this.lo.ImageUrls.FilterAppliedImageResolved + QUOTE + COMMA +
				QUOTE + QUOTE + COMMA +
                QUOTE + (this.lo.Grid.Page == null ? "ig_progressIndicator.gif" : Infragistics.WebUI.Shared.ImageUrls.getProgressIndicatorImage(this.lo.Grid.Page)) + QUOTE + COMMA +
				this.lo.EnableProgressIndicator.ToString().ToLower() + COMMA +
				QUOTE + this.lo.ImageUrls.GridCornerImageResolved + QUOTE + COMMA +
				QUOTE + EncodeScriptStringContent(returnURL) + QUOTE + "]"
				);

		} //End function

        private static string EncodeScriptStringContent(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            // The initial capacity is only the unescaped length. Each escaped character adds five
            // more, and the builder grows as needed.
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < ' ' || c == '\u2028' || c == '\u2029')
                    sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
		        
        /// <summary>
        /// On the first call, builds the default name from lo.Name, DASH and itemClassStr and
        /// passes it with RowStyleMerged to GetStyleName. Later calls return the stored result.
        /// </summary>
        internal String GetItemClassName()
        {
            if (this.resolvedItemClassName == null)
            {
                this.resolvedItemClassName = this.GetStyleName(this.lo.RowStyleMerged, this.lo.Name + Infragistics.WebUI.UltraWebGrid.GridRendererBase.DASH + this.itemClassStr);
            }
            return this.resolvedItemClassName;
        }

        /// <summary>
        /// Empty when there is no alternate style default or it is empty. Otherwise it is the
        /// merged CssClass plus SPACE, when that class is non-empty, followed by lo.Name, DASH and
        /// altItemClassStr. For example, CssClass "alt" gives "alt " + Name + DASH +
        /// altItemClassStr.
        /// </summary>
        internal String GetAltClassName()
        {
            if (this.resolvedAltClassName == null)
            {
                this.resolvedAltClassName = lo.HasRowAlternateStyleDefault && ! lo.RowAlternateStyleDefault.IsEmpty() ?
                    (((lo.RowAlternateStyleMerged.CssClass != null && lo.RowAlternateStyleMerged.CssClass.Length > 0 ) ? lo.RowAlternateStyleMerged.CssClass + Infragistics.WebUI.UltraWebGrid.GridRendererBase.SPACE : string.Empty) + this.lo.Name + Infragistics.WebUI.UltraWebGrid.GridRendererBase.DASH + this.altItemClassStr)
                    : string.Empty;
            }
            return this.resolvedAltClassName;
        }

        /// <summary>
        /// Same lazy pattern, using RowSelectorStyleMerged and rowLabelClassStr.
        /// </summary>
        internal String GetRowLabelClassName()
        {
            if (this.resolvedRowLabelClassName == null)
            {
                this.resolvedRowLabelClassName = this.GetStyleName(this.lo.RowSelectorStyleMerged, this.lo.Name + Infragistics.WebUI.UltraWebGrid.GridRendererBase.DASH + this.rowLabelClassStr);
            }
            return this.resolvedRowLabelClassName;
        }

        /// <summary>
        /// Same lazy pattern for the row expansion area, using RowExpAreaStyleMerged and
        /// expAreaClassStr.
        /// </summary>
        internal String GetRowExpAreaClassName()
        {
            if (this.resolvedRowExpAreaClassName == null)
            {
                this.resolvedRowExpAreaClassName = this.GetStyleName(this.lo.RowExpAreaStyleMerged, this.lo.Name + Infragistics.WebUI.UltraWebGrid.GridRendererBase.DASH + this.expAreaClassStr);
            }
            return this.resolvedRowExpAreaClassName;
        }

        /// <summary>
        /// Same lazy pattern for group-by rows, using GroupByRowStyleMerged and groupByRowClassStr.
        /// RenderGridPropertiesArray reads it right before the column count.
        /// </summary>
        internal String GetGroupClassName()
        {
            if (this.resolvedGroupClassName == null)
            {
                this.resolvedGroupClassName = this.GetStyleName(this.lo.GroupByRowStyleMerged, this.lo.Name + Infragistics.WebUI.UltraWebGrid.GridRendererBase.DASH + this.groupByRowClassStr);
            }
            return this.resolvedGroupClassName;
        }		
    }
}
