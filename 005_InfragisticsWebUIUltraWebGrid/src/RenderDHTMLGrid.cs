/*
 * Writes the DHTML markup for the grid's outer frame, its heading area and its row edit templates,
 * and measures the width of the first band's table. RenderTableFrameStyle builds the frame's
 * inline style. For each property group it writes the FrameStyle value when one is set, and
 * otherwise copies the matching entry from the grid's own CssStyle collection. RenderHeadingArea
 * picks which of the group-by box, the top add-new box and the stationary header to emit, in that
 * order. RenderGroupByBox collects the labels to show and lays them out as a staircase table. It
 * hands each label cell to RenderGroupByBoxItemColumn or RenderGroupByBoxItemBand. TopTableWidth
 * returns a pixel total, or -1 when any column of the first band lacks a pixel width.
 */
using System;
using System.Collections;
using System.Data;

namespace Infragistics.WebUI.UltraWebGrid
{
    /// <summary>
    /// RenderDHTMLGrid (RenderBrowserSpecific methods)
    /// </summary>
    internal partial class RenderDHTMLGrid : GridRendererBase
    {

        /// <summary>
        /// Writes a leading-space style="..." attribute, and after it an optional class attribute,
        /// into a tag the caller has already opened and must close. Declarations are written in a
        /// fixed order. In CSS a later declaration beats an earlier one in the same block, so the
        /// per-side border values written after a shorthand override that shorthand.
        /// </summary>
        internal override void RenderTableFrameStyle()
        {

            GridItemStyle tableFrameStyle = this.lo.FrameStyle;
            // Lookups on this collection return null for keys the page never set, so each fallback
            // below writes only the keys that were actually present.
            System.Web.UI.CssStyleCollection sc = this.lo.Grid.Attributes.CssStyle;

            w(" style=\"");
            // Overflow is always hidden, whatever else is set, so the frame clips its content.
            w( "overflow:hidden;" );

            // Fixed table layout is requested only when the frame has an explicit width.
            if( this.lo.FrameStyle.Width != System.Web.UI.WebControls.Unit.Empty )
                this.w( "table-layout:fixed;" );

            // z-index
            if (sc ["Z-INDEX"] != null)
                this.w( this.concat( new string[]{"z-index:" , sc ["Z-INDEX"] , ";"} ) );

            // position
            if (this.lo.Position != null && this.lo.Position.Equals("absolute")) 
            {
                // Left and Top are copied as-is. For example, Left "10px" and Top "20px" give
                // "left:10px;top:20px;". A non-empty Position other than "absolute" matches
                // neither branch, so no position is written at all.
                this.w("position:absolute;");
                this.w( this.concat( new string[]{"left:" , this.lo.Left , ";top:" , this.lo.Top , ";"} ) );
            }
            else if	(this.lo.Position == null || this.lo.Position.Length == 0) 
            {
                // Use relative positioning by default in 6.2+
                if (this.lo.ReadOnly != ReadOnly.PrintingFriendly &&
                    this.lo.Grid.DocumentType != RenderDtdType.Xhtml11Strict)
                    this.w("position:relative;");
            }

            // FrameStyle overrides
            if( tableFrameStyle.Width != System.Web.UI.WebControls.Unit.Empty )				
                this.writeStyle( tableFrameStyle , "width" );
				
            if( tableFrameStyle.Height != System.Web.UI.WebControls.Unit.Empty )				
                this.writeStyle( tableFrameStyle , "height" );
				
            // Font override
            if( tableFrameStyle.IsFontEmpty() )
            {
                // The five font-related keys are copied one by one, and only while FrameStyle has
                // no font of its own. Otherwise the single writeStyle call for "font" below is
                // used.
                if (sc ["font-family"] != null)
                    this.w( this.concat( new string[]{"font-family:" , sc ["font-family"] , GridRendererBase.SEMICOLON} ) );
                if (sc ["font-size"] != null )
                    this.w( this.concat( new string[]{"font-size:" , sc ["font-size"] , GridRendererBase.SEMICOLON} ) );
                if (sc ["font-weight"] != null)
                    this.w( this.concat( new string[]{"font-weight:" , sc ["font-weight"] , GridRendererBase.SEMICOLON} ) );
                if (sc ["font-style"] != null)
                    this.w( this.concat( new string[]{"font-style:" , sc ["font-style"] , GridRendererBase.SEMICOLON} ) );
                if (sc ["text-decoration"] != null)
                    this.w( this.concat( new string[]{"text-decoration:" , sc ["text-decoration"] , GridRendererBase.SEMICOLON} ) );
            }
            else
                this.writeStyle( tableFrameStyle , "font" );

            // Background
            if( this.lo.FrameStyle.BackColor.IsEmpty ) 
            {
                // Uses the page's background-color only when FrameStyle has no BackColor.
                if (sc ["background-color"] != null)
                    this.w( this.concat( new string[]{"background-color:" , sc ["background-color"] , GridRendererBase.SEMICOLON} ) );
            }
            else
                writeStyle( this.lo.FrameStyle , "background" );
		
            // Border color
            if( tableFrameStyle.BorderColor.IsEmpty ) 
            {
                if (sc ["border-color"] != null )
                    this.w( this.concat( new string[]{"border-color:" , sc ["border-color"] , GridRendererBase.SEMICOLON} ) );
            }
            else
                this.writeStyle( tableFrameStyle , "border-color" );
            // Each side's border colour comes from BorderDetails when that side is set, and
            // otherwise from the side-specific CssStyle key. It follows the shorthand
            // border-color, so it can override one side of it.
            if( tableFrameStyle.HasBorderDetails && ! tableFrameStyle.BorderDetails.ColorLeft.IsEmpty ) 
                this.writeStyle( tableFrameStyle , "border-left-color" );
            else if (sc ["border-left-color"] != null)
                this.w( this.concat( new string[]{"border-left-color:" , sc ["border-left-color"] , GridRendererBase.SEMICOLON} ) );
            if( tableFrameStyle.HasBorderDetails && ! tableFrameStyle.BorderDetails.ColorTop.IsEmpty ) 
                this.writeStyle( tableFrameStyle , "border-top-color" );
            else if (sc ["border-top-color"] != null)
                this.w( this.concat( new string[]{"border-top-color:" , sc ["border-top-color"] , GridRendererBase.SEMICOLON} ) );
            if( tableFrameStyle.HasBorderDetails && ! tableFrameStyle.BorderDetails.ColorRight.IsEmpty ) 
                this.writeStyle( tableFrameStyle , "border-right-color" );
            else if (sc ["border-right-color"] != null)
                this.w( this.concat( new string[]{"border-right-color:" , sc ["border-right-color"] , GridRendererBase.SEMICOLON} ) );
            if( tableFrameStyle.HasBorderDetails && ! tableFrameStyle.BorderDetails.ColorBottom.IsEmpty ) 
                this.writeStyle( tableFrameStyle , "border-bottom-color" );
            else if (sc ["border-bottom-color"] != null)
                this.w( this.concat( new string[]{"border-bottom-color:" , sc ["border-bottom-color"] , GridRendererBase.SEMICOLON} ) );

            // Text color
            if( tableFrameStyle.ForeColor.IsEmpty ) 
            {
                if (sc ["color"] != null)
                    this.w( this.concat( new string[]{"color:" , sc ["color"] , GridRendererBase.SEMICOLON} ) );
            }
            else
                this.writeStyle( tableFrameStyle , "color" );

            // Border widths
            if( tableFrameStyle.BorderStyle == System.Web.UI.WebControls.BorderStyle.NotSet )
            {	
                // Border style counts as unset when it is NotSet; only then is the page's
                // border-style copied.
                if (sc ["border-style"] != null) 
                    this.w( this.concat( new string[]{"border-style:" , sc ["border-style"] , GridRendererBase.SEMICOLON} ) );
            }
            else
                this.writeStyle( tableFrameStyle , "border-style" );
            if( tableFrameStyle.BorderWidth.IsEmpty )
            {
                if (sc ["border-width"] != null) 
                    this.w( this.concat( new string[]{"border-width:" , sc ["border-width"] , GridRendererBase.SEMICOLON} ) );
            }
            else
                this.writeStyle( tableFrameStyle , "border-width" );
            // Per-side widths follow the same rule as the per-side colours. BorderDetails wins per
            // side, and the CssStyle key is the fallback.
            if( tableFrameStyle.HasBorderDetails && ! tableFrameStyle.BorderDetails.WidthLeft.IsEmpty ) 
                this.writeStyle( tableFrameStyle , "border-left-width" );
            else if (sc ["border-left-width"] != null)
                this.w( this.concat( new string[]{"border-left-width:" , sc ["border-left-width"] , GridRendererBase.SEMICOLON} ) );
            if( tableFrameStyle.HasBorderDetails && !tableFrameStyle.BorderDetails.WidthTop.IsEmpty ) 
                this.writeStyle( tableFrameStyle , "border-top-width" );
            else if (sc ["border-top-width"] != null)
                this.w( this.concat( new string[]{"border-top-width:" , sc ["border-top-width"] , GridRendererBase.SEMICOLON} ) );
            if( tableFrameStyle.HasBorderDetails && !tableFrameStyle.BorderDetails.WidthRight.IsEmpty )
                this.writeStyle( tableFrameStyle , "border-right-width" );
            else if (sc ["border-right-width"] != null)
                this.w( this.concat( new string[]{"border-right-width:" , sc ["border-right-width"] , GridRendererBase.SEMICOLON} ) );
            if( tableFrameStyle.HasBorderDetails && !tableFrameStyle.BorderDetails.WidthBottom.IsEmpty )
                this.writeStyle( tableFrameStyle , "border-bottom-width" );
            else if (sc ["border-bottom-width"] != null)
                this.w( this.concat( new string[]{"border-bottom-width:" , sc ["border-bottom-width"] , GridRendererBase.SEMICOLON} ) );

            // Border
            if ( ! tableFrameStyle.HasBorderDetails ) 
            {
                // Whole-side border shorthands are copied only when there are no BorderDetails.
                // They come after border-style and border-width, so a shorthand resets those
                // properties for its side.
                if ( sc ["border-top"] != null ) 
                    this.w( this.concat( new string[]{"border-top:" , sc ["border-top"] , GridRendererBase.SEMICOLON} ) );
                if ( sc ["border-left"] != null ) 
                    this.w(  this.concat( new string[]{"border-left:" , sc ["border-left"] , GridRendererBase.SEMICOLON} ) );
                if ( sc ["border-bottom"] != null ) 
                    this.w( this.concat( new string[]{"border-bottom:" , sc ["border-bottom"] , GridRendererBase.SEMICOLON} ) );
                if ( sc ["border-right"] != null ) 
                    this.w( this.concat( new string[]{"border-right:" , sc ["border-right"] , GridRendererBase.SEMICOLON} ) );
            }

            // Margin
            if ( !tableFrameStyle.HasMargin ) 
            {
                // When FrameStyle has no margin, the margin shorthand and then each side key are
                // copied. A side key written after the shorthand overrides it for that side.
                if ( sc ["margin"] != null ) 
                    this.w(  this.concat( new string[]{"margin:" , sc ["margin"] , GridRendererBase.SEMICOLON} ) );
                if ( sc ["margin-top"] != null ) 
                    this.w(  this.concat( new string[]{"margin-top:" , sc ["margin-top"] , GridRendererBase.SEMICOLON} ) );
                if ( sc ["margin-left"] != null ) 
                    this.w( this.concat( new string[]{"margin-left:" , sc ["margin-left"] , GridRendererBase.SEMICOLON} ) );
                if ( sc ["margin-bottom"] != null ) 
                    this.w( this.concat( new string[]{"margin-bottom:" , sc ["margin-bottom"] , GridRendererBase.SEMICOLON} ) );
                if ( sc ["margin-right"] != null ) 
                    this.w( this.concat( new string[]{"margin-right:" , sc ["margin-right"] , GridRendererBase.SEMICOLON} ) );
            }
            else
                this.writeStyle( tableFrameStyle , "margin" );

            // Padding
            if ( ! tableFrameStyle.HasPadding ) 
            {
                // Padding works like margin: first the shorthand, then the side keys, each only
                // when present in CssStyle.
                if ( sc ["padding"] != null ) 
                    this.w( this.concat( new string[]{"padding:" , sc ["padding"] , GridRendererBase.SEMICOLON} ) );
                if ( sc ["padding-top"] != null ) 
                    this.w( this.concat( new string[]{"padding-top:" , sc ["padding-top"] , GridRendererBase.SEMICOLON} ) );
                if ( sc ["padding-left"] != null ) 
                    this.w( this.concat( new string[]{"padding-left:" , sc ["padding-left"] , GridRendererBase.SEMICOLON} ) );
                if ( sc ["padding-bottom"] != null ) 
                    this.w( this.concat( new string[]{"padding-bottom:" , sc ["padding-bottom"] , GridRendererBase.SEMICOLON} ) );
                if ( sc ["padding-right"] != null ) 
                    this.w( this.concat( new string[]{"padding-right:" , sc ["padding-right"] , GridRendererBase.SEMICOLON} ) );
            }
            else
                this.writeStyle( tableFrameStyle , "padding" );
            
            // Cursor
            if( tableFrameStyle.Cursor == Infragistics.WebUI.Shared.Cursors.NotSet )
            {
                // Only a Cursor value of NotSet lets the page's cursor through.
                if ( sc ["cursor"] != null ) 
                    this.w( this.concat( new string[]{"cursor:" , sc ["cursor"] , GridRendererBase.SEMICOLON} ) );
            }
            else
                this.writeStyle( tableFrameStyle , "cursor" );
            
            // Background image
            if( tableFrameStyle.BackgroundImage.Length == 0 )
            {
                // BackgroundImage is tested by length, so this branch expects a non-null string.
                if (sc ["background-image"] != null )
                    this.w( this.concat( new string[]{"background-image:" , sc ["background-image"] , GridRendererBase.SEMICOLON} ) );
            }
            else
                this.writeStyle( tableFrameStyle , "background-image" );
			
            // Text alignment is written only when the writeHorizontalAlign field is set.
            if( this.writeHorizontalAlign )
                this.writeStyle( tableFrameStyle , "text-align" );

            this.writeStyle( tableFrameStyle , "" );
            // Closes the style attribute. The class attribute is then written outside the quotes,
            // and only for a non-empty CssClass.
            this.w("\"");

            if( tableFrameStyle.CssClass.Length != 0 ) 
                this.w( this.concat( new string[]{" class=\"" , tableFrameStyle.CssClass , "\""} ) );
        }

