namespace LANNEVEL.BrariZo.AccessControl
{
	#region Using Directives

	using System;
	using System.IO;
	using System.Data;
	using System.Text;
	using System.Threading;
	using SQLiteConnection = Mono.Data.Sqlite.SqliteConnection;
	using SQLiteCommand = Mono.Data.Sqlite.SqliteCommand;
	using System.Collections;
	using System.Collections.Generic;

	using Net = System.Net;

	#endregion

	/// <summary>Provides access to a user database stored on the local disk.</summary>
	/// <remarks>
	///		<para>
	///			All external users of the user database are advised to use the
	///			<see cref="AccessControlController"/> class to manage users
	///			instead of using this class directly. If you are using forms
	///			authentication in your site, the <see cref="AspNetProviders"/>
	///			namespace also provides the capability to manage users through
	///			the standard ASP.NET management controls.
	///		</para>
	///		<para>
	///			You should not make any assumptions about how the access control
	///			information in the database will be stored, as the storage method
	///			may change in future versions of this assembly.
	///		</para>
	///	</remarks>
	public class UserDatabase : MarshalByRefObject, IEnumerable<DefaultPrincipal>
	{
		#region Variables

		/// <summary>
		/// Settings handed to every principal read back from this database.
		/// </summary>
		private AccessControlSettings.ServerSetting		_oSettings = null;
		private string									_strFileName = null;

		/// <summary>
		/// Cached row count, read by Count without a query. Add and Delete change it through
		/// Interlocked by the rows they affect; it is loaded once when the file is opened.
		/// </summary>
		private int										_iCount = 0;

		#endregion

		#region Constructor

