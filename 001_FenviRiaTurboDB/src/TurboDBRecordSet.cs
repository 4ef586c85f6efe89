using System;
using System.Runtime.InteropServices;
using System.Data;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Text;

namespace FenviRia.TurboDB
{
	/// <summary>
	/// Provides a cursor to filtered rows of an underlying data table.
	/// </summary>
	public class TurboDBRecordSet : System.ComponentModel.Component, System.Data.IDataRecord
	{
		private bool allowAppend;				// Specifies whether new records can be append
		private bool allowDelete;				// Specifies whether record deletion is allowed
		private bool allowEdit;					// Specifies whether editing is allowed
		private TurboDBCommand command;			// Command object specifying the data source
		private short rltnHdl;					// Relation handle of underlying data table
		private short tableHdl;					// Table handle of record set
		private string detailFieldNames;		// Comma-separated list of mathing detail fields
		private EditMode editMode;				// Specifies the current edit mode
		public event System.EventHandler RecordSetChanged;				// Occurs after the record set has been changed
		public event TurboDBRecordMoveEventHandler RecordMoving;		// Occurs before the move between records
		public event TurboDBRecordMoveEventHandler RecordMoved;			// Occurs after the move between records
		public event TurboDBRecordChangeEventHandler RecordChanged;		// Occurs after record addition, deletion or modification
		public event TurboDBRecordChangeEventHandler RecordChanging;	// Occurs before record addition, deletion or modification
		// Field definitions of the record set
		private TurboDBEngine.FieldSpec[] fieldDefs;
		// Base field of the result fields
		private BaseField[] baseFields;
		// Comma-separated list of matching master fields
		private string masterFieldNames;
		// Current position in master record set
		private int masterPosition;
		// Reference to record set view of master record set
		private TurboDBRecordSetView masterRecordSetView;
		// Holds whether the data table is sorted descending
		private bool reverseOrder;
		// Holds the selection condition of the record set
		private string rowFilter;
		// Holds the filter for full-text searches
		private string wordFilter;
		// Holds the comma-separted list of sort field names
		private string sort;
		// Holds whether the row cursor is in BOF state
		private bool bof;
		// Holds whether the row cursor is in EOF state
		private bool eof;
		// Bufferert data row for the current row
		private TurboDBDataRow currentDataRow;

		/// <summary>
		/// Initializes a new instance of the <c>TurboDBRecordSet</c> class without invoating the <see cref="IsOpen"/> method.
		/// </summary>
		public TurboDBRecordSet()
		{
			Init(String.Empty);
		}

		/// <summary>
		/// Initializes a new instance of the <c>TurboDBRecordSet</c> class without invoating the <see cref="IsOpen"/> method and the supplied <paramref name="dataSource"/>.
		/// </summary>
		/// <param name="dataSource">The name of the data source.</param>
		/// <remarks>
		/// We recommend that you call <see cref="IsOpen">IsOpen</see> with <see langword="True"/> as soon as you have initalized all required properties, in particular the <see cref="CommandText"/>.
		/// <para>If you omit the call of <see cref="IsOpen"/>, the record set will be invoked, when you invoke the <see cref="Open"/> method for the first time. </para>
		/// </remarks>
		public TurboDBRecordSet(string dataSource)
		{
			Init(dataSource);
		}

		/// <summary>
		/// Appends a new record and puts the record set into insert mode.
		/// </summary>
		public void AddNew()
		{
			CheckOpen();
			if (!allowAppend)
			{
				throw new System.InvalidOperationException("Inserting is not allowed");
			}
			CheckNoEdit();
			OnRecordMoving();
			TdbCheck(TurboDBEngine.TdbTableAppend(tableHdl), "Adding new record");
			editMode = EditMode.Add;
			currentDataRow.Invalidate();
			OnRecordMoved();
		}

		/// <summary>
		/// Puts the current record into edit mode.
		/// </summary>
		public void BeginEdit()
		{
			CheckOpen();
			if (!allowEdit)
			{
				throw new System.InvalidOperationException("Updating is not allowed");
			}
			CheckNoEdit();
			// The row buffer is loaded before editing, so field setters change the current values
			// and not stale ones.
			if (!currentDataRow.Updated)
			{
				currentDataRow.Update();
			}
			TdbCheck(TurboDBEngine.TdbTableEdit(tableHdl), "Beginning editing");
			editMode = EditMode.Edit;
		}

		/// <summary>
		/// Discards the pending insertion or modification of the current record.
		/// </summary>
		public void CancelEdit()
		{
			CheckOpen();
			// Cancelling an append moves the cursor back off the new row, so move events are
			// raised. Cancelling an edit leaves the cursor where it is.
			if (editMode == EditMode.Add)
			{
				OnRecordMoving();
				TdbCheck(TurboDBEngine.TdbTableAppendCancel(tableHdl), "Cancelling append");
				OnRecordMoved();
			}
			else if (editMode == EditMode.Edit)
			{
				TdbCheck(TurboDBEngine.TdbTableEditCancel(tableHdl), "Cancelling edit");
			}
			else
			{
				throw new TurboDBException("Record set is not in edit mode");
			}
			editMode = EditMode.None;
			currentDataRow.Invalidate();
		}