        /// <summary>
        /// Runs only when ReadOnly is Nothing. For each band that has both a RowEditTemplate and a
        /// RowEditItem, it writes a hidden, absolutely positioned div with id
        /// "&lt;Name&gt;_rowtempl_&lt;bandIndex&gt;". For example, grid "G1" band 2 gives
        /// "G1_rowtempl_2". The div starts with display:none and z-index 10000. A class is added
        /// only when the band has a row template style with a non-empty CssClass.
        /// </summary>
        internal override void RenderRowEditTemplates()
        {
            if(this.lo.ReadOnly != ReadOnly.Nothing)
            {
                return;
            }

            for(int i = 0; i < this.lo.Bands.Count; i++)
            {
                if(this.lo.Bands[i].RowEditTemplate != null)
                {
                    if(this.lo.Bands[i].RowEditItem != null)
                    {
                        this.siwl("<div id='" + this.lo.Name + "_rowtempl_" + i.ToString()  + "'" +
                            ((this.lo.Bands[i].HasRowTemplateStyle && this.lo.Bands[i].RowTemplateStyle.CssClass != null && this.lo.Bands[i].RowTemplateStyle.CssClass.Length > 0) ? " class=\"" + this.lo.Bands[i].RowTemplateStyle.CssClass + "\"" : String.Empty) +
                            " style='z-index:10000;overflow:hidden;position:absolute;display:none;" + this.writeStyles(this.lo.Bands[i].RowTemplateStyleMerged, "") + "'>" );

                        // The band's RowEditItem control renders itself between the opening and
                        // closing div tags.
                        this.lo.Bands[i].RowEditItem.RenderControl(this.o);

                        this.siwl("</div>");
                    }

                }
            }

        }
        /// <summary>
        /// Emits the top heading parts in a fixed order. The group-by box comes first, only in
        /// OutlookGroupBy view with a visible top box. The add-new box follows when addNewIncl is
        /// set and it sits at the top. The stationary header comes last, only for ReadOnly Nothing
        /// or LevelTwo.
        /// </summary>
        internal override void RenderHeadingArea()
        {
            // Output GROUP BY in top position
            if( this.lo.ViewType == ViewType.OutlookGroupBy &&
                this.lo.GroupByBox.Location == Location.Top &&
                !this.lo.GroupByBox.Hidden )
            {
                this.RenderGroupByBox();

            }

            // Output ADDNEW (top) box
            if( this.addNewIncl && this.lo.AddNewBox.Location == Location.Top )
            {
                this.RenderAddNewBox();
            }

            // If stationary header, output header
            if (this.currentBand.HasStationaryHeader)
            {
                if ((this.lo.ReadOnly == ReadOnly.Nothing) || (this.lo.ReadOnly == ReadOnly.LevelTwo))
                {
                    this.RenderHeaderStationary();
                }
            }
        }
        
