/*
 * Exposes the settings of a web combo's drop-down grid as one object for the property browser, and
 * supplies a Windows Forms dialog for editing that object at design time. DropDownLayout holds
 * only a reference to a RenderProps and keeps no state of its own. Each of its getters and setters
 * forwards to that object, mostly to rp.grid.DisplayLayout, so reads and writes land directly on
 * the grid's layout. DropDownLayoutForm places the combo's DropDownLayout in a PropertyGrid, and
 * edits are written through those setters. Its Apply and Ok buttons then mark the control designer
 * dirty and redraw its design-time HTML, while the dialog's position and size are saved to a
 * current-user registry key on Dispose and read back on Load.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.ComponentModel.Design;
using Infragistics.WebUI.UltraWebGrid;
using System.Drawing.Design;
using Infragistics.WebUI.WebCombo;
using System.Windows.Forms;

namespace Infragistics.WebUI.WebCombo
{
	/// <summary>
	/// Preview Class for Web Combo
	/// </summary>
	public class DropDownLayout 
	{ 
		
		/// <summary>
		/// The shared render state that every property reads and writes. Two DropDownLayout
		/// instances built over the same rp therefore see each other's changes at once.
		/// </summary>
		private RenderProps rp; 
		/// <summary>
		/// Combo Layout Constructor 
		/// </summary>
		/// <param name="rp"></param>
		internal DropDownLayout(RenderProps rp)
		{
			// No null check is made, so a null rp only fails with a NullReferenceException when a
			// property is first read or written.
			this.rp = rp;
		}
	
		/// <summary>
		/// Gets\sets DropdownWidth.
		/// </summary>
		[ NotifyParentProperty( true )]
		[ LocalizedDescription("LD_DropDownLayout_P_DropDownWidth") ]
		[ LocalizedCategory("LC_Appearance")]
		[ DefaultValue( typeof(Unit), "325px")]
		public Unit DropdownWidth
		{
			// Unlike most properties here, the width lives on rp itself rather than on the grid's
			// display layout. The DefaultValue of 325px only tells the designer which value counts
			// as unchanged; it does not assign that value.
			get
			{
				return rp.DropdownWidth;
			}
			set
			{
				rp.DropdownWidth = value;
			}
		}

		/// <summary>
		/// Gets\sets DropdownHeight. This property set the height for the Grid
		/// </summary>
		[ NotifyParentProperty( true )]
		[ LocalizedDescription("LD_DropDownLayout_P_DropDownHeight") ]
		[ LocalizedCategory("LC_Appearance")]
		[ DefaultValue( typeof(Unit), "130px")]
		public Unit DropdownHeight
		{
			// Like the width, the height is stored on rp and does not pass through
			// rp.grid.DisplayLayout.
			get
			{
				return rp.DropdownHeight;
			}
			set
			{
				rp.DropdownHeight = value;
			}
		}
		/// <summary>
		/// Disable or enables user resizing of all the columns within the grid.
		/// </summary>
		[ NotifyParentProperty( true )]
		[ LocalizedDescription("LD_DropDownLayout_P_AllowColSizing") ]
		[ LocalizedCategory("LC_Behavior") ]
		[ DefaultValue( AllowSizing.Fixed ) ]
		public AllowSizing AllowColSizing 
		{
			get
			{
				// Maps to the layout-wide AllowColSizingDefault, so it sets the default for
				// columns rather than for one particular column.
				return rp.grid.DisplayLayout.AllowColSizingDefault;
			}
			set
			{
				rp.grid.DisplayLayout.AllowColSizingDefault = value;
			}
		}

		/// <summary>
		/// Disable or enables user resizing of all the rows within the grid.
		/// </summary>
		[ NotifyParentProperty( true )]
		[ DefaultValue( AllowSizing.Fixed ) ]
		[ LocalizedDescription("LD_DropDownLayout_P_AllowRowSizing") ]
		[ LocalizedCategory("LC_Behavior") ]
		public AllowSizing AllowRowSizing 
		{
			get
			{
				// Reads the same RowSizingDefault as RowSizing further down. The two properties
				// are one setting under two names, so setting either changes what both return.
				return rp.grid.DisplayLayout.RowSizingDefault;
			}
			set
			{
				rp.grid.DisplayLayout.RowSizingDefault = value;
			}
		}

		
		/// <summary>
		/// Gets\sets The AllowSorting Grid Layout Property
		/// </summary>
		
		[ NotifyParentProperty( true )]
		[ LocalizedCategory("LC_Behavior") ]
		[ DefaultValue( AllowSorting.Yes ) ]
		[ LocalizedDescription("LD_DropDownLayout_P_AllowSorting") ]
		public AllowSorting AllowSorting
		{
			get
			{
				// Forwards to the grid's layout-wide sorting default; DefaultValue Yes only marks
				// which value the designer treats as unchanged.
				return rp.grid.DisplayLayout.AllowSortingDefault;
			}
			set
			{
				rp.grid.DisplayLayout.AllowSortingDefault = value;
			}
		}
		
		/// <summary>
		/// A value indicating whether columns should be automatically created based on what is retrieved from data source.
		/// </summary>
		
		[ DefaultValue( true ) ]
		[ LocalizedDescription("LD_DropDownLayout_P_AutoGenerateColumns") ]
		[ NotifyParentProperty( true )]
		[ LocalizedCategory("LC_Behavior") ]
		public bool AutoGenerateColumns
		{
			get
			{
				// Forwards unchanged to the grid layout's AutoGenerateColumns flag.
				return rp.grid.DisplayLayout.AutoGenerateColumns;
			}
			set
			{
				rp.grid.DisplayLayout.AutoGenerateColumns = value;
			}
		}

		/// <summary>
		/// Specifies the default action to perform when a header cell is clicked.
		/// </summary>
		
		[ NotifyParentProperty( true )]
		[ LocalizedDescription("LD_DropDownLayout_P_HeaderClickAction") ]
		[ DefaultValue( HeaderClickAction.Select ) ]
		[ LocalizedCategory("LC_Behavior") ]
		public HeaderClickAction HeaderClickAction 
		{
			get
			{
				// Forwards to HeaderClickActionDefault, the layout-wide default applied to header
				// clicks.
				return rp.grid.DisplayLayout.HeaderClickActionDefault;
			}
			set
			{
				rp.grid.DisplayLayout.HeaderClickActionDefault = value;
			}
		}

		/// <summary>
		/// Indicates whether borders on all cells are to be collapsed.
		/// </summary>
		
		[ LocalizedCategory("LC_Appearance") ]
		[ LocalizedDescription("LD_DropDownLayout_P_BorderCollapse") ]
		[ DefaultValue( BorderCollapse.Collapse ) ]
		[ NotifyParentProperty( true )]
		public BorderCollapse BorderCollapse 
		{
			get
			{
				return rp.grid.DisplayLayout.BorderCollapseDefault;
			}
			set
			{
				rp.grid.DisplayLayout.BorderCollapseDefault = value;
			}
		}
		/// <summary>
		/// Specifies the space to add between the cell borders and their contents for all cells.
		/// </summary>
		
		[ LocalizedCategory("LC_Appearance") ]
		[ LocalizedDescription("LD_DropDownLayout_P_CellPadding") ]
		[ NotifyParentProperty( true ) ]
		[ DefaultValue( 0 ) ]
		public int CellPadding 
		{
			get
			{
				// No range check is made here, so any int, including a negative one, is passed
				// straight through to the grid layout.
				return rp.grid.DisplayLayout.CellPaddingDefault;
			}
			set
			{
				rp.grid.DisplayLayout.CellPaddingDefault = value;
			}
		}	
		
		/// <summary>
		/// Specifies the space between cell borders for all cells.
		/// </summary>
		
		[ LocalizedDescription("LD_DropDownLayout_P_CellSpacing") ]
		[ NotifyParentProperty( true ) ]
		[ LocalizedCategory("LC_Appearance") ]
		[ DefaultValue( 0 ) ]
		public int CellSpacing 
		{
			get
			{
				// Like CellPadding, the value passes through unchecked to CellSpacingDefault.
				return rp.grid.DisplayLayout.CellSpacingDefault;
			}
			set
			{
				rp.grid.DisplayLayout.CellSpacingDefault = value;
			}
		}

		/// <summary>
		/// Specifies whether column footers are visible.
		/// </summary>
		[ LocalizedCategory("LC_Appearance") ]
		[ NotifyParentProperty(true)]
		[ LocalizedDescription("LD_DropDownLayout_P_ColFootersVisible") ]
		[ DefaultValue( typeof(ShowMarginInfo), "No" ) ]
		public ShowMarginInfo ColFootersVisible
		{
			get
			{
				// Footers and headers are controlled by separate layout defaults;
				// ColFootersVisible changes footers only.
				return rp.grid.DisplayLayout.ColFootersVisibleDefault;
			}
			set
			{
				rp.grid.DisplayLayout.ColFootersVisibleDefault = value;
			}
		}
		/// <summary>
		/// Specifies whether column headers are visible.
		/// </summary>
		
		[ NotifyParentProperty( true )]
		[ LocalizedDescription("LD_DropDownLayout_P_ColHeadersVisible") ]
		[ LocalizedCategory("LC_Appearance") ]
		[ DefaultValue( typeof(ShowMarginInfo), "Yes" ) ]
		public ShowMarginInfo ColHeadersVisible
		{
			get
			{
				return rp.grid.DisplayLayout.ColHeadersVisibleDefault;
			}
			set
			{
				rp.grid.DisplayLayout.ColHeadersVisibleDefault = value;
			}
		}

		/// <summary>
		/// Specifies the default width of the columns in this display layout.
		/// </summary>
		
		[ LocalizedCategory("LC_Appearance") ]
		[ LocalizedDescription("LD_DropDownLayout_P_ColWidthDefault") ]
		[ DefaultValue( typeof(Unit), "100px" ) ]
		[ NotifyParentProperty( true )]
		public Unit ColWidthDefault
		{
			get
			{
				// A Unit passes through unchanged; DefaultValue 100px only tells the designer
				// which value to treat as unchanged.
				return rp.grid.DisplayLayout.ColWidthDefault;
			}
			set
			{
				rp.grid.DisplayLayout.ColWidthDefault = value;
			}
		}
		/// <summary>
		/// The style to apply to all footers.
		/// </summary>
		
		[ LocalizedDescription("LD_DropDownLayout_P_FooterStyle") ]
		[ LocalizedCategory("LC_Styles") ]
		[ Editor( "Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof( System.Drawing.Design.UITypeEditor ) ) ]
		[ NotifyParentProperty( true ) ]
		[ PersistenceMode( PersistenceMode.InnerProperty ) ]
		public GridItemStyle FooterStyle 
		{
			get
			{
				// The getter returns the grid's own style object. With
				// PersistenceMode.InnerProperty, the designer edits that object's members in place
				// and writes them to the page as a nested tag.
				return rp.grid.DisplayLayout.FooterStyleDefault;
			}
			set
			{
				rp.grid.DisplayLayout.FooterStyleDefault = value;
			}
		}

		/// <summary>
		/// The style to apply to frame.
		/// </summary>		
		
		[ NotifyParentProperty( true )]
		[ PersistenceMode(PersistenceMode.InnerProperty) ]
		[ TypeConverter(typeof(ExpandableObjectConverter)) ]
		[ Editor("Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb",typeof(System.Drawing.Design.UITypeEditor)) ]
		[ LocalizedDescription("LD_DropDownLayout_P_FrameStyle") ]
		[ DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		[ LocalizedCategory("LC_Styles") ]
		public GridItemStyle FrameStyle 
		{
			get
			{
				// FrameStyle maps to a member without the Default suffix. Of the GridItemStyle
				// properties here, it alone carries ExpandableObjectConverter, so it shows as an
				// expandable node in the property browser.
				return rp.grid.DisplayLayout.FrameStyle;
			}
			set
			{
				rp.grid.DisplayLayout.FrameStyle = value;
			}
		}
		/// <summary>
		/// Specifies how grid lines for unselected rows are displayed.
		/// </summary>
		
		[ NotifyParentProperty( true )]
		[ DefaultValue( typeof(Infragistics.WebUI.UltraWebGrid.UltraGridLines), "Both" ) ]
		[ LocalizedDescription("LD_DropDownLayout_P_GridLines") ]
		[ LocalizedCategory("LC_Appearance") ]
		
		public Infragistics.WebUI.UltraWebGrid.UltraGridLines GridLines 
		{
			get
			{
				// Forwards to GridLinesDefault; DefaultValue Both only marks the designer's
				// unchanged value.
				return rp.grid.DisplayLayout.GridLinesDefault;
			}
			set
			{
				rp.grid.DisplayLayout.GridLinesDefault = value;
			}
		}
		/// <summary>
		/// The style to apply to the column headers.
		/// </summary>
		
		[ NotifyParentProperty( true ) ]
		[ PersistenceMode( PersistenceMode.InnerProperty ) ]
		[ Editor( "Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof( System.Drawing.Design.UITypeEditor ) ) ]
		[ LocalizedDescription("LD_DropDownLayout_P_HeaderStyle") ]
		[ LocalizedCategory("LC_Styles") ]
		public GridItemStyle HeaderStyle 
		{
			get
			{
				// Returns the grid's header style object itself, so edits to its members apply to
				// the grid layout directly.
				return rp.grid.DisplayLayout.HeaderStyleDefault;
			}
			set
			{
				rp.grid.DisplayLayout.HeaderStyleDefault = value;
			}
		}
		/// <summary>
		/// Specifies the URLs of the images used by this display layout.
		/// </summary>
		
		[ NotifyParentProperty(true) ]
		[ PersistenceMode( PersistenceMode.InnerProperty ) ]
		[ TypeConverter( typeof ( ExpandableObjectConverter ) ) ]
		[ DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		[ LocalizedDescription("LD_DropDownLayout_P_ImageUrls") ]
		[ LocalizedCategory("LC_Appearance") ]
		public ImageUrls ImageUrls 
		{
			get
			{
				// Content serialization writes the members of the ImageUrls object rather than
				// replacing the object, and the converter lets each URL be edited as a child node.
				return rp.grid.DisplayLayout.ImageUrls;
			}
			set
			{
				rp.grid.DisplayLayout.ImageUrls = value;
			}
		}
		/// <summary>
		/// Specifies how the grid will load the proper JavaScript file.
		/// </summary>
		[ NotifyParentProperty( true )]
		[ Editor( typeof(System.Web.UI.Design.UrlEditor),  typeof(System.Drawing.Design.UITypeEditor)  ) ]
		[ LocalizedDescription("LD_UltraGridLayout_P_JavaScriptFileName") ]
		[ LocalizedCategory("LC_Behavior") ]
		[ DefaultValue( null ) ]
		public string JavaScriptFileName
		{
			get
			{
				// Forwarded without validation. A null value matches the declared DefaultValue, so
				// the designer treats null as unchanged.
				return this.rp.grid.DisplayLayout.JavaScriptFileName;
			}
			set
			{
				this.rp.grid.DisplayLayout.JavaScriptFileName = value;
			}
		}
		
		/// <summary>
		/// Read-only: callers and the property browser change paging through the members of the
		/// grid's own Pager object. Content serialization persists those members because there is
		/// no setter for persisting a new object.
		/// </summary>
		[ NotifyParentProperty( true ) ]
		[ PersistenceMode( PersistenceMode.InnerProperty ) ]
		[ TypeConverter( typeof ( ExpandableObjectConverter ) ) ]
		[ DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		[ LocalizedCategory("LC_Appearance") ]
		[ LocalizedDescription("LD_DropDownLayout_P_Pager") ]
		public Pager Pager 
		{
			get
			{
				return rp.grid.DisplayLayout.Pager;
			}
		}
	
		/// <summary>
		/// This property is obsolete. Use the Infragistics.WebUI.UltraWebGrid.Pager's PageSize property in conjunction with the Pager's File, FileSet, LowMediumThreshold and PagerAppearance properties to configure the memory-managed ultra-fast scrolling through multiple pages.
		/// </summary>
		
		[ NotifyParentProperty( true ) ]
		[ LocalizedCategory("LC_Behavior") ]
		[ DefaultValue( 50 )]
		[ LocalizedDescription("LD_DropDownLayout_P_RowsRange") ]
		
		public int RowsRange
		{
			get
			{
				// Forwards to the grid layout's RowsRange unchanged; DefaultValue 50 only marks
				// the designer's unchanged value.
				return rp.grid.DisplayLayout.RowsRange;
			}
			set
			{
				rp.grid.DisplayLayout.RowsRange = value;
			}
		}

		/// <summary>
		/// The styleobject to apply to alternate rows.
		/// </summary>
		
		[ NotifyParentProperty( true ) ]
		[ PersistenceMode( PersistenceMode.InnerProperty ) ]
		[ Editor( "Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof( System.Drawing.Design.UITypeEditor ) ) ]
		[ LocalizedCategory("LC_Styles") ]
		[ LocalizedDescription("LD_DropDownLayout_P_RowAlternateStyle") ]
		public GridItemStyle RowAlternateStyle 
		{
			get
			{
				// Returns the grid's alternate-row style object, so setting its members restyles
				// alternate rows on the grid itself.
				return rp.grid.DisplayLayout.RowAlternateStyleDefault;
			}
			set
			{
				rp.grid.DisplayLayout.RowAlternateStyleDefault = value;
			}
		}

		/// <summary>
		/// Specifies the default height for all rows.
		/// </summary>
		
		[ NotifyParentProperty( true )]
		[ LocalizedDescription("LD_DropDownLayout_P_RowHeightDefault") ]
		[ LocalizedCategory("LC_Appearance") ]
		[ DefaultValue( typeof( Unit ), "" ) ]
		
		public Unit RowHeightDefault 
		{
			get
			{
				// The DefaultValue of an empty Unit string means an unset height counts as
				// unchanged and is not written to the page.
				return rp.grid.DisplayLayout.RowHeightDefault;
			}
			set
			{
				rp.grid.DisplayLayout.RowHeightDefault = value;
			}
		}
		/// <summary>
		/// Specifies whether row selectors are displayed for all rows.
		/// </summary>
		
		[ LocalizedCategory("LC_Appearance") ]
		[ NotifyParentProperty( true )]
		[ LocalizedDescription("LD_DropDownLayout_P_RowSelectors") ]
		[ DefaultValue( RowSelectors.Yes ) ]
		public RowSelectors RowSelectors 
		{
			get
			{
				// Forwards to the layout-wide RowSelectorsDefault.
				return rp.grid.DisplayLayout.RowSelectorsDefault;
			}
			set
			{
				rp.grid.DisplayLayout.RowSelectorsDefault = value;
			}
		}

		/// <summary>
		/// The style to apply to all row selectors.
		/// </summary>
		
		[ LocalizedDescription("LD_DropDownLayout_P_RowSelectorStyle") ]
		[ NotifyParentProperty( true ) ]
		[ PersistenceMode( PersistenceMode.InnerProperty ) ]
		[ LocalizedCategory("LC_Styles") ]
		[ Editor( "Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof( System.Drawing.Design.UITypeEditor ) ) ]
		public GridItemStyle RowSelectorStyle 
		{
			get
			{
				return rp.grid.DisplayLayout.RowSelectorStyleDefault;
			}
			set
			{
				rp.grid.DisplayLayout.RowSelectorStyleDefault = value;
			}
		}
		/// <summary>
		/// Disable or enables resizing of all the rows within the grid.
		/// </summary>
		
		[ LocalizedDescription("LD_DropDownLayout_P_RowSizing") ]
		[ LocalizedCategory("LC_Appearance") ]
		[ NotifyParentProperty( true )]
		[ DefaultValue( AllowSizing.Fixed ) ]
		public AllowSizing RowSizing 
		{
			get
			{
				// Same underlying RowSizingDefault as AllowRowSizing, so both properties always
				// return the same value.
				return rp.grid.DisplayLayout.RowSizingDefault;
			}
			set
			{
				rp.grid.DisplayLayout.RowSizingDefault = value;
			}
		}
		/// <summary>
		/// The style to apply to all rows.
		/// </summary>
		
		[ NotifyParentProperty( true ) ]
		[ PersistenceMode( PersistenceMode.InnerProperty ) ]
		[ LocalizedCategory("LC_Styles") ]
		[ Editor( "Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof( System.Drawing.Design.UITypeEditor ) ) ]
		[ LocalizedDescription("LD_DropDownLayout_P_RowStyle") ]
		public GridItemStyle RowStyle 
		{
			get
			{
				// Returns the grid's default row style object; edits to its members apply to every
				// row that uses the default.
				return rp.grid.DisplayLayout.RowStyleDefault;
			}
			set
			{
				rp.grid.DisplayLayout.RowStyleDefault = value;
			}
		}
		/// <summary>
		/// The style to apply to a selected rows.
		/// </summary>
		
		[ LocalizedCategory("LC_Styles") ]
		[ PersistenceMode(PersistenceMode.InnerProperty) ]
		[ NotifyParentProperty( true ) ]
		[ Editor("Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb",typeof(System.Drawing.Design.UITypeEditor)) ]
		[ LocalizedDescription("LD_DropDownLayout_P_SelectedRowStyle") ]
		public GridItemStyle SelectedRowStyle 
		{
			get
			{
				// Forwards to SelectedRowStyleDefault on the grid layout.
				return rp.grid.DisplayLayout.SelectedRowStyleDefault;
			}
			set
			{
				rp.grid.DisplayLayout.SelectedRowStyleDefault = value;
			}
		}

		/// <summary>
		/// Indicates whether page margins are stationary (i.e., don't scroll).
		/// </summary>
		
		[ DefaultValue( StationaryMargins.No ) ]
		[ LocalizedDescription("LD_DropDownLayout_P_StationaryMargins") ]
		[ NotifyParentProperty( true ) ]
		[ LocalizedCategory("LC_Appearance") ]
		public StationaryMargins StationaryMargins 
		{
			get
			{
				// Maps to the layout member without the Default suffix, passed through unchanged.
				return rp.grid.DisplayLayout.StationaryMargins;
			}
			set
			{
				rp.grid.DisplayLayout.StationaryMargins = value;
			}
		}
		/// <summary>
		/// Specifies how borders on cells are displayed.
		/// </summary>
		
		[ LocalizedDescription("LD_DropDownLayout_P_TableLayout") ]
		[ NotifyParentProperty( true )]
		[ LocalizedCategory("LC_Appearance") ]
		[ DefaultValue( TableLayout.Auto ) ]
		public TableLayout TableLayout 
		{
			get
			{
				// Forwards to the grid layout's TableLayout; DefaultValue Auto only marks the
				// designer's unchanged value.
				return rp.grid.DisplayLayout.TableLayout;				
			}
			set
			{
				rp.grid.DisplayLayout.TableLayout = value;
			}
		}

		#region Methods
		#region ToString
		/// <summary>
		/// Overridden to return an empty string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Suppress XML serialization for embedded props
			return string.Empty;
		}

		#endregion ToString
		#endregion Methods

		#region Properties

		/// <summary>
		/// Gets/Sets the Version.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]		
		public string Version
		{
			get
			{
				// Browsable(false) and EditorBrowsableState.Never hide this from the property
				// browser and from code completion. It still reads and writes rp directly.
				return this.rp.Version;
			}

			set
			{
				this.rp.Version = value;
			}
		}
	

		/// <summary>
		/// Specifies the HTML table that stands proxy for grid element. If a user specifies the table id the grid is wrapped into div tag.  
		/// </summary>		
		[ NotifyParentProperty( true )]
		[ DefaultValue( null ) ]
		public string BaseTableName
		{
			get
			{
				// Stored on rp rather than on the grid layout, and forwarded without validation;
				// null is the declared default.
				return this.rp.BaseTableName;
			}
			set
			{
				this.rp.BaseTableName = value;
			}
		}
		#endregion Properties
	}

	/// <summary>
	/// Design-time dialog for a combo's drop-down layout. Construct it with the combo and its
	/// ControlDesigner; the PropertyGrid writes through the layout's setters, and the buttons only
	/// notify the designer.
	/// </summary>
	public class DropDownLayoutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button Apply;
		private System.Windows.Forms.Button Ok;
		/// <summary>
		/// Created in InitializeComponent; it shows the layout object the constructor assigns.
		/// </summary>
		private System.Windows.Forms.PropertyGrid LayoutGrid;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Used by Apply_Click and Ok_Click, so it must be non-null before either button is
		/// clicked.
		/// </summary>
		private System.Web.UI.Design.ControlDesigner _designer;
		/// <summary>
		/// Source of the layout object that the property grid edits.
		/// </summary>
		private WebCombo _combo;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="combo"></param>
		/// <param name="designer"></param>
		public DropDownLayoutForm(WebCombo combo, System.Web.UI.Design.ControlDesigner designer)
		{
			// Must run first because it creates LayoutGrid. Assigning SelectedObject before this
			// call would throw a NullReferenceException.
			InitializeComponent();
			_combo = combo;
			_designer = designer;
			// Each value committed in the grid goes through DropDownLayout's setters, which write
			// to its RenderProps or grid layout at once. The buttons therefore never copy values;
			// they only notify the designer.
			LayoutGrid.SelectedObject = _combo.DropDownLayout;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			#region Save form position in the registry
			// This path and the subkey name must match those used in DropDownLayoutForm_Load, or
			// the saved bounds are never read back.
			string FOLDER = @"Software\Infragistics\UltraWebGrid"; 
			// CreateSubKey opens the key for writing, creating it if it does not exist yet.
			Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(FOLDER + @"\" + "ComboLayoutEditor");
			if ( rk !=null)
			{
				// The values are written as ints, so they are stored as DWORDs; this is what lets
				// Load cast them back with (int).
				rk.SetValue("Left",this.Left);
				rk.SetValue("Top",this.Top);
				rk.SetValue("Width",this.Width);
				rk.SetValue("Height",this.Height);
			}
			#endregion
			// The bounds above are saved whatever the value of disposing. The component container
			// is released only on an explicit dispose.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// Called last, after the bounds have been read from the form and stored.
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DropDownLayoutForm));
			this.Apply = new System.Windows.Forms.Button();
			this.Ok = new System.Windows.Forms.Button();
			this.LayoutGrid = new System.Windows.Forms.PropertyGrid();
			this.SuspendLayout();
			// 
			// Apply
			// 
			this.Apply.AccessibleDescription = ((string)(resources.GetObject("Apply.AccessibleDescription")));
			this.Apply.AccessibleName = ((string)(resources.GetObject("Apply.AccessibleName")));
			this.Apply.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("Apply.Anchor")));
			this.Apply.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Apply.BackgroundImage")));
			this.Apply.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("Apply.Dock")));
			this.Apply.Enabled = ((bool)(resources.GetObject("Apply.Enabled")));
			this.Apply.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("Apply.FlatStyle")));
			this.Apply.Font = ((System.Drawing.Font)(resources.GetObject("Apply.Font")));
			this.Apply.Image = ((System.Drawing.Image)(resources.GetObject("Apply.Image")));
			this.Apply.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("Apply.ImageAlign")));
			this.Apply.ImageIndex = ((int)(resources.GetObject("Apply.ImageIndex")));
			this.Apply.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("Apply.ImeMode")));
			this.Apply.Location = ((System.Drawing.Point)(resources.GetObject("Apply.Location")));
			this.Apply.Name = "Apply";
			this.Apply.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("Apply.RightToLeft")));
			this.Apply.Size = ((System.Drawing.Size)(resources.GetObject("Apply.Size")));
			this.Apply.TabIndex = ((int)(resources.GetObject("Apply.TabIndex")));
			this.Apply.Text = resources.GetString("Apply.Text");
			this.Apply.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("Apply.TextAlign")));
			this.Apply.Visible = ((bool)(resources.GetObject("Apply.Visible")));
			this.Apply.Click += new System.EventHandler(this.Apply_Click);
			// 
			// Ok
			// 
			this.Ok.AccessibleDescription = ((string)(resources.GetObject("Ok.AccessibleDescription")));
			this.Ok.AccessibleName = ((string)(resources.GetObject("Ok.AccessibleName")));
			this.Ok.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("Ok.Anchor")));
			this.Ok.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Ok.BackgroundImage")));
			this.Ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Ok.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("Ok.Dock")));
			this.Ok.Enabled = ((bool)(resources.GetObject("Ok.Enabled")));
			this.Ok.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("Ok.FlatStyle")));
			this.Ok.Font = ((System.Drawing.Font)(resources.GetObject("Ok.Font")));
			this.Ok.Image = ((System.Drawing.Image)(resources.GetObject("Ok.Image")));
			this.Ok.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("Ok.ImageAlign")));
			this.Ok.ImageIndex = ((int)(resources.GetObject("Ok.ImageIndex")));
			this.Ok.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("Ok.ImeMode")));
			this.Ok.Location = ((System.Drawing.Point)(resources.GetObject("Ok.Location")));
			this.Ok.Name = "Ok";
			this.Ok.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("Ok.RightToLeft")));
			this.Ok.Size = ((System.Drawing.Size)(resources.GetObject("Ok.Size")));
			this.Ok.TabIndex = ((int)(resources.GetObject("Ok.TabIndex")));
			this.Ok.Text = resources.GetString("Ok.Text");
			this.Ok.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("Ok.TextAlign")));
			this.Ok.Visible = ((bool)(resources.GetObject("Ok.Visible")));
			this.Ok.Click += new System.EventHandler(this.Ok_Click);
			// 
			// LayoutGrid
			// 
			this.LayoutGrid.AccessibleDescription = ((string)(resources.GetObject("LayoutGrid.AccessibleDescription")));
			this.LayoutGrid.AccessibleName = ((string)(resources.GetObject("LayoutGrid.AccessibleName")));
			this.LayoutGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("LayoutGrid.Anchor")));
			this.LayoutGrid.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("LayoutGrid.BackgroundImage")));
			this.LayoutGrid.CommandsVisibleIfAvailable = true;
			this.LayoutGrid.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("LayoutGrid.Dock")));
			this.LayoutGrid.Enabled = ((bool)(resources.GetObject("LayoutGrid.Enabled")));
			this.LayoutGrid.Font = ((System.Drawing.Font)(resources.GetObject("LayoutGrid.Font")));
			this.LayoutGrid.HelpVisible = ((bool)(resources.GetObject("LayoutGrid.HelpVisible")));
			this.LayoutGrid.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("LayoutGrid.ImeMode")));
			this.LayoutGrid.LargeButtons = false;
			this.LayoutGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.LayoutGrid.Location = ((System.Drawing.Point)(resources.GetObject("LayoutGrid.Location")));
			this.LayoutGrid.Name = "LayoutGrid";
			this.LayoutGrid.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("LayoutGrid.RightToLeft")));
			this.LayoutGrid.Size = ((System.Drawing.Size)(resources.GetObject("LayoutGrid.Size")));
			this.LayoutGrid.TabIndex = ((int)(resources.GetObject("LayoutGrid.TabIndex")));
			this.LayoutGrid.Text = resources.GetString("LayoutGrid.Text");
			this.LayoutGrid.ViewBackColor = System.Drawing.SystemColors.Window;
			this.LayoutGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
			this.LayoutGrid.Visible = ((bool)(resources.GetObject("LayoutGrid.Visible")));
			// 
			// DropDownLayoutForm
			// 
			this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
			this.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("$this.Anchor")));
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.Apply,
																		  this.Ok,
																		  this.LayoutGrid});
			this.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("$this.Dock")));
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "DropDownLayoutForm";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.Visible = ((bool)(resources.GetObject("$this.Visible")));
			this.Load += new System.EventHandler(this.DropDownLayoutForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Marks the designer dirty so the host persists the current property values, then redraws
		/// the design-time HTML so the edits show on the design surface. The form stays open.
		/// </summary>
		private void Apply_Click(object sender, System.EventArgs e)
		{
			_designer.IsDirty = true;
			_designer.UpdateDesignTimeHtml();

		}

		private void Ok_Click(object sender, System.EventArgs e)
		{
			// Same notification as Apply, then closes. Because the button's DialogResult is OK, a
			// modal ShowDialog caller also receives OK.
			_designer.IsDirty = true;
			_designer.UpdateDesignTimeHtml();
			this.Close();
		
		}

		/// <summary>
		/// Restores the bounds saved by Dispose; it runs after the constructor, so the
		/// resource-defined bounds apply until then.
		/// </summary>
		private void DropDownLayoutForm_Load(object sender, System.EventArgs e)
		{
			#region Get Form position from the registry
			string FOLDER = @"Software\Infragistics\UltraWebGrid"; 
			// OpenSubKey returns null when the key does not exist, as on first use, and the form
			// then keeps the bounds from its resources.
			Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(FOLDER + @"\" + "ComboLayoutEditor");
			if ( rk !=null)
			{
				// Each default is used only when the key exists but that value is missing. For
				// example, a key holding only Left=40 gives Left 40, Top 100, Width 350 and Height
				// 200. A stored value of another type throws InvalidCastException here.
				this.Left = (int)rk.GetValue("Left",100);
				this.Top = (int)rk.GetValue("Top",100);
				this.Width = (int)rk.GetValue("Width",350);
				this.Height = (int)rk.GetValue("Height",200);
			}
			#endregion
		}

	}
}