		/// <summary>Initialises a new <see cref="UserDatabase"/> instance.</summary>
		/// <param name="settings">The <see cref="AccessControlSettings.ServerSetting"/> object that should be used to access security server dictionaries.</param>
		/// <param name="filename">The filename of the user database file to open.</param>
		public UserDatabase(AccessControlSettings.ServerSetting settings, string filename)
		{
			_oSettings = settings;
			_strFileName = filename;

			// A missing file is created empty and given the current schema.
			if (!File.Exists(filename))
			{
				SQLiteConnection.CreateFile(filename);

				using (SQLiteConnection connection = GetConnection())
				using (SQLiteCommand command = connection.CreateCommand())
				{
					// The column order here is the order the reader indexes 0 to 21 in MoveNext
					// depend on. COLLATE NOCASE makes comparisons on both email columns ignore
					// case.
					command.CommandText = "CREATE TABLE Users (ID guid, Type varchar(255), Roles varchar(255), Enabled bool, Username varchar(255), Password varchar(255), NetAddress varchar(255), SubnetMask varchar(255), HostName varchar(255), EnableMetaData bool, DisplayName varchar(255), RealName varchar(255), EmailAddress varchar(255) COLLATE NOCASE, PublicEmailAddress varchar(255) COLLATE NOCASE, HomePage varchar(255), AvatarUrl varchar(255), UseGravatar bool, Comments varchar(255), Role varchar(255), RegisteredDate datetime, NumberOfPosts int, Signature varchar(255), PRIMARY KEY (ID))";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IX_Users_Username ON Users (Username)";
					command.ExecuteNonQuery();

					command.CommandText = "CREATE INDEX IX_Users_EmailAddress ON Users (EmailAddress)";
					command.ExecuteNonQuery();
				}

				_iCount = 0;
			}
			else
			{
				using (SQLiteConnection connection = GetConnection())
				{
					bool convert = false;

					using (SQLiteCommand command = connection.CreateCommand())
					{
						// Reads the stored CREATE statement to tell whether the table still has
						// the older schema.
						command.CommandText = "SELECT sql FROM sqlite_master WHERE type = 'table' and name = 'Users'";

						using (IDataReader reader = command.ExecuteReader())
						{
							// An existing file must already hold a Users table, since the first
							// row is read without checking Read.
							reader.Read();
							string sql = reader.GetString(0);

							// Only an exact text match with the schema lacking NOCASE on the email
							// columns triggers conversion. Any other text, including the current
							// schema, leaves the table as it is.
							if (sql == "CREATE TABLE Users (ID guid, Type varchar(255), Roles varchar(255), Enabled bool, Username varchar(255), Password varchar(255), NetAddress varchar(255), SubnetMask varchar(255), HostName varchar(255), EnableMetaData bool, DisplayName varchar(255), RealName varchar(255), EmailAddress varchar(255), PublicEmailAddress varchar(255), HomePage varchar(255), AvatarUrl varchar(255), UseGravatar bool, Comments varchar(255), Role varchar(255), RegisteredDate datetime, NumberOfPosts int, Signature varchar(255), PRIMARY KEY (ID))")
								convert = true;
						}
					}

					if (convert)
					{
						using (SQLiteCommand command = connection.CreateCommand())
						{
							// SQLite cannot change a column's collation in place, so the rows are
							// copied into a new table, the old one is dropped and the new one
							// renamed.
							command.CommandText = "CREATE TABLE NewUsers (ID guid, Type varchar(255), Roles varchar(255), Enabled bool, Username varchar(255), Password varchar(255), NetAddress varchar(255), SubnetMask varchar(255), HostName varchar(255), EnableMetaData bool, DisplayName varchar(255), RealName varchar(255), EmailAddress varchar(255) COLLATE NOCASE, PublicEmailAddress varchar(255) COLLATE NOCASE, HomePage varchar(255), AvatarUrl varchar(255), UseGravatar bool, Comments varchar(255), Role varchar(255), RegisteredDate datetime, NumberOfPosts int, Signature varchar(255), PRIMARY KEY (ID))";
							command.ExecuteNonQuery();

							// SELECT * relies on both tables having the same columns in the same
							// order.
							command.CommandText = "INSERT INTO NewUsers SELECT * FROM Users";
							command.ExecuteNonQuery();

							command.CommandText = "DROP TABLE Users";
							command.ExecuteNonQuery();

							command.CommandText = "ALTER TABLE NewUsers RENAME TO Users";
							command.ExecuteNonQuery();

							// The indexes went with the dropped table and must be created again.
							command.CommandText = "CREATE INDEX IX_Users_Username ON Users (Username)";
							command.ExecuteNonQuery();

							command.CommandText = "CREATE INDEX IX_Users_EmailAddress ON Users (EmailAddress)";
							command.ExecuteNonQuery();
						}
					}

					using (SQLiteCommand command = connection.CreateCommand())
					{
						command.CommandText = "SELECT count(*) FROM Users";
						_iCount = Convert.ToInt32(command.ExecuteScalar());
					}
				}
			}
		}

		#endregion

		#region Private members

		private SQLiteConnection GetConnection()
		{
			// Every call opens a new connection, and the caller owns and disposes it.
			SQLiteConnection connection = new SQLiteConnection("Data Source=" + _strFileName);
			connection.Open();

			return connection;
		}

		#endregion

		#region Public properties

		/// <summary>Gets the total number of users in the database.</summary>
		/// <value>The number of users in the database.</value>
		public int Count
			{ get { return _iCount; } }

		#endregion

		#region Public members