        /// <summary>
        /// First builds an ordered list of labels, band by band. It holds each band's group-by
        /// columns in SortedColumns order, followed by that band's own label when ShowBandLabels
        /// allows it. It then writes the "&lt;Name&gt;_gbr" row and the "&lt;Name&gt;_groupBox"
        /// cell. Inside the cell goes either the prompt text or a square table with one label per
        /// diagonal cell.
        /// </summary>
        internal override void RenderGroupByBox()
        {
            // Start by counting # of used GroupByColumns
            // This will be used later to tell how many intermediate bands to display
            ArrayList labelsToRender = new ArrayList();
            for( int i = 0 ; i < this.lo.Bands.Count ; i++ )
            {
                // Counts this band's group-by columns. The band-label rules below use the count to
                // decide whether the band gets a label.
                int grpStarted = 0;
                // Add any groupbycolumns to the label list
                for( int j = 0 ; j < this.lo.Bands[i].SortedColumns.Count ; j++ )
                {	
                    if( this.lo.Bands[i].SortedColumns[j].IsGroupByColumn )
                    {
                        labelsToRender.Add( this.lo.Bands[i].SortedColumns[j] );
                        grpStarted++;
                    }
                }

                // Add any band labels to the label list
                if( this.lo.GroupByBox.ShowBandLabels == ShowBandLabels.All )
                {
                    labelsToRender.Add( this.lo.Bands[i] );
                }
                else if ( this.lo.GroupByBox.ShowBandLabels == ShowBandLabels.AllWithGroupByColumnsOnly && grpStarted > 0 )
                {
                    labelsToRender.Add( this.lo.Bands[i] );
                }
                else if( this.lo.GroupByBox.ShowBandLabels == ShowBandLabels.IntermediateBandsOnly || this.lo.GroupByBox.ShowBandLabels == ShowBandLabels.None )
                {
                    // For IntermediateBandsOnly, and for None as the code stands, a band gets a
                    // label only if it has group-by columns and is not the last band.
                    if( grpStarted > 0 && i < this.lo.Bands.Count - 1 )
                    {
                        labelsToRender.Add( this.lo.Bands[i] );
                    }
                }
            }

            // Remove last band if IntermediateBandsOnly
            if( this.lo.GroupByBox.ShowBandLabels == ShowBandLabels.IntermediateBandsOnly ||
                this.lo.GroupByBox.ShowBandLabels == ShowBandLabels.None )
            {
                // Any band label left at the end of the list is then dropped. Example: in a
                // two-band grid grouped only in band 0, the list [c0, B0] becomes [c0]. With
                // grouping in both bands, the list [c0, B0, c1] ends in a column and is left as
                // is.
                if( labelsToRender.Count > 0 && labelsToRender[labelsToRender.Count - 1] is UltraGridBand )
                    labelsToRender.Remove( labelsToRender[labelsToRender.Count - 1] );
            }

            this.siw("<tr id=\"" + this.lo.Name + "_gbr\"");
            // With no frame height, the row gets a style only when the group-by box has its own
            // height. With a frame height, the row always gets a style, and height:1% is used when
            // the box height is unset.
            if( this.lo.FrameStyle.Height == System.Web.UI.WebControls.Unit.Empty ) 
            {
                if ( this.lo.GroupByBox.Style.Height != System.Web.UI.WebControls.Unit.Empty )
                {
                    w(" style='");
                    this.writeStyle( this.lo.GroupByBox.StyleMerged , "height" );
                    w("'");
                }
            }
            else
            {
                w(" style='");
                if ( this.lo.GroupByBox.Style.Height != System.Web.UI.WebControls.Unit.Empty ) 
                {
                    this.writeStyle( this.lo.GroupByBox.StyleMerged , "height" );
                }
                else
                {
                    w("height:1%;");
                }
                w("'");
            }
            
            // The cell takes each property from the merged group-by style. width:100% and
            // padding:5px come last, so that padding overrides any padding from the merged style.
            this.w("><td align='left' id=\"" + this.lo.Name + "_groupBox\" style=\"overflow:auto;");
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "font" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "background" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "border-color" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "border-left-color" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "border-top-color" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "border-right-color" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "border-bottom-color" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "color" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "border-style" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "border-width" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "border-left-width" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "border-top-width" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "border-right-width" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "border-bottom-width" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "margin" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "padding" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "cursor" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "background-image" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "vertical-align" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "text-overflow" );
            this.writeStyle( this.lo.GroupByBox.StyleMerged , "" );
            this.w("width:100%;");
            w("padding:5px;\"");
            
