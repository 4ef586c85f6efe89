// Stands in for the vendor's UltraWebGrid object model (Infragistics.WebUI.UltraWebGrid): bands,
// columns, rows, cells, layout, styles, event arguments and enums, with only the members that the
// commit's grid pieces and the project's pages use.
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.Shared;

namespace Infragistics.WebUI.UltraWebGrid
{
	public enum AllowSizing { NotSet, Free, Fixed }
	public enum AllowColumnMoving { NotSet, None, OnClient, OnServer }
	public enum AllowSorting { NotSet, No, Yes, OnClient }
	public enum AllowUpdate { NotSet, No, Yes, RowTemplateOnly }
	public enum AllowDelete { NotSet, No, Yes }
	public enum AllowAddNew { NotSet, No, Yes }
	public enum AllowEditing { NotSet, No, Yes }
	public enum BorderCollapse { NotSet, Collapse, Separate }
	public enum RowSelectors { NotSet, No, Yes }
	public enum SelectType { NotSet, No, Single, Extended }
	public enum TableLayout { NotSet, Auto, Fixed }
	public enum ViewType { Flat, Hierarchical, OutlookGroupBy }
	public enum PagerStyleMode { Numeric, PrevNext, QuickPages, CustomLabels }
	public enum ShowMarginInfo { NotSet, No, Yes }
	public enum IndentationType { NotSet, Flat, Classic, Custom }
	public enum XmlHTTPRequestType { InitializeRows, AfterSetXmlData }
	public enum ReadOnly { NotSet, Nothing, LevelZero, LevelOne, LevelTwo, PrintingFriendly }
	public enum RenderDtdType { HTML4Transitional, Xhtml11Strict }
	public enum Location { Top, Bottom }
	public enum ShowBandLabels { All, AllWithGroupByColumnsOnly, IntermediateBandsOnly, None }
	public enum SortIndicator { None, Ascending, Descending, Disabled }
	public enum GroupByColumnsHidden { NotSet, Yes, No }
	public enum HeaderClickAction { NotSet, Select, SortSingle, SortMulti }
	public enum StationaryMargins { No, Header, Footer, HeaderAndFooter }
	public enum UltraGridLines { NotSet, None, Horizontal, Vertical, Both }
	/// <summary>The grid's own copy, named where the renderer does not import Infragistics.WebUI.Shared.</summary>
	public enum BrowserTarget { Auto, UpLevel, IE5, IE6, Mozilla, XML }