		/// <summary>
		/// Closes the record set.
		/// </summary>
		public void Close()
		{
			// A handle of 0 means closed, so calling Close again does nothing and raises no event.
			if (tableHdl != 0)
			{
				TurboDBEngine.TdbTableDelete(tableHdl);
				tableHdl = 0;
				rltnHdl = 0;
				if (RecordSetChanged != null)
				{
					RecordSetChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Deletes the current record.
		/// </summary>
		public void Delete()
		{
			OnRecordChanging(TurboDBRecordAction.Delete);
			if (!allowDelete)
			{
				throw new System.InvalidOperationException("Deleting is not allowed");
			}
			OnRecordMoving();
			TdbCheck(TurboDBEngine.TdbTableDeleteRecord(tableHdl), "Deleting record");
			// After the last record is deleted, the cursor is at both BOF and EOF.
			if (RecordCount == 0)
			{
				bof = true;
				eof = true;
			}
			currentDataRow.Invalidate();
			OnRecordMoved();
			OnRecordChanged(TurboDBRecordAction.Delete);
		}

		/// <summary>
		/// Commits the pending insertion or modification of the current record.
		/// </summary>
		/// <remarks>
		/// If no field has been modified, the pending operation is cancelled.
		/// </remarks>
		public void EndEdit()
		{
			CheckOpen();
			CheckEdit();
			// If no field was modified, the pending append or edit is cancelled instead of
			// written. This also means RecordChanging and RecordChanged are not raised.
			if (currentDataRow.Modified)
			{
				if (editMode == EditMode.Add)
				{
					OnRecordChanging(TurboDBRecordAction.Insert);
					// The record buffer is handed to the engine before the blobs are streamed, and
					// the confirm comes last. Blob fields are written through separate transfer
					// calls while the record is still pending.
					TurboDBEngine.TdbTableSetRecord(tableHdl, currentDataRow.RecordBuffer);
					WriteBlobs();
					TdbCheck(TurboDBEngine.TdbTableAppendConfirm(tableHdl), "Ending append");
					// The row is refreshed from the engine so it reflects values the engine set,
					// such as auto-increment fields.
					currentDataRow.Update();
					editMode = EditMode.None;
					// Position on the appended record
					MoveToEOF();
					Prior();
					OnRecordChanged(TurboDBRecordAction.Insert);
				}
				else if (editMode == EditMode.Edit)
				{
					OnRecordChanging(TurboDBRecordAction.Update);
					TurboDBEngine.TdbTableSetRecord(tableHdl, currentDataRow.RecordBuffer);
					WriteBlobs();
					TdbCheck(TurboDBEngine.TdbTableEditConfirm(tableHdl), "Ending edit");
					currentDataRow.Update();
					editMode = EditMode.None;
					OnRecordChanged(TurboDBRecordAction.Update);
				}
			}
			else
			{
				CancelEdit();
			}
		}

		/// <summary>
		/// Searches for a record matching the supplied SQL search condition.
		/// </summary>
		/// <param name="SearchCondition">The SQL condition the record must match.</param>
		/// <returns><c>true</c> if a matching record was found; otherwise, <c>false</c>.</returns>
		public bool Find(string SearchCondition)
		{
			CheckOpen();
			CheckNoEdit();
			StringBuilder tdbFilter = new StringBuilder(1024);
			TdbCheck(TurboDBEngine.TdbTableTranslateSQLFilter(tableHdl, SearchCondition, tdbFilter, 1023), "Finding record");
			OnRecordMoving();
			int found = TdbCheck(TurboDBEngine.TdbTableMark(tableHdl, tdbFilter.ToString(), 5, 0), "Finding record");
			if (found > 0)
			{
				bof = false;
				eof = false;
			}
			currentDataRow.Invalidate();
			OnRecordMoved();
			return found > 0;
		}

		/// <summary>
		/// Gets the <see cref="System.Type">Type</see> of the specified column.
		/// </summary>
		/// <param name="i">The index of the field or column.</param>
		/// <returns>The CLS type of the column.</returns>
		public System.Type GetFieldType(int i)
		{
			CheckFieldIndex(i);
			return TurboDBEngine.EngineTypeToCLSType(fieldDefs[i].FldType);
		}

		/// <summary>
		/// Gets the name of the specified column.
		/// </summary>
		/// <param name="i">The index of the field or column.</param>
		/// <returns>The name of the column.</returns>
		public string GetName(int i)
		{
			CheckFieldIndex(i);
			return fieldDefs[i].Name;
		}

		/// <summary>
		/// Returns a <c>DataTable</c> that describes the column metadata of the record set.
		/// </summary>
		/// <returns>A <c>DataTable</c> that describes the column metadata.</returns>
		public System.Data.DataTable GetSchemaTable()
		{
			CheckOpen();
			System.Data.DataTable schemaTable = new System.Data.DataTable();

			// Collect the fields of the base tables that have a single-field index
			StringCollection uniqueFields = new StringCollection();
			// For each base table, read only once, every index that covers exactly one field is
			// collected as "table.field". A field whose name is in that list is reported as
			// unique.
			for (int fieldIndex = 0; fieldIndex < baseFields.Length; fieldIndex++)
			{
				bool tableVisited = false;
				// Earlier fields are scanned to see whether their base table was already
				// processed. This costs quadratic time in the field count, but the field count is
				// small.
				for (int prevIndex = 0; prevIndex < fieldIndex; prevIndex++)
				{
					if (baseFields[prevIndex].tableName == baseFields[fieldIndex].tableName)
					{
						tableVisited = true;
						break;
					}
				}
				if (!tableVisited)
				{
					short baseRltnHdl = TurboDBEngine.TdbSessFindRltnHdl(SessionHdl, baseFields[fieldIndex].tableName);
					StringBuilder indexNames = new StringBuilder(1023);
					TurboDBEngine.TdbRltnGetIndexNames(baseRltnHdl, indexNames, (short) indexNames.Capacity);
					int nameStart = 0;
					// The index list is comma-separated. The loop runs at least once, even if the
					// list is empty.
					do
					{
						int nameEnd = indexNames.ToString().IndexOf(',', nameStart);
						if (nameEnd < 0)
						{
							nameEnd = indexNames.Length;
						}
						StringBuilder indexDesc = new StringBuilder(255);
						short descResult = TurboDBEngine.TdbRltnGetIndexDesc(baseRltnHdl, indexNames.ToString().Substring(nameStart, nameEnd - nameStart), indexDesc, (short) indexDesc.Capacity, true, false);
						// Only a description without a comma, meaning a single-field index, marks
						// its field as unique.
						if (descResult == 1 && indexDesc.ToString().IndexOf(',') < 0)
						{
							uniqueFields.Add(baseFields[fieldIndex].tableName + "." + indexDesc.ToString());
						}
						nameStart = nameEnd + 1;
					} while (nameStart < indexNames.Length);
				}
			}
			for (int fieldIndex = 0; fieldIndex < baseFields.Length; fieldIndex++)
			{
				if (uniqueFields.IndexOf(baseFields[fieldIndex].tableName + "." + baseFields[fieldIndex].columnName) >= 0)
				{
					baseFields[fieldIndex].unique = true;
				}
			}

			schemaTable.Columns.Add("ColumnName", typeof(string));
			schemaTable.Columns.Add("ColumnOrdinal", typeof(int));
			schemaTable.Columns.Add("ColumnSize", typeof(int));
			schemaTable.Columns.Add("NumericPrecision", typeof(short));
			schemaTable.Columns.Add("NumericScale", typeof(short));
			schemaTable.Columns.Add("DataType", typeof(System.Type));
			schemaTable.Columns.Add("ProviderType", typeof(TurboDBType));
			schemaTable.Columns.Add("IsLong", typeof(bool));
			schemaTable.Columns.Add("AllowDBNull", typeof(bool));
			schemaTable.Columns.Add("IsReadOnly", typeof(bool));
			schemaTable.Columns.Add("IsRowVersion", typeof(bool));
			schemaTable.Columns.Add("IsUnique", typeof(bool));
			schemaTable.Columns.Add("IsKey", typeof(bool));
			schemaTable.Columns.Add("IsAutoIncrement", typeof(bool));
			schemaTable.Columns.Add("BaseSchemaName", typeof(string));
			schemaTable.Columns.Add("BaseCatalogName", typeof(string));
			schemaTable.Columns.Add("BaseTableName", typeof(string));
			schemaTable.Columns.Add("BaseColumnName", typeof(string));
			schemaTable.Columns.Add("TurboDBType", typeof(TurboDBType));

			for (int i = 0; i < FieldCount; i++)
			{
				// The 19 values must stay in the same order as the columns added above.
				object[] schemaRow = new object[19];
				schemaRow[0] = fieldDefs[i].Name;
				schemaRow[1] = fieldDefs[i].No;
				// Column size is the declared length for these two types, int.MaxValue for the
				// long types also reported as IsLong, and 40 for everything else. Precision and
				// scale are fixed at 10 and 2 for every column.
				if (fieldDefs[i].FldType == 1 || fieldDefs[i].FldType == 18)
				{
					schemaRow[2] = fieldDefs[i].Base;
				}
				else if (fieldDefs[i].FldType == 7 || fieldDefs[i].FldType == 11 || fieldDefs[i].FldType == 19)
				{
					schemaRow[2] = int.MaxValue;
				}
				else
				{
					schemaRow[2] = 40;
				}
				schemaRow[3] = 10;
				schemaRow[4] = 2;
				schemaRow[5] = GetFieldType(i);
				schemaRow[6] = TurboDBEngine.EngineTypeToTurboDBType(fieldDefs[i].FldType);
				schemaRow[7] = fieldDefs[i].FldType == 11 || fieldDefs[i].FldType == 7;
				// Long-data columns always allow DBNull. Other columns allow it only when option
				// bit 8 is set in their field options.
				schemaRow[8] = fieldDefs[i].FldType == 11 || fieldDefs[i].FldType == 7 || (fieldDefs[i].Options & 8) == 8;
				schemaRow[9] = IsReadOnly(i);
				schemaRow[10] = fieldDefs[i].FldType == 9;
				schemaRow[11] = baseFields[i].unique || fieldDefs[i].FldType == 9;
				schemaRow[12] = fieldDefs[i].FldType == 9;
				schemaRow[13] = fieldDefs[i].FldType == 9;
				schemaRow[14] = null;
				schemaRow[15] = null;
				schemaRow[16] = baseFields[i].tableName;
				schemaRow[17] = baseFields[i].columnName;
				schemaRow[18] = TurboDBEngine.EngineTypeToTurboDBType(fieldDefs[i].FldType);
				schemaTable.Rows.Add(schemaRow);
			}
			return schemaTable;
		}

		/// <summary>
		/// Gets the TurboDB data type of the specified column.
		/// </summary>
		/// <param name="i">The index of the field or column.</param>
		/// <returns>The TurboDB data type of the column.</returns>
		public TurboDBType GetTurboDBType(int i)
		{
			CheckFieldIndex(i);
			return TurboDBEngine.EngineTypeToTurboDBType(fieldDefs[i].FldType);
		}

		/// <summary>
		/// Gets whether the specified column is read-only.
		/// </summary>
		/// <param name="i">The index of the field or column.</param>
		/// <returns><c>true</c> for auto-increment columns; otherwise, <c>false</c>.</returns>
		public bool IsReadOnly(int i)
		{
			return GetTurboDBType(i) == TurboDBType.AutoInc;
		}

		/// <summary>
		/// Notifies the detail record set that the master record set moved to another position.
		/// </summary>
		/// <param name="position">The new position in the master record set.</param>
		public void MasterMoved(int position)
		{
			if (IsOpen)
			{
				// The master position is stored before rebuilding, because ReCreateHandle syncs
				// the master view to it.
				masterPosition = position;
				ReOpen();
			}
		}

		/// <summary>
		/// Moves the record set cursor by the specified number of records.
		/// </summary>
		/// <param name="delta">The number of records to move; negative values move backwards.</param>
		/// <returns><c>true</c> if the cursor is positioned on a valid record; otherwise, <c>false</c>.</returns>
		public bool MoveBy(int delta)
		{
			// Any pending insert or edit is committed before the cursor moves, because CheckNoEdit
			// calls EndEdit.
			CheckNoEdit();
			OnRecordMoving();
			// In descending order the engine still walks its index forward, so the direction is
			// flipped here. The bof and eof fields then refer to the engine's own order, not the
			// caller's.
			if (reverseOrder)
			{
				delta = -delta;
			}
			int result;
			// From BOF the engine first lands on the first record, and that landing counts as one
			// step. For example, MoveBy(1) from BOF becomes First followed by MoveBy(0).
			if (bof)
			{
				result = TurboDBEngine.TdbTableFirst(tableHdl);
				currentDataRow.Invalidate();
				delta--;
			}
			else if (eof)
			{
				result = TurboDBEngine.TdbTableLast(tableHdl);
				currentDataRow.Invalidate();
				delta++;
			}
			else
			{
				// When the cursor is already on a record, it moves relative to that record with
				// the full delta.
				result = 0;
			}
			if (result >= 0)
			{
				result = TurboDBEngine.TdbTableMoveBy(tableHdl, delta);
				currentDataRow.Invalidate();
			}
			if (result >= 0)
			{
				bof = false;
				eof = false;
			}
			else if (result == -11)
			{
				if (delta <= 0)
				{
					bof = true;
				}
				else
				{
					eof = true;
				}
				currentDataRow.Invalidate();
			}
			else
			{
				TdbCheck(result, "Moving in record set");
			}
			OnRecordMoved();
			// True only when the engine reports the cursor is on a record.
			return result >= 0;
		}

		/// <summary>
		/// Moves the record set cursor before the first record.
		/// </summary>
		public void MoveToBOF()
		{
			CheckOpen();
			CheckNoEdit();
			OnRecordMoving();
			// In descending order the caller's BOF is the engine's EOF, so the engine-side eof
			// flag is set instead. The opposite flag is set only when the set is empty.
			if (reverseOrder)
			{
				bof = RecordCount <= 0;
				eof = true;
			}
			else
			{
				bof = true;
				eof = RecordCount <= 0;
			}
			currentDataRow.Invalidate();
			OnRecordMoved();
		}

		/// <summary>
		/// Moves the record set cursor behind the last record.
		/// </summary>
		public void MoveToEOF()
		{
			CheckOpen();
			CheckNoEdit();
			OnRecordMoving();
			// This mirrors MoveToBOF. In descending order the caller's EOF corresponds to the
			// engine's bof flag.
			if (reverseOrder)
			{
				bof = true;
				eof = RecordCount <= 0;
			}
			else
			{
				bof = RecordCount <= 0;
				eof = true;
			}
			currentDataRow.Invalidate();
			OnRecordMoved();
		}

		/// <summary>
		/// Moves the record set cursor to the next record.
		/// </summary>
		/// <returns><c>true</c> if the cursor is positioned on a valid record; otherwise, <c>false</c>.</returns>
		public bool Next()
		{
			CheckOpen();
			currentDataRow.Invalidate();
			return MoveBy(1);
		}

		/// <summary>
		/// Opens the record set.
		/// </summary>
		public void Open()
		{
			if (IsOpen)
			{
				throw new System.InvalidOperationException("This record set is already open");
			}
			ReCreateHandle();
			currentDataRow = new TurboDBDataRow(this);
			// FieldCount already reads from the engine here, because ReCreateHandle has set the
			// handle.
			fieldDefs = new TurboDBEngine.FieldSpec[FieldCount];
			baseFields = new BaseField[FieldCount];
			// Engine field numbers start at 1, while the arrays are zero-based.
			for (short fieldNo = 1; fieldNo <= FieldCount; fieldNo++)
			{
				TurboDBEngine.TdbTableGetFieldSpec(tableHdl, fieldNo, out fieldDefs[fieldNo - 1]);
				StringBuilder baseTableName = new StringBuilder(255);
				StringBuilder baseColumnName = new StringBuilder(255);
				TurboDBEngine.TdbTableGetBaseField(tableHdl, fieldNo, baseTableName, 255, baseColumnName, 255);
				baseFields[fieldNo - 1].tableName = baseTableName.ToString();
				baseFields[fieldNo - 1].columnName = baseColumnName.ToString();
			}
			// Open the tables referenced by link and relation fields
			for (int i = 0; i < fieldDefs.Length; i++)
			{
				if (TurboDBEngine.EngineTypeToTurboDBType(fieldDefs[i].FldType) == TurboDBType.Link || TurboDBEngine.EngineTypeToTurboDBType(fieldDefs[i].FldType) == TurboDBType.Relation)
				{
					string linkedTable = fieldDefs[i].SelectOrLink;
					try
					{
						Connection.GetRltnHdl(linkedTable);
					}
					catch (TurboDBException)
					{
					}
				}
			}
			if (RecordSetChanged != null)
			{
				RecordSetChanged(this, new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, (PropertyDescriptor)null));
			}
		}

		/// <summary>
		/// Moves the record set cursor to the previous record.
		/// </summary>
		/// <returns><c>true</c> if the cursor is positioned on a valid record; otherwise, <c>false</c>.</returns>
		public bool Prior()
		{
			CheckOpen();
			currentDataRow.Invalidate();
			return MoveBy(-1);
		}

		/// <summary>
		/// Gets or sets a value that determines whether the command takes effect on execution; that is, whether the connection to the data source is opened.
		/// </summary>
		[DefaultValue(false), Category("Data"), Description("Used to open and close the record set as well as displaying the open state.")]
		public bool IsOpen
		{
			get
			{
				// Open means the engine handed out a positive table handle.
				return tableHdl > 0;
			}
			set
			{
				// Setting the current state again does nothing, so reopening requires setting
				// false and then true.
				if (value != IsOpen)
				{
					if (value)
					{
						Open();
					}
					else
					{
						Close();
					}
				}
			}
		}

		/// <summary>
		/// Gets the value that determines if the record set cursor is BOF.
		/// </summary>
		[Browsable(false)]
		public bool BOF
		{
			get
			{
				// The flags swap in descending order. In ascending order a pending append hides
				// BOF, so the new row counts as a valid position.
				if (reverseOrder)
				{
					return eof;
				}
				else
				{
					return bof && !(editMode == EditMode.Add);
				}
			}
		}

		/// <summary>
		/// Gets or sets the command object, which defines and executes the command.
		/// </summary>
		[Category("Data"), Description("The TurboDB command object, which defines and executes the command")]
		public TurboDBCommand Command
		{
			get
			{
				return command;
			}
			set
			{
				// Changing the command source closes the set, because the open handle was built
				// from the old command.
				Close();
				command = value;
			}
		}

		/// <summary>
		/// Gets or sets the text of the command to perform against the data source.
		/// </summary>
		[Description("Either a table name or a SQL command text to be executed"), Category("Data")]
		public string CommandText
		{
			get
			{
				return command.CommandText;
			}
			set
			{
				Close();
				command.CommandText = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating how the command is interpreted.
		/// </summary>
		[Category("Data"), Description("Determines whether the data will be fetched directly from a table or as the result of a query")]
		public System.Data.CommandType CommandType
		{
			get
			{
				return command.CommandType;
			}
			set
			{
				Close();
				command.CommandType = value;
			}
		}

		/// <summary>
		/// Gets or sets a value that determines the <see cref="TurboDBConnection"/> assigned to associated <see cref="Command"/> object.
		/// </summary>
		[Description("The TurboDB connection object, which connects to the data source"), Category("Data")]
		public TurboDBConnection Connection
		{
			get
			{
				if (command != null)
				{
					return (TurboDBConnection) command.Connection;
				}
				else
				{
					return null;
				}
			}
			set
			{
				if (command == null)
				{
					command = new TurboDBCommand("", value);
				}
				else
				{
					command.Connection = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the data source to which this record set connects.
		/// </summary>
		[Description("The name of the data source to which this record set connects"), Category("Data")]
		public string DataSource
		{
			get
			{
				return Connection.DataSource;
			}
			set
			{
				Connection.DataSource = value;
			}
		}

		/// <summary>
		/// Gets or sets the comma-separated list of fields of the detail record set that match the <see cref="MasterFieldNames"/>.
		/// </summary>
		[
		Description("Holds the comma-separated field names that make up a master-detail relationship on this, the detail side."),
		Category("Data")
		]
		public string DetailFieldNames
		{
			get
			{
				return detailFieldNames;
			}
			set
			{
				if (detailFieldNames != value)
				{
					detailFieldNames = value;
					if (IsOpen)
					{
						ReOpen ();
					}
				}
			}
		}

		/// <summary>
		/// Gets a value indicating the type of updates being performed on the row or rows in the <see cref="TurboDBRecordSet"/> object.
		/// </summary>
		[Browsable(false)]
		public EditMode EditMode
		{
			get
			{
				return editMode;
			}
		}

		/// <summary>
		/// Gets the value that determines if the record set cursor is EOF.
		/// </summary>
		[Browsable(false)]
		public bool EOF
		{
			get
			{
				if (reverseOrder)
				{
					return bof;
				}
				else
				{
					// A pending append is never reported as EOF in ascending order, so bound
					// controls can show the new row.
					return eof && !(editMode == EditMode.Add);
				}
			}
		}

		/// <summary>
		/// Gets the number of field in the record set.
		/// </summary>
		[Browsable(false)]
		public int FieldCount
		{
			get
			{
				if (IsOpen)
				{
					return TurboDBEngine.TdbTableGetNumFields(tableHdl);
				}
				else
				{
					return 0;
				}
			}
		}

		internal short Handle
		{
			get
			{
				return tableHdl;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the record set is sequenced.
		/// </summary>
		[Browsable(false)]
		public bool IsSequenced
		{
			get
			{
				CheckOpen();
				return TdbCheck(TurboDBEngine.TdbTableIsSequenced(tableHdl), "Checking sequence property") == 1;
			}
		}

		/// <summary>
		/// Gets or sets the comma-separated list of fields that reference the record from the master record set for which the detail record set is selected.
		/// </summary>
		/// <remarks>
		/// <para>The list of <c>MasterFieldNames</c> and <see cref="DetailFieldNames"/> must have the same number of fields in the same order.</para>
		/// <para>Fields containing arrays of bytes are not supported for master and detail fields.</para>
		/// </remarks>
		[
		Category("Data"),
		Description("Holds the comma-separated field names that make up a master-detail relationship on the master side.")
		]
		public string MasterFieldNames
		{
			get
			{
				return masterFieldNames;
			}
			set
			{
				if (masterFieldNames != value)
				{
					masterFieldNames = value;
					if (IsOpen)
					{
						ReOpen ();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value defining the <see cref="TurboDBRecordSetView"/> view for the master record set.
		/// </summary>
		/// <remarks>
		/// If the value of <c>MasterRecordSetView</c> is set, the record set will be treated as <i>detail record set</i>; otherwise the record set will be handled as <i>master record set</i>.
		/// </remarks>
		[
		Category("Data"),
		Description("The reference to a record set view for the master record set.")
		]
		public TurboDBRecordSetView MasterRecordSetView
		{
			get
			{
				return masterRecordSetView;
			}
			set
			{
				if (masterRecordSetView != value)
				{
					masterRecordSetView = value;
					if (IsOpen)
					{
						ReOpen ();
					}
				}
			}
		}

		/// <summary>
		/// Gets the number of records in the recordset.
		/// </summary>
		[Browsable(false)]
		public int RecordCount
		{
			get
			{
				CheckOpen();
				return TdbCheck(TurboDBEngine.TdbTableRecordCount(tableHdl), "Determining record count");
			}
		}

		/// <summary>
		/// Gets the the current row position or record number.
		/// </summary>
		[Browsable(false)]
		public int RecordNo
		{
			get
			{
				CheckOpen();
				return TdbCheck(TurboDBEngine.TdbTableGetRecNo(tableHdl), "Fetching record no");
			}
		}

		/// <summary>
		/// Gets the size of the current row.
		/// </summary>
		[Browsable(false)]
		public int RecordSize
		{
			get
			{
				CheckOpen();
				return TurboDBEngine.TdbTableGetRecordSize(tableHdl);
			}
		}

		/// <summary>
		/// Gets or sets a value used to filter the rows in the <c>DataTable</c> object for selection.
		/// </summary>
		[Description("Defines a SQL WHERE clause to restrict the records in the record set."), Category("Data")]
		public string RowFilter
		{
			get
			{
				return rowFilter;
			}
			set
			{
				// On an open set the filter is applied immediately. A failure throws and leaves
				// the stored value unchanged.
				if (IsOpen)
				{
					SetFilter(value, wordFilter);
				}
				rowFilter = value;
			}
		}

		/// <summary>
		/// Gets or sets a sort condition for the view.
		/// </summary>
		/// <remarks>
		/// The syntax of the value of <c>Sort</c> is the comma-separated <c>ORDER BY</c> list of the SQL command text. To force a descending order, add the keyword <c>desc</c> after the field name, like so: <c>Name desc</c>.
		/// We recommend that you apply index on all columns that appear in the <c>Sort</c> property, which is a requirement.
		/// </remarks>
		[Description("Defines A SQL ORDER BY clause to set the sort expression."), Category("Data")]
		public string Sort
		{
			get
			{
				return sort;
			}
			set
			{
				// Only an open set is re-sorted immediately. A closed set applies the stored sort
				// when the query handle is built.
				if (IsOpen)
				{
					if (!SetSort(value))
					{
						throw new TurboDBException("Cannot sort by these fields");
					}
				}
				sort = value;
			}
		}

		/// <summary>
		/// Gets or sets a value used to filter the rows in the <c>TurboDBRecordSet</c> to those containing one or more of tihe comma-separated words.
		/// </summary>
		[
		Description("Defines a list of keywords connected by comma, plus and minus charachters to appy a full-text filter."),
		Category("Data"), 
		]
		public string WordFilter
		{
			get
			{
				return wordFilter;
			}
			set
			{
				if (IsOpen)
				{
					SetFilter(rowFilter, value);
				}
				wordFilter = value;
			}
		}

		/// <summary>
		/// Occurs after the underlying supply of records has been changed.
		/// </summary>
		/// <remarks>
		/// <see cref="TurboDBRecordSet.RecordSetChanged"/> occurs after the record set got successfully opened or the value of the <see cref="RowFilter"/>, <see cref="WordFilter"/> or <see cref="Sort"/> property  chnaged.
		/// </remarks>
		

		/// <summary>
		/// Occurs before moving to a new record.
		/// </summary>
		/// <remarks>
		/// <para><see cref="RecordMoving"/> occurs before the position of the curren record in the record set changes.</para>
		/// </remarks>
		

		/// <summary>
		/// Occurs after a successful move to a new record or possibly no move at all.
		/// </summary>
		/// <remarks>
		/// <see cref="RecordMoved"/> occurs after the position of the curren record in the record set changed.
		/// </remarks>


		/// <summary>
		/// Occurs when the a changed value of a field is committed.
		/// </summary>
		/// <remarks>
		/// <see cref="RecordChanged"/> is raised when:
		/// <list type="number">
		/// <item>A new record is inserted.</item>
		/// <item>An existing record is deleted.</item>
		/// <item>The value of a field is modified and committed.</item>
		/// </list>
		/// A tagente reference to the operation that occured can be retrieved from the parameters of the event handler.
		/// </remarks>

		/// <summary>
		/// Occurs when the value of the a field is changed but not committed.
		/// </summary>
		/// <remarks>
		/// <see cref="RecordChanging"/> is raised when:
		/// <list type="number">
		/// <item>A new record is inserted.</item>
		/// <item>An existing record is deleted.</item>
		/// <item>The value of a field is modified and not yet committed.</item>
		/// </list>
		/// A tagente reference to the operation that occured can be retrieved from the parameters of the event handler.
		/// </remarks>

		[Category("Data"), Description("Defines, whether deleting rows is permitted."), DefaultValue(true)]
		public bool AllowDelete
		{
			get
			{
				return allowDelete;
			}
			set
			{
				allowDelete = value;
			}
		}

		[Category("Data"), Description("Defines, whether adding a new row is permitted."), DefaultValue(true)]
		public bool AllowInsert
		{
			get
			{
				return allowAppend;
			}
			set
			{
				allowAppend = value;
			}
		}

		[Category("Data"), Description("Defines, whether editing the rows is permitted."), DefaultValue(true)]
		public bool AllowUpdate
		{
			get
			{
				return allowEdit;
			}
			set
			{
				allowEdit = value;
			}
		}

		/// <summary>
		/// Gets whether the record set cursor is in BOF state.
		/// </summary>
		/// <seealso cref="EOF">EOF</seealso>
		/// <seealso cref="MoveToBOF">MoveToBOF</seealso>
		/// <seealso cref="MoveToEOF">MoveToEOF</seealso>
		/// <seealso cref="Next">Next</seealso>
		/// <seealso cref="Prior">Prior</seealso>
		/// <seealso cref="MoveBy">MoveBy</seealso>

		/// <summary>
		/// Gets whether the record set cursor is in EOF state.
		/// </summary>
		/// <seealso cref="BOF">BOF</seealso>
		/// <seealso cref="MoveToBOF">MoveToBOF</seealso>
		/// <seealso cref="MoveToEOF">MoveToEOF</seealso>
		/// <seealso cref="Next">Next</seealso>
		/// <seealso cref="Prior">Prior</seealso>
		/// <seealso cref="MoveBy">MoveBy</seealso>



		/// <param name="i">The index of the field or column to be examimed.</param>
		/// <returns><c>true</c> if the specified column contains a <see cref="System.DBNull">DBNull</see> value; otherwise, false.</returns>		
		public bool IsDBNull(int i)
		{
			return CurrentDataRow.IsDBNull(i);
		}

		/// <summary>
		/// Gets the value of the specified column as a Boolean.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public bool GetBoolean(int i)
		{
			return CurrentDataRow.GetBoolean(i);
		}

		/// <summary>
		/// Gets the 8-bit unsigned integer value of the specified column.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public byte GetByte(int i)
		{
			return CurrentDataRow.GetByte(i);
		}

		/// <summary>
		/// Gets the 16-bit signed integer value of the specified column.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public short GetInt16(int i)
		{
			return CurrentDataRow.GetInt16(i);
		}

		/// <summary>
		/// Gets the 32-bit signed integer value of the specified column.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public int GetInt32(int i)
		{
			return CurrentDataRow.GetInt32(i);
		}

		/// <summary>
		/// Gets the 64-bit signed integer value of the specified column.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public long GetInt64(int i)
		{
			return CurrentDataRow.GetInt64(i);
		}

		/// <summary>
		/// Gets the single-precision floating point number value of the specified column.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public float GetFloat(int i)
		{
			return CurrentDataRow.GetFloat(i);
		}

		/// <summary>
		/// Gets the double-precision floating point number value of the specified column.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public double GetDouble(int i)
		{
			return CurrentDataRow.GetDouble(i);
		}

		/// <summary>
		/// Gets the numeric value of the specified column.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public decimal GetDecimal(int i)
		{
			return CurrentDataRow.GetDecimal(i);
		}

		/// <summary>
		/// Gets the single character value of the specified column.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public char GetChar(int i)
		{
			return CurrentDataRow.GetChar(i);
		}

		/// <summary>
		/// Gets the string value of the specified column.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public string GetString(int i)
		{
			return CurrentDataRow.GetString(i);
		}

		/// <summary>
		/// Gets the value of the specified column as a <see cref="System.DateTime">DateTime</see>.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public System.DateTime GetDateTime(int i)
		{
			return CurrentDataRow.GetDateTime(i);
		}

		/// <summary>
		/// Gets the value of the specified column as a <see cref="System.Guid">Guid</see>.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public Guid GetGuid(int i)
		{
			return CurrentDataRow.GetGuid(i);
		}

		/// <summary>
		/// Gets a stream of characters from the specified column, starting at location indicated by <i>fieldOffset</i>, into the buffer, starting at the location indicated by <i>bufferOffset</i>.
		/// </summary>
		/// <param name="i">The zero-based column ordinal.</param>
		/// <param name="fieldOffset">The index within the field from which to start the read operation.</param>
		/// <param name="buffer">The buffer into which to copy the data.</param>
		/// <param name="bufferOffset">The index with the buffer to which the data will be copied.</param>
		/// <param name="length">The maximum number of characters to read.</param>
		/// <returns>The actual number of characters read.</returns>
		public long GetChars(int i, long fieldOffset, char[] buffer, int bufferOffset, int length)
		{
			return CurrentDataRow.GetChars(i, fieldOffset, buffer, bufferOffset, length);
		}

		/// <summary>
		/// Gets a stream of bytes from the specified column, starting at location indicated by <i>fieldOffset</i>, into the buffer, starting at the location indicated by <i>bufferOffset</i>.
		/// </summary>
		/// <param name="i">The zero-based column ordinal.</param>
		/// <param name="fieldOffset">The index within the field from which to start the read operation.</param>
		/// <param name="buffer">The buffer into which to copy the data.</param>
		/// <param name="bufferOffset">The index with the buffer to which the data will be copied.</param>
		/// <param name="length">The maximum number of bytes to read.</param>
		/// <returns>The actual number of bytes read.</returns>
		/// <remarks>
		/// <c>GetBytes</c> will return the number of available bytes in the field. In most cases this is the exact length of the field. However, the number returned may be less than the real length of the field if you are using <c>GetBytes</c> to read through a field.
		/// <para>To find the length of a field, call <c>GetBytes</c> and specify a <c>null</c> for the buffer parameter. The length in bytes of the field will be returned.</para>
		/// <para><c>GetBytes</c> allows you to read part of a row or column at a time.</para>
		/// </remarks>
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length)
		{
			return CurrentDataRow.GetBytes(i, fieldOffset, buffer, bufferOffset, length);
		}

		/// <summary>
		/// Gets the value of the specified column in native format.
		/// </summary>
		/// <param name="name">The name of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public object this[string name]
		{
			get
			{
				return ((System.Data.IDataRecord)this)[GetOrdinal(name)];
			}
			set
			{
				SetValue(GetOrdinal(name), value);
			}
		}

		/// <summary>
		/// Gets the value of the specified column in native format.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		object IDataRecord.this[int i]
		{
			get
			{
				return GetValue(i);
			}
		}

		/// <summary>
		/// Gets the value of the specified column in native format.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The value of the column.</returns>
		public object GetValue(int i)
		{
			return CurrentDataRow.GetValue(i);
		}

		/// <summary>
		/// Gets all attribute columns in the collection for the current row based on the specified <see langword="Array"/>.
		/// </summary>
		/// <param name="values">An <see cref="System.Array">Array</see> to be filled with values retrieved from all fields of the current row.</param>
		/// <returns>The number of values retrieved.</returns>
		public int GetValues(object[] values)
		{
			return CurrentDataRow.GetValues(values);
		}

		/// <summary>
		/// Gets the ordinal based on the supplied column or field name.
		/// </summary>
		/// <param name="name">The name of the column or field for which the corresponding ordinal is to be retreived.</param>
		/// <returns>The ordinal of <i>name</i>.</returns>
		public int GetOrdinal(string name)
		{
			// An exact, case-sensitive match takes precedence. A case-insensitive match is used
			// only when none exists, and -1 is returned if no field matches at all.
			int result = -1;
			int i;
			for (i = 0; i < fieldDefs.Length; i++)
			{
				if (fieldDefs[i].Name == name)
				{
					result = i;
					break;
				}
			}

			if (result < 0)
			{
				for(i = 0; i < fieldDefs.Length; i++)
				{
					if (String.Compare(fieldDefs[i].Name, name, true) == 0)
					{
						result = i;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets the name of the source data type.
		/// </summary>
		/// <param name="i">The index of the field or column to be retrieved.</param>
		/// <returns>The name of the source data type.</returns>
		/// <remarks>
		/// <c>GetDataTypeName</c> returns the name of the native data type as a string value. This is what is reported by the underlying data source exactly.
		/// </remarks>
		public string GetDataTypeName(int i)
		{
			return TurboDBEngine.GetTurboDBTypeName(TurboDBEngine.EngineTypeToTurboDBType(fieldDefs[i].FldType));
		}

		/// <summary>
		/// Returns a <c>IDataReader</c> for the specified column ordinal.
		/// </summary>
		/// <param name="i">The index of the field to find.</param>
		/// <returns>The <c>IDataReader</c>.</returns>
		public System.Data.IDataReader GetData(int i)
		{
			return null;
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="value">The <c>value</c> to be set the column to.</param>
		/// <param name="isNull">If <see langword="True"/>, the current value of the column will be invalidated.</param>
		public void SetBoolean(int i, bool value, bool isNull)
		{
			CheckEdit();
			CurrentDataRow.SetBoolean(i, value, isNull);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="value">The <c>value</c> to be set the column to.</param>
		/// <param name="isNull">If <see langword="True"/>, the current value of the column will be invalidated.</param>
		public void SetByte(int i, byte value, bool isNull)
		{
			CheckEdit();
			CurrentDataRow.SetByte(i, value, isNull);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="value">The <c>value</c> to be set the column to.</param>
		/// <param name="isNull">If <see langword="True"/>, the current value of the column will be invalidated.</param>
		public void SetInt16(int i, short value, bool isNull)
		{
			CheckEdit();
			CurrentDataRow.SetInt16(i, value, isNull);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="value">The <c>value</c> to be set the column to.</param>
		/// <param name="isNull">If <see langword="True"/>, the current value of the column will be invalidated.</param>
		public void SetInt32(int i, int value, bool isNull)
		{
			CheckEdit();
			CurrentDataRow.SetInt32(i, value, isNull);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="value">The <c>value</c> to be set the column to.</param>
		/// <param name="isNull">If <see langword="True"/>, the current value of the column will be invalidated.</param>
		public void SetInt64(int i, long value, bool isNull)
		{
			CheckEdit();
			CurrentDataRow.SetInt64(i, value, isNull);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="value">The <c>value</c> to be set the column to.</param>
		/// <param name="isNull">If <see langword="True"/>, the current value of the column will be invalidated.</param>
		public void SetFloat(int i, float value, bool isNull)
		{
			CheckEdit();
			CurrentDataRow.SetFloat(i, value, isNull);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="value">The <c>value</c> to be set the column to.</param>
		/// <param name="isNull">If <see langword="True"/>, the current value of the column will be invalidated.</param>
		public void SetDouble(int i, double value, bool isNull)
		{
			CheckEdit();
			CurrentDataRow.SetDouble(i, value, isNull);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="value">The <c>value</c> to be set the column to.</param>
		/// <param name="isNull">If <see langword="True"/>, the current value of the column will be invalidated.</param>
		public void SetDecimal(int i, decimal value, bool isNull)
		{
			CheckEdit();
			CurrentDataRow.SetDecimal(i, value, isNull);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="value">The <c>value</c> to be set the column to.</param>
		/// <param name="isNull">If <see langword="True"/>, the current value of the column will be invalidated.</param>
		public void SetChar(int i, char value, bool isNull)
		{
			CheckEdit();
			CurrentDataRow.SetChar(i, value, isNull);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="value">The <c>value</c> to be set the column to.</param>
		/// <param name="isNull">If <see langword="True"/>, the current value of the column will be invalidated.</param>
		public void SetString (int i, string value, bool isNull)
		{
			CheckEdit();
			CurrentDataRow.SetString(i, value, isNull);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="value">The <c>value</c> to be set the column to.</param>
		/// <param name="isNull">If <see langword="True"/>, the current value of the column will be invalidated.</param>
		public void SetDateTime(int i, DateTime value, bool isNull)
		{
			CheckEdit();
			CurrentDataRow.SetDateTime(i, value, isNull);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="value">The <c>value</c> to be set the column to.</param>
		/// <param name="isNull">If <see langword="True"/>, the current value of the column will be invalidated.</param>
		public void SetGuid(int i, Guid value, bool isNull)
		{
			CheckEdit();
			CurrentDataRow.SetGuid(i, value, isNull);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="buffer">The <c>value</c> to be set the column to.</param>
		public void SetBytes(int i, byte[] buffer)
		{
			CheckEdit();
			CurrentDataRow.SetBytes(i, buffer);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="buffer">The <c>value</c> to be set the column to.</param>
		public void SetChars(int i, char[] buffer)
		{
			CheckEdit();
			CurrentDataRow.SetChars(i, buffer);
		}

		/// <summary>
		/// Sets the value of the specified column to the specified <see langword="value"/> for the current row.
		/// </summary>
		/// <param name="i">The index of the field or column to be altered.</param>
		/// <param name="value">The <c>value</c> to be set the column to.</param>
		/// <remarks>
		/// The value you specify must match the type of the column.
		/// </remarks>
		public void SetValue (int i, object value)
		{
			CheckEdit();
			CurrentDataRow.SetValue(i, value);
		}

		/// <summary>
		/// Disposes the <c>TurboDBRecordSet</c> object.
		/// </summary>
		/// <param name="disposing">A booleaan indicating whether explicit or implcit dispose operation is being executed.</param>
		protected override void Dispose(bool disposing)
		{
			// The engine handle is released only for an explicit dispose. Finalization does not
			// touch the engine.
			if (disposing)
			{
				Close();
			}
		}

		private void CheckOpen()
		{
			if (!IsOpen)
			{
				throw new System.InvalidOperationException("Record set must be open to execute this method");
			}
		}

		internal void CheckFieldIndex(int i)
		{
			if (i < 0 || i >= FieldCount)
			{
				throw new System.IndexOutOfRangeException ("Invalid field index");
			}
		}

		/// <summary>
		/// Reading data requires a valid position. Because BOF and EOF are used here, a pending
		/// append counts as positioned.
		/// </summary>
		private void CheckReadData()
		{
			CheckOpen ();
			if (BOF || EOF)
			{
				throw new System.InvalidOperationException ("Record set is not positioned on a valid record");
			}
		}

		private void CheckEdit()
		{
			if (editMode != EditMode.Add && editMode != EditMode.Edit)
			{
				throw new System.InvalidOperationException ("Record set is not in edit mode");
			}
		}

		/// <summary>
		/// A pending change is committed here, not rejected. Every navigation, filter or reopen
		/// therefore saves edits implicitly, and EndEdit cancels the pending operation when nothing
		/// was modified.
		/// </summary>
		internal void CheckNoEdit()
		{
			if (editMode == EditMode.Add || editMode == EditMode.Edit)
			{
				EndEdit ();
			}
		}

		/// <summary>
		/// This rebuilds the engine cursor from the current command, sort and master settings. It
		/// is used both by Open and by any change to the master-detail properties.
		/// </summary>
		private void ReCreateHandle()
		{
			if (tableHdl > 0)
			{
				// Any pending edit on the old handle is committed before that handle is deleted.
				CheckNoEdit ();
				TurboDBEngine.TdbTableDelete(tableHdl);
				tableHdl = 0;
			}
			if (command.Connection.State != ConnectionState.Open)
			{
				command.Connection.Open();
			}

			// The set is treated as a standalone table or query unless an open master record set
			// is linked. Otherwise it becomes a linked detail table.
			if (masterRecordSetView == null || masterRecordSetView.RecordSet == null || !masterRecordSetView.RecordSet.IsOpen)
			{
				// Create a handle for master record set
				int cursorType;
				if (command.CommandType == CommandType.Text)
				{
					// Create a handle for a query
					TurboDBCommand cmd = new TurboDBCommand(command);
					// For queries, Sort can only be applied by appending an ORDER BY clause to a
					// copy of the command. The stored command text is therefore never changed, and
					// a query that already orders its rows is rejected.
					if (sort != String.Empty)
					{
						if (cmd.CommandText.ToLower().IndexOf("order by") >= 0)
						{
							throw new TurboDBException("Cannot sort result set for query with order by clause");
						}
						cmd.CommandText += " order by " + sort;
					}
					tableHdl = cmd.ExecuteHandle(out cursorType);
				}
				else
				{
					// Create a handle for a table
					tableHdl = command.ExecuteHandle(out cursorType);
				}
			}
			else
			{
				// Create a handle for a master-detail relationship
				if (command.CommandType != CommandType.TableDirect)
				{
					throw new TurboDBException("Detail record set must be table, not a query result set");
				}

				if (masterRecordSetView.RecordSet.Connection.Handle != this.Connection.Handle)
				{
					throw new TurboDBException("Master record set must have same database connection as detail record set");
				}

				// The master cursor is moved to the remembered position before the link is built,
				// so the detail rows match that master row.
				masterRecordSetView.SyncRecordSet(masterPosition);

				// This builds the link expression. For example, CommandText "Orders", detail
				// fields "CustNo", master table "Customers" and master fields "No" produce
				// _Orders[CustNo]=_Customers[No], followed by a terminating NUL character. Both
				// field lists must have the same number of fields in the same order.
				object[] arg = new object[] {'_', command.CommandText, '[', detailFieldNames, "]=_", masterRecordSetView.RecordSet.Command.CommandText, '[', masterFieldNames, ']', (char)0};
				string relationExpr = String.Concat(arg);
				tableHdl = TurboDBEngine.TdbTableCreateLinkedTable(
					masterRecordSetView.RecordSet.Handle,
					Connection.GetRltnHdl(command.CommandText),
					relationExpr,
					""
					);
				TdbCheck(tableHdl, "Creating detail record set");
			}
			rltnHdl = TurboDBEngine.TdbTableGetRltnHdl(tableHdl);

			// A fresh cursor always starts before the first record. It is also at EOF when the set
			// is empty.
			bof = true;
			eof = RecordCount <= 0;
			// currentDataRow is still null during the first Open, because Open creates it only
			// after the handle exists.
			if (currentDataRow != null)
			{
				currentDataRow.Invalidate();
			}
		}

		/// <summary>
		/// Every read goes through this property. It requires an open set positioned on a record,
		/// and it loads the row buffer only when needed.
		/// </summary>
		private TurboDBDataRow CurrentDataRow
		{
			get
			{
				CheckReadData ();
				if (!currentDataRow.Updated)
				{
					currentDataRow.Update();
				}
				return currentDataRow;
			}		
		}

		private short SessionHdl
		{
			get
			{
				return ((TurboDBConnection) command.Connection).Handle;
			}
		}

		private void ReOpen()
		{
			ReCreateHandle();
			if (RecordSetChanged != null)
			{
				RecordSetChanged(this, new EventArgs());
			}
		}

		private void SetFilter(string rowFilter, string wordFilter)
		{
			// Any filter set earlier is removed first, based on the stored fields. The RowFilter
			// and WordFilter setters assign their fields only after this call, so those fields
			// still hold the previous filters here.
			if (this.rowFilter != "" || this.wordFilter != "")
			{
				TurboDBEngine.TdbTableActivateFilter(tableHdl, 0);
				TurboDBEngine.TdbTableSetFilter(tableHdl, "", 1);
			}

			if (rowFilter != "" || wordFilter != "")
			{
				StringBuilder tdbFilter = new StringBuilder(1024);
				if (rowFilter != "")
				{
					// The SQL WHERE text is translated into the engine's own filter syntax before
					// it is set.
					TdbCheck(TurboDBEngine.TdbTableTranslateSQLFilter(tableHdl, rowFilter, tdbFilter, 512), "Setting filter" + rowFilter);
					TdbCheck(TurboDBEngine.TdbTableSetFilter(tableHdl, tdbFilter.ToString(), 1), "Setting filter " + rowFilter);
				}

				if (wordFilter != "")
				{
					// Full-text filtering needs a base relation handle, which only a direct table
					// cursor has.
					if (rltnHdl <= 0)
					{
						throw new TurboDBException("Word filter can only be applied to direct table command result sets");
					}
					TdbCheck(TurboDBEngine.TdbRltnFullTextIndexGetIndexNames(rltnHdl, tdbFilter, 255), "Retrieving  full-text indexes");
					if (tdbFilter.Length == 0)
					{
						throw new TurboDBException("There is no full-text index available for this record set");
					}
					// The first full-text index name is used as the index table for the search.
					String [] tableNames = tdbFilter.ToString().Split(new char[] {','}, 2);
					short indexRltnHdl = TurboDBEngine.TdbSessFindRltnHdl(this.SessionHdl, tableNames[0]);
					TdbCheck(TurboDBEngine.TdbRltnFullTextIndexGetRelationNames(rltnHdl, indexRltnHdl, tdbFilter, 1023), "Retreiving relation names");
					String [] relationNames = tdbFilter.ToString().Split(new char[] {','}, 2);
					TurboDBEngine.FullTextSearch tdbSearch;
					tdbSearch.IndexTable = tableNames[0];
					tdbSearch.RelationList = relationNames[0];
					tdbSearch.Expression = wordFilter;
					tdbSearch.ExtendedCharSet = "";
					tdbSearch.Operators = "";
					tdbSearch.Mask = 0;
					// The search mode depends on whether a row filter is also set, so the two
					// filters work together.
					byte searchType = (byte) (rowFilter == "" ? 0 : 1);
					TdbCheck(
						TurboDBEngine.TdbTableMarkFullText(tableHdl, ref tdbSearch, searchType, 0),
						"Setting word filter"
						);
				}
				TdbCheck(TurboDBEngine.TdbTableActivateFilter(tableHdl, 1), "Setting filter " + rowFilter);
				// After a new filter the cursor restarts before the first matching record.
				// Clearing all filters skips this step, and only the Reset notification is raised.
				this.MoveToBOF();
			}
			if (RecordSetChanged != null)
			{
				RecordSetChanged(this, new ListChangedEventArgs(ListChangedType.Reset, 0));
			}
		}

		/// <summary>
		/// This commits through a row other than the buffered current row, such as one owned by a
		/// view. The current row is restored in finally, even if EndEdit throws.
		/// </summary>
		internal void EndEdit(TurboDBDataRow dataRow)
		{
			TurboDBDataRow prevRow = currentDataRow;
			currentDataRow = dataRow;
			try
			{
				EndEdit();
			}
			finally
			{
				currentDataRow = prevRow;
			}
		}

		private bool SetSort(string sort)
		{
			if (sort == String.Empty)
			{
				// An empty sort removes the index, which returns the table to its natural order,
				// and clears reverse reading.
				TdbCheck(TurboDBEngine.TdbTableSetIndex(tableHdl, String.Empty), "Setting index");
				reverseOrder = false;
				if (RecordSetChanged != null)
				{
					RecordSetChanged(this, new ListChangedEventArgs(ListChangedType.Reset, 0));
				}
				return true;
			}
			else if (command.CommandType == CommandType.TableDirect)
			{
				// Build set of target sort fields
				string [] arrFieldNames = sort.Split(new char[] {','});
				for (int i = arrFieldNames.GetLowerBound(0); i <= arrFieldNames.GetUpperBound(0); i++)
				{
					arrFieldNames[i] = arrFieldNames[i].Trim();
					int pos = arrFieldNames[i].IndexOf(" desc");
					if (pos >= 0)
					{
						arrFieldNames[i] = '-' + arrFieldNames[i].Substring(0, pos);
					}
					pos = arrFieldNames[i].IndexOf(" asc");
					if (pos >= 0)
					{
						arrFieldNames[i] = arrFieldNames[i].Substring(0, pos);
					}
				}
				// Build list of available index names
				StringBuilder tdbFilter = new StringBuilder(1024);
				TdbCheck(TurboDBEngine.TdbRltnGetIndexNames(rltnHdl, tdbFilter, 1023), "Retrieving index names");
				String [] arrIndexNames = tdbFilter.ToString().Split(new char[] {','});

				StringBuilder indexFields = new StringBuilder(1024);
				bool found = false;

				// Loop through the list of index names to find the one to set
				foreach (string indexName in arrIndexNames)
				{
					// Testint the current index create one
					TdbCheck(TurboDBEngine.TdbRltnGetIndexDesc(rltnHdl, indexName, indexFields, 1023, true, false), "Retrieving index desriptions");
					string [] arrIndexFields = indexFields.ToString().Split(new char[] {','});
					for (int i = 0; i < arrIndexFields.Length; i++)
					{
						arrIndexFields[i] = arrIndexFields[i].Trim();
					}
					found = false;
					// An index matches when the requested fields form a prefix of its fields,
					// compared in order and case-sensitively. For example, a sort on "Name" can
					// use an index on Name,Id.
					if (arrIndexFields.Length >= arrFieldNames.Length)
					{
						// Look for same index order as that specified
						found = true;
						bool reverseOrder = false;
						for (int i = arrFieldNames.GetLowerBound(0); i <= arrFieldNames.GetUpperBound(0); i++)
						{
							if (arrFieldNames[i].CompareTo(arrIndexFields[i]) != 0)
							{
								found = false;
								break;
							}
						}
						// Look for inversly ordered index order as that specified
						if (!found)
						{
							found = true;
							reverseOrder = true;
							for (int i = arrFieldNames.GetLowerBound(0); i <= arrFieldNames.GetUpperBound(0); i++)
							{
								string reversedFieldName = 
									(arrFieldNames[i][0] == '-') ? 
									arrFieldNames[i].Substring(1, arrFieldNames[i].Length -1) : 
									'-' + arrFieldNames[i];
								if (reversedFieldName.CompareTo(arrIndexFields[i]) != 0)
								{
									found = false;
									break;
								}
							}
						}
						if (found)
						{
							// Set the located index
							int recNo = TurboDBEngine.TdbTableGetRecNo(tableHdl);
							TdbCheck(TurboDBEngine.TdbTableSetIndex(tableHdl, indexName), "Setting index");
							this.reverseOrder = reverseOrder;
							TurboDBEngine.TdbTableSetRecNo(tableHdl, recNo);
							if (RecordSetChanged != null)
							{
								RecordSetChanged (this, new ListChangedEventArgs(ListChangedType.Reset, 0));
							}
							break;
						}
					}
				}
				// False when no index fits, and the Sort setter then throws. Only an empty sort, a
				// table with a fitting index, or a query can be sorted.
				return found;
			}
			else if (command.CommandType == CommandType.Text)
			{
				string oldSort = this.sort;
				this.sort = sort;
				// This is the query path. The new sort is placed in the field temporarily so
				// ReCreateHandle appends it, and the field is restored in finally. The Sort setter
				// stores the value itself only after SetSort returns true. If ReCreateHandle
				// throws, the old sort text remains.
				bool sorted = false;
				try
				{
					ReCreateHandle();
					reverseOrder = false;
					if (RecordSetChanged != null)
					{
						RecordSetChanged (this, new ListChangedEventArgs(ListChangedType.Reset, 0));
					}
					sorted = true;
				}
				finally
				{
					this.sort = oldSort;
				}
				return sorted;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// This streams the memo and blob fields of the current row into the pending record. Fields
		/// with no stored blob value are left untouched. A DBNull or empty value still runs the
		/// init and done calls but writes no data block.
		/// </summary>
		private void WriteBlobs()
		{
			for (int i = 0; i < FieldCount; i++)
			{
				object blobValue = currentDataRow.GetBlob(i);
				if (GetTurboDBType(i) == TurboDBType.Memo && blobValue != null)
				{
					TdbCheck(
						TurboDBEngine.TdbTableInitPutMemo(tableHdl, GetName(i)),
						"Initializing memo transfer"
						);
					if (blobValue != DBNull.Value && ((string)blobValue).Length > 0)
					{
						TdbCheck(
							TurboDBEngine.TdbTablePutMemoBlock(tableHdl, (string)currentDataRow.GetBlob(i), ((string)currentDataRow.GetBlob(i)).Length),
							"Transfering memo"
							);
					}
					TdbCheck(
						TurboDBEngine.TdbTableDonePutMemo(tableHdl),
						"Completing memo transfer"
						);
				}
				else if (GetTurboDBType(i) == TurboDBType.WideMemo && blobValue != null)
				{
					TdbCheck(
						TurboDBEngine.TdbTableInitPutBlob(tableHdl, GetName(i)),
						"Inializing wide memo transfer"
						);
					if (blobValue != DBNull.Value && ((string)blobValue).Length > 0)
					{
						// A wide memo holds UTF-16 text, so its byte length is twice the character
						// count. For example, 5 characters are 10 bytes.
						TdbCheck(
							TurboDBEngine.TdbTablePutBlobBlock(tableHdl, (string)currentDataRow.GetBlob(i), ((string)currentDataRow.GetBlob(i)).Length * 2),
							"Transfering wide memo"
							);
					}
					TdbCheck(
						TurboDBEngine.TdbTableDonePutBlob(tableHdl),
						"Completing wide memo transfer"
						);
				}
				else if (GetTurboDBType(i) == TurboDBType.Blob && blobValue != null)
				{
					TdbCheck(
						TurboDBEngine.TdbTableInitPutBlob(tableHdl, GetName(i)),
						"Initializing blob transfer"
						);
					if (blobValue != DBNull.Value && ((byte[])blobValue).Length > 0)
					{
						TdbCheck(
							// Write the type of data stored in the blob. 
							// 0 means no data at all.
							// 1 means ANSI text data.
							// 2 means UTF-16 text data.
							TurboDBEngine.TdbTablePutBlobBlock(tableHdl, "\0", 2),
							"Transfering blob"
							);
						// The type marker block must come before the data bytes.
						TdbCheck(
							TurboDBEngine.TdbTablePutBlobBlock(tableHdl, (byte[])currentDataRow.GetBlob(i), ((byte[])currentDataRow.GetBlob(i)).Length),
							"Transfering blob"
							);
					}
					TdbCheck(
						TurboDBEngine.TdbTableDonePutBlob(tableHdl),
						"Completing blob transfer"
						);
				}
			}
		}

		/// <summary>
		/// Every engine call result goes through here. Negative values are errors and raise
		/// TurboDBException with the session's message. The two codes checked first are turned into
		/// InvalidOperationException saying the connection is closed. Zero and positive values are
		/// returned unchanged, so callers can use them as counts, record numbers or flags.
		/// </summary>
		internal int TdbCheck(int tdbResult, string context)
		{
			if (tdbResult == -17
				|| tdbResult == -101)
			{
				throw new InvalidOperationException("The TurboDB connection has been closed");
			}
			else if (tdbResult < 0)
			{
				throw new TurboDBException(this.SessionHdl, context, (short) tdbResult);
			}
			return tdbResult;
		}

		/// <summary>
		/// The filter and sort fields start as empty strings, because the filter and sort code
		/// compares them against "" and String.Empty.
		/// </summary>
		private void Init(string dataSource)
		{
			allowAppend = true;
			allowEdit = true;
			allowDelete = true;
			reverseOrder = false;
			rowFilter = "";
			wordFilter = "";
			sort = "";
			command = new TurboDBCommand("", new TurboDBConnection(dataSource));
		}

		private void OnRecordSetChanged()
		{
			if (RecordSetChanged != null)
			{
				RecordSetChanged(this, new EventArgs());
			}
		}

		private void OnRecordMoving()
		{
			if (RecordMoving != null)
			{
				RecordMoving(this, new TurboDBRecordMoveEventArgs());
			}
		}

		private void OnRecordMoved()
		{
			if (RecordMoved != null)
			{
				RecordMoved(this, new TurboDBRecordMoveEventArgs());
			}
		}

		private void OnRecordChanging(TurboDBRecordAction action)
		{
			if (RecordChanging != null)
			{
				RecordChanging(this, new TurboDBRecordChangeEventArgs(action));
			}
		}

		private void OnRecordChanged(TurboDBRecordAction action)
		{
			if (RecordChanged != null)
			{
				RecordChanged(this, new TurboDBRecordChangeEventArgs(action));
			}
		}

		//struct used to store field information
		private struct BaseField
		{
			public string tableName;		//name of the base table
			public string columnName;		//name of the base column
			public bool unique;				//true if field is unique in the database
		}
	}
}