            if( this.lo.GroupByBox.Style.CssClass.Length != 0 ) 
                this.w( this.concat( new string[]{" class=\"" , this.lo.GroupByBox.Style.CssClass , "\""} ) );
            this.swl(" groupInfo='top'>");

            // Indents the nested markup; the matching outdent comes before the closing
            // "</td></tr>".
            this.indent();

            // If no labels to draw, put in the prompt, and return
            if( labelsToRender.Count == 0 )
            {		
                // With no labels, the cell shows a non-breaking space followed by the GroupByBox
                // prompt.
                this.siwl( this.concat( new string[]{"&nbsp;" , this.lo.GroupByBox.Prompt} ) );
            }
            else 
            {
                // New style table draws buttons in cells and lines in the cell boxes
                this.siwl( this.concat( new string[]{"<table border='0' cellpadding='0' cellspacing='0'" , this.lo.Section508Compliant ? " summary=''" : "" , " onmousedown='igtbl_headerClickDown(event,\"" , this.lo.Name , "\")' onmouseup='igtbl_headerClickUp(event,\"" , this.lo.Name , "\")' onmouseout='igtbl_headerMouseOut(event,\"" , this.lo.Name , "\")' onmousemove='igtbl_headerMouseMove(event,\"" , this.lo.Name , "\")' onmouseover='igtbl_headerMouseOver(event,\"" , this.lo.Name , "\")' oncontextmenu='igtbl_headerContextMenu(event,\"" , this.lo.Name , "\");'" , ">"} ) );

                // The label table above carries the igtbl_header* mouse and context-menu handlers,
                // each passed the grid name. With Section508Compliant it also gets an empty
                // summary attribute.
                this.indent();

                string extraStuff = string.Empty;

                // N labels give an N-by-N grid. Cell (row,row) holds the label, cell (row,row-1)
                // holds a connector, and all others are filler. For 3 labels the rows are
                // [label,-,-], [conn,label,-] and [-,conn,label], so each label steps one column
                // right of the one above.
                for( int row = 0 ; row < labelsToRender.Count ; row++ )
                {
                    this.siw( "<tr>" );
                    for( int col = 0 ; col < labelsToRender.Count ; col++ )
                    {
                        if( row == col )
                        {
                            UltraGridColumn c = null;
                            UltraGridBand b = null;
                            // A band entry is its own band. A column entry uses its owning Band,
                            // which the column renderer needs for its ids.
                            if( labelsToRender[row] is UltraGridBand )
                                b = (UltraGridBand)labelsToRender[row];
                            else
                            {
                                c = (UltraGridColumn)labelsToRender[row];
                                b = c.Band;
                            }
                            if( labelsToRender[row] is UltraGridColumn )
                                RenderGroupByBoxItemColumn( b , c );
                            else
                                RenderGroupByBoxItemBand( b );
                        }
                        else if( row - 1 == col )
                        {
                            this.w("<td");
                            this.w( ">");
                            // Draws a connector only when ButtonConnectorStyle is set. It is a
                            // nested 2x2 table whose top-right cell has 1px left and bottom
                            // borders, forming an elbow. The border colour is left out when
                            // ButtonConnectorColor is Empty or Transparent.
                            if( this.lo.GroupByBox.ButtonConnectorStyle != System.Web.UI.WebControls.BorderStyle.NotSet )
                            {
                                w("<table width='100%' height='100%' border='0' cellpadding='0' cellspacing='0'");
                                this.w( this.lo.Section508Compliant ? " summary=''" : "" );
                                this.w( " style='font-size:XX-Small;'><tr height=\"50%\"><td width=\"50%\"" + extraStuff + ">&nbsp;</td><td" + extraStuff
                                    + " style='border-style:" + this.lo.GroupByBox.ButtonConnectorStyle.ToString() + ";"
                                    + (( this.lo.GroupByBox.ButtonConnectorColor == System.Drawing.Color.Empty || this.lo.GroupByBox.ButtonConnectorColor == System.Drawing.Color.Transparent ) ? "" : "border-color:" + this.writeColor( this.lo.GroupByBox.ButtonConnectorColor ) + ";")
                                    + "border-left-width:1px;border-top-width:0px;border-right-width:0px;border-bottom-width:1px;'>&nbsp;</td></tr><tr><td" + extraStuff 
                                    + "></td><td" + extraStuff +  "></td></tr></table>" ); 
                            }
                            this.w("");
                        }
                        else
                        {
                            this.w("<td" );
                            this.w("");
                        }
                    }
                    this.swl("");
                }
                this.outdent();

                this.siwl("</table>");
            }