	/// <summary>A grid style with the vendor's border details, margin, padding and cursor.</summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class GridItemStyle : Infragistics.WebUI.Shared.Style
	{
		private BorderDetails borderDetails = new BorderDetails();
		private Margin margin = new Margin();
		private Padding padding = new Padding();

		public string BackgroundImage { get; set; } = string.Empty;
		public Cursors Cursor { get; set; }
		public string CustomRules { get; set; }
		public bool Wrap { get; set; } = true;

		/// <summary>The text alignment of the cells.</summary>
		public HorizontalAlign HorizontalAlign
		{
			get { return TextAlign; }
			set { TextAlign = value; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public BorderDetails BorderDetails { get { return borderDetails; } }

		[PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Margin Margin { get { return margin; } }

		[PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Padding Padding { get { return padding; } }

		internal bool HasBorderDetails { get { return !borderDetails.IsEmpty; } }
		internal bool HasMargin { get { return !margin.IsEmpty; } }
		internal bool HasPadding { get { return !padding.IsEmpty; } }

		internal bool IsFontEmpty()
		{
			return Font.Bold == false && Font.Italic == false && Font.Names.Length == 0 && Font.Size.IsEmpty;
		}

		protected override void FillStyleAttributes(CssStyleCollection attributes, IUrlResolutionService urlResolver)
		{
			base.FillStyleAttributes(attributes, urlResolver);
			if (!string.IsNullOrEmpty(BackgroundImage) && BackgroundImage != "none")
				attributes.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + BackgroundImage + ")");
			if (TextAlign != HorizontalAlign.NotSet)
				attributes.Add(HtmlTextWriterStyle.TextAlign, TextAlign.ToString().ToLowerInvariant());
			if (!Wrap)
				attributes.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
			Sides(attributes, "padding", padding.Left, padding.Top, padding.Right, padding.Bottom);
			Sides(attributes, "margin", margin.Left, margin.Top, margin.Right, margin.Bottom);
		}

		private static void Sides(CssStyleCollection attributes, string name, Unit left, Unit top, Unit right, Unit bottom)
		{
			if (!left.IsEmpty) attributes.Add(name + "-left", left.ToString());
			if (!top.IsEmpty) attributes.Add(name + "-top", top.ToString());
			if (!right.IsEmpty) attributes.Add(name + "-right", right.ToString());
			if (!bottom.IsEmpty) attributes.Add(name + "-bottom", bottom.ToString());
		}
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class ActivationObject
	{
		private BorderDetails borderDetails = new BorderDetails();

		public System.Drawing.Color BorderColor { get; set; }

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public BorderDetails BorderDetails { get { return borderDetails; } }
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class GroupByBox
	{
		public bool Hidden { get; set; }
	}

	/// <summary>Paging: the page links post back and raise PageIndexChanged; pages count from 1.</summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Pager
	{
		private UltraWebGrid grid;

		internal Pager(UltraWebGrid grid)
		{
			this.grid = grid;
		}

		public bool AllowPaging { get; set; }
		public bool AllowCustomPaging { get; set; }
		public int PageSize { get; set; } = 10;
		public PagerStyleMode StyleMode { get; set; }

		public int CurrentPageIndex
		{
			get { object o = grid.ViewStateBag["PageIndex"]; return o == null ? 1 : (int)o; }
			set { grid.ViewStateBag["PageIndex"] = value; }
		}

		public int PageCount
		{
			get { object o = grid.ViewStateBag["PageCount"]; return o == null ? 1 : (int)o; }
			set { grid.ViewStateBag["PageCount"] = value; }
		}
	}

	/// <summary>The grid's display settings (DisplayLayout).</summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class UltraGridLayout
	{
		internal UltraGridLayout(UltraWebGrid grid)
		{
			Pager = new Pager(grid);
			ImageUrls = new ImageUrls();
			ImageUrls.grid = grid;
		}

		public AllowSizing AllowColSizingDefault { get; set; }
		public AllowColumnMoving AllowColumnMovingDefault { get; set; }
		public AllowSorting AllowSortingDefault { get; set; }
		public AllowUpdate AllowUpdateDefault { get; set; }
		public AllowDelete AllowDeleteDefault { get; set; }
		public AllowAddNew AllowAddNewDefault { get; set; }
		public BorderCollapse BorderCollapseDefault { get; set; }
		public RowSelectors RowSelectorsDefault { get; set; }
		public SelectType SelectTypeRowDefault { get; set; }
		public TableLayout TableLayout { get; set; }
		public ViewType ViewType { get; set; }
		public Unit RowHeightDefault { get; set; }
		public int RowsRange { get; set; }
		public string GroupByRowDescriptionMaskDefault { get; set; }

		public bool AutoGenerateColumns { get; set; } = true;
		public int CellPaddingDefault { get; set; }
		public int CellSpacingDefault { get; set; }
		public ShowMarginInfo ColFootersVisibleDefault { get; set; }
		public ShowMarginInfo ColHeadersVisibleDefault { get; set; }
		public Unit ColWidthDefault { get; set; }
		public UltraGridLines GridLinesDefault { get; set; }
		public HeaderClickAction HeaderClickActionDefault { get; set; }
		public string JavaScriptFileName { get; set; }
		public AllowSizing RowSizingDefault { get; set; }
		public StationaryMargins StationaryMargins { get; set; }

		[PersistenceMode(PersistenceMode.InnerProperty)] public GridItemStyle HeaderStyleDefault { get; set; } = new GridItemStyle();
		[PersistenceMode(PersistenceMode.InnerProperty)] public GridItemStyle SelectedHeaderStyleDefault { get; } = new GridItemStyle();
		[PersistenceMode(PersistenceMode.InnerProperty)] public GridItemStyle RowStyleDefault { get; set; } = new GridItemStyle();
		[PersistenceMode(PersistenceMode.InnerProperty)] public GridItemStyle SelectedRowStyleDefault { get; set; } = new GridItemStyle();
		[PersistenceMode(PersistenceMode.InnerProperty)] public GridItemStyle RowSelectorStyleDefault { get; set; } = new GridItemStyle();
		[PersistenceMode(PersistenceMode.InnerProperty)] public GridItemStyle EditCellStyleDefault { get; } = new GridItemStyle();
		[PersistenceMode(PersistenceMode.InnerProperty)] public GridItemStyle GroupByRowStyleDefault { get; } = new GridItemStyle();
		[PersistenceMode(PersistenceMode.InnerProperty)] public GridItemStyle FrameStyle { get; set; } = new GridItemStyle();
		[PersistenceMode(PersistenceMode.InnerProperty)] public GridItemStyle FooterStyleDefault { get; set; } = new GridItemStyle();
		[PersistenceMode(PersistenceMode.InnerProperty)] public GridItemStyle RowAlternateStyleDefault { get; set; } = new GridItemStyle();
		[PersistenceMode(PersistenceMode.InnerProperty)] public ActivationObject ActivationObject { get; } = new ActivationObject();
		[PersistenceMode(PersistenceMode.InnerProperty)] public GroupByBox GroupByBox { get; } = new GroupByBox();
		[PersistenceMode(PersistenceMode.InnerProperty)] public Pager Pager { get; private set; }
		[PersistenceMode(PersistenceMode.InnerProperty)] public ImageUrls ImageUrls { get; set; }
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class ColumnHeader
	{
		public string Caption { get; set; }
		public string Title { get; set; }
		[PersistenceMode(PersistenceMode.InnerProperty)] public HeaderImage Image { get; } = new HeaderImage();
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class HeaderImage
	{
		public string Url { get; set; }

		public void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Src, Url);
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();
		}
	}

	public class ValueListItem
	{
		public ValueListItem() { }

		public ValueListItem(object dataValue, string displayText)
		{
			DataValue = dataValue;
			DisplayText = displayText;
		}

		public object DataValue { get; set; }
		public string DisplayText { get; set; }
	}

	public class ValueListItemsCollection : CollectionBase
	{
		public ValueListItem this[int index] { get { return (ValueListItem)List[index]; } }

		public ValueListItem Add(object dataValue)
		{
			return Add(dataValue, null);
		}

		public ValueListItem Add(object dataValue, string displayText)
		{
			ValueListItem item = new ValueListItem(dataValue, displayText);
			List.Add(item);
			return item;
		}

		public void Add(ValueListItem item)
		{
			List.Add(item);
		}
	}

	/// <summary>The choices of a column's drop-down editor.</summary>
	[ParseChildren(true)]
	public class ValueList
	{
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ValueListItemsCollection ValueListItems { get; } = new ValueListItemsCollection();
	}

	[ParseChildren(true)]
	public class UltraGridColumn : KeyedObjectBase
	{
		internal UltraGridBand band;

		public UltraGridBand Band { get { return band; } }
		public string BaseColumnName { get; set; }
		public Unit Width { get; set; }
		public AllowUpdate AllowUpdate { get; set; }
		public bool Hidden { get; set; }
		public bool ServerOnly { get; set; }
		public bool IsGroupByColumn { get; set; }
		public object DefaultValue { get; set; }
		public SortIndicator SortIndicator { get; set; }

		[PersistenceMode(PersistenceMode.InnerProperty)] public ColumnHeader Header { get; } = new ColumnHeader();
		[PersistenceMode(PersistenceMode.InnerProperty)] public GridItemStyle CellStyle { get; } = new GridItemStyle();
		[PersistenceMode(PersistenceMode.InnerProperty)] public ValueList ValueList { get; } = new ValueList();

		internal string HeaderText { get { return Header.Caption; } }
		/// <summary>
		/// This stub returns only the column's own Width. The vendor grid falls back to the
		/// layout's ColWidthDefault when the column's width is unset.
		/// </summary>
		internal Unit WidthResolved { get { return Width; } }

		internal string ConvertToBrowserFriendly(string text)
		{
			return System.Web.HttpUtility.HtmlAttributeEncode(text);
		}
	}

	public class TemplatedColumn : UltraGridColumn
	{
		public Control HeaderItem { get; set; }
	}

	public class ColumnsCollection : CollectionBase
	{
		private UltraGridBand band;

		internal ColumnsCollection(UltraGridBand band)
		{
			this.band = band;
		}

		public UltraGridColumn this[int index] { get { return (UltraGridColumn)List[index]; } }

		public int Add(UltraGridColumn column)
		{
			return List.Add(column);
		}

		public int IndexOf(UltraGridColumn column)
		{
			return List.IndexOf(column);
		}

		public UltraGridColumn FromKey(string key)
		{
			foreach (UltraGridColumn column in List)
				if (column.Key == key)
					return column;
			return null;
		}

		protected override void OnInsertComplete(int index, object value)
		{
			((UltraGridColumn)value).band = band;
		}
	}

	[ParseChildren(true)]
	public class UltraGridBand
	{
		internal UltraWebGrid grid;

		public UltraGridBand()
		{
			Columns = new ColumnsCollection(this);
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ColumnsCollection Columns { get; private set; }

		public int Index { get { return grid == null ? 0 : grid.Bands.IndexOf(this); } }
		public ShowMarginInfo ColHeadersVisible { get; set; }
		public IndentationType IndentationType { get; set; }
		public int Indentation { get; set; }
		public SelectType SelectTypeRow { get; set; }
		public AllowUpdate AllowUpdate { get; set; }
		public AllowDelete AllowDelete { get; set; }
		public AllowAddNew AllowAddNew { get; set; }
		public string ChildBandColumn { get; set; }
		public string AddButtonCaption { get; set; }

		/// <summary>
		/// This stub reads only the layout default. The vendor band has its own RowSelectors
		/// setting, which takes precedence over the layout's.
		/// </summary>
		internal RowSelectors RowSelectorsResolved { get { return grid == null ? RowSelectors.NotSet : grid.DisplayLayout.RowSelectorsDefault; } }
		/// <summary>
		/// This stub always returns Yes. The vendor grid resolves this value from the band's and
		/// the layout's GroupByColumnsHidden settings.
		/// </summary>
		internal GroupByColumnsHidden GroupByColumnsHiddenResolved { get { return GroupByColumnsHidden.Yes; } }
	}

	public class BandsCollection : CollectionBase
	{
		private UltraWebGrid grid;

		internal BandsCollection(UltraWebGrid grid)
		{
			this.grid = grid;
		}

		public UltraGridBand this[int index] { get { return (UltraGridBand)List[index]; } }

		public int Add(UltraGridBand band)
		{
			return List.Add(band);
		}

		public int IndexOf(UltraGridBand band)
		{
			return List.IndexOf(band);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			((UltraGridBand)value).grid = grid;
		}
	}

	public class UltraGridCell : KeyedObjectBase
	{
		private string text;
		internal UltraGridRow row;
		internal UltraGridColumn column;

		public UltraGridCell() { }

		public object Value { get; set; }
		public string TargetURL { get; set; }
		public AllowEditing AllowEditing { get; set; }

		/// <summary>The shown text: what was set, else the value as text.</summary>
		public string Text
		{
			get { return text ?? (Value == null ? string.Empty : Value.ToString()); }
			set { text = value; }
		}

		public UltraGridRow Row { get { return row; } }

		/// <summary>The column of the same key in the row's band, else the one at the same place.</summary>
		public UltraGridColumn Column
		{
			get
			{
				if (column != null || row == null || row.Band == null)
					return column;
				ColumnsCollection columns = row.Band.Columns;
				if (Key != null)
					return columns.FromKey(Key);
				int index = row.Cells.IndexOf(this);
				return index < columns.Count ? columns[index] : null;
			}
			internal set { column = value; }
		}

		public override string Key
		{
			get { return base.Key ?? (column != null ? column.Key : null); }
			set { base.Key = value; }
		}

		/// <summary>Posted text as a value of the type of the one it replaces.</summary>
		internal static object Convert(string text, object like)
		{
			if (like == null || like is string)
				return text;
			Type type = like.GetType();
			if (type.IsEnum)
				return Enum.Parse(type, text);
			return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
		}

		internal object Save()
		{
			return new object[] { base.Key, Value, text, TargetURL, AllowEditing };
		}

		internal void Load(object[] state)
		{
			base.Key = (string)state[0];
			Value = state[1];
			text = (string)state[2];
			TargetURL = (string)state[3];
			AllowEditing = (AllowEditing)state[4];
		}
	}

	public class CellsCollection : CollectionBase
	{
		private UltraGridRow row;

		internal CellsCollection(UltraGridRow row)
		{
			this.row = row;
		}

		public UltraGridCell this[int index] { get { return (UltraGridCell)List[index]; } }

		public int Add(UltraGridCell cell)
		{
			return List.Add(cell);
		}

		public int IndexOf(UltraGridCell cell)
		{
			return List.IndexOf(cell);
		}

		/// <summary>The cell of that key (a cell without a key takes its column's).</summary>
		public UltraGridCell FromKey(string key)
		{
			foreach (UltraGridCell cell in List)
				if (cell.Key == key || (cell.Key == null && cell.Column != null && cell.Column.Key == key))
					return cell;
			return null;
		}

		protected override void OnInsertComplete(int index, object value)
		{
			((UltraGridCell)value).row = row;
		}
	}

	public class UltraGridRow
	{
		internal RowsCollection owner;

		public UltraGridRow()
		{
			Cells = new CellsCollection(this);
			Rows = new RowsCollection(null, this);
		}

		public UltraGridRow(bool trackViewState) : this()
		{
		}

		public CellsCollection Cells { get; private set; }
		public RowsCollection Rows { get; private set; }
		public bool Selected { get; set; }
		public bool Expanded { get; set; }

		public int Index { get { return owner == null ? -1 : owner.IndexOf(this); } }

		internal RowsCollection OwnerCollection { get { return owner; } }

		/// <summary>The row's band: the first for top rows, the next for each level of child rows.</summary>
		internal UltraGridBand Band
		{
			get
			{
				int level = 0;
				UltraWebGrid grid = null;
				for (RowsCollection list = owner; list != null; list = list.ParentRow == null ? null : list.ParentRow.owner)
				{
					grid = list.Grid;
					if (list.ParentRow != null)
						level++;
				}
				if (grid == null)
					return null;
				return grid.Bands.Count > level ? grid.Bands[level] : grid.Bands.Count > 0 ? grid.Bands[grid.Bands.Count - 1] : null;
			}
		}

		/// <summary>The row's place, as "2" or "2.0" for a child row.</summary>
		internal string Path
		{
			get
			{
				string index = Index.ToString();
				return owner != null && owner.ParentRow != null ? owner.ParentRow.Path + "." + index : index;
			}
		}

		public void Expand(bool recursive)
		{
			Expanded = true;
			if (recursive)
				foreach (UltraGridRow row in Rows)
					row.Expand(true);
		}

		internal object Save()
		{
			object[] cells = new object[Cells.Count];
			for (int i = 0; i < cells.Length; i++)
				cells[i] = Cells[i].Save();
			return new object[] { cells, Rows.Save(), Selected, Expanded };
		}

		internal void Load(object[] state)
		{
			foreach (object[] cell in (object[])state[0])
			{
				UltraGridCell c = new UltraGridCell();
				c.Load(cell);
				Cells.Add(c);
			}
			Rows.Load((object[])state[1]);
			Selected = (bool)state[2];
			Expanded = (bool)state[3];
		}
	}

	public class RowsCollection : CollectionBase
	{
		private UltraWebGrid grid;
		private UltraGridRow parentRow;

		internal RowsCollection(UltraWebGrid grid, UltraGridRow parentRow)
		{
			this.grid = grid;
			this.parentRow = parentRow;
		}

		internal UltraWebGrid Grid { get { return grid; } }
		internal UltraGridRow ParentRow { get { return parentRow; } }

		public UltraGridRow this[int index] { get { return (UltraGridRow)List[index]; } }

		public int Add(UltraGridRow row)
		{
			return List.Add(row);
		}

		public void Remove(UltraGridRow row)
		{
			List.Remove(row);
		}

		public int IndexOf(UltraGridRow row)
		{
			return List.IndexOf(row);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			((UltraGridRow)value).owner = this;
		}

		internal UltraGridRow FromPath(string path)
		{
			string[] parts = path.Split('.');
			RowsCollection list = this;
			UltraGridRow row = null;
			foreach (string part in parts)
			{
				int index;
				if (!int.TryParse(part, out index) || index < 0 || index >= list.Count)
					return null;
				row = list[index];
				list = row.Rows;
			}
			return row;
		}

		internal object[] Save()
		{
			object[] state = new object[Count];
			for (int i = 0; i < state.Length; i++)
				state[i] = this[i].Save();
			return state;
		}

		internal void Load(object[] state)
		{
			Clear();
			foreach (object[] row in state)
			{
				UltraGridRow r = new UltraGridRow();
				Add(r);
				r.Load(row);
			}
		}
	}

	public class UltraGridEventArgs : EventArgs
	{
		public bool Cancel { get; set; }
	}

	public class RowEventArgs : UltraGridEventArgs
	{
		public RowEventArgs(UltraGridRow row, object data)
		{
			Row = row;
			Data = data;
		}

		public UltraGridRow Row { get; private set; }
		/// <summary>The bound data item (null outside binding).</summary>
		public object Data { get; private set; }
	}

	public class CellEventArgs : UltraGridEventArgs
	{
		public CellEventArgs(UltraGridCell cell)
		{
			Cell = cell;
		}

		public UltraGridCell Cell { get; private set; }

		/// <summary>The cell's new value.</summary>
		public object Data
		{
			get { return Cell.Value; }
		}
	}

	public class BandEventArgs : UltraGridEventArgs
	{
		public BandEventArgs(UltraGridBand band)
		{
			Band = band;
		}

		public UltraGridBand Band { get; private set; }
	}

	public class PageEventArgs : UltraGridEventArgs
	{
		public PageEventArgs(int newPageIndex)
		{
			NewPageIndex = newPageIndex;
		}

		public int NewPageIndex { get; private set; }
	}

	public class XmlHTTPRequestEventArgs : UltraGridEventArgs
	{
		public XmlHTTPRequestType Type { get; set; }
		public int RowNo { get; set; }
	}
}