		/// <summary>Gets the total number of users in the database with the given username and email address.</summary>
		/// <param name="username">The username to search for, or <strong>null</strong> to skip username search.</param>
		/// <param name="email">The email address to search for, or <strong>null</strong> to skip email address search.</param>
		/// <returns>The number of matching users in the database.</returns>
		public int GetCount(string username, string email)
		{
			// Only when both are null or empty is the cached total returned without a query. An
			// empty string next to a non-empty value still joins the filter as its own LIKE term.
			if (String.IsNullOrEmpty(username) && String.IsNullOrEmpty(email))
				return Count;

			using (SQLiteConnection connection = GetConnection())
			using (SQLiteCommand command = connection.CreateCommand())
			{
				StringBuilder sb = new StringBuilder();

				sb.Append("SELECT count(*) FROM Users");

				// Rows with a NULL Username also match. The username and email conditions are
				// joined by OR, so a row counts if either one matches.
				if (username != null)
				{
					sb.Append(" WHERE (Username IS NULL OR Username LIKE ?)");
					// Parameters are positional and must be added in the order of their ? marks.
					command.Parameters.AddWithValue(null, username);
				}

				if (email != null)
				{
					if (username != null)
						sb.Append(" OR ");
					else
						sb.Append(" WHERE ");

					sb.Append("(EmailAddress IS NULL OR EmailAddress LIKE ?)");
					command.Parameters.AddWithValue(null, email);
				}

				command.CommandText = sb.ToString();

				return Convert.ToInt32(command.ExecuteScalar());
			}
		}

		/// <summary>Adds the specified <paramref name="principal"/> to the database.</summary>
		/// <param name="principal">Principal to add.</param>
		public void Add(DefaultPrincipal principal)
		{
			using (SQLiteConnection connection = GetConnection())
			using (SQLiteCommand command = connection.CreateCommand())
			{
				// Parameters below must follow this column list exactly, one per ?.
				command.CommandText = "INSERT INTO Users (ID, Type, Roles, Enabled, Username, Password, NetAddress, SubnetMask, HostName, EnableMetaData, DisplayName, RealName, EmailAddress, PublicEmailAddress, HomePage, AvatarUrl, UseGravatar, Comments, Role, RegisteredDate, NumberOfPosts, Signature) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";

				command.Parameters.AddWithValue(null, principal.ID);
				// The full type name lets MoveNext pick the class to create. Any name other than
				// the three it knows makes reading throw.
				command.Parameters.AddWithValue(null, principal.GetType().FullName);

				StringBuilder sb = new StringBuilder();

				// Group IDs are joined with ';', so two groups give "guid1;guid2". An empty
				// MemberOf stores "", which reads back as an empty array.
				foreach (Guid g in principal.MemberOf)
				{
					if (sb.Length > 0)
						sb.Append(';');

					sb.Append(g.ToString());
				}

				command.Parameters.AddWithValue(null, sb.ToString());
				command.Parameters.AddWithValue(null, principal.Enabled);
				command.Parameters.AddWithValue(null, principal.Username);

				// Only GenericPrincipal and its subclasses store a password. Every other type
				// stores NULL.
				if (principal is GenericPrincipal)
					command.Parameters.AddWithValue(null, ((GenericPrincipal) principal).Password);
				else
					command.Parameters.AddWithValue(null, null);

				command.Parameters.AddWithValue(null, principal.NetAddress);
				command.Parameters.AddWithValue(null, principal.SubnetMask);
				command.Parameters.AddWithValue(null, principal.HostName);
				command.Parameters.AddWithValue(null, principal.EnableMetaData);
				command.Parameters.AddWithValue(null, principal.DisplayName);
				command.Parameters.AddWithValue(null, principal.RealName);
				command.Parameters.AddWithValue(null, principal.EMailAddress);
				command.Parameters.AddWithValue(null, principal.PublicEMailAddress);
				command.Parameters.AddWithValue(null, principal.HomePage);
				command.Parameters.AddWithValue(null, principal.AvatarUrl);
				command.Parameters.AddWithValue(null, principal.UseGravatar);
				command.Parameters.AddWithValue(null, principal.Comments);
				command.Parameters.AddWithValue(null, principal.Role);
				command.Parameters.AddWithValue(null, principal.RegisteredDate);
				command.Parameters.AddWithValue(null, principal.NumberOfPosts);
				command.Parameters.AddWithValue(null, principal.Signature);

				// Count grows by the affected rows, normally 1. An insert that throws, such as on
				// a duplicate ID, leaves it unchanged.
				for (int rows = command.ExecuteNonQuery(); rows > 0; rows--)
				{
					Interlocked.Increment(ref _iCount);
				}
			}
		}

