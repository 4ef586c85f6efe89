/*
 * Wraps a TurboDB engine session as an ADO.NET connection component. Settings such as data source,
 * exclusive, read-only and flush mode sit in fields and only take effect when Open turns them into
 * open flags and creates a session handle. Close releases the session and resets the handle to 0.
 * That handle is the state the other members share: relation lookup, table listing and compression
 * all pass it to the engine, and the Type property briefly opens a closed connection to query it.
 * Engine password requests arrive through a callback registered in Open and are forwarded to the
 * PasswordNeeded event.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Text;

namespace FenviRia.TurboDB {
	/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/doc/*'/>

	[LicenseProvider(typeof(TurboDBLicenseProvider))]
	public sealed class TurboDBConnection : Component, ICloneable, IDbConnection {
		/// <summary>
		/// License obtained from LicenseManager in each constructor and released in Dispose.
		/// </summary>
		private License license = null;

		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/DatabaseType/doc/*'/>
		public enum DatabaseType {
			/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/DatabaseType/Directory/doc/*'/>
			Directory = 0,
			/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/DatabaseType/SingleFile/doc/*'/>
			SingleFile = 1
		}

		/// <summary>
		/// Delegate handed to the engine in Open; kept in this field so it stays referenced as long
		/// as the connection object does, not only for the duration of Open.
		/// </summary>
		private TurboDBEngine.TdbPasswordCallback passwordCallback = null;

		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/InfoMessage/doc/*'/>
		public event TurboDBInfoMessageEventHandler InfoMessage;
		private void RaiseTurboDBInfoMessage(short errorCode, string errorMessage, short
			reasonCode, string reasonMessage) {
			if (InfoMessage != null)
				InfoMessage(this, new TurboDBInfoMessageEventArgs(errorCode, errorMessage, reasonCode, reasonMessage));
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/StateChange/doc/*'/>
		public event StateChangeEventHandler StateChange;
		private void RaiseStateChange(ConnectionState originalState, ConnectionState currentState) {
			if (StateChange != null)
				StateChange(this, new StateChangeEventArgs(originalState, currentState));
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/PasswordNeeded/doc/*'/>
		public event TurboDBPasswordNeededEventHandler PasswordNeeded;
		/// <summary>
		/// Asks subscribers for a password for the named table and copies the answer out of the
		/// event arguments. With no subscriber, the outputs are whatever the newly built arguments
		/// hold.
		/// </summary>
		private void RaisePasswordNeeded(string tableName, out string password, out int
			key, out bool retry) {
			TurboDBPasswordNeededEventArgs e = new TurboDBPasswordNeededEventArgs
				(tableName);
			if (PasswordNeeded != null)
				PasswordNeeded(this, e);
			password = e.Password;
			key = e.Key;
			retry = e.Retry;
		}

		/// <summary>
		/// Engine session handle, where 0 means no session. Open treats any positive value as
		/// already open.
		/// </summary>
		private short sessHdl;
		private bool exclusive;
		private bool readOnly;
		private TurboDBFlushMode flushMode;
		private string dataSource;
		private int connectionTimeout;
		/// <summary>
		/// Starts as Closed, the enum's default value, and is changed only by Open and Close, each
		/// of which raises StateChange.
		/// </summary>
		private ConnectionState state;

		private Container components = null;

		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/TurboDBConnection/doc/*'/>

		public TurboDBConnection() {
			license = LicenseManager.Validate(typeof(TurboDBConnection), this);
			// Required for Windows.Forms Class Composition Designer support
			InitializeComponent();
			// Defaults shared by the constructors, except the copy constructor, which takes these
			// values from its source.
			connectionTimeout = 15;
			flushMode = TurboDBFlushMode.Secure;
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/TurboDBConnection1/doc/*'/>

		public TurboDBConnection(string dataSource) {
			license = LicenseManager.Validate(typeof(TurboDBConnection), this);
			// Required for Windows.Forms Class Composition Designer support
			InitializeComponent();

			this.dataSource = dataSource;
			connectionTimeout = 15;
			flushMode = TurboDBFlushMode.Secure;
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/TurboDBConnection2/doc/*'/>

		public TurboDBConnection(TurboDBConnection value) {
			license = LicenseManager.Validate(typeof(TurboDBConnection), this);
			// Required for Windows.Forms Class Composition Designer support
			InitializeComponent();

			// Copies settings only; the session handle, state and event subscribers are not
			// copied, so the new connection starts closed with no handlers.
			exclusive = value.exclusive;
			readOnly = value.readOnly;
			dataSource = value.dataSource;
			connectionTimeout = value.connectionTimeout;
			flushMode = value.flushMode;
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

		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/IClonableMember/doc/*'/>
		public object Clone() {
			// Goes through the copy constructor, so the clone is a closed connection with the same
			// settings.
			return new TurboDBConnection(this);
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/IDbConnectionMember/doc/*'/>
		public IDbTransaction BeginTransaction() {
			return new TurboDBTransaction(this);
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/IDbConnectionMember1/doc/*'/>
		public IDbTransaction BeginTransaction(IsolationLevel il) {
			return new TurboDBTransaction(this);
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/IDbConnectionMember2/doc/*'/>
		public void ChangeDatabase(string databaseName) {
			// Goes through the DataSource setter, so switching to a different name closes an open
			// session.
			DataSource = databaseName;
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/IDbConnectionMember3/doc/*'/>
		public void Close() {
			// Captured before teardown so StateChange fires only when the connection was not
			// already closed.
			ConnectionState oldState = state;
			// Relations are closed before the session itself; then the session object is deleted
			// and the handle cleared so Open can run again.
			TurboDBEngine.TdbSessCloseAllRelations(sessHdl);
			TurboDBEngine.TdbSessClose(sessHdl);
			TurboDBEngine.TdbSessDelete(sessHdl);
			sessHdl = 0;
			state = ConnectionState.Closed;
			if (oldState != ConnectionState.Closed)
				RaiseStateChange(oldState, state);
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/IDbConnectionMember4/doc/*'/>
		public IDbCommand CreateCommand() {
			return new TurboDBCommand("", this);
		}

		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/Dispose/doc/*'/>
		protected override void Dispose(bool disposing) {
			// The license is released first; then an open session is closed, which raises
			// StateChange, before the component base disposes.
			if (license != null) {
				license.Dispose();
				license = null;
			}
			if (state != ConnectionState.Closed)
				Close();
			base.Dispose(disposing);
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/IDbConnectionMember5/doc/*'/>
		public void Open() {
			// A positive handle means a session exists, so a second Open without a Close is
			// refused.
			if (sessHdl > 0) throw new InvalidOperationException(string.Format
				("Connection to \"{0}\" is already open", DataSource));
			sessHdl = TurboDBEngine.TdbCreateSession();
			if (sessHdl <= 0) throw new Exception(string.Format
				("Cannot create TurboDB connection to \"{0}\".", DataSource));
			// Flags are combined bit by bit: read-only is 1, exclusive is 2, secure flush is 4.
			// For example, read-only with Secure flush gives 1 | 4 = 5.
			ushort flags = 0;
			if (readOnly) flags |= 1;
			if (exclusive) flags |= 2;
			if (flushMode == TurboDBFlushMode.Secure) flags |= 4;
			// The data source is resolved to a full path, so a relative name is taken against the
			// process's current directory.
			short retval = TurboDBEngine.TdbSessOpen(sessHdl, Path.GetFullPath(DataSource), flags);
			if (retval != (short) TurboDBErrorCode.OK) {
				// The exception is built while the handle is still valid. Then the session is
				// deleted and the handle reset to 0, so a later Open is not rejected as already
				// open.
				TurboDBException openError = new TurboDBException(sessHdl, "Opening session", retval);
				TurboDBEngine.TdbSessDelete(sessHdl);
				sessHdl = 0;
				throw openError;
			}
			// Applies the engine's default network parameters to each new session.
			TurboDBEngine.NetParams netParams;
			TurboDBEngine.TdbGetDefaultNetParams(out netParams);
			TurboDBEngine.TdbSessSetNetParams(sessHdl, ref netParams);
			passwordCallback = new TurboDBEngine.TdbPasswordCallback
				(PasswordCallbackHandler);
			TurboDBEngine.TdbSessSetPasswordCallback(sessHdl, passwordCallback);
			// State changes and StateChange fires only after every engine call has succeeded.
			ConnectionState oldState = state;
			state = ConnectionState.Open;
			RaiseStateChange(oldState, state);
		}

		[Browsable(false)]
		public short Handle {
			get { return sessHdl; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/ConnectionString/doc/*'/>
		[Description("Informationen, die zum Verbinden mit der Datenquelle benutzt werden"),
		Category("Data")]
		public string ConnectionString {
			get {
				// Built from the fields on every read. For example, dataSource C:\db with the
				// defaults gives DataSource=C:\db;Exclusive=False;ReadOnly=False.
				return "DataSource=" + dataSource +
					";Exclusive=" + exclusive.ToString() +
					";ReadOnly=" + readOnly.ToString();
			}
			set {}
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/DataSource/doc/*'/>
		[Description("Name des Datenbank-Verzeichnisses oder der Datenbank-Datei"),
		Category("Data"),
		DefaultValue(""),
		Editor("FenviRia.TurboDB.Design.TurboDBDataSourceEditor, " +
		"FenviRia.TurboDB.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public string DataSource {
			get { return dataSource; }
			set {
				// Assigning the same value does nothing. A new value closes any open session, so
				// the next Open uses the new path.
				if (dataSource != value) {
					dataSource = value;
					if (sessHdl != 0) Close();
				}
			}
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/Type/doc/*'/>
		[Description("Information, ob die Datenbank in einem Verzeichnis oder in einer einzelnen Datei gespeichert ist"),
		Category("Data"),
		DefaultValue(DatabaseType.Directory)]
		public DatabaseType Type {
			get {
				// Directory is returned whenever the session cannot be opened, because any failure
				// of Open is swallowed.
				DatabaseType result = DatabaseType.Directory;
				ConnectionState oldState = state;
				if (state != ConnectionState.Open) {
					try {
						Open();
					} catch {}
				}
				if (state == ConnectionState.Open)
					result = (TurboDBEngine.TdbSessIsSingleFile(sessHdl) > 0 ?
						DatabaseType.SingleFile : DatabaseType.Directory);
				// A session opened only for this query is closed again, so a closed connection
				// stays closed; subscribers still see StateChange for both the open and the close.
				if (oldState == ConnectionState.Closed && state != ConnectionState.Closed)
					Close();
				return result;
			}
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/Exclusive/doc/*'/>
		[Description("Eine exclusiv geöffnete Datenbank kann von keiner anderen " +
		"Verbindung benutzt werden."), Category("Data"),
		DefaultValue(false)]
		public bool Exclusive {
			get { return exclusive; }
			set { exclusive = value; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/ReadOnly/doc/*'/>
		[Description("Über eine Read-Only-Verbindung können keine schreibenden " +
		"Anweisungen ausgeführt werden."), Category("Data"),
		DefaultValue(false)]
		public bool ReadOnly {
			get { return readOnly; }
			set { readOnly = value; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/FlushMode/doc/*'/>
		[Description("Bei FlushMode == Secure wird jede Änderung sofort physikalisch " +
		"auf die Platte geschrieben."), Category("Data"),
		DefaultValue(TurboDBFlushMode.Secure)]
		public TurboDBFlushMode FlushMode {
			get { return flushMode; }
			set { flushMode = value; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/ConnectionTimeout/doc/*'/>

		[Description("Dauer, nach der die Verbindung abgebrochen wird, wenn keine " +
		"Antwort kommt."), DefaultValue(15)]
		public int ConnectionTimeout {
			get { return connectionTimeout; }
			set { connectionTimeout = value; }
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/Database/doc/*'/>
		[Description("Information über den Namen der Datenbank")]
		public string Database {
			get {
				// Returns the last path segment through FileInfo, so C:\data\shop gives shop; a
				// null data source gives an empty string.
				if (dataSource == null)
					return "";
				FileInfo fi = new FileInfo(dataSource);
				return fi.Name;
			}
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/IDbConnectionMember12/doc/*'/>
		[Browsable(false)]
		public ConnectionState State {
			get { return state; }
		}

		private void CheckOpen() {
			// Throws with reason code 0 whenever the state is anything other than Open.
			if (State != ConnectionState.Open)
				throw new TurboDBException(sessHdl, "Connection is not open", 0);
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/CreateDatabase/doc/*'/>
		public void CreateDatabase() {
			// Works from dataSource alone and needs no open session.
			short retval = TurboDBEngine.TdbCreateDatabaseFile(dataSource, 4096);
			if (retval != (short) TurboDBErrorCode.OK)
				throw new Exception("Cannot create database");
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/CompressDatabase/doc/*'/>
		public void CompressDatabase() {
			CheckOpen();
			// Any nonzero engine result is reported as a TurboDBException carrying that code.
			int retval = TurboDBEngine.TdbSessCompressDatabase(sessHdl);
			if (retval != 0)
				throw new TurboDBException(sessHdl, "Compressing database", (short) retval);
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/GetRltnHdl/doc/*'/>
		public short GetRltnHdl(string rltnName) {
			// Reading Type opens and then closes the session if the connection is closed. For
			// directory databases a relative relation name is joined to the data source, so orders
			// with C:\db becomes C:\db\orders; rooted names and names in single-file databases
			// pass unchanged.
			if (Type == DatabaseType.Directory && !Path.IsPathRooted(rltnName))
				rltnName = Path.Combine(dataSource, rltnName);
			
			// A relation already open in this session is reused; it is opened only when the lookup
			// finds none.
			short rltnHdl = TurboDBEngine.TdbSessFindRltnHdl(sessHdl, rltnName);
			if (rltnHdl <= 0)
				rltnHdl = TurboDBEngine.TdbSessOpenRelation(sessHdl, rltnName,
					"", 0, 65279);
			// A nonpositive handle from either call is an error code and is passed into the
			// exception.
			if (rltnHdl <= 0)
				throw new TurboDBException(sessHdl, string.Format
					("Opening relation \"{0}\"", rltnName), rltnHdl);
			return rltnHdl;
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/GetTableNames/doc/*'/>
		public string[] GetTableNames() {
			// First asks with a 1024-character buffer. A return of 1023 or more is taken as the
			// needed length, so the buffer grows to that plus one and the call repeats. For
			// example, a return of 1500 retries with a 1501-character buffer and a limit of 1500.
			int bufferSize = 1024;
			StringBuilder buffer = new StringBuilder(bufferSize);
			int retval = TurboDBEngine.TdbSessGetTableNames(sessHdl, buffer, bufferSize - 1);
			if (retval >= bufferSize - 1) {
				bufferSize = retval + 1;
				buffer.Length = bufferSize;
				retval = TurboDBEngine.TdbSessGetTableNames(sessHdl, buffer, bufferSize -
					1);
			}
			// 0 means no tables; negative values are engine errors and are thrown below.
			if (retval == 0) return new string[0];
			if (retval > 0) {
				string tablenames = buffer.ToString();
				// Entries are separated by ';', and each loses its first and last character, so an
				// entry of length n keeps characters 1 through n-2.
				string[] result = tablenames.Split(';');
				for (int i = result.GetLowerBound(0); i <= result.GetUpperBound(0); i++)
					result[i] = result[i].Substring(1, result[i].Length - 2);
				return result;
			}
			throw new TurboDBException(sessHdl, "Retrieving table names", (short) retval);
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBConnection/StealPasswordEvent/doc/*'/>

		public void StealPasswordEvent(TurboDBConnection sourceConnection) {
			// Subscribes this connection to the handlers attached to the source at this moment;
			// handlers added to the source later are not picked up.
			PasswordNeeded += sourceConnection.PasswordNeeded;
		}

		private short PasswordCallbackHandler(short sessHdl, string tableName,
			out TurboDBEngine.TdbOutPassword password, out int key) {
			bool retry = false;
			// Upper-cases the password text from subscribers before it reaches the engine. Returns
			// 0 when a subscriber asked to retry and 1 otherwise.
			RaisePasswordNeeded(tableName, out password.Password, out key, out retry);
			password.Password = password.Password.ToUpper();
			return (short) (retry ? 0 : 1);
		}
	}
}
