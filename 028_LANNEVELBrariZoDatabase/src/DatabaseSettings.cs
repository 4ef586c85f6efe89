/*
 * Holds the database module's settings and brings the database schema to the shape the rest of the
 * module reads. DatabaseSettings wraps a single nested Settings object, forwards its connection
 * and maintenance properties to it, and guards Save and Load with an optional reader–writer lock.
 * Settings.Load reopens the message regions and tries to create every table through chains of
 * CREATE statements in several SQL dialects. If every table is created, it checks them with probe
 * queries; if any CREATE fails, as it does for an existing table, it reads the stored version and
 * runs the numbered upgrade steps in order. It can then restart the server and newsgroup caches
 * and schedule periodic compaction.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Data;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using LANNEVEL.Common;
using LANNEVEL.Common.Net;
using LANNEVEL.Common.Threading;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Database.LAFS;
using LANNEVEL.BrariZo.Database.Properties;

namespace LANNEVEL.BrariZo.Database
{
	/// <summary>
	/// Module-level settings: every value lives in one global Settings instance, and the per-server
	/// indexer and DefinesServer report that nothing is configured per server.
	/// </summary>
	public class DatabaseSettings : ModuleSettings
	{
		/// <summary>
		/// Global settings object that also owns live database state. The open regions, the
		/// parameter-SQL cache and the registered maintenance task are all set up in Load and torn
		/// down in Save.
		/// </summary>
		public class Settings : ModuleSetting
		{
			private string _strConnectionType;
			private string _strConnectionString;
			private string _strNamedParameterPrefix;
			/// <summary>
			/// Maps SQL text with ? placeholders to its named-parameter form. Load replaces it with
			/// a fresh synchronized table each time, so concurrent callers of GetNamedParameterSql
			/// can add entries.
			/// </summary>
			private Hashtable _oSqlToNamedParameterSql;
			private RegionCollection _oRegions;
			/// <summary>
			/// Handle returned by Scheduler.RegisterTask, kept so Save can unregister the task;
			/// null when no task is registered.
			/// </summary>
			private object _oMaintenanceThread;
			/// <summary>
			/// Hours between automatic maintenance runs; Load schedules nothing when this is zero
			/// or negative.
			/// </summary>
			private int _iMaintenanceInterval;
			private int _iCommandTimeout;

			/// <summary>
			/// The defaults point at a database file in the install folder, with ':' as the
			/// parameter prefix, a 24-hour maintenance interval and a command timeout of 30. With
			/// useDefaults, one region is added that matches every newsgroup ('*'), has size 10240
			/// and its path under a Messages folder in the install path.
			/// </summary>
			internal Settings (bool useDefaults)
			{
				string oAppPath = Modules.InstallPath;
				// Assigned to the field directly, bypassing the ConnectionType setter, so the
				// matching ':' prefix is set by hand two lines below.
				_strConnectionType = typeof (FenviRia.TurboDB.TurboDBConnection).FullName;
				_strConnectionString = Path.Combine (oAppPath, "brarizo.tdbd");
				_strNamedParameterPrefix = ":";
				_oRegions = new RegionCollection();
				_iMaintenanceInterval = 24;
				_iCommandTimeout = 30;

				if (useDefaults)
				{
					Region region = new Region();
					region.Newsgroups = "*";
					region.Size = 10240;
					region.Path = Path.Combine
						(Modules.InstallPath, "Messages");
					this._oRegions.Add (region);
				}
			}
			
			/// <summary>
			/// Creates settings with no regions; only the internal constructor, called with
			/// useDefaults true, adds the default region.
			/// </summary>
			public Settings()
				: this (false)
			{
			}
			
			/// <summary>
			/// Caches are reset only when the service is not shutting down and storage exists,
			/// because resetting restarts the caches and the running servers.
			/// </summary>
			public override void Load()
			{
				this.Load
					(!CoreService.Current.ShuttingDown &&
					CoreService.Current.Storage != null);
			}
			
			/// <summary>
			/// Saves nothing itself. It closes the regions and unregisters the maintenance task,
			/// undoing what Load set up. Clearing the handle keeps a second Save from unregistering
			/// the same task again.
			/// </summary>
			public override void Save()
			{
				this._oRegions.Close();
				
				if (_oMaintenanceThread != null)
				{
					Scheduler.UnregisterTask (_oMaintenanceThread);
					_oMaintenanceThread = null;
				}
			}

			public void Load (bool resetCaches)
			{
				// Closing first lets Load run repeatedly on the same collection; the regions stay
				// closed if the service is shutting down.
				this._oRegions.Close();
				if (!CoreService.Current.ShuttingDown)
					this._oRegions.Open();
				
				// A new cache is made on every load, so SQL rewritten under an earlier prefix is
				// not reused after a reload.
				_oSqlToNamedParameterSql =
					Hashtable.Synchronized (new Hashtable());
				
				if (!CoreService.Current.ShuttingDown)
				{
					// CreateTables returns true only when every table was created, meaning a new
					// database, which VerifyTables then probes. Any failed CREATE, as happens when
					// a table already exists, sends control to UpgradeDatabase instead.
					if (this.CreateTables())
					{
						this.VerifyTables();
					}
					else
					{
						this.UpgradeDatabase();
					}
				}

				if (resetCaches)
				{
					// IDs of servers running before the reset are collected first, because Startup
					// rebuilds the caches. Afterwards each ID is looked up in the new cache and
					// that server started; an ID the new cache lacks is skipped.
					ArrayList oRunningServers = new ArrayList();
					
					if (CoreService.Current.VirtualServerCache != null)
					{
						foreach (VirtualServer oServer in
							CoreService.Current.VirtualServerCache)
						{
							if (oServer.Running)
								oRunningServers.Add (oServer.ID);
						}
					}
					
					// These Startup calls undo the Shutdown calls made in PreUpdate.
					VirtualServerCache.Startup();
					NewsgroupCache.Startup();
					
					VirtualServer oCachedServer;
					foreach (int iServerID in oRunningServers)
					{
						oCachedServer =
							CoreService.Current.VirtualServerCache[iServerID];
						if (oCachedServer != null)
							oCachedServer.Start();
					}
				}
				
				// The callback goes on a constant period of MaintenanceInterval hours; with the
				// default of 24, AutomaticMaintenance runs once a day.
				if (!CoreService.Current.ShuttingDown &&
					this.MaintenanceInterval > 0)
				{
					_oMaintenanceThread = Scheduler.RegisterTask
						(new WaitCallback (this.AutomaticMaintenance), null,
						new ConstantPeriodSchedule (TimeSpan.FromHours
						(this.MaintenanceInterval), false));
				}
			}
			
			public string ConnectionString
			{
				get {return _strConnectionString;}
				set
				{
					_strConnectionString = value;
				}
			}
			
			/// <summary>
			/// Text placed before each generated parameter name by GetNamedParameterSql; an empty
			/// prefix makes RequiresNamedParameters false.
			/// </summary>
			public string NamedParameterPrefix
			{
				get {return _strNamedParameterPrefix;}
				set {_strNamedParameterPrefix = value;}
			}
			
			public string ConnectionType
			{
				get {return _strConnectionType;}
				// Setting the type also sets the prefix for three known types: '@' for the
				// SqlClient connection, '?' for any name starting with the MySql connection type
				// (so assembly-qualified names match too), and ':' for the default type. Any other
				// type leaves the prefix unchanged, so set NamedParameterPrefix after
				// ConnectionType to override it.
				set
				{
					_strConnectionType = value;
					
					if (value == "System.Data.SqlClient.SqlConnection")
						this.NamedParameterPrefix = "@";
					else if (value.StartsWith ("MySql.Data.MySqlClient.MySqlConnection"))
						this.NamedParameterPrefix = "?";
					else if (value == "FenviRia.TurboDB.TurboDBConnection")
						this.NamedParameterPrefix = ":";
				}
			}
			
			public int MaintenanceInterval
			{
				get {return _iMaintenanceInterval;}
				set {_iMaintenanceInterval = value;}
			}					
			
			public RegionCollection Regions
			{
				get {return _oRegions;}
				set {_oRegions = value;}
			}
			
			public int CommandTimeout
			{
				get {return _iCommandTimeout;}
				set {_iCommandTimeout = value;}
			}					

			internal string GetNamedParameterSql (string sql)
			{
				string strNamedParams =
					(string) _oSqlToNamedParameterSql [sql];
				
				// Null means the text is not cached yet; two threads may both build it, and they
				// store the same result.
				if (strNamedParams == null)
				{
					strNamedParams = sql;
					
					int iParamNum = 1;
					int iIndex = strNamedParams.IndexOf ("?");
					string strPrefix = this.NamedParameterPrefix;
					string strParamName;
					while (iIndex > -1)
					{
						strParamName = string.Format ("{0}param{1}",
							strPrefix, iParamNum);
						strNamedParams =
							strNamedParams.Substring (0, iIndex) +
							strParamName +
							strNamedParams.Substring (iIndex + 1);
						iParamNum++;

						// The search resumes after the inserted name rather than at iIndex + 1, so
						// a prefix containing '?' is not matched again. With prefix '?', inserting
						// '?param1' at index 20 resumes the search at 27.
						iIndex = strNamedParams.IndexOf
							("?", iIndex + strParamName.Length);
					}

					_oSqlToNamedParameterSql [sql] = strNamedParams;
				}

				return strNamedParams;
			}
			
			/// <summary>
			/// Checks whether the database is already set up, and if not,
			/// creates the tables.
			/// </summary>
			/// <returns>True if tables were created, false otherwise.</returns>
			private bool CreateTables()
			{
				// Stays true only if every CREATE TABLE chain below succeeds.
				bool bCreated = true;
				
				// All creation runs in one exclusive transaction, committed at the end.
				using (BrariZoTransaction oTransaction =
					new BrariZoTransaction (TransactionOptions.Exclusive))
				{
					bool bNewDatabase = false;
					
					// Each table is tried in several SQL dialect spellings. The || operator stops
					// at the first that succeeds, and the helper turns failures into false.
					// Success on DatabaseInfo marks the database as new and gates the version row
					// inserted below.
					if (this.ExecuteNonQuery
						("CREATE TABLE DatabaseInfo (CurrentVersion int NOT NULL, LastCounter int NOT NULL)", oTransaction) ||
						this.ExecuteNonQuery
						("CREATE TABLE DatabaseInfo (CurrentVersion integer NOT NULL, LastCounter integer NOT NULL)", oTransaction) ||
						this.ExecuteNonQuery
						("CREATE TABLE DatabaseInfo (CurrentVersion int32 NOT NULL, LastCounter int32 NOT NULL)", oTransaction))
					{
						bNewDatabase = true;
					}
					else
					{
						bCreated = false;
					}

					// The Servers variants differ in their string and integer type names and in
					// whether a primary key is declared. The index statements that follow run
					// whichever variant won, and their failures are ignored.
					if (this.ExecuteNonQuery(
						@"CREATE TABLE Servers (ID int NOT NULL, Name varchar(255) NOT NULL, VirtualPath varchar(255), Newsgroups varchar(255), TimeZoneName varchar(255), PRIMARY KEY (ID))",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE Servers (ID int NOT NULL, Name char(255) NOT NULL, VirtualPath char(255), Newsgroups char(255), TimeZoneName char(255), PRIMARY KEY (ID))",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE Servers (ID integer NOT NULL, Name char(255) NOT NULL, VirtualPath char(255), Newsgroups char(255), TimeZoneName char(255))",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE Servers (ID int32 NOT NULL, Name character(255) NOT NULL, VirtualPath character(255), Newsgroups character(255), TimeZoneName character(255), CONSTRAINT PK_Servers PRIMARY KEY (ID))",
						oTransaction))
					{
						// A unique index named like the key gives uniqueness on the variant that
						// declares no primary key; where it duplicates an existing key, the helper
						// swallows the failure.
						this.ExecuteNonQuery("CREATE UNIQUE INDEX PK_Servers ON Servers (ID)", oTransaction);
						this.ExecuteNonQuery("CREATE UNIQUE INDEX ServerNames ON Servers (Name)", oTransaction);
					}
					else
						bCreated = false;

					// The later Groups variants drop the DEFAULT clauses and switch to timestamp,
					// longvarchar or memo types for engines that reject the earlier forms.
					if (this.ExecuteNonQuery(
						@"CREATE TABLE Groups (ID int NOT NULL, Name varchar(255) NOT NULL, CreatedDate datetime NOT NULL, Description text, FirstMessageID int NOT NULL DEFAULT 1, LastMessageID int NOT NULL DEFAULT 0, PostingStatus char(1) NOT NULL DEFAULT 'y', MessageCount int NOT NULL DEFAULT 0, LastMessageDate datetime NOT NULL, FriendlyName varchar(255), ThreadCount int NOT NULL DEFAULT 0, GroupType int NOT NULL DEFAULT 0, PRIMARY KEY (ID))",
						oTransaction) ||
						this.ExecuteNonQuery(
						@"CREATE TABLE Groups (ID int NOT NULL, Name char(255) NOT NULL, CreatedDate datetime NOT NULL, Description text, FirstMessageID int NOT NULL DEFAULT 1, LastMessageID int NOT NULL DEFAULT 0, PostingStatus char(1) NOT NULL DEFAULT 'y', MessageCount int NOT NULL DEFAULT 0, LastMessageDate datetime NOT NULL, FriendlyName char(255), ThreadCount int NOT NULL DEFAULT 0, GroupType int NOT NULL DEFAULT 0, PRIMARY KEY (ID))",
						oTransaction) ||
						this.ExecuteNonQuery(
						@"CREATE TABLE Groups (ID int NOT NULL, Name char(255) NOT NULL, CreatedDate datetime NOT NULL, Description text, FirstMessageID int NOT NULL, LastMessageID int NOT NULL, PostingStatus char(1) NOT NULL, MessageCount int NOT NULL, LastMessageDate datetime NOT NULL, FriendlyName char(255), ThreadCount int NOT NULL, GroupType int NOT NULL, PRIMARY KEY (ID))",
						oTransaction) ||
						this.ExecuteNonQuery(
						@"CREATE TABLE Groups (ID integer NOT NULL, Name char(255) NOT NULL, CreatedDate timestamp NOT NULL, Description longvarchar, FirstMessageID integer NOT NULL, LastMessageID integer NOT NULL, PostingStatus char(1) NOT NULL, MessageCount integer NOT NULL, LastMessageDate timestamp NOT NULL, FriendlyName char(255), ThreadCount integer NOT NULL, GroupType integer NOT NULL)",
						oTransaction) ||
						this.ExecuteNonQuery(
						@"CREATE TABLE Groups (ID int32 NOT NULL, Name character(255) NOT NULL, CreatedDate datetime NOT NULL, Description memo, FirstMessageID int32 NOT NULL, LastMessageID int32 NOT NULL, PostingStatus character(1) NOT NULL, MessageCount int32 NOT NULL, LastMessageDate datetime NOT NULL, FriendlyName character(255), ThreadCount int32 NOT NULL, GroupType int32 NOT NULL, CONSTRAINT PK_Groups PRIMARY KEY (ID))",
						oTransaction))
					{
						this.ExecuteNonQuery("CREATE UNIQUE INDEX PK_Groups ON Groups (ID)", oTransaction);
						this.ExecuteNonQuery("CREATE UNIQUE INDEX GroupNames ON Groups (Name)", oTransaction);
						this.ExecuteNonQuery("CREATE INDEX GroupDate ON Groups (CreatedDate)", oTransaction);
					}
					else
						bCreated = false;

					if (this.ExecuteNonQuery(
						"CREATE TABLE ServerGroups (ServerID int NOT NULL, GroupID int NOT NULL, PRIMARY KEY (ServerID, GroupID))",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE ServerGroups (ServerID integer NOT NULL, GroupID integer NOT NULL)",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE ServerGroups (ServerID int32 NOT NULL, GroupID int32 NOT NULL, CONSTRAINT PK_ServerGroups PRIMARY KEY (ServerID, GroupID))",
						oTransaction))
					{
						this.ExecuteNonQuery("CREATE UNIQUE INDEX PK_ServerGroups ON ServerGroups (ServerID, GroupID)", oTransaction);
						this.ExecuteNonQuery("CREATE INDEX ServerGroupServer ON ServerGroups (ServerID)", oTransaction);
						// Foreign keys are added afterwards through ALTER TABLE, so an engine that
						// rejects the syntax keeps the table without them.
						this.ExecuteNonQuery("ALTER TABLE ServerGroups ADD FOREIGN KEY (ServerID) REFERENCES Servers(ID)", oTransaction);
						this.ExecuteNonQuery("CREATE INDEX ServerGroupGroup ON ServerGroups (GroupID)", oTransaction);
						this.ExecuteNonQuery("ALTER TABLE ServerGroups ADD FOREIGN KEY (GroupID) REFERENCES Groups(ID)", oTransaction);
					}
					else
						bCreated = false;

					if (this.ExecuteNonQuery(
						"CREATE TABLE Messages (MessageID varchar(255) NOT NULL, Subject text NOT NULL, PostedDate datetime NOT NULL, TimeZoneBias int NOT NULL, FromName text NOT NULL, Body text NOT NULL, ReferencedMessages text, BodyLines int NOT NULL, BodyBytes int NOT NULL, PRIMARY KEY (MessageID))",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE Messages (MessageID char(255) NOT NULL, Subject text NOT NULL, PostedDate datetime NOT NULL, TimeZoneBias int NOT NULL, FromName text NOT NULL, Body text NOT NULL, ReferencedMessages text, BodyLines int NOT NULL, BodyBytes int NOT NULL, PRIMARY KEY (MessageID))",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE Messages (MessageID char(255) NOT NULL, Subject longvarchar NOT NULL, PostedDate timestamp NOT NULL, TimeZoneBias integer NOT NULL, FromName longvarchar NOT NULL, Body longvarchar NOT NULL, ReferencedMessages longvarchar, BodyLines integer NOT NULL, BodyBytes integer NOT NULL)",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE Messages (MessageID character(255) NOT NULL, Subject memo NOT NULL, PostedDate datetime NOT NULL, TimeZoneBias int32 NOT NULL, FromName memo NOT NULL, Body memo NOT NULL, ReferencedMessages memo, BodyLines int32 NOT NULL, BodyBytes int32 NOT NULL, CONSTRAINT PK_Messages PRIMARY KEY (MessageID))",
						oTransaction))
					{
						this.ExecuteNonQuery("CREATE UNIQUE INDEX PK_Messages ON Messages (MessageID)", oTransaction);
						this.ExecuteNonQuery("CREATE INDEX MessagesPostedDate ON Messages (PostedDate)", oTransaction);
						
						// Body is widened to a long text type after creation; see
						// MakeLongTextField.
						this.MakeLongTextField ("Messages", "Body", oTransaction);
					}
					else
						bCreated = false;

					if (this.ExecuteNonQuery(
						"CREATE TABLE GroupMessages (GroupID int NOT NULL, MessageID varchar(255) NOT NULL, ID int NOT NULL, ParentID int, PRIMARY KEY (MessageID, GroupID))",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE GroupMessages (GroupID int NOT NULL, MessageID char(255) NOT NULL, ID int NOT NULL, ParentID int, PRIMARY KEY (MessageID, GroupID))",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE GroupMessages (GroupID integer NOT NULL, MessageID char(255) NOT NULL, ID integer NOT NULL, ParentID integer)",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE GroupMessages (GroupID int32 NOT NULL, MessageID character(255) NOT NULL, ID int32 NOT NULL, ParentID int32, CONSTRAINT PK_GroupMessages PRIMARY KEY (MessageID, GroupID))",
						oTransaction))
					{
						this.ExecuteNonQuery("CREATE UNIQUE INDEX PK_GroupMessages ON GroupMessages (MessageID, GroupID)", oTransaction);
						this.ExecuteNonQuery("CREATE INDEX GroupMessagesGroup ON GroupMessages (GroupID)", oTransaction);
						this.ExecuteNonQuery("ALTER TABLE GroupMessages ADD FOREIGN KEY (GroupID) REFERENCES Groups(ID)", oTransaction);
						this.ExecuteNonQuery("CREATE INDEX GroupMessagesMessage ON GroupMessages (MessageID)", oTransaction);
						this.ExecuteNonQuery("ALTER TABLE GroupMessages ADD FOREIGN KEY (MessageID) REFERENCES Messages(MessageID)", oTransaction);
						// A unique (GroupID, ID) index keeps article numbers distinct within a
						// group, so UPDATEs keyed on GroupID and ID, as in the ParentID upgrade,
						// touch one row.
						this.ExecuteNonQuery("CREATE UNIQUE INDEX GroupMessageIDs ON GroupMessages (GroupID, ID)", oTransaction);
						this.ExecuteNonQuery("CREATE INDEX GroupMessageDetails ON GroupMessages (GroupID, ID, MessageID)", oTransaction);
					}
					else
					{
						bCreated = false;
					}

					if (this.ExecuteNonQuery(
						"CREATE TABLE GroupThreads (GroupID int NOT NULL, StartMessageID int NOT NULL, ReplyCount int NOT NULL, LastReplyID int NOT NULL, PRIMARY KEY (GroupID, StartMessageID))",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE GroupThreads (GroupID integer NOT NULL, StartMessageID int NOT NULL, ReplyCount integer NOT NULL, LastReplyID integer NOT NULL)",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE GroupThreads (GroupID int32 NOT NULL, StartMessageID int32 NOT NULL, ReplyCount int32 NOT NULL, LastReplyID int32 NOT NULL, CONSTRAINT PK_GroupMessages PRIMARY KEY (GroupID, StartMessageID))",
						oTransaction))
					{
						this.ExecuteNonQuery("CREATE UNIQUE INDEX PK_GroupThreads ON GroupThreads (GroupID, StartMessageID)", oTransaction);
						this.ExecuteNonQuery("CREATE INDEX GroupThreadsGroup ON GroupThreads (GroupID)", oTransaction);
						this.ExecuteNonQuery("ALTER TABLE GroupThreads ADD FOREIGN KEY (GroupID) REFERENCES Groups(ID)", oTransaction);
						this.ExecuteNonQuery("CREATE INDEX GroupMessagesReply ON GroupThreads (GroupID, LastReplyID)", oTransaction);
					}
					else
					{
						bCreated = false;
					}

					if (this.ExecuteNonQuery(
						"CREATE TABLE Headers (MessageID varchar(255) NOT NULL, HeaderName varchar(80) NOT NULL, HeaderValue text NOT NULL, PRIMARY KEY (MessageID, HeaderName))",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE Headers (MessageID char(255) NOT NULL, HeaderName char(80) NOT NULL, HeaderValue text NOT NULL, PRIMARY KEY (MessageID, HeaderName))",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE Headers (MessageID char(255) NOT NULL, HeaderName char(80) NOT NULL, HeaderValue longvarchar NOT NULL)",
						oTransaction) ||
						this.ExecuteNonQuery(
						"CREATE TABLE Headers (MessageID character(255) NOT NULL, HeaderName character(80) NOT NULL, HeaderValue memo NOT NULL, CONSTRAINT PK_Headers PRIMARY KEY (MessageID, HeaderName))",
						oTransaction))
					{
						this.ExecuteNonQuery("CREATE UNIQUE INDEX PK_Headers ON Headers (MessageID, HeaderName)", oTransaction);
						this.ExecuteNonQuery("CREATE INDEX HeadersMessage ON Headers (MessageID)", oTransaction);
						this.ExecuteNonQuery("ALTER TABLE Headers ADD FOREIGN KEY (MessageID) REFERENCES Messages(MessageID)", oTransaction);
					}
					else
						bCreated = false;

					// Only a freshly created DatabaseInfo gets its single row. LastCounter is
					// seeded with the largest ID in Servers or Groups, which may already hold rows
					// if their own CREATE failed. Max Servers ID 4 and max Groups ID 17 give
					// LastCounter 17.
					if (bNewDatabase)
					{
						// Find the highest ID in use.
						int iHighest = 0;
						
						IDataReader oReader = oTransaction.ExecuteQuery
							("SELECT max(ID) FROM Servers", null);
						try
						{
							// max over an empty table returns one NULL row, which arrives as
							// DBNull and leaves iHighest at 0.
							if (oReader.Read())
							{
								object objValue = oReader.GetValue (0);
								if (objValue != null && objValue != DBNull.Value)
									iHighest = Convert.ToInt32 (objValue);
							}
						}
						finally
						{
							oTransaction.CloseResults (oReader);
						}
						
						oReader = oTransaction.ExecuteQuery
							("SELECT max(ID) FROM Groups", null);
						try
						{
							if (oReader.Read())
							{
								object objValue = oReader.GetValue (0);
								if (objValue != null && objValue != DBNull.Value)
								{
									iHighest = Math.Max (iHighest,
										Convert.ToInt32 (objValue));
								}
							}
						}
						finally
						{
							oTransaction.CloseResults (oReader);
						}

						// The row records version 8, with the counter concatenated into the SQL as
						// an integer.
						oTransaction.ExecuteNonQuery
							("INSERT INTO DatabaseInfo (CurrentVersion, LastCounter) VALUES (8, " + iHighest + ")",
							null);
					}
					
					// Committed even when some CREATE failed, so tables that were made persist for
					// the upgrade path.
					oTransaction.Commit();
				}
				
				// False sends Load to UpgradeDatabase instead of VerifyTables.
				return bCreated;
			}

			/// <summary>
			/// Checks a few of the basic tables created on start-up to see whether
			/// they're as they should be.
			/// </summary>
			private void VerifyTables()
			{
				// Each query selects every expected column with placeholder filter values, and its
				// rows are discarded unread. A missing table or column makes the query fail, and
				// nothing here catches that, so the exception leaves Load.
				using (BrariZoTransaction transaction =
					new BrariZoTransaction (true))
				{
					IDataReader reader;
					
					// Parameters are built once and reused by every query that filters on the same
					// column.
					ParameterSettings servers_ID =
						DatabaseFunctions.CreateParam ("Servers.ID", 0);
					reader = transaction.ExecuteQuery
						("SELECT ID, Name FROM Servers WHERE ID = ?",
						servers_ID);
					transaction.CloseResults (reader);

					ParameterSettings groups_ID =
						DatabaseFunctions.CreateParam ("Groups.ID", 0);
					reader = transaction.ExecuteQuery
						("SELECT ServerID, GroupID FROM ServerGroups WHERE ServerID = ? AND GroupID = ?",
						servers_ID, groups_ID);
					transaction.CloseResults (reader);

					reader = transaction.ExecuteQuery
						("SELECT ID, Name, CreatedDate, Description, FirstMessageID, LastMessageID, PostingStatus, MessageCount, ThreadCount FROM Groups WHERE ID = ?",
						groups_ID);
					transaction.CloseResults (reader);

					ParameterSettings messages_MessageID =
						DatabaseFunctions.CreateParam ("Messages.MessageID", "<>");
					ParameterSettings groupMessages_ID =
						DatabaseFunctions.CreateParam ("GroupMessages.ID", 0);
					reader = transaction.ExecuteQuery
						("SELECT GroupID, MessageID, ID, ParentID FROM GroupMessages WHERE GroupID = ? AND MessageID = ? AND ID = ?",
						groups_ID, messages_MessageID, groupMessages_ID);
					transaction.CloseResults (reader);

					reader = transaction.ExecuteQuery
						("SELECT MessageID, Subject, PostedDate, TimeZoneBias, FromName, Body, ReferencedMessages, BodyLines, BodyBytes FROM Messages WHERE MessageID = ?",
						messages_MessageID);
					transaction.CloseResults (reader);
					
					ParameterSettings Headers_HeaderName =
						DatabaseFunctions.CreateParam ("Headers.HeaderName", "Subject");
					reader = transaction.ExecuteQuery
						("SELECT MessageID, HeaderName, HeaderValue FROM Headers WHERE MessageID = ? AND HeaderName = ?",
						messages_MessageID, Headers_HeaderName);
					transaction.CloseResults (reader);
				}
			}

			/// <summary>
			/// Reads CurrentVersion once, then runs every step above that version in order, each in
			/// its own transaction. A stored 7 runs 7To8, 8To9 and 9To10. The version is not read
			/// again between steps, so a step that does not commit does not stop the later ones.
			/// </summary>
			private void UpgradeDatabase()
			{
				int iVersion = 1;
				using (BrariZoTransaction transaction =
					new BrariZoTransaction (true))
				{
					// A missing or unreadable DatabaseInfo makes the query throw. The empty catch,
					// or an empty table, leaves iVersion at 1, so all nine steps run.
					try
					{
						IDataReader reader = transaction.ExecuteQuery
							("SELECT CurrentVersion FROM DatabaseInfo");
						try
						{
							if (reader.Read())
								iVersion = reader.GetInt32 (0);
						}
						finally
						{
							transaction.CloseResults (reader);
						}
					}
					catch (Exception)
					{
					}
				}

				if (iVersion < 2)
					this.UpgradeDatabase1To2();
				
				if (iVersion < 3)
					this.UpgradeDatabase2To3();
				
				if (iVersion < 4)
					this.UpgradeDatabase3To4();
				
				if (iVersion < 5)
					this.UpgradeDatabase4To5();
				
				if (iVersion < 6)
					this.UpgradeDatabase5To6();
				
				if (iVersion < 7)
					this.UpgradeDatabase6To7();
				
				if (iVersion < 8)
					this.UpgradeDatabase7To8();
				
				if (iVersion < 9)
					this.UpgradeDatabase8To9();
				
				if (iVersion < 10)
					this.UpgradeDatabase9To10();
			}
			
			/// <summary>
			/// Adds Groups.MessageCount and fills it with each group's number of GroupMessages
			/// rows. The NOT NULL DEFAULT form is tried first and a nullable column second. If both
			/// fail, nothing is committed. This step records no version number.
			/// </summary>
			private void UpgradeDatabase1To2()
			{
				using (BrariZoTransaction transaction =
					new BrariZoTransaction (TransactionOptions.Exclusive))
				{
					// Create and initialise the new MessageCount column.
					bool bSuccessful = false;
					try
					{
						transaction.ExecuteNonQuery
							("ALTER TABLE Groups ADD MessageCount int NOT NULL DEFAULT 0", null);
						bSuccessful = true;
					}
					catch (Exception)
					{
						try
						{
							transaction.ExecuteNonQuery
								("ALTER TABLE Groups ADD MessageCount int NULL", null);
							bSuccessful = true;
						}
						catch (Exception)
						{
						}
					}
					
					if (bSuccessful)
					{
						// Initialise the message counts.
						Hashtable counts = new Hashtable();
						// GROUP BY yields one row per group, so counts.Add never meets a duplicate
						// key. The counts are read and the reader closed before any UPDATE runs on
						// the transaction.
						IDataReader counter = transaction.ExecuteQuery
							("SELECT GroupID, count(ID) FROM GroupMessages GROUP BY GroupID", null);
						try
						{
							while (counter.Read())
							{
								int iGroupID = counter.GetInt32 (0);
								int iMessageCount = counter.GetInt32 (1);
								counts.Add (iGroupID, iMessageCount);
							}
						}
						finally
						{
							transaction.CloseResults (counter);
						}

						ArrayList groups = new ArrayList();
						IDataReader groupReader = transaction.ExecuteQuery
							("SELECT ID FROM Groups", null);
						try
						{
							while (groupReader.Read())
							{
								groups.Add (groupReader.GetInt32 (0));
							}
						}
						finally
						{
							transaction.CloseResults (groupReader);
						}
						
						// Every group is updated, not only those with messages, so a group absent
						// from counts is set to 0 explicitly.
						foreach (int iGroupID in groups)
						{
							int iMessageCount = 0;
							if (counts.ContainsKey (iGroupID))
								iMessageCount = (int) counts [iGroupID];

							ParameterSettings oParamGroupID =
								DatabaseFunctions.CreateParam ("Groups.ID", iGroupID);
							ParameterSettings oParamCount =
								DatabaseFunctions.CreateParam ("Groups.MessageCount", iMessageCount);
							transaction.ExecuteNonQuery
								("UPDATE Groups SET MessageCount = ? WHERE ID = ?",
								oParamCount, oParamGroupID);
						}
						
						CoreService.Current.LogError
							("Upgraded database structure to version 2",
							EventLogEntryType.Information, FailureTypes.Database,
							FailureCategories.Operational);
						transaction.Commit();
					}
				}
			}
			
			/// <summary>
			/// Creates DatabaseInfo with version 3 and a counter seeded from existing IDs. It then
			/// converts message and name columns from fixed char to varchar and trims their
			/// trailing spaces. It returns early, committing nothing, when DatabaseInfo can already
			/// be queried with both columns.
			/// </summary>
			private void UpgradeDatabase2To3()
			{
				using (BrariZoTransaction transaction =
					new BrariZoTransaction (TransactionOptions.Exclusive))
				{
					bool bSuccessful = false;

					try
					{
						// If this probe succeeds, both columns exist. If it fails, the table is
						// missing or shaped differently, and the catch drops whatever is there.
						IDataReader existing = transaction.ExecuteQuery
							("SELECT CurrentVersion, LastCounter FROM DatabaseInfo");
						transaction.CloseResults (existing);
						// If we're here it's already been done possibly with
						// MPNS2 installed but before any other upgrades were
						// applied.  This is OK because all the initial
						// processing that needed to be done with the databse
						// (upgrading headers and inserting default header
						// values) will have been done anyway.
						return;
					}
					catch (Exception)
					{
						// Goes through the helper, so dropping a table that does not exist throws
						// nothing.
						this.ExecuteNonQuery("DROP TABLE DatabaseInfo", transaction);
					}
					
					string[] sqlStatements = new string[]
					{
						"CREATE TABLE DatabaseInfo (CurrentVersion int NOT NULL, LastCounter int NOT NULL)",
						"CREATE TABLE DatabaseInfo (CurrentVersion integer NOT NULL, LastCounter integer NOT NULL)",
						"CREATE TABLE DatabaseInfo (CurrentVersion int32 NOT NULL, LastCounter int32 NOT NULL)"
					};

					// The first statement that runs wins; each is caught on its own, so the next
					// dialect gets its turn.
					foreach (string sqlStatement in sqlStatements)
					{
						try
						{
							transaction.ExecuteNonQuery(sqlStatement, null);
							bSuccessful = true;
							break;
						}
						catch (Exception)
						{
						}
					}

					if (bSuccessful)
					{
						// Find the highest ID in use, since by this point IDs
						// will only be allocated from the DatabaseInfo table.
						int iHighest = 0;
						
						IDataReader reader = transaction.ExecuteQuery
							("SELECT max(ID) FROM Servers", null);
						try
						{
							if (reader.Read())
							{
								object objValue = reader.GetValue (0);
								if (objValue != null && objValue != DBNull.Value)
									iHighest = Convert.ToInt32 (objValue);
							}
						}
						finally
						{
							transaction.CloseResults (reader);
						}
						
						reader = transaction.ExecuteQuery
							("SELECT max(ID) FROM Groups", null);
						try
						{
							if (reader.Read())
							{
								object objValue = reader.GetValue (0);
								if (objValue != null && objValue != DBNull.Value)
								{
									iHighest = Math.Max (iHighest,
										Convert.ToInt32 (objValue));
								}
							}
						}
						finally
						{
							transaction.CloseResults (reader);
						}

						// Version 3 is recorded with the highest existing ID, the same seeding
						// CreateTables uses for a new database.
						transaction.ExecuteNonQuery
							("INSERT INTO DatabaseInfo (CurrentVersion, LastCounter) VALUES (" + 3 + ", " + iHighest + ")",
							null);

						// Change the columns from char to varchar, and trim
						// their values.
						this.ExecuteNonQuery("DROP INDEX GroupMessages.PK_GroupMessages", transaction);
						// Indexes and key constraints on the char columns are dropped before ALTER
						// COLUMN and recreated afterwards. Each statement goes through the helper,
						// so one naming an object that does not exist fails silently and the rest
						// still run.
						this.ExecuteNonQuery("DROP INDEX GroupMessages.GroupMessageDetails", transaction);
						this.ExecuteNonQuery("DROP INDEX GroupMessages.GroupMessagesMessage", transaction);
						this.ExecuteNonQuery("ALTER TABLE GroupMessages DROP CONSTRAINT PK__GroupMessages__0425A276", transaction);
						this.ExecuteNonQuery("ALTER TABLE GroupMessages DROP CONSTRAINT FK__GroupMess__Messa__060DEAE8", transaction);

						this.ExecuteNonQuery("DROP INDEX Headers.PK_Headers", transaction);
						this.ExecuteNonQuery("DROP INDEX Headers.HeadersMessage", transaction);
						this.ExecuteNonQuery("ALTER TABLE Headers DROP CONSTRAINT PK__Headers__07F6335A", transaction);
						this.ExecuteNonQuery("ALTER TABLE Headers DROP CONSTRAINT FK__Headers__Message__08EA5793", transaction);

						this.ExecuteNonQuery("DROP INDEX Messages.PK_Messages", transaction);
						this.ExecuteNonQuery("ALTER TABLE Messages DROP CONSTRAINT PK__Messages__023D5A04", transaction);
						
						this.ExecuteNonQuery("DROP INDEX Groups.GroupNames", transaction);

						this.ExecuteNonQuery("ALTER TABLE Messages ALTER COLUMN MessageID varchar(255) NOT NULL", transaction);
						this.ExecuteNonQuery("ALTER TABLE Headers ALTER COLUMN MessageID varchar(255) NOT NULL", transaction);
						this.ExecuteNonQuery("ALTER TABLE Headers ALTER COLUMN HeaderName varchar(80) NOT NULL", transaction);
						this.ExecuteNonQuery("ALTER TABLE GroupMessages ALTER COLUMN MessageID varchar(255) NOT NULL", transaction);
						this.ExecuteNonQuery("ALTER TABLE Groups ALTER COLUMN Name varchar(255) NOT NULL", transaction);

						// rtrim removes the space padding that fixed-width char values carry, so
						// 'abc   ' becomes 'abc' and matches the unpadded text used elsewhere.
						this.ExecuteNonQuery("UPDATE Messages SET MessageID = rtrim(MessageID)", transaction);
						this.ExecuteNonQuery("UPDATE Headers SET MessageID = rtrim(MessageID)", transaction);
						this.ExecuteNonQuery("UPDATE Headers SET HeaderName = rtrim(HeaderName)", transaction);
						this.ExecuteNonQuery("UPDATE GroupMessages SET MessageID = rtrim(MessageID)", transaction);
						this.ExecuteNonQuery("UPDATE Groups SET Name = rtrim(Name)", transaction);
						
						// Now recreate the constraints that were removed.
						this.ExecuteNonQuery("ALTER TABLE Messages ADD CONSTRAINT PK__Messages__023D5A04 PRIMARY KEY CLUSTERED (MessageID)", transaction);

						// The Headers key is recreated NONCLUSTERED because the next statement
						// puts the table's clustered index on MessageID alone.
						this.ExecuteNonQuery("ALTER TABLE Headers ADD CONSTRAINT PK__Headers__07F6335A PRIMARY KEY NONCLUSTERED (MessageID, HeaderName)", transaction);
						this.ExecuteNonQuery("CREATE CLUSTERED INDEX HeadersMessage ON Headers (MessageID)", transaction);
						this.ExecuteNonQuery("ALTER TABLE Headers ADD CONSTRAINT FK__Headers__Message__08EA5793 FOREIGN KEY (MessageID) REFERENCES Messages (MessageID)", transaction);

						this.ExecuteNonQuery("ALTER TABLE GroupMessages ADD CONSTRAINT PK__GroupMessages__0425A276 PRIMARY KEY CLUSTERED (MessageID, GroupID)", transaction);
						this.ExecuteNonQuery("ALTER TABLE GroupMessages ADD CONSTRAINT FK__GroupMess__Messa__060DEAE8 FOREIGN KEY (MessageID) REFERENCES Messages (MessageID)", transaction);

						CoreService.Current.LogError
							("Upgraded database structure to version 3",
							EventLogEntryType.Information, FailureTypes.Database,
							FailureCategories.Operational);
						
						transaction.Commit();
					}
				}
			}

			/// <summary>
			/// Adds Servers.VirtualPath, Servers.Newsgroups and Groups.LastMessageDate in turn.
			/// Each column must succeed before the next is tried, and version 4 is recorded only if
			/// all three do.
			/// </summary>
			private void UpgradeDatabase3To4()
			{
				using (BrariZoTransaction transaction =
					new BrariZoTransaction (TransactionOptions.Exclusive))
				{
					bool bSuccessful = false;
					
					string[] sqlStatements = new string[]
					{
						"ALTER TABLE Servers ADD VirtualPath varchar(255)",
						"ALTER TABLE Servers ADD VirtualPath char(255)",
						"ALTER TABLE Servers ADD VirtualPath character(255)"
					};

					foreach (string sqlStatement in sqlStatements)
					{
						if (this.ExecuteNonQuery (sqlStatement, transaction))
						{
							bSuccessful = true;
							break;
						}
					}
					
					if (bSuccessful)
					{
						bSuccessful = false;

						sqlStatements = new string[]
						{
							"ALTER TABLE Servers ADD Newsgroups varchar(255)",
							"ALTER TABLE Servers ADD Newsgroups char(255)",
							"ALTER TABLE Servers ADD Newsgroups character(255)"
						};

						foreach (string sqlStatement in sqlStatements)
						{
							if (this.ExecuteNonQuery (sqlStatement, transaction))
							{
								bSuccessful = true;
								break;
							}
						}
					}

					if (bSuccessful)
					{
						bSuccessful = false;

						sqlStatements = new string[]
						{
							"ALTER TABLE Groups ADD LastMessageDate datetime",
							"ALTER TABLE Groups ADD LastMessageDate timestamp"
						};

						foreach (string sqlStatement in sqlStatements)
						{
							if (this.ExecuteNonQuery (sqlStatement, transaction))
							{
								// Every group is first stamped with the current UTC time, so a
								// group with no articles still gets a value. A group with articles
								// is then given the posting time of its highest-numbered article.
								DateTime now = DateTime.UtcNow;

								ParameterSettings datetime =
									DatabaseFunctions.CreateParam
									("Groups.LastMessageDate", now);
								
								transaction.ExecuteNonQuery
									("UPDATE Groups SET LastMessageDate = ?",
									datetime);

								Hashtable lastArticles = new Hashtable();
								// max(ID) per group picks the latest article number: group 5
								// holding articles 1 to 40 maps to 40.
								IDataReader reader = transaction.ExecuteQuery
									("SELECT GroupID, max(ID) FROM GroupMessages GROUP BY GroupID");
								try
								{
									while (reader.Read())
									{
										int iGroupID = reader.GetInt32 (0);
										object objValue = reader.GetValue (1);
										if (objValue != null)
										{
											int iID = Convert.ToInt32 (objValue);
											lastArticles.Add (iGroupID, iID);
										}
									}
								}
								finally
								{
									transaction.CloseResults (reader);
								}
								
								foreach (int iGroupID in lastArticles.Keys)
								{
									int iLastArticle = (int) lastArticles [iGroupID];
									DateTime posted = DateTime.MinValue;

									ParameterSettings groupID =
										DatabaseFunctions.CreateParam
										("GroupMessages.GroupID", iGroupID);
									ParameterSettings id =
										DatabaseFunctions.CreateParam
										("GroupMessages.ID", iLastArticle);
									reader = transaction.ExecuteQuery
										("SELECT PostedDate, TimeZoneBias FROM GroupMessages, Messages WHERE Messages.MessageID = GroupMessages.MessageID AND GroupMessages.GroupID = ? AND GroupMessages.ID = ?",
										groupID, id);
									try
									{
										if (reader.Read())
										{
											DateTime postedDate =
												reader.GetDateTime (0);
											int iTimeZoneBias =
												reader.GetInt32 (1);
											// The stored date and its TimeZoneBias are combined by
											// DateTimeTZ, and the UTC value is what gets stored.
											DateTimeTZ postedDateTZ =
												new DateTimeTZ
												(postedDate, iTimeZoneBias);
											posted = postedDateTZ.UtcDateTime;
										}
									}
									finally
									{
										transaction.CloseResults (reader);
									}

									// MinValue means no matching Messages row was read, so the
									// group keeps the time stamped above.
									if (posted > DateTime.MinValue)
									{
										// The datetime parameter from the first UPDATE is reused
										// with a new value. groupID, built for the GroupMessages
										// query, now filters Groups.ID.
										datetime.Value = posted;
										transaction.ExecuteNonQuery
											("UPDATE Groups SET LastMessageDate = ? WHERE ID = ?",
											datetime, groupID);
									}
								}
								
								bSuccessful = true;
								// Leaves the dialect loop after the first ALTER that worked, since
								// its body has already done all the work.
								break;
							}
						}
					}
					
					if (bSuccessful)
					{
						this.ExecuteNonQuery
							("UPDATE DatabaseInfo SET CurrentVersion = 4",
							transaction);

						CoreService.Current.LogError
							("Upgraded database structure to version 4",
							EventLogEntryType.Information, FailureTypes.Database,
							FailureCategories.Operational);
						transaction.Commit();
					}
				}
			}

			/// <summary>
			/// Adds Servers.TimeZoneName in the first dialect that accepts it and records version
			/// 5. If no variant succeeds, nothing is committed.
			/// </summary>
			private void UpgradeDatabase4To5()
			{
				using (BrariZoTransaction transaction =
					new BrariZoTransaction (TransactionOptions.Exclusive))
				{
					bool bSuccessful = false;
					
					string[] sqlStatements = new string[]
					{
						"ALTER TABLE Servers ADD TimeZoneName varchar(255)",
						"ALTER TABLE Servers ADD TimeZoneName char(255)",
						"ALTER TABLE Servers ADD TimeZoneName character(255)"
					};

					foreach (string sqlStatement in sqlStatements)
					{
						if (this.ExecuteNonQuery (sqlStatement, transaction))
						{
							bSuccessful = true;
							break;
						}
					}
					
					if (bSuccessful)
					{
						this.ExecuteNonQuery
							("UPDATE DatabaseInfo SET CurrentVersion = 5",
							transaction);

						CoreService.Current.LogError
							("Upgraded database structure to version 5",
							EventLogEntryType.Information, FailureTypes.Database,
							FailureCategories.Operational);
						transaction.Commit();
					}
				}
			}

			/// <summary>
			/// Adds Groups.FriendlyName in the first dialect that accepts it and records version 6.
			/// If no variant succeeds, nothing is committed.
			/// </summary>
			private void UpgradeDatabase5To6()
			{
				using (BrariZoTransaction transaction =
					new BrariZoTransaction (TransactionOptions.Exclusive))
				{
					bool bSuccessful = false;
					
					string[] sqlStatements = new string[]
					{
						"ALTER TABLE Groups ADD FriendlyName varchar(255)",
						"ALTER TABLE Groups ADD FriendlyName char(255)",
						"ALTER TABLE Groups ADD FriendlyName character(255)"
					};

					foreach (string sqlStatement in sqlStatements)
					{
						if (this.ExecuteNonQuery (sqlStatement, transaction))
						{
							bSuccessful = true;
							break;
						}
					}
					
					if (bSuccessful)
					{
						this.ExecuteNonQuery
							("UPDATE DatabaseInfo SET CurrentVersion = 6",
							transaction);

						CoreService.Current.LogError
							("Upgraded database structure to version 6",
							EventLogEntryType.Information, FailureTypes.Database,
							FailureCategories.Operational);
						transaction.Commit();
					}
				}
			}
			
			/// <summary>
			/// Adds GroupMessages.ParentID and fills it by matching each article's
			/// ReferencedMessages against the MessageID values stored in the same group.
			/// </summary>
			private void UpgradeDatabase6To7()
			{
				using (BrariZoTransaction transaction =
					new BrariZoTransaction (TransactionOptions.Exclusive))
				{
					bool bSuccessful = false;
					
					string[] sqlStatements = new string[]
					{
						"ALTER TABLE GroupMessages ADD ParentID int",
						"ALTER TABLE GroupMessages ADD ParentID integer",
						"ALTER TABLE GroupMessages ADD ParentID int32"
					};

					foreach (string sqlStatement in sqlStatements)
					{
						if (this.ExecuteNonQuery (sqlStatement, transaction))
						{
							bSuccessful = true;
							break;
						}
					}
					
					if (bSuccessful)
					{
						// Since the parent ID field is new, once it has been
						// created it needs to be populated from the headers.
						CoreService.Current.LogError
							("Created ParentID column",
							EventLogEntryType.Information, FailureTypes.Database,
							FailureCategories.Operational);
						
						// Each group's LastMessageID is the upper bound of the ID ranges scanned
						// below.
						Dictionary<int, int> oLastMessages = new Dictionary<int, int>();
						
						IDataReader oReader = transaction.ExecuteQuery
							("SELECT ID, LastMessageID FROM Groups", null);
						try
						{
							while (oReader.Read())
								oLastMessages.Add (oReader.GetInt32 (0),
									oReader.GetInt32 (1));
						}
						finally
						{
							transaction.CloseResults (oReader);
						}

						// IDs are read in blocks of 1000, so only one block of replies is held at
						// a time. LastMessageID 2500 gives ranges 1–1000, 1001–2000 and 2001–2500;
						// a group whose LastMessageID is 0 runs no block.
						const int iSELECT_LIMIT = 1000;
						int iMessagesProcessed = 0;
						
						foreach (int iGroupID in oLastMessages.Keys)
						{
							ParameterSettings oGroupIDParam =
								DatabaseFunctions.CreateParam
								("GroupMessages.GroupID", iGroupID);
							ParameterSettings oIDFromParam =
								DatabaseFunctions.CreateParam
								("GroupMessages.ID", 0);
							ParameterSettings oIDToParam =
								DatabaseFunctions.CreateParam
								("GroupMessages.ID", 0);
							
							string strSQL = "SELECT ID, ReferencedMessages " +
								"FROM GroupMessages INNER JOIN Messages " +
								"ON GroupMessages.MessageID = Messages.MessageID " +
								"WHERE GroupMessages.GroupID = ? " +
								"AND GroupMessages.ID >= ? " +
								"AND GroupMessages.ID <= ? " +
								"AND Messages.ReferencedMessages IS NOT NULL";
							
							for (int iFrom = 1; iFrom <= oLastMessages [iGroupID];
								iFrom += iSELECT_LIMIT)
							{
								int iTo = Math.Min (iFrom + iSELECT_LIMIT - 1,
									oLastMessages [iGroupID]);
								oIDFromParam.Value = iFrom;
								oIDToParam.Value = iTo;
								
								// Rows are keyed by the article's own ID (held in iRepliedToID)
								// and collected in full before any nested query runs, so the block
								// reader is already closed.
								Dictionary<int, string> oReplies =
									new Dictionary<int, string>();
								oReader = transaction.ExecuteQuery
									(strSQL, oGroupIDParam, oIDFromParam,
									oIDToParam);
								try
								{
									while (oReader.Read())
									{
										int iRepliedToID = oReader.GetInt32 (0);
										string strReferencedMessages =
											oReader.GetString (1);
										oReplies.Add (iRepliedToID,
											strReferencedMessages);
									}
								}
								finally
								{
									transaction.CloseResults (oReader);
								}

								ParameterSettings oMessageIDParam =
									DatabaseFunctions.CreateParam
									("GroupMessages.MessageID", string.Empty);
								string strSearchSQL =
									"SELECT ID FROM GroupMessages " +
									"WHERE GroupID = ? " +
									"AND MessageID = ?";
								foreach (KeyValuePair<int, string> oReply in
									oReplies)
								{
									// ReferencedMessages is split on single spaces. The first
									// entry, in stored order, that exists as a MessageID in this
									// group becomes the parent. If none matches, ParentID stays
									// NULL, and the ThreadCount and GroupThreads steps later treat
									// the article as a thread start.
									string[] astrReferencesList =
										oReply.Value.Split (' ');
									int iParentID = -1;
									foreach (string strReferencedMessage in
										astrReferencesList)
									{
										oMessageIDParam.Value =
											strReferencedMessage;
										oReader = transaction.ExecuteQuery
											(strSearchSQL, oGroupIDParam,
											oMessageIDParam);
										try
										{
											// Only the first row is needed. break leaves the
											// reference loop once a parent is found, and the
											// finally still closes the reader.
											if (oReader.Read())
											{
												iParentID =
													oReader.GetInt32 (0);
												break;
											}
										}
										finally
										{
											transaction.CloseResults (oReader);
										}
									}
									
									// -1 means no referenced message was found in the group, so no
									// UPDATE is sent.
									if (iParentID != -1)
									{
										ParameterSettings oParentIDParam =
											DatabaseFunctions.CreateParam
											("GroupMessages.ParentID",
											iParentID);
										ParameterSettings oArticleIDParam =
											DatabaseFunctions.CreateParam
											("GroupMessages.ID",
											oReply.Key);
										// The UPDATE filters on GroupID as well as ID because an
										// article number is unique only within its group.
										transaction.ExecuteNonQuery
											("UPDATE GroupMessages SET ParentID = ? WHERE GroupID = ? AND ID = ?",
											oParentIDParam, oGroupIDParam, oArticleIDParam);
									}
									
									// The counter runs across all groups and drives only a
									// progress log every 1000 articles.
									iMessagesProcessed++;
									if ((iMessagesProcessed % 1000) == 0)
									{
										CoreService.Current.LogError
											(string.Format
											("Populated ParentID column ({0} articles)",
											iMessagesProcessed),
											EventLogEntryType.Information,
											FailureTypes.Database,
											FailureCategories.Operational);
									}
								}
							}
						}
					}
					
					// bSuccessful still holds the result of adding the column; the population loop
					// never changes it.
					if (bSuccessful)
					{
						this.ExecuteNonQuery
							("UPDATE DatabaseInfo SET CurrentVersion = 7",
							transaction);

						CoreService.Current.LogError
							("Upgraded database structure to version 7",
							EventLogEntryType.Information, FailureTypes.Database,
							FailureCategories.Operational);
						transaction.Commit();
					}
				}
			}
			
			/// <summary>
			/// Adds Groups.ThreadCount and sets it to the number of articles with no parent in each
			/// group, using the ParentID values from the previous step. Groups without such
			/// articles are set to 0.
			/// </summary>
			private void UpgradeDatabase7To8()
			{
				using (BrariZoTransaction transaction =
					new BrariZoTransaction (TransactionOptions.Exclusive))
				{
					bool bSuccessful = false;
					
					string[] sqlStatements = new string[]
					{
						"ALTER TABLE Groups ADD ThreadCount int",
						"ALTER TABLE Groups ADD ThreadCount integer",
						"ALTER TABLE Groups ADD ThreadCount int32"
					};

					foreach (string sqlStatement in sqlStatements)
					{
						if (this.ExecuteNonQuery (sqlStatement, transaction))
						{
							bSuccessful = true;
							break;
						}
					}

					if (bSuccessful)
					{
						CoreService.Current.LogError
							("Created ThreadCount column",
							EventLogEntryType.Information, FailureTypes.Database,
							FailureCategories.Operational);

						Hashtable oCounts = new Hashtable();
						IDataReader oReader = transaction.ExecuteQuery
							("SELECT GroupID, count(ID) FROM GroupMessages WHERE ParentID IS NULL GROUP BY GroupID", null);
						try
						{
							while (oReader.Read())
							{
								int iGroupID = oReader.GetInt32 (0);
								int iThreadCount = oReader.GetInt32 (1);
								oCounts.Add (iGroupID, iThreadCount);
							}
						}
						finally
						{
							transaction.CloseResults (oReader);
						}

						CoreService.Current.LogError
							("Counted threads in each newsgroup",
							EventLogEntryType.Information, FailureTypes.Database,
							FailureCategories.Operational);

						ArrayList oGroups = new ArrayList();
						oReader = transaction.ExecuteQuery
							("SELECT ID FROM Groups", null);
						try
						{
							while (oReader.Read())
							{
								oGroups.Add (oReader.GetInt32 (0));
							}
						}
						finally
						{
							transaction.CloseResults (oReader);
						}
						
						foreach (int iGroupID in oGroups)
						{
							int iThreadCount = 0;
							if (oCounts.ContainsKey (iGroupID))
								iThreadCount = (int) oCounts [iGroupID];

							ParameterSettings oParamGroupID =
								DatabaseFunctions.CreateParam ("Groups.ID", iGroupID);
							ParameterSettings oParamCount =
								DatabaseFunctions.CreateParam ("Groups.ThreadCount", iThreadCount);
							transaction.ExecuteNonQuery
								("UPDATE Groups SET ThreadCount = ? WHERE ID = ?",
								oParamCount, oParamGroupID);
						}

						CoreService.Current.LogError
							("Stored number of threads in each newsgroup",
							EventLogEntryType.Information, FailureTypes.Database,
							FailureCategories.Operational);
						
						if (bSuccessful)
						{
							this.ExecuteNonQuery
								("UPDATE DatabaseInfo SET CurrentVersion = 8",
								transaction);

							CoreService.Current.LogError
								("Upgraded database structure to version 8",
								EventLogEntryType.Information, FailureTypes.Database,
								FailureCategories.Operational);
							transaction.Commit();
						}
					}
				}
			}
			
			/// <summary>
			/// Creates GroupThreads and adds one row per root article, then calls
			/// DatabaseNewsgroup.UpdateThread for each with the same transaction. bSuccessful
			/// starts true and is cleared only if no CREATE variant works.
			/// </summary>
			private void UpgradeDatabase8To9()
			{
				using (BrariZoTransaction transaction =
					new BrariZoTransaction (TransactionOptions.Exclusive))
				{
					bool bSuccessful = true;
					
					// Create the new threads table
					if (this.ExecuteNonQuery
						("CREATE TABLE GroupThreads (GroupID int NOT NULL, StartMessageID int NOT NULL, ReplyCount int NOT NULL, LastReplyID int NOT NULL, PRIMARY KEY (GroupID, StartMessageID))", transaction) ||
						this.ExecuteNonQuery
						("CREATE TABLE GroupThreads (GroupID integer NOT NULL, StartMessageID integer NOT NULL, ReplyCount integer NOT NULL, LastReplyID integer NOT NULL)", transaction) ||
						this.ExecuteNonQuery
						("CREATE TABLE GroupThreads (GroupID int32 NOT NULL, StartMessageID int32 NOT NULL, ReplyCount int32 NOT NULL, LastReplyID int32 NOT NULL, CONSTRAINT PK_GroupMessages PRIMARY KEY (GroupID, StartMessageID))", transaction))
					{
						this.ExecuteNonQuery("CREATE UNIQUE INDEX PK_GroupThreads ON GroupThreads (GroupID, StartMessageID)", transaction);
						this.ExecuteNonQuery("CREATE INDEX GroupThreadsGroup ON GroupThreads (GroupID)", transaction);
						this.ExecuteNonQuery("ALTER TABLE GroupThreads ADD FOREIGN KEY (GroupID) REFERENCES Groups(ID)", transaction);
						this.ExecuteNonQuery("CREATE INDEX GroupMessagesReply ON GroupThreads (GroupID, LastReplyID)", transaction);
						
						CoreService.Current.LogError
							("Created GroupThreads table",
							EventLogEntryType.Information, FailureTypes.Database,
							FailureCategories.Operational);
					}
					else
					{
						bSuccessful = false;
					}
					
					if (bSuccessful)
					{
						// Now find all the starting articles and make a note
						// of them in the new table.
						List<KeyValuePair<int, int>> oThreads =
							new List<KeyValuePair<int, int>>();

						// All roots are read into a list and the reader closed before the inserts
						// and UpdateThread calls use the transaction.
						IDataReader oReader = transaction.ExecuteQuery
							("SELECT GroupID, ID FROM GroupMessages WHERE ParentID IS NULL", null);
						int iCounter = 0;
						try
						{
							while (oReader.Read())
							{
								int iGroupID = oReader.GetInt32 (0);
								int iArticleID = oReader.GetInt32 (1);
								oThreads.Add (new KeyValuePair<int, int>(iGroupID, iArticleID));
								
								iCounter++;
								if ((iCounter % 1000) == 0)
								{
									CoreService.Current.LogError
										(string.Format
										("Found starting article in thread ({0} threads)",
										iCounter),
										EventLogEntryType.Information,
										FailureTypes.Database,
										FailureCategories.Operational);
								}
							}
						}
						finally
						{
							transaction.CloseResults (oReader);
						}
						
						// Then go through these, adding an entry for each,
						// and using DatabaseNewsgroup to search along the
						// thread for the last reply.
						iCounter = 0;
						foreach (KeyValuePair<int, int> oThread in oThreads)
						{
							// Each row starts with ReplyCount 0 and LastReplyID equal to the start
							// article, so group 3, article 12 inserts (3, 12, 0, 12). The values
							// are integers concatenated into the SQL.
							transaction.ExecuteNonQuery
								("INSERT INTO GroupThreads (GroupID, StartMessageID, ReplyCount, LastReplyID) VALUES (" + oThread.Key + ", " + oThread.Value + ", 0, " + oThread.Value + ")",
								null);

							// Starts at the root article's ID and is passed by ref into
							// UpdateThread.
							int iThreadLastReply = oThread.Value;
							DatabaseNewsgroup.UpdateThread
								(transaction, oThread.Key, oThread.Value,
								oThread.Value, ref iThreadLastReply);
							
							iCounter++;
							if ((iCounter % 1000) == 0)
							{
								CoreService.Current.LogError
									(string.Format
									("Stored starting article in thread ({0} threads)",
									iCounter),
									EventLogEntryType.Information,
									FailureTypes.Database,
									FailureCategories.Operational);
							}
						}
					}
					
					if (bSuccessful)
					{
						this.ExecuteNonQuery
							("UPDATE DatabaseInfo SET CurrentVersion = 9",
							transaction);

						CoreService.Current.LogError
							("Upgraded database structure to version 9",
							EventLogEntryType.Information, FailureTypes.Database,
							FailureCategories.Operational);
						transaction.Commit();
					}
				}
			}
			
			/// <summary>
			/// Adds Groups.GroupType, sets every existing group to the integer value of
			/// NewsgroupType.Forum, then records version 10.
			/// </summary>
			private void UpgradeDatabase9To10()
			{
				using (BrariZoTransaction transaction =
					new BrariZoTransaction (TransactionOptions.Exclusive))
				{
					bool bSuccessful = false;
					
					string[] sqlStatements = new string[]
					{
						"ALTER TABLE Groups ADD GroupType int",
						"ALTER TABLE Groups ADD GroupType integer",
						"ALTER TABLE Groups ADD GroupType int32"
					};

					foreach (string sqlStatement in sqlStatements)
					{
						if (this.ExecuteNonQuery (sqlStatement, transaction))
						{
							bSuccessful = true;
							break;
						}
					}
					
					if (bSuccessful)
					{
						// Runs without the helper, so if it throws, nothing here catches it and
						// the step leaves before the version is recorded or the transaction
						// committed.
						transaction.ExecuteNonQuery
							("UPDATE Groups SET GroupType = " + ((int)
							NewsgroupType.Forum).ToString(), null);
						
						if (bSuccessful)
						{
							CoreService.Current.LogError
								("Set each newsgroup to display as web forum",
								EventLogEntryType.Information,
								FailureTypes.Database,
								FailureCategories.Operational);

							this.ExecuteNonQuery
								("UPDATE DatabaseInfo SET CurrentVersion = 10",
								transaction);

							CoreService.Current.LogError
								("Upgraded database structure to version 10",
								EventLogEntryType.Information,
								FailureTypes.Database,
								FailureCategories.Operational);
							transaction.Commit();
						}
					}
				}
			}
			
			/// <summary>
			/// Runs one statement without parameters and reports success as a bool, swallowing any
			/// exception. This lets the dialect chains try each spelling in turn, and lets optional
			/// index, key and drop statements fail without stopping a step.
			/// </summary>
			private bool ExecuteNonQuery (string sql, BrariZoTransaction transaction)
			{
				try
				{
					transaction.ExecuteNonQuery (sql, null);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}

			/// <summary>
			/// Tries MODIFY to longtext, then to memo. If both fail, the column keeps the type it
			/// was created with.
			/// </summary>
			private void MakeLongTextField (string table, string field,
				BrariZoTransaction transaction)
			{
				if (!this.ExecuteNonQuery
					(string.Format ("ALTER TABLE {0} MODIFY {1} longtext NOT NULL",
					table, field), transaction))
				{
					this.ExecuteNonQuery
						(string.Format ("ALTER TABLE {0} MODIFY {1} memo NOT NULL",
						table, field), transaction);
				}
			}

			/// <summary>
			/// Scheduler callback; state is not read. Compaction runs only when
			/// Maintenance.CanCompactTurboDB accepts the connection string. BeginMaintenance and
			/// FinishMaintenance bracket it, and the finally makes FinishMaintenance run even when
			/// compaction throws. Any exception is logged as a warning and not rethrown to the
			/// scheduler.
			/// </summary>
			private void AutomaticMaintenance (object state)
			{
				try
				{
					if (Maintenance.CanCompactTurboDB
						(this.ConnectionString))
					{
						try
						{
							DatabaseFunctions.Current.BeginMaintenance();
							Maintenance.CompactTurboDB (this.ConnectionString);
						}
						finally
						{
							DatabaseFunctions.Current.FinishMaintenance();
						}
					}
				}
				catch (Exception oException)
				{
					CoreService.Current.LogError
						(string.Format ("Error performing automatic database maintenance - {0}",
						oException.Message), EventLogEntryType.Warning,
						FailureTypes.DatabaseMaintenance,
						FailureCategories.SystemError);
				}
			}
		}

		/// <summary>
		/// The single Settings instance that every forwarding property reads and writes.
		/// </summary>
		private Settings _oGlobalSettings;
		
		/// <summary>
		/// Set from outside through SettingsLoadLock; while it is null, Save and Load skip all
		/// locking.
		/// </summary>
		private ReaderWriterLock _oSettingsLoadLock;
		
		public DatabaseSettings (bool useDefaults)
		{
			_oGlobalSettings = new Settings (useDefaults);
		}
		
		public DatabaseSettings() : this (false)
		{
		}
		
		/// <summary>
		/// A single site-map root for the host administration area, taken from the resources.
		/// </summary>
		public override string[] HostAdminSiteMapRoots
		{
			get
			{
				return new string[]{Resources.HostDatabaseSiteMap};
			}
		}
		
		/// <summary>
		/// XmlIgnore leaves serialization to the forwarding properties below, which carry the same
		/// values.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public override ModuleSetting GlobalSettings
		{
			get
			{
				return this._oGlobalSettings;
			}
			set
			{
				// The cast throws InvalidCastException for any ModuleSetting that is not a
				// Settings.
				this._oGlobalSettings = (Settings) value;
			}
		}

		/// <summary>
		/// No per-server settings exist: the getter always returns null and the setter discards the
		/// value.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public override ModuleSetting this[VirtualServer server]
		{
			get
			{
				return null;
			}
			set
			{
			}
		}
		
		[System.Xml.Serialization.XmlIgnore]
		internal ReaderWriterLock SettingsLoadLock
		{
			get {return this._oSettingsLoadLock;}
			set {this._oSettingsLoadLock = value;}
		}
		
		/// <summary>
		/// Always false, matching the null per-server indexer.
		/// </summary>
		public override bool DefinesServer (VirtualServer server)
		{
			return false;
		}
		
		/// <summary>
		/// IsWriterLockHeld checks only the calling thread, so the lock is released only on the
		/// thread that took it in Save. If the service is still running, the settings are saved
		/// once more before release.
		/// </summary>
		public override void Load()
		{
			base.Load();

			if (this._oSettingsLoadLock != null &&
				this._oSettingsLoadLock.IsWriterLockHeld)
			{
				// We've been loaded from the database for some reason other
				// than startup and updating the settings to be saved back to
				// the database (though it can't be known which settings they
				// are).  Now loading has completed return to the normal state
				// otherwise everything will be saved with the current time as
				// the update time.
				if (!CoreService.Current.ShuttingDown)
					CoreService.Current.SaveSettings();
				this._oSettingsLoadLock.ReleaseWriterLock();
			}
		}
		
		public override void Save()
		{
			// The writer lock is taken with no timeout and is not released here; Load releases it
			// later on the same thread.
			if (this._oSettingsLoadLock != null)
			{
				// When settings are loaded from the database any changes to the
				// settings while they're being loaded will cause Save() to be
				// called.  This is a problem because it's not known at that
				// stage whether the update was really caused by an updated copy
				// of the settings being saved to the database unbeknown to this
				// instance.  If so, or it doesn't matter, continue.  If there's
				// a problem, the copy in the database will later be loaded and
				// override anything that was changed now.  While the settings
				// are being saved any threads that try to access the settings
				// will block here, before they can access any inconsistent
				// state data.
				this._oSettingsLoadLock.AcquireWriterLock (Timeout.Infinite);
			}
			
			base.Save();
		}

		public string ConnectionString
		{
			get {return this._oGlobalSettings.ConnectionString;}
			set {this._oGlobalSettings.ConnectionString = value;}
		}
		
		public string NamedParameterPrefix
		{
			get {return this._oGlobalSettings.NamedParameterPrefix;}
			set {this._oGlobalSettings.NamedParameterPrefix = value;}
		}
		
		public string ConnectionType
		{
			get {return this._oGlobalSettings.ConnectionType;}
			set {this._oGlobalSettings.ConnectionType = value;}
		}
		
		public RegionCollection Regions
		{
			get {return this._oGlobalSettings.Regions;}
			set {this._oGlobalSettings.Regions = value;}
		}
		
		public int MaintenanceInterval
		{
			get {return this._oGlobalSettings.MaintenanceInterval;}
			set {this._oGlobalSettings.MaintenanceInterval = value;}
		}

		public int CommandTimeout
		{
			get {return this._oGlobalSettings.CommandTimeout;}
			set {this._oGlobalSettings.CommandTimeout = value;}
		}

		/// <summary>
		/// The same check AutomaticMaintenance makes, but on a connection string chosen by the
		/// caller.
		/// </summary>
		public bool CanPerformMaintenance (string connectionString)
		{
			return Maintenance.CanCompactTurboDB (connectionString);
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool RequiresNamedParameters
		{
			get
			{
				// True for every prefix except the empty string; a null prefix also gives true.
				return this.NamedParameterPrefix != string.Empty;
			}
		}

		public string GetNamedParameterSql (string sql)
		{
			return this._oGlobalSettings.GetNamedParameterSql (sql);
		}
		
		/// <summary>
		/// Reloads the global settings directly, skipping both the storage check of the
		/// parameterless Load and the lock release.
		/// </summary>
		public void Load (bool resetCaches)
		{
			this._oGlobalSettings.Load (resetCaches);
		}

		/// <summary>
		/// Performs tasks that need to be done prior to the new settings
		/// being loaded.
		/// </summary>
		public void PreUpdate()
		{
			// These caches use the storage to load the cached items so if the
			// storage is disabled without updating the caches the threads will
			// simply throw exceptions when trying to perform storage
			// operations.  Therefore it's necessary to stop using the caches
			// before stopping the storage module.
			VirtualServerCache.Shutdown();
			// When Settings.Load runs with resetCaches true, its Startup calls bring both caches
			// back.
			NewsgroupCache.Shutdown();
		}
	}
}