		/// <summary>Deletes the given principal from the database.</summary>
		/// <param name="principal">Principal to delete.</param>
		public void Delete(DefaultPrincipal principal)
		{
			using (SQLiteConnection connection = GetConnection())
			using (SQLiteCommand command = connection.CreateCommand())
			{
				command.CommandText = "DELETE FROM Users WHERE ID = ?";
				command.Parameters.AddWithValue(null, principal.ID);

				// If no row had that ID, nothing is removed and Count stays the same.
				for (int rows = command.ExecuteNonQuery(); rows > 0; rows--)
				{
					Interlocked.Decrement(ref _iCount);
				}
			}
		}

		/// <summary>Updates the given principal in the database, if possible.</summary>
		/// <param name="principal">Principal to update.</param>
		public void Update(DefaultPrincipal principal)
		{
			using (SQLiteConnection connection = GetConnection())
			using (SQLiteCommand command = connection.CreateCommand())
			{
				// ID and Type are never changed by an update. ID is bound last, for the WHERE
				// clause.
				command.CommandText = "UPDATE Users SET Roles = ?, Enabled = ?, Username = ?, Password = ?, NetAddress = ?, SubnetMask = ?, HostName = ?, EnableMetaData = ?, DisplayName = ?, RealName = ?, EmailAddress = ?, PublicEmailAddress = ?, HomePage = ?, AvatarUrl = ?, UseGravatar = ?, Comments = ?, Role = ?, RegisteredDate = ?, NumberOfPosts = ?, Signature = ? WHERE ID = ?";

				StringBuilder sb = new StringBuilder();

				foreach (Guid g in principal.MemberOf)
				{
					if (sb.Length > 0)
						sb.Append(';');

					sb.Append(g.ToString());
				}

				command.Parameters.AddWithValue(null, sb.ToString());
				command.Parameters.AddWithValue(null, principal.Enabled);
				command.Parameters.AddWithValue(null, principal.Username);

				if (principal is GenericPrincipal)
					command.Parameters.AddWithValue(null, ((GenericPrincipal) principal).Password);
				else
					command.Parameters.AddWithValue(null, null);

				command.Parameters.AddWithValue(null, principal.NetAddress);
				command.Parameters.AddWithValue(null, principal.SubnetMask);
				command.Parameters.AddWithValue(null, principal.HostName);
				command.Parameters.AddWithValue(null, principal.EnableMetaData);
				command.Parameters.AddWithValue(null, principal.DisplayName);
				command.Parameters.AddWithValue(null, principal.RealName);
				command.Parameters.AddWithValue(null, principal.EMailAddress);
				command.Parameters.AddWithValue(null, principal.PublicEMailAddress);
				command.Parameters.AddWithValue(null, principal.HomePage);
				command.Parameters.AddWithValue(null, principal.AvatarUrl);
				command.Parameters.AddWithValue(null, principal.UseGravatar);
				command.Parameters.AddWithValue(null, principal.Comments);
				command.Parameters.AddWithValue(null, principal.Role);
				command.Parameters.AddWithValue(null, principal.RegisteredDate);
				command.Parameters.AddWithValue(null, principal.NumberOfPosts);
				command.Parameters.AddWithValue(null, principal.Signature);
				command.Parameters.AddWithValue(null, principal.ID);

				// An ID with no row updates nothing and raises no error.
				command.ExecuteNonQuery();
			}
		}

