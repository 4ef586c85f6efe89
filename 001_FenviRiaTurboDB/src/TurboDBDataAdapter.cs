/*
 * Adapts TurboDB commands to the ADO.NET DbDataAdapter so DataSets can be filled and updated. The
 * four commands live in typed fields, reachable both through typed properties and through the
 * IDbDataAdapter interface, whose setters cast to TurboDBCommand. Fill either defers to the base
 * adapter or, when SplitComplexResultSet is set, builds one DataTable per base table from the
 * select command's schema. Row update events are created as TurboDB-specific argument types that
 * point back to this adapter, and are raised through the adapter's own RowUpdating and RowUpdated
 * events.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace FenviRia.TurboDB {
	/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/doc/*'/>

	[LicenseProvider(typeof(TurboDBLicenseProvider))]
	[Designer("FenviRia.TurboDB.Design.TurboDBDataAdapterDesigner, FenviRia.TurboDB.Design")]
	public class TurboDBDataAdapter : DbDataAdapter, IDbDataAdapter {

		/// <summary>
		/// Commands for the update pass plus the select used by Fill; each is shared by its typed
		/// property and its explicit interface property.
		/// </summary>
		private TurboDBCommand deleteCommand;
		private TurboDBCommand insertCommand;
		private TurboDBCommand selectCommand;
		private TurboDBCommand updateCommand;
		/// <summary>
		/// When true, Fill builds tables from the result schema split by base table instead of
		/// calling the base adapter.
		/// </summary>
		private bool splitComplexResultSet;

		private Container components = null;

		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/TurboDBDataAdapter/doc/*'/>

		public TurboDBDataAdapter() {}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/TurboDBDataAdapter1/doc/*'/>

		public TurboDBDataAdapter(TurboDBCommand selectCommand) {
			this.selectCommand = selectCommand;
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/TurboDBDataAdapter2/doc/*'/>

		public TurboDBDataAdapter(string selectCommandText, TurboDBConnection
			selectConnection) {
			selectCommand = new TurboDBCommand(selectCommandText, selectConnection);
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/TurboDBDataAdapter3/doc/*'/>

		public TurboDBDataAdapter(string selectCommandText, string dataSourceName) {
			// The command gets its own new connection built from the data source name; nothing
			// here opens that connection.
			selectCommand = new TurboDBCommand(selectCommandText,
				new TurboDBConnection(dataSourceName));
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			components = new Container();
		}
		#endregion

		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember/doc/*'/>

		protected override DataTableMappingCollection CreateTableMappings() {
			DataTableMappingCollection retval = base.CreateTableMappings();
			return retval;
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember1/doc/*'/>

		protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand
			command, StatementType statementType,
			System.Data.Common.DataTableMapping tableMapping) {
			// The back-reference lets code that holds the arguments reach the adapter that
			// produced them.
			TurboDBRowUpdatedEventArgs e = new TurboDBRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
			e.turboDBDataAdapter = this;
			return e;
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember2/doc/*'/>
		protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand
			command, StatementType statementType,
			System.Data.Common.DataTableMapping tableMapping) {
			TurboDBRowUpdatingEventArgs e = new TurboDBRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
			e.turboDBDataAdapter = this;
			return e;
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember3/doc/*'/>

		protected override void OnRowUpdated(RowUpdatedEventArgs value) {
			// Forwards to subscribers of this adapter's own RowUpdated event; nothing happens if
			// none are attached.
			if (RowUpdated != null)
				RowUpdated(this, value);
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember4/doc/*'/>

		protected override void OnRowUpdating(RowUpdatingEventArgs value) {
			// Same forwarding as OnRowUpdated, for the RowUpdating event raised before each row's
			// command runs.
			if (RowUpdating != null)
				RowUpdating(this, value);
		}

		private int FillComplexResultSet(DataSet dataSet) {
			// CloseConnection ties the connection to the reader, so closing the reader in finally
			// also closes the connection, even if building the tables throws.
			TurboDBDataReader reader = SelectCommand.ExecuteReader
				(CommandBehavior.CloseConnection);
			try {
				DataTable schemaTable = reader.GetSchemaTable();
				// Each schema row describes one result column. Its BaseTableName picks or creates
				// the DataTable, and the column is added with its name and type. For example,
				// columns A.x, B.y and A.z produce table A with x and z and table B with y. A
				// column name repeated within one base table makes Columns.Add throw.
				foreach (DataRow column in schemaTable.Rows) {
					string tableName = column["BaseTableName"].ToString();
					if (dataSet.Tables[tableName] == null)
						dataSet.Tables.Add(tableName);
					dataSet.Tables[tableName].Columns.Add((string) column["ColumnName"],
						(Type) column["DataType"]);
				}
			} finally {
				reader.Close();
			}
			// Only the schema is built; no rows are loaded, and the returned count is 0.
			return 0;
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember5/doc/*'/>

		public override int Fill(DataSet dataSet) {
			// Chooses the path on every call, so toggling SplitComplexResultSet between fills
			// changes how the next fill behaves.
			if (splitComplexResultSet) return FillComplexResultSet(dataSet);
			return base.Fill(dataSet);
		}

		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember6/doc/*'/>
		IDbCommand IDbDataAdapter.DeleteCommand {
			get { return deleteCommand; }
			// The cast means a command of any other IDbCommand type throws InvalidCastException,
			// while null is accepted. The same holds for the other three interface setters.
			set { deleteCommand = (TurboDBCommand) value; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember7/doc/*'/>

		IDbCommand IDbDataAdapter.InsertCommand {
			get { return insertCommand; }
			set { insertCommand = (TurboDBCommand) value; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember8/doc/*'/>

		IDbCommand IDbDataAdapter.SelectCommand {
			get { return selectCommand; }
			set { selectCommand = (TurboDBCommand) value; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember9/doc/*'/>

		IDbCommand IDbDataAdapter.UpdateCommand {
			get { return updateCommand; }
			set { updateCommand = (TurboDBCommand) value; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember10/doc/*'/>

		[Editor("FenviRia.TurboDB.Design.TurboDBTableMappingsEditor, " +
		"FenviRia.TurboDB.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public DataTableMappingCollection TableMappings {
			// Returns the base collection; it is redeclared here only to attach the designer
			// editor attribute.
			get { return base.TableMappings; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember11/doc/*'/>

		[DefaultValue(false)]
		public bool SplitComplexResultSet {
			get { return splitComplexResultSet; }
			set { splitComplexResultSet = value; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember12/doc/*'/>

		[DefaultValue(null),
		Category("Update"),
		DataSysDescription("DbDataAdapter_DeleteCommand")]
		public TurboDBCommand DeleteCommand {
			get { return deleteCommand; }
			set { deleteCommand = value; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember13/doc/*'/>

		[DefaultValue(null),
		Category("Update"),
		DataSysDescription("DbDataAdapter_UpdateCommand")]
		public TurboDBCommand UpdateCommand {
			get { return updateCommand; }
			set { updateCommand = value; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember14/doc/*'/>

		[DefaultValue(null),
		Category("Update"),
		DataSysDescription("DbDataAdapter_InsertCommand")]
		public TurboDBCommand InsertCommand {
			get { return insertCommand; }
			set { insertCommand = value; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember15/doc/*'/>

		[DefaultValue(null),
		DataSysDescription("DbDataAdapter_SelectCommand")]
		public TurboDBCommand SelectCommand {
			// Reads and writes the same field as the explicit IDbDataAdapter.SelectCommand, so a
			// command set either way is the one Fill uses.
			get { return selectCommand; }
			set { selectCommand = value; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBDataAdapter/IDbDataAdapterMember16/doc/*'/>

		public event TurboDBRowUpdatingEventHandler RowUpdating;
		/// <summary>
		/// Raised by OnRowUpdating and OnRowUpdated with the arguments built by the two CreateRow
		/// factory overrides.
		/// </summary>
		public event TurboDBRowUpdatedEventHandler RowUpdated;
	}
}