            this.outdent();
            this.siwl("</td></tr>");
        }
        
        /// <summary>
        /// Writes one grouped-column label as a div with id
        /// "&lt;Name&gt;_cg_&lt;bandIndex&gt;_&lt;columnIndex&gt;" and groupInfo
        /// "col:&lt;bandIndex&gt;:&lt;columnIndex&gt;". The column index is the position in
        /// band.Columns, not in SortedColumns. For example, grid "G1", band 1, column position 3
        /// gives "G1_cg_1_3".
        /// </summary>
        internal override void RenderGroupByBoxItemColumn( UltraGridBand band , UltraGridColumn column )
        {
            this.w(  this.concat( new string[]{"<td style=\"padding-right:5px;\"><div id='" , this.lo.Name , "_cg_" , band.Index.ToString() , "_" , band.Columns.IndexOf(column).ToString() , "'"} ) );
            this.w( ResolveStyleString( column ) );
			
            // A title attribute is added only for a non-empty header title, passed through
            // ConvertToBrowserFriendly.
            if( column.Header.Title != null && column.Header.Title.Length > 0 )
                this.wf(" title='{0}' " ,  column.ConvertToBrowserFriendly(column.Header.Title)  );
            
            // Put groupbyinfo of type : bandindex: columnindex in there even though not presently used
            this.w(  this.concat( new string[]{" groupInfo='col:" , band.Index.ToString() , ":" , band.Columns.IndexOf(column).ToString() , "'>"} ) );

            // Output image if exists
            TemplatedColumn tc = column as TemplatedColumn;

            // A templated column with a HeaderItem renders that control in place of the image,
            // ungroup button, text and sort indicator.
            if (tc != null && tc.HeaderItem != null)
            {
                tc.HeaderItem.RenderControl(this.o);
            }
            else
            {
                if( column.Header.Image.Url != null && column.Header.Image.Url.Length > 0 )
                    column.Header.Image.Render( this.o );

                // Start by rendering the ungroup button
                if( this.lo.IsMiddleLevelBrowser() )
                {
                    // On middle-level browsers an ungroup image link is added. It posts back
                    // "GroupByDrop:ungroup:<bandIndex>:<columnIndex>" for this grid, with alt text
                    // only when Section508Compliant.
                    this.w(  this.concat( new string[]{"<a href=\"javascript:igtbl_doPostBack('" , this.lo.Grid.UniqueID , "','GroupByDrop:ungroup:" , band.Index.ToString() , ":" , band.Columns.IndexOf(column).ToString() , "');\"><img src=\"" , this.lo.ImageUrls.UnGroupByImageResolved , "\" border='0'" , this.lo.Section508Compliant ? (" alt='" + SR.GetString("S508Ungroup") + "'") : ""} ) );
					
                    // The header text, padded with non-breaking spaces, and a 12x12 sort image
                    // follow. Only a SortIndicator of Ascending picks the ascending image and alt
                    // text; any other value picks the descending one.
                    this.w( " onmouseup=\"return igtbl_cancelEvent(event);\" imgType='group' /></a>" );
                }

                // Output text
                this.w( this.concat( new string[]{"&nbsp;" , column.HeaderText , "&nbsp;"} ) );

                // Render sorted indicator
                this.w( this.concat( new string[]{"<img src='" , (column.SortIndicator == SortIndicator.Ascending ? this.lo.ImageUrls.SortAscendingResolved: this.lo.ImageUrls.SortDescendingResolved) , "' border='0' width='12' height='12' imgType='sort'" , this.lo.Section508Compliant ? (" alt='" + (column.SortIndicator == SortIndicator.Ascending ? SR.GetString("S508SortedAscending") : SR.GetString("S508SortedDescending")) + "'") : "" } ) );

                // Close off image tag
                this.w( " />" );
            }

            this.w("</div></td>");
        }