		/// <summary>Determines whether this user database contains the specified <paramref name="principal"/>.</summary>
		/// <param name="principal">The principal to search for.</param>
		/// <returns><strong>true</strong> if this user database contains the specified <paramref name="principal"/>, otherwise <strong>false</strong>.</returns>
		public bool Contains(DefaultPrincipal principal)
		{
			using (SQLiteConnection connection = GetConnection())
			using (SQLiteCommand command = connection.CreateCommand())
			{
				command.CommandText = "SELECT ID FROM Users WHERE ID = ?";
				command.Parameters.AddWithValue(null, principal.ID);

				using (IDataReader reader = command.ExecuteReader())
				{
					return reader.Read();
				}
			}
		}

		/// <summary>Retrieves all principals from the database that have a username and/or email address matching the given patterns.</summary>
		/// <param name="username">Username to search for, or <strong>null</strong> to skip a username search.</param>
		/// <param name="email">Email address to search for, or <strong>null</strong> to skip an email address search.</param>
		/// <returns>An enumeration of candidate principals that have a matching username.</returns>
		public IEnumerable<DefaultPrincipal> GetCandidatePrincipals(string username, string email)
		{
			// Matches exactly with =, not LIKE, and returns every row without paging.
			return new UserDatabaseAccessor(this, username, email, null, 0, int.MaxValue, false);
		}

		/// <summary>Returns all principals stored in the database.</summary>
		/// <param name="start">Start position.</param>
		/// <param name="count">Count of entries to return.</param>
		/// <returns>An enumeration of all principals in this user database.</returns>
		public IEnumerable<DefaultPrincipal> Select(int start, int count)
		{
			// start becomes OFFSET and count becomes LIMIT. Start 0 with int.MaxValue returns all
			// rows with no LIMIT clause.
			return new UserDatabaseAccessor(this, null, null, null, start, count, false);
		}

		/// <summary>Returns all principals with a username and/or email address that match the given patterns.</summary>
		/// <param name="start">Start position.</param>
		/// <param name="count">Count of entries to return.</param>
		/// <param name="username">Username in SQL LIKE format, or <strong>null</strong> to always return all users.</param>
		/// <param name="email">Email address in SQL LIKE format, or <strong>null</strong> to always return all email addresses.</param>
		/// <param name="publicEmail">Public email address in SQL LIKE format, or <strong>null</strong> to always return all public email addresses.</param>
		/// <returns>An enumeration of all principals in this user database that match the given username and/or email address patterns.</returns>
		public IEnumerable<DefaultPrincipal> Select(int start, int count, string username, string email, string publicEmail)
		{
			// Patterns use LIKE, so % and _ act as wildcards.
			return new UserDatabaseAccessor(this, username, email, publicEmail, start, count, true);
		}

		/// <summary>Gets the given principal.</summary>
		/// <value>The principal with the given <paramref name="id"/>.</value>
		/// <param name="id">The identifier of the principal to obtain.</param>
		public DefaultPrincipal this[Guid id]
		{
			get
			{
				// ID is the primary key, so at most one row comes back. The first row is returned,
				// or null if there is none.
				foreach (DefaultPrincipal result in new UserDatabaseAccessor(this, id))
				{
					return result;
				}

				return null;
			}
		}

