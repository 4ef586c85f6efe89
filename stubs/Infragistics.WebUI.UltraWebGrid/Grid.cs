// Stands in for the vendor's UltraWebGrid server control (Infragistics.WebUI.UltraWebGrid): a
// small working grid compiled into part 005. It keeps bands, columns and rows, binds to a data
// source (raising InitializeRow), renders a plain HTML table with form inputs for editable cells,
// keeps its rows (and its columns' defaults and value lists) in view state and on postback raises
// UpdateCell, AddRow, DeleteRow, header sorting (through the data source's SortExpression) and
// PageIndexChanged; a grid bound through a data source control binds again on postback, with the
// posted edits applied to the fresh rows and the rows deleted in the browser left out. The vendor's client script, its renderer and XML-HTTP
// loading are not rebuilt.
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.UltraWebGrid
{
	public delegate void InitializeRowEventHandler(object sender, RowEventArgs e);
	public delegate void InitializeGroupByRowEventHandler(object sender, RowEventArgs e);
	public delegate void UpdateCellEventHandler(object sender, CellEventArgs e);
	public delegate void DeleteRowEventHandler(object sender, RowEventArgs e);
	public delegate void AddRowEventHandler(object sender, RowEventArgs e);
	public delegate void InitializeBandEventHandler(object sender, BandEventArgs e);
	public delegate void InitializeDataSourceEventHandler(object sender, UltraGridEventArgs e);
	public delegate void PageIndexChangedEventHandler(object sender, PageEventArgs e);
	public delegate void XmlHTTPRequestEventHandler(object sender, XmlHTTPRequestEventArgs e);

	[ParseChildren(true), PersistChildren(false)]
	public class UltraWebGrid : DataBoundControl, INamingContainer, IPostBackDataHandler, IPostBackEventHandler
	{
		private BandsCollection bands;
		private RowsCollection rows;
		private UltraGridLayout layout;
		private ArrayList changedCells = new ArrayList();
		private ArrayList addedRows = new ArrayList();
		private bool bound;
		private Hashtable boundKeys = new Hashtable();
		private System.Collections.Specialized.NameValueCollection posted;

		public UltraWebGrid()
		{
			bands = new BandsCollection(this);
			rows = new RowsCollection(this, null);
			layout = new UltraGridLayout(this);
		}

		public event InitializeRowEventHandler InitializeRow;
		public event InitializeGroupByRowEventHandler InitializeGroupByRow;
		public event UpdateCellEventHandler UpdateCell;
		public event DeleteRowEventHandler DeleteRow;
		public event AddRowEventHandler AddRow;
		public event InitializeBandEventHandler InitializeBand;
		public event InitializeDataSourceEventHandler InitializeDataSource;
		public event PageIndexChangedEventHandler PageIndexChanged;
		/// <summary>Never raised: the stand-in sends every row at once.</summary>
		public event XmlHTTPRequestEventHandler XmlHTTPRequest;

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public BandsCollection Bands
		{
			get { return bands; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public UltraGridLayout DisplayLayout
		{
			get { return layout; }
		}

		[Browsable(false)]
		public RowsCollection Rows
		{
			get { return rows; }
		}

		/// <summary>The columns of the first band.</summary>
		[Browsable(false)]
		public ColumnsCollection Columns
		{
			get { return Band(0).Columns; }
		}

		internal StateBag ViewStateBag
		{
			get { return ViewState; }
		}

		internal bool IsDesign
		{
			get { return DesignMode; }
		}

		internal void RaiseComponentChanged()
		{
		}

		internal UltraGridBand Band(int index)
		{
			while (bands.Count <= index)
				bands.Add(new UltraGridBand());
			return bands[index];
		}

		public void ExpandAll()
		{
			foreach (UltraGridRow row in rows)
				row.Expand(true);
		}

		/// <summary>The sort that a header click asked for ("Key" or "Key DESC").</summary>
		private string SortExpression
		{
			get { return (string)ViewState["Sort"]; }
			set { ViewState["Sort"] = value; }
		}

		protected override DataSourceSelectArguments CreateDataSourceSelectArguments()
		{
			DataSourceSelectArguments arguments = new DataSourceSelectArguments();
			if (SortExpression != null && IsBoundUsingDataSourceID && GetData().CanSort)
				arguments.SortExpression = SortExpression;
			return arguments;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// With no rows of its own yet, the grid asks its owner for data and binds itself.
			if (!Page.IsPostBack && InitializeDataSource != null && !bound)
				DataBind();
			// A grid bound through a data source control binds again on a postback, to the rows
			// as the data source gives them, and the posted edits are applied to those.
			if (posted != null && IsBoundUsingDataSourceID)
			{
				changedCells.Clear();
				DataBind();
				LoadRows(rows, posted);
				foreach (UltraGridRow row in addedRows)
					rows.Add(row);
			}
		}

		public override void DataBind()
		{
			if (InitializeDataSource != null)
				InitializeDataSource(this, new UltraGridEventArgs());
			base.DataBind();
		}

		/// <summary>The keys of the columns made from the bound data's properties, kept for postbacks.</summary>
		private string[] AutoColumns
		{
			get { return (string[])ViewState["AutoColumns"]; }
			set { ViewState["AutoColumns"] = value; }
		}

		private static void AddColumns(UltraGridBand band, string[] keys)
		{
			foreach (string key in keys)
			{
				UltraGridColumn column = new UltraGridColumn();
				column.Key = column.BaseColumnName = key;
				column.Header.Caption = key;
				band.Columns.Add(column);
			}
		}

		protected override void PerformDataBinding(IEnumerable data)
		{
			base.PerformDataBinding(data);
			bound = true;
			rows.Clear();
			UltraGridBand band = Band(0);
			if (InitializeBand != null)
				for (int i = 0; i < bands.Count; i++)
					InitializeBand(this, new BandEventArgs(bands[i]));
			if (data == null)
				return;
			foreach (object item in data)
			{
				if (band.Columns.Count == 0 && layout.AutoGenerateColumns)
				{
					ArrayList keys = new ArrayList();
					foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(item))
						keys.Add(property.Name);
					AutoColumns = (string[])keys.ToArray(typeof(string));
					AddColumns(band, AutoColumns);
				}
				UltraGridRow row = new UltraGridRow();
				PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
				foreach (UltraGridColumn column in band.Columns)
				{
					UltraGridCell cell = new UltraGridCell();
					cell.Key = column.Key;
					PropertyDescriptor property = properties.Find(column.BaseColumnName ?? column.Key ?? string.Empty, true);
					if (property != null)
						cell.Value = property.GetValue(item);
					row.Cells.Add(cell);
				}
				boundKeys[row] = RowKey(row);
				rows.Add(row);
				if (InitializeRow != null)
					InitializeRow(this, new RowEventArgs(row, item));
			}
			// A row deleted on an earlier postback stays deleted while the data source still gives it.
			foreach (string key in Deleted)
				foreach (UltraGridRow row in rows)
					if (key == (string)boundKeys[row])
					{
						rows.Remove(row);
						break;
					}
		}

		/// <summary>The bound values of the rows deleted in the browser, one text a row.</summary>
		private ArrayList Deleted
		{
			get
			{
				if (ViewState["Deleted"] == null)
					ViewState["Deleted"] = new ArrayList();
				return (ArrayList)ViewState["Deleted"];
			}
		}

		private static string RowKey(UltraGridRow row)
		{
			string[] values = new string[row.Cells.Count];
			for (int i = 0; i < values.Length; i++)
				values[i] = Convert.ToString(row.Cells[i].Value, System.Globalization.CultureInfo.InvariantCulture);
			return string.Join("\n", values);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// Registers __doPostBack, which the delete, sort and page links call.
			if (Page != null)
				Page.ClientScript.GetPostBackEventReference(this, string.Empty);
		}

		// --- view state: the rows and their cells ---

		protected override object SaveViewState()
		{
			// The columns' default values and value lists set in code are kept too.
			ColumnsCollection columns = Band(0).Columns;
			object[] columnState = new object[columns.Count];
			for (int i = 0; i < columns.Count; i++)
			{
				ArrayList items = new ArrayList();
				foreach (ValueListItem item in columns[i].ValueList.ValueListItems)
					items.Add(new object[] { item.DataValue, item.DisplayText });
				columnState[i] = new object[] { columns[i].DefaultValue, items.ToArray() };
			}
			return new object[] { base.SaveViewState(), rows.Save(), columnState };
		}

		protected override void LoadViewState(object savedState)
		{
			object[] state = (object[])savedState;
			base.LoadViewState(state[0]);
			if (AutoColumns != null && Band(0).Columns.Count == 0)
				AddColumns(Band(0), AutoColumns);
			rows.Load((object[])state[1]);
			object[] columnState = (object[])state[2];
			for (int i = 0; i < columnState.Length && i < Band(0).Columns.Count; i++)
			{
				UltraGridColumn column = Band(0).Columns[i];
				object[] saved = (object[])columnState[i];
				column.DefaultValue = saved[0];
				if (column.ValueList.ValueListItems.Count == 0)
					foreach (object[] item in (object[])saved[1])
						column.ValueList.ValueListItems.Add(item[0], (string)item[1]);
			}
		}

		// --- postback ---

		internal string FieldName(UltraGridRow row, int cellIndex)
		{
			return UniqueID + "$" + row.Path + "_" + cellIndex;
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
		{
			// The grid's own field tells that its inputs were in the posted form.
			if (postCollection[UniqueID] == null)
				return false;
			posted = postCollection;
			LoadRows(rows, postCollection);
			// At most one new row per postback, read from the single add-new line; it is added
			// only when one of its inputs was filled, with the column defaults in the rest. The
			// vendor grid can add several rows in the browser before posting.
			if (IsAddNewAllowed(Band(0)))
			{
				UltraGridRow added = new UltraGridRow();
				bool any = false;
				for (int i = 0; i < Band(0).Columns.Count; i++)
				{
					UltraGridColumn column = Band(0).Columns[i];
					UltraGridCell cell = new UltraGridCell();
					cell.Key = column.Key;
					string text = postCollection[UniqueID + "$new_" + i];
					if (!string.IsNullOrEmpty(text))
					{
						cell.Value = UltraGridCell.Convert(text, column.DefaultValue);
						any = true;
					}
					else
						cell.Value = column.DefaultValue;
					added.Cells.Add(cell);
				}
				if (any)
				{
					rows.Add(added);
					addedRows.Add(added);
				}
			}
			return changedCells.Count > 0 || addedRows.Count > 0;
		}

		private void LoadRows(RowsCollection list, System.Collections.Specialized.NameValueCollection postCollection)
		{
			foreach (UltraGridRow row in list)
			{
				SelectType select = SelectTypeOf(row.Band);
				if (select == SelectType.Single)
					row.Selected = postCollection[UniqueID + "$sel"] == row.Path;
				else if (select == SelectType.Extended)
					row.Selected = postCollection[UniqueID + "$sel_" + row.Path] != null;
				for (int i = 0; i < row.Cells.Count; i++)
				{
					UltraGridCell cell = row.Cells[i];
					if (!IsEditable(cell))
						continue;
					string text = postCollection[FieldName(row, i)];
					if (cell.Value is bool)
						text = text != null ? bool.TrueString : bool.FalseString;
					if (text == null || text == cell.Text)
						continue;
					cell.Value = UltraGridCell.Convert(text, cell.Value ?? (cell.Column == null ? null : cell.Column.DefaultValue));
					cell.Text = text;
					changedCells.Add(cell);
				}
				LoadRows(row.Rows, postCollection);
			}
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
			foreach (UltraGridCell cell in changedCells)
				if (UpdateCell != null)
					UpdateCell(this, new CellEventArgs(cell));
			foreach (UltraGridRow row in addedRows)
				if (AddRow != null)
					AddRow(this, new RowEventArgs(row, null));
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			int colon = eventArgument.IndexOf(':');
			string command = colon < 0 ? eventArgument : eventArgument.Substring(0, colon);
			string argument = colon < 0 ? string.Empty : eventArgument.Substring(colon + 1);
			switch (command)
			{
				case "Delete":
					UltraGridRow row = rows.FromPath(argument);
					if (row == null)
						return;
					RowEventArgs args = new RowEventArgs(row, null);
					if (DeleteRow != null)
						DeleteRow(this, args);
					if (!args.Cancel)
					{
						row.OwnerCollection.Remove(row);
						if (boundKeys[row] != null)
							Deleted.Add(boundKeys[row]);
					}
					break;
				case "Sort":
					SortExpression = SortExpression == argument ? argument + " DESC" : argument;
					if (IsBoundUsingDataSourceID)
						RequiresDataBinding = true;
					break;
				case "Page":
					if (PageIndexChanged != null)
						PageIndexChanged(this, new PageEventArgs(int.Parse(argument)));
					break;
			}
		}

		// --- rules ---

		private SelectType SelectTypeOf(UltraGridBand band)
		{
			return band != null && band.SelectTypeRow != SelectType.NotSet ? band.SelectTypeRow : layout.SelectTypeRowDefault;
		}

		internal bool IsDeleteAllowed(UltraGridBand band)
		{
			return (band != null && band.AllowDelete != AllowDelete.NotSet ? band.AllowDelete : layout.AllowDeleteDefault) == AllowDelete.Yes;
		}

		internal bool IsAddNewAllowed(UltraGridBand band)
		{
			return (band.AllowAddNew != AllowAddNew.NotSet ? band.AllowAddNew : layout.AllowAddNewDefault) == AllowAddNew.Yes;
		}

		internal bool IsEditable(UltraGridCell cell)
		{
			UltraGridColumn column = cell.Column;
			UltraGridBand band = cell.Row.Band;
			AllowUpdate update = column != null && column.AllowUpdate != AllowUpdate.NotSet ? column.AllowUpdate
				: band != null && band.AllowUpdate != AllowUpdate.NotSet ? band.AllowUpdate : layout.AllowUpdateDefault;
			// A cell holding markup (the reader controls' links and search highlights) is shown, as
			// the vendor grid shows it until edited; an editor would show its tags.
			return update == AllowUpdate.Yes && cell.AllowEditing != AllowEditing.No && cell.TargetURL == null
				&& (column == null || !column.Hidden) && !(cell.Value is string && System.Text.RegularExpressions.Regex.IsMatch((string)cell.Value, @"<(a|br|img|span)[\s/>]"));
		}

		// --- rendering ---

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, "1");
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			layout.FrameStyle.AddAttributesToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_main");
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
			writer.RenderBeginTag(HtmlTextWriterTag.Table);
			UltraGridBand band = Band(0);
			RenderHeader(writer, band, true);
			RenderRows(writer, rows, band);
			if (IsAddNewAllowed(band))
				RenderAddNewRow(writer, band);
			RenderPager(writer, band);
			writer.RenderEndTag();
		}

		private int VisibleColumnCount(UltraGridBand band)
		{
			int count = 0;
			foreach (UltraGridColumn column in band.Columns)
				if (IsVisible(column))
					count++;
			return count + 2;
		}

		private bool IsVisible(UltraGridColumn column)
		{
			return !column.Hidden && !(column.IsGroupByColumn && layout.ViewType == ViewType.OutlookGroupBy);
		}

		private void RenderHeader(HtmlTextWriter writer, UltraGridBand band, bool sortable)
		{
			if (band.ColHeadersVisible == ShowMarginInfo.No)
				return;
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.RenderBeginTag(HtmlTextWriterTag.Th);
			writer.RenderEndTag();
			foreach (UltraGridColumn column in band.Columns)
			{
				if (!IsVisible(column))
					continue;
				layout.HeaderStyleDefault.AddAttributesToRender(writer);
				if (!column.Width.IsEmpty)
					writer.AddStyleAttribute(HtmlTextWriterStyle.Width, column.Width.ToString());
				writer.RenderBeginTag(HtmlTextWriterTag.Th);
				string caption = column.Header.Caption ?? column.Key;
				// Headers link to a sort only when sorting is on and the grid is bound through a
				// data source control, since sorting is left to that control's select arguments,
				// and a second click on the same key adds DESC. Any other grid gets plain
				// captions, where the vendor grid sorts on a header click as well.
				if (sortable && layout.AllowSortingDefault == AllowSorting.Yes && IsBoundUsingDataSourceID && column.Key != null)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, "Sort:" + (column.BaseColumnName ?? column.Key)));
					writer.RenderBeginTag(HtmlTextWriterTag.A);
					writer.WriteEncodedText(caption ?? string.Empty);
					writer.RenderEndTag();
				}
				else
					writer.WriteEncodedText(caption ?? string.Empty);
				writer.RenderEndTag();
			}
			writer.RenderBeginTag(HtmlTextWriterTag.Th);
			writer.RenderEndTag();
			writer.RenderEndTag();
		}

		private void RenderRows(HtmlTextWriter writer, RowsCollection list, UltraGridBand band)
		{
			object group = null;
			UltraGridColumn groupColumn = null;
			if (layout.ViewType == ViewType.OutlookGroupBy)
				foreach (UltraGridColumn column in band.Columns)
					if (column.IsGroupByColumn)
						groupColumn = column;
			foreach (UltraGridRow row in list)
			{
				if (groupColumn != null)
				{
					UltraGridCell groupCell = row.Cells.FromKey(groupColumn.Key);
					object value = groupCell == null ? null : groupCell.Value;
					if (row.Index == 0 || !object.Equals(value, group))
					{
						group = value;
						RenderGroupRow(writer, band, value);
					}
				}
				RenderRow(writer, row, band);
				if (row.Rows.Count > 0 && row.Expanded)
				{
					UltraGridBand child = bands.Count > band.Index + 1 ? bands[band.Index + 1] : band;
					writer.RenderBeginTag(HtmlTextWriterTag.Tr);
					writer.RenderBeginTag(HtmlTextWriterTag.Td);
					writer.RenderEndTag();
					writer.AddAttribute(HtmlTextWriterAttribute.Colspan, (VisibleColumnCount(band) - 1).ToString());
					writer.RenderBeginTag(HtmlTextWriterTag.Td);
					writer.RenderBeginTag(HtmlTextWriterTag.Table);
					RenderHeader(writer, child, false);
					RenderRows(writer, row.Rows, child);
					writer.RenderEndTag();
					writer.RenderEndTag();
					writer.RenderEndTag();
				}
			}
		}

		private void RenderGroupRow(HtmlTextWriter writer, UltraGridBand band, object value)
		{
			UltraGridRow groupRow = new UltraGridRow();
			if (InitializeGroupByRow != null)
				InitializeGroupByRow(this, new RowEventArgs(groupRow, value));
			layout.GroupByRowStyleDefault.AddAttributesToRender(writer);
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Colspan, VisibleColumnCount(band).ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			string mask = layout.GroupByRowDescriptionMaskDefault ?? "[value]";
			writer.Write(mask.Replace("[value]", Convert.ToString(value)));
			writer.RenderEndTag();
			writer.RenderEndTag();
		}

		private void RenderRow(HtmlTextWriter writer, UltraGridRow row, UltraGridBand band)
		{
			(row.Selected ? layout.SelectedRowStyleDefault : layout.RowStyleDefault).AddAttributesToRender(writer);
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			SelectType select = SelectTypeOf(band);
			if (select == SelectType.Single || select == SelectType.Extended)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Type, select == SelectType.Single ? "radio" : "checkbox");
				writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + (select == SelectType.Single ? "$sel" : "$sel_" + row.Path));
				writer.AddAttribute(HtmlTextWriterAttribute.Value, row.Path);
				if (row.Selected)
					writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
				writer.RenderBeginTag(HtmlTextWriterTag.Input);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
			for (int i = 0; i < row.Cells.Count; i++)
			{
				UltraGridCell cell = row.Cells[i];
				UltraGridColumn column = cell.Column;
				if (column != null && !IsVisible(column))
					continue;
				if (column != null)
					column.CellStyle.AddAttributesToRender(writer);
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				if (IsEditable(cell))
					RenderEditor(writer, cell, FieldName(row, i));
				else if (cell.TargetURL != null)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Href, cell.TargetURL);
					writer.RenderBeginTag(HtmlTextWriterTag.A);
					writer.Write(cell.Text);
					writer.RenderEndTag();
				}
				else
					writer.Write(cell.Text);
				writer.RenderEndTag();
			}
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			if (IsDeleteAllowed(band))
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, "Delete:" + row.Path));
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.Write("Delete");
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
			writer.RenderEndTag();
		}

		private void RenderEditor(HtmlTextWriter writer, UltraGridCell cell, string name)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Name, name);
			UltraGridColumn column = cell.Column;
			if (column != null && column.ValueList.ValueListItems.Count > 0)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Select);
				// An empty choice first, so that an untouched add-new row adds nothing.
				if (cell.Value == null)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Value, string.Empty);
					writer.RenderBeginTag(HtmlTextWriterTag.Option);
					writer.RenderEndTag();
				}
				foreach (ValueListItem item in column.ValueList.ValueListItems)
				{
					string value = Convert.ToString(item.DataValue);
					writer.AddAttribute(HtmlTextWriterAttribute.Value, value);
					if (value == cell.Text)
						writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
					writer.RenderBeginTag(HtmlTextWriterTag.Option);
					writer.WriteEncodedText(item.DisplayText ?? value);
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
				return;
			}
			if (cell.Value is bool)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
				if ((bool)cell.Value)
					writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
			}
			else
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
				writer.AddAttribute(HtmlTextWriterAttribute.Value, cell.Text);
			}
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
		}

		private void RenderAddNewRow(HtmlTextWriter writer, UltraGridBand band)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("New");
			writer.RenderEndTag();
			for (int i = 0; i < band.Columns.Count; i++)
			{
				UltraGridColumn column = band.Columns[i];
				if (!IsVisible(column))
					continue;
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				if (column.AllowUpdate != AllowUpdate.No)
				{
					UltraGridCell cell = new UltraGridCell();
					cell.Key = column.Key;
					new UltraGridRow().Cells.Add(cell);
					cell.Column = column;
					cell.Value = column.DefaultValue is bool ? column.DefaultValue : null;
					RenderEditor(writer, cell, UniqueID + "$new_" + i);
				}
				writer.RenderEndTag();
			}
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.RenderEndTag();
			writer.RenderEndTag();
		}

		private void RenderPager(HtmlTextWriter writer, UltraGridBand band)
		{
			Pager pager = layout.Pager;
			if (!pager.AllowPaging || pager.PageCount <= 1)
				return;
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Colspan, VisibleColumnCount(band).ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			for (int page = 1; page <= pager.PageCount; page++)
			{
				if (page == pager.CurrentPageIndex)
					writer.Write(page);
				else
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, "Page:" + page));
					writer.RenderBeginTag(HtmlTextWriterTag.A);
					writer.Write(page);
					writer.RenderEndTag();
				}
				writer.Write(" ");
			}
			writer.RenderEndTag();
			writer.RenderEndTag();
		}
	}
}