        /// <summary>
        /// Writes nothing when the merged header style is empty. Otherwise it asks GetStyleName for
        /// a class keyed by the grid name joined by DASH with headerClassStr, and writes a class
        /// attribute only if a non-empty name comes back.
        /// </summary>
        internal override void RenderGroupByBoxItemColumnStyleClass()
        {
            if( this.lo.HeaderStyleMerged.IsEmpty() )
                return;

            GridItemStyle tempStyle = this.lo.HeaderStyleMerged;
            string ssName = this.GetStyleName( tempStyle , this.lo.Name + GridRendererBase.DASH + this.headerClassStr );
            if( ssName.Length > 0 )
                this.w( this.concat( new string[]{" class=\"" , ssName , "\""} ) );
        }

        /// <summary>
        /// Writes one band label as a div with id "&lt;Name&gt;_bg_&lt;bandIndex&gt;" and groupInfo
        /// "band:&lt;bandIndex&gt;". Its text is the band's AddButtonCaption, padded with
        /// non-breaking spaces.
        /// </summary>
        internal override void RenderGroupByBoxItemBand( UltraGridBand band )
        {
            this.w(  this.concat( new string[]{"<td style=\"padding-right:5px;\"><div id='" , this.lo.Name , "_bg_" , band.Index.ToString() , "'"} ) );
            RenderGroupByBoxBandLabelStyleClass();
            this.w( this.concat( new string[]{" groupInfo='band:" , band.Index.ToString() , "'>"} ) );
            this.w( this.concat( new string[]{"&nbsp;" , band.AddButtonCaption , "&nbsp;"} ) );
            this.w("</div></td>");
        }