		/// <summary>Sets up a new principal.</summary>
		/// <param name="principal">Principal to set up.</param>
		/// <param name="username">Username of principal, or <strong>null</strong> if the principal does not have a username.</param>
		/// <param name="password">Password of principal, or <strong>null</strong> if the principal does not have a password.</param>
		/// <param name="netAddress">Net address of principal.</param>
		/// <param name="subnetMask">Subnet mask of principal.</param>
		/// <param name="hostName">Host name of principal.</param>
		/// <param name="add">Whether to add the user to the database as part of the setup process. Setting this parameter to <strong>true</strong> will save the changes to the database if possible.</param>
		/// <exception cref="ArgumentException">Thrown if the network address and subnet mask are of different address types, or if another user is already set up with the same username or the same details.</exception>
		public void SetupPrincipal(DefaultPrincipal principal, string username, string password, string netAddress, string subnetMask, string hostName, bool add)
		{
			// Parse throws on a malformed or null address before any state is touched.
			Net.IPAddress netAddr = Net.IPAddress.Parse(netAddress);
			Net.IPAddress maskAddr = Net.IPAddress.Parse(subnetMask);

			if (netAddr.AddressFamily != maskAddr.AddressFamily)
				throw new ArgumentException("The network address and subnet mask addresses must be of the same address type.");

			Type principalType = principal.GetType();

			// Locking this instance keeps the duplicate check and the add together for callers
			// sharing this object. Other instances opening the same file are not covered.
			lock (this)
			{
				principal.Username = username;
				principal.Load();

				// Candidates include rows whose Username is NULL.
				foreach (DefaultPrincipal candidate in GetCandidatePrincipals(username, null))
				{
					// Skips only this very instance, compared by reference.
					if (candidate == principal)
						continue;

					// Duplicates are only looked for among principals of the same type.
					if (candidate.GetType() != principalType)
						continue;

					if (candidate.Username != null && candidate.Username == principal.Username)
						throw new ArgumentException("Another user already exists with this username - please enter a different username");

					// Users without a username are told apart by address, mask and host name.
					if (candidate.Username == null && username == null && candidate.NetAddress == netAddress && candidate.SubnetMask == subnetMask && candidate.HostName == hostName)
						throw new ArgumentException("Another user already exists with the same details - please enter unique details");
				}

				if (password != null && principalType == typeof(GenericPrincipal))
					((GenericPrincipal) principal).SetPassword(password);

				principal.NetAddress = netAddress;
				principal.SubnetMask = subnetMask;
				principal.HostName = hostName;

				// A principal already stored is not written here. Only a new one is added.
				if (add && !Contains(principal))
					Add(principal);
			}
		}

		#endregion

		#region IEnumerable<DefaultPrincipal> Members

