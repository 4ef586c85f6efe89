/*
 * Builds a pre-styled Infragistics UltraWebGrid so that every page using it gets the same look and
 * behaviour. The one factory method creates a fresh grid and sets layout-wide defaults for sizing,
 * column moving, sorting, editing, deleting and single-row selection. It then applies Aero-theme
 * styles and image paths for headers, rows, selection, edit cells and the frame. Only the row
 * height varies per call, and no state is kept between calls, so each caller owns the grid it
 * receives.
 */
using System;

using Infragistics.WebUI.Shared;
using Infragistics.WebUI.UltraWebGrid;

namespace LANNEVEL.BrariZo.Web.UI
{
    /// <summary>
    /// Stateless and internal, so only this assembly can use the shared grid styling.
    /// </summary>
    internal static class InfragisticsHelper
    {
        /// <summary>
        /// Returns a new grid on every call, so a caller can change its copy without affecting
        /// grids made elsewhere. defaultRowHeight is passed through unchecked as the default row
        /// height.
        /// </summary>
        public static UltraWebGrid CreateGrid(int defaultRowHeight)
        {
            UltraWebGrid grid = new UltraWebGrid();
            // The fixed 750 width works with the fixed table layout set below.
            grid.Width = 750;
            grid.DisplayLayout.AllowColSizingDefault = AllowSizing.Free;
            // Column moving is handled on the server, so a reorder takes a round trip rather than
            // staying client-side.
            grid.DisplayLayout.AllowColumnMovingDefault = AllowColumnMoving.OnServer;
            grid.DisplayLayout.AllowSortingDefault = AllowSorting.Yes;
            // Update and delete are on by default, so any column or band that must stay read-only
            // has to turn these off after creation.
            grid.DisplayLayout.AllowUpdateDefault = AllowUpdate.Yes;
            grid.DisplayLayout.AllowDeleteDefault = AllowDelete.Yes;
            grid.DisplayLayout.BorderCollapseDefault = BorderCollapse.Separate;
            grid.DisplayLayout.RowHeightDefault = defaultRowHeight;
            grid.DisplayLayout.RowSelectorsDefault = RowSelectors.Yes;
            // Together with the row selectors above, this lets the user pick one row at a time.
            grid.DisplayLayout.SelectTypeRowDefault = SelectType.Single;
            // Fixed layout takes column widths from settings rather than from cell content, so
            // long values do not widen the grid.
            grid.DisplayLayout.TableLayout = TableLayout.Fixed;

            // Header and selected-header backgrounds use root-absolute paths under ig_common, so
            // they resolve the same way from any page depth.
            grid.DisplayLayout.HeaderStyleDefault.BackgroundImage = "/ig_common/images/Themes/Aero/grid_header_bg.jpg";
            grid.DisplayLayout.HeaderStyleDefault.BorderStyle = System.Web.UI.WebControls.BorderStyle.None;
            grid.DisplayLayout.HeaderStyleDefault.Cursor = Cursors.Default;
            grid.DisplayLayout.HeaderStyleDefault.Font.Bold = true;
            // Font fallback order: the first face installed on the client is used, ending in the
            // generic sans-serif.
            grid.DisplayLayout.HeaderStyleDefault.Font.Names = new string[4] { "Trebuchet MS", "Verdana", "Arial", "sans-serif" };
            grid.DisplayLayout.HeaderStyleDefault.Font.Size = System.Web.UI.WebControls.FontUnit.XSmall;
            // Equal red, green and blue of 85 gives a dark grey header text.
            grid.DisplayLayout.HeaderStyleDefault.ForeColor = System.Drawing.Color.FromArgb((int)(byte)85, (int)(byte)85, (int)(byte)85);
            grid.DisplayLayout.HeaderStyleDefault.Padding.Left = 5;
            grid.DisplayLayout.HeaderStyleDefault.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
            grid.DisplayLayout.HeaderStyleDefault.Height = 23;
            grid.DisplayLayout.HeaderStyleDefault.BorderDetails.ColorLeft = System.Drawing.Color.White;
            grid.DisplayLayout.HeaderStyleDefault.BorderDetails.ColorTop = System.Drawing.Color.White;
            grid.DisplayLayout.HeaderStyleDefault.BorderDetails.WidthLeft = 1;
            grid.DisplayLayout.HeaderStyleDefault.BorderDetails.WidthTop = 1;
            grid.DisplayLayout.HeaderStyleDefault.Padding.Left = 5;
            grid.DisplayLayout.GroupByRowStyleDefault.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            grid.DisplayLayout.SelectedHeaderStyleDefault.BackgroundImage = "/ig_common/images/Themes/Aero/grid_header_selected_bg.jpg";
            grid.DisplayLayout.RowSelectorStyleDefault.BackColor = System.Drawing.Color.White;
            grid.DisplayLayout.RowSelectorStyleDefault.BackgroundImage = "none";
            grid.DisplayLayout.RowStyleDefault.BackColor = System.Drawing.SystemColors.Window;
            // Rows get only a light grey left and bottom border, with the top width zero, so
            // adjacent rows do not draw doubled lines.
            grid.DisplayLayout.RowStyleDefault.BorderDetails.ColorLeft = System.Drawing.Color.FromArgb(230, 230, 230);
            grid.DisplayLayout.RowStyleDefault.BorderDetails.StyleLeft = System.Web.UI.WebControls.BorderStyle.Solid;
            grid.DisplayLayout.RowStyleDefault.BorderDetails.WidthLeft = 1;
            grid.DisplayLayout.RowStyleDefault.BorderDetails.WidthTop = 0;
            grid.DisplayLayout.RowStyleDefault.BorderDetails.ColorBottom = System.Drawing.Color.FromArgb(230, 230, 230);
            grid.DisplayLayout.RowStyleDefault.BorderDetails.StyleBottom = System.Web.UI.WebControls.BorderStyle.Solid;
            grid.DisplayLayout.RowStyleDefault.BorderDetails.WidthBottom = 1;
            grid.DisplayLayout.RowStyleDefault.Padding.Left = 0;
            grid.DisplayLayout.SelectedRowStyleDefault.BackColor = System.Drawing.Color.FromArgb(224, 241, 249);
            grid.DisplayLayout.SelectedRowStyleDefault.BackgroundImage = "/ig_common/images/Themes/Aero/row_selected_bg.jpg";
            grid.DisplayLayout.SelectedRowStyleDefault.BorderStyle = System.Web.UI.WebControls.BorderStyle.None;
            grid.DisplayLayout.SelectedRowStyleDefault.BorderWidth = 0;
            // Raw CSS added to the selected-row style so its background image tiles horizontally
            // across the row.
            grid.DisplayLayout.SelectedRowStyleDefault.CustomRules = "background-repeat: repeat-x;";
            grid.DisplayLayout.SelectedRowStyleDefault.Padding.Left = 7;
            // The active cell or row outline is light blue; the left and right widths are zeroed.
            grid.DisplayLayout.ActivationObject.BorderColor = System.Drawing.Color.FromArgb(204, 237, 252);
            grid.DisplayLayout.ActivationObject.BorderDetails.WidthLeft = 0;
            grid.DisplayLayout.ActivationObject.BorderDetails.WidthRight = 0;
            // Image URLs here are relative theme paths, unlike the root-absolute background images
            // above, so moving the theme folder means updating both forms.
            grid.DisplayLayout.ImageUrls.CollapseImage = "Themes/Aero/ig_treeArrowMinus.png";
            grid.DisplayLayout.ImageUrls.CurrentRowImage = "Themes/Aero/ig_CurrentRow.gif";
            grid.DisplayLayout.ImageUrls.ExpandImage = "Themes/Aero/ig_treeArrowPlus.png";
            grid.DisplayLayout.ImageUrls.FixedHeaderOffImage = "Themes/Aero/ig_tblFixedOff.gif";
            grid.DisplayLayout.ImageUrls.FixedHeaderOnImage = "Themes/Aero/ig_tblFixedOn.gif";
            grid.DisplayLayout.ImageUrls.GroupDownArrow = "Themes/Aero/ig_tblPimgDn.gif";
            grid.DisplayLayout.ImageUrls.GroupUpArrow = "Themes/Aero/ig_tblPimgUp.gif";
            grid.DisplayLayout.ImageUrls.SortAscending = "Themes/Aero/sort_ascending.gif";
            grid.DisplayLayout.ImageUrls.SortDescending = "Themes/Aero/sort_descending.gif";
            grid.DisplayLayout.EditCellStyleDefault.BackColor = System.Drawing.Color.White;
            grid.DisplayLayout.EditCellStyleDefault.BorderStyle = System.Web.UI.WebControls.BorderStyle.None;
            // The edit cell uses the same font list and size as the headers, so text does not jump
            // when a cell enters edit mode.
            grid.DisplayLayout.EditCellStyleDefault.Font.Names = new string[4] { "Trebuchet MS", "Verdana", "Arial", "sans-serif" };
            grid.DisplayLayout.EditCellStyleDefault.Font.Size = System.Web.UI.WebControls.FontUnit.XSmall;
            grid.DisplayLayout.EditCellStyleDefault.Margin.Bottom = 0;
            grid.DisplayLayout.EditCellStyleDefault.Margin.Left = 4;
            grid.DisplayLayout.EditCellStyleDefault.Margin.Right = 0;
            grid.DisplayLayout.EditCellStyleDefault.Margin.Top = 0;
            grid.DisplayLayout.EditCellStyleDefault.Padding.Bottom = 0;
            grid.DisplayLayout.EditCellStyleDefault.Padding.Left = 2;
            grid.DisplayLayout.EditCellStyleDefault.Padding.Right = 0;
            grid.DisplayLayout.EditCellStyleDefault.Padding.Top = 0;
            // The outer frame gets a one-pixel solid light grey border, the same grey as the row
            // separators.
            grid.DisplayLayout.FrameStyle.BackColor = System.Drawing.Color.White;
            grid.DisplayLayout.FrameStyle.BorderColor = System.Drawing.Color.FromArgb(230, 230, 230);
            grid.DisplayLayout.FrameStyle.BorderStyle = System.Web.UI.WebControls.BorderStyle.Solid;
            grid.DisplayLayout.FrameStyle.BorderWidth = 1;

            return grid;
        }
    }
}