        /// <summary>
        /// Adds band 0's Indentation (for a multi-band grid whose indentation is not Flat) and 22
        /// for row selectors, then sums the pixel widths of the counted columns. Band 0 must exist.
        /// Example: indentation 20, row selectors, and columns 100px, 50px hidden and 80px give
        /// 20+22+100+80=222. One column at "30%" gives -1.
        /// </summary>
        private int TopTableWidth()
        {
            // Find out how wide the resulting table would be if all columns are columns with style width and no multi-band grids
            int myWidth = 0;
            // Account for indentation if multi-band grid, move out as necessary
            if( this.lo.Bands.Count > 1 && this.lo.Bands[0].IndentationTypeResolved != IndentationType.Flat )
            {
                myWidth += this.lo.Bands[0].Indentation;
            }
            UltraGridBand bCopy = this.lo.Bands[0];
            // Account for rowselectors if rowselectors
            if( bCopy.RowSelectorsResolved == RowSelectors.Yes )
                myWidth += 22;

            // Run through the columns looking for a column that either has no width , or is not a pixel width
            int i;
            // The width check comes before the hidden test, so even a hidden or ServerOnly column
            // without a pixel width stops the loop and forces -1.
            for( i = 0 ; i < bCopy.Columns.Count ; i++ )
            {
                UltraGridColumn c = bCopy.Columns[i];
                if( (c.WidthResolved == System.Web.UI.WebControls.Unit.Empty) ||
                    (c.WidthResolved.Type != System.Web.UI.WebControls.UnitType.Pixel) )
                    break;

                // Don't consider hidden columns or serveronly columns
                if( !c.Hidden && !c.ServerOnly )
                {		
                    // A group-by column counts only when GroupByColumnsHiddenResolved is No.
                    if( !c.IsGroupByColumn || bCopy.GroupByColumnsHiddenResolved == GroupByColumnsHidden.No )
                    {
                        // The cast to int drops any fractional part of a pixel width.
                        myWidth += (int)c.WidthResolved.Value;
                    }
                }
            }

            // The returned value was checked for, if not all columns had width, then return -1
            if( i < bCopy.Columns.Count )
                return -1;
            else
                return myWidth;
        }
    }
}