		/// <summary>Returns an enumerator over all principals in the database.</summary>
		/// <returns>An enumerator over all principals in this user database.</returns>
		public IEnumerator<DefaultPrincipal> GetEnumerator()
		{
			// Guid.Empty means no ID filter, so every row is returned in username order.
			return new UserDatabaseEnumerator(this, Guid.Empty, null, null, null, 0, int.MaxValue, false);
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region UserDatabaseAccessor class

		private class UserDatabaseAccessor : MarshalByRefObject, IEnumerable<DefaultPrincipal>
		{
			#region Variables

			private UserDatabase	_oDatabase = null;

			private Guid			_oID = Guid.Empty;

			private string			_strUsername = null;
			private string			_strEmailAddress = null;
			private string			_strPublicEmailAddress = null;

			private int				_iStart = 0;
			private int				_iCount = 0;

			private bool			_bLike = false;

			#endregion

			#region Constructor

			/// <summary>
			/// Lookup by a single ID. Guid.Empty would instead list every row.
			/// </summary>
			public UserDatabaseAccessor(UserDatabase database, Guid id)
			{
				_oDatabase = database;
				_oID = id;
			}

			public UserDatabaseAccessor(UserDatabase database, string username, string email, string publicEmail, int start, int count, bool like)
			{
				_oDatabase = database;
				_strUsername = username;
				_strEmailAddress = email;
				_strPublicEmailAddress = publicEmail;
				_iStart = start;
				_iCount = count;
				_bLike = like;
			}

			#endregion

			#region IEnumerable Members

			/// <summary>
			/// Each enumeration gets a fresh enumerator running its own query, so an accessor can
			/// be enumerated more than once.
			/// </summary>
			public IEnumerator<DefaultPrincipal> GetEnumerator()
			{
				return new UserDatabaseEnumerator(_oDatabase, _oID, _strUsername, _strEmailAddress, _strPublicEmailAddress, _iStart, _iCount, _bLike);
			}

			#endregion

			#region IEnumerable Members

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			#endregion
		}

		#endregion

		#region UserDatabaseEnumerator class

		/// <summary>
		/// Keeps the connection, command and reader open between MoveNext calls until Dispose,
		/// which foreach calls.
		/// </summary>
		private class UserDatabaseEnumerator : MarshalByRefObject, IEnumerator<DefaultPrincipal>
		{
			#region Variables

			private UserDatabase	_oDatabase = null;

			private Guid			_oID = Guid.Empty;

			private string			_strUsername = null;
			private string			_strEmailAddress = null;
			private string			_strPublicEmailAddress = null;

			private int				_iStart = 0;
			private int				_iCount = 0;

			private bool			_bLike = false;

			private SQLiteConnection _oConnection = null;
			private SQLiteCommand	_oCommand = null;
			private IDataReader		_oReader = null;

			private DefaultPrincipal _oCurrent = null;

			#endregion

			#region Constructor

			public UserDatabaseEnumerator(UserDatabase database, Guid id, string username, string email, string publicEmail, int start, int count, bool like)
			{
				_oDatabase = database;
				_oID = id;
				_strUsername = username;
				_strEmailAddress = email;
				_strPublicEmailAddress = publicEmail;
				_iStart = start;
				_iCount = count;
				_bLike = like;
			}

			#endregion

			#region IEnumerator Members

			public DefaultPrincipal Current
			{
				get { return _oCurrent; }
			}

			object IEnumerator.Current
			{
				get { return Current; }
			}

			public bool MoveNext()
			{
				// The query is built and run lazily on the first MoveNext.
				if (_oConnection == null)
				{
					_oConnection = _oDatabase.GetConnection();
					_oCommand = _oConnection.CreateCommand();

					StringBuilder sb = new StringBuilder();

					sb.Append("SELECT * FROM Users");

					if (_oID != Guid.Empty)
					{
						sb.Append(" WHERE ID = ?");
						_oCommand.Parameters.AddWithValue(null, _oID);
					}
					else
					{
						if (_strUsername != null)
						{
							// The filters are joined by OR. Exact lookups use = and pattern
							// searches use LIKE.
							sb.AppendFormat(" WHERE (Username IS NULL OR Username {0} ?)", (_bLike ? "LIKE" : "="));
							_oCommand.Parameters.AddWithValue(null, _strUsername);
						}

						if (_strEmailAddress != null)
						{
							if (_strUsername != null)
								sb.Append(" OR ");
							else
								sb.Append(" WHERE ");

							sb.AppendFormat("(EmailAddress IS NULL OR EmailAddress {0} ?)", (_bLike ? "LIKE" : "="));
							_oCommand.Parameters.AddWithValue(null, _strEmailAddress);
						}

						if (_strPublicEmailAddress != null)
						{
							if (_strUsername != null || _strEmailAddress != null)
								sb.Append(" OR ");
							else
								sb.Append(" WHERE ");

							// Unlike the other two filters, there is no IS NULL branch for the
							// public email.
							sb.AppendFormat("(PublicEmailAddress {0} ?)", (_bLike ? "LIKE" : "="));
							_oCommand.Parameters.AddWithValue(null, _strPublicEmailAddress);
						}

						// Ordering by username gives the pages a fixed order.
						sb.Append(" ORDER BY Username");

						// LIMIT is added only when paging is asked for. For example, start 20 with
						// count 10 gives LIMIT 10 OFFSET 20.
						if (_iStart != 0 || _iCount != int.MaxValue)
							sb.AppendFormat(" LIMIT {0} OFFSET {1}", _iCount, _iStart);
					}

					_oCommand.CommandText = sb.ToString();
					_oReader = _oCommand.ExecuteReader();
				}

				if (!_oReader.Read())
					return false;

				// These indexes follow the CREATE TABLE column order.
				Guid id = _oReader.GetGuid(0);
				string type = GetString(_oReader, 1);
				string roles = GetString(_oReader, 2);
				bool enabled = _oReader.GetBoolean(3);
				string username = GetString(_oReader, 4);
				string password = GetString(_oReader, 5);
				string netAddress = GetString(_oReader, 6);
				string subnetMask = GetString(_oReader, 7);
				string hostName = GetString(_oReader, 8);
				bool enableMetaData = _oReader.GetBoolean(9);
				string displayName = GetString(_oReader, 10);
				string realName = GetString(_oReader, 11);
				string emailAddress = GetString(_oReader, 12);
				string publicEmailAddress = GetString(_oReader, 13);
				string homePage = GetString(_oReader, 14);
				string avatarUrl = GetString(_oReader, 15);
				bool useGravatar = _oReader.GetBoolean(16);
				string comments = GetString(_oReader, 17);
				string userRole = GetString(_oReader, 18);
				DateTime registeredDate = _oReader.GetDateTime(19);
				int numberOfPosts = _oReader.GetInt32(20);
				string signature = GetString(_oReader, 21);

				// Only these three stored type names are accepted.
				if (type == typeof(GenericPrincipal).FullName)
				{
					_oCurrent = new GenericPrincipal();
					((GenericPrincipal) _oCurrent).Password = password;
				}
				else if (type == typeof(WindowsGroupPrincipal).FullName)
				{
					_oCurrent = new WindowsGroupPrincipal();
				}
				else if (type == typeof(WindowsUserPrincipal).FullName)
				{
					_oCurrent = new WindowsUserPrincipal();
				}
				else
					throw new ApplicationException("User database is corrupt - unknown user type '" + type + "'");

				_oCurrent.Settings = _oDatabase._oSettings;
				_oCurrent.Database = _oDatabase;

				Guid[] idArray;

				// NULL or empty roles give an empty array. Each part between ';' must parse as a
				// Guid, or the Guid constructor throws.
				if (String.IsNullOrEmpty(roles))
				{
					idArray = new Guid[0];
				}
				else
				{
					string[] groups = roles.Split(';');
					idArray = new Guid[groups.Length];

					for (int i = 0; i < groups.Length; i++)
						idArray[i] = new Guid(groups[i]);
				}

				_oCurrent.ID = id;
				_oCurrent.MemberOf = idArray;
				_oCurrent.Enabled = enabled;
				_oCurrent.Username = username;
				_oCurrent.NetAddress = netAddress;
				_oCurrent.SubnetMask = subnetMask;
				_oCurrent.HostName = hostName;
				_oCurrent.EnableMetaData = enableMetaData;
				_oCurrent.DisplayName = displayName;
				_oCurrent.RealName = realName;
				_oCurrent.EMailAddress = emailAddress;
				_oCurrent.PublicEMailAddress = publicEmailAddress;
				_oCurrent.HomePage = homePage;
				_oCurrent.AvatarUrl = avatarUrl;
				_oCurrent.UseGravatar = useGravatar;
				_oCurrent.Comments = comments;
				_oCurrent.Role = userRole;
				_oCurrent.RegisteredDate = registeredDate;
				_oCurrent.NumberOfPosts = numberOfPosts;
				_oCurrent.Signature = signature;

				return true;
			}

			/// <summary>
			/// A NULL column becomes null instead of making GetString throw.
			/// </summary>
			private static string GetString(IDataReader reader, int index)
			{
				if (reader.IsDBNull(index))
					return null;

				return reader.GetString(index);
			}

			/// <summary>
			/// Disposing resets the enumerator. The next MoveNext reopens the connection and runs
			/// the query again from the start.
			/// </summary>
			public void Reset()
			{
				Dispose();
			}

			#endregion

			#region IDisposable Members

			public void Dispose()
			{
				if (_oReader != null)
				{
					_oReader.Dispose();
					_oReader = null;
				}

				if (_oCommand != null)
				{
					_oCommand.Dispose();
					_oCommand = null;
				}

				if (_oConnection != null)
				{
					_oConnection.Dispose();
					_oConnection = null;
				}
			}

			#endregion
		}

		#endregion
	}
}
