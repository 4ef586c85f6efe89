using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;

using LANNEVEL.Common.Collections;
using LANNEVEL.Common.IO;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.NewsFeeds
{
	#region NewsFeed Class

	/// <summary>
	/// The NewsFeed class represents a news feed that will be downloaded and processed by MP News.
	/// </summary>
	public class NewsFeed : MarshalByRefObject, IDisposable, ICloneable, IObjectWithIdentity {

		#region Private Variables

		/// <summary>
		/// The unique identifier of the NewsFeed.
		/// </summary>
		private Guid		_oID;

		/// <summary>
		/// The name of the feed.
		/// </summary>
		private string		_strName;

		/// <summary>
		/// Flag indicating if the feed is enabled.
		/// </summary>
		private bool		_bEnabled;

		/// <summary>
		/// The name of the server used for the feed.
		/// </summary>
		private string		_strServer;

		/// <summary>
		/// The port to use when connecting to the server.
		/// </summary>
		private int			_iPort;

		/// <summary>
		/// The username to use when connecting to the server.
		/// </summary>
		private string		_strUsername;

		/// <summary>
		/// The password to use when connecting to the server.
		/// </summary>
		private string		_strPassword;

		/// <summary>
		/// The pull feed.
		/// </summary>
		private PullFeed	_oPullFeed;

		/// <summary>
		/// The push feed.
		/// </summary>
		private PushFeed	_oPushFeed;

		/// <summary>
		/// Event that will be signalled when the news feed is terminated.
		/// </summary>
		private ManualResetEvent _oTerminate;

		/// <summary>
		/// Log files.
		/// </summary>
		private LogFiles	_oLogFiles;

		/// <summary>
		/// The maximum number of log files that will be preserved before they are deleted.
		/// </summary>
		private int			_iMaxLogs;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="T:NewsFeed"/> class.
		/// </summary>
		public NewsFeed() {
			// The event starts unsignalled; Stop sets it and Start resets it again.
			_oTerminate		= new ManualResetEvent(false);
			_oID			= Guid.NewGuid();
			_strName		= "New feed";
			_bEnabled		= true;
			_strServer		= String.Empty;
			// 119 is the standard NNTP port.
			_iPort			= 119;
			_strUsername	= String.Empty;
			_strPassword	= String.Empty;
			_iMaxLogs		= 5;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose() {
			if (_oPullFeed != null) {
				_oPullFeed.Dispose();
				_oPullFeed = null;
			}

			if (_oPushFeed != null) {
				_oPushFeed.Dispose();
				_oPushFeed = null;
			}
		}

		#endregion

		#region Public Properties

		#region ID

		/// <summary>
		/// Gets or sets the ID of the news feed.
		/// </summary>
		/// <value>The ID of the news feed.</value>
		public Guid ID {
			get {
				return _oID;
			}
			set {
				_oID = value;
			}
		}

		#endregion

		#region Name

		/// <summary>
		/// Gets or sets the name of the news feed.
		/// </summary>
		/// <value>The name of the news feed.</value>
		public string Name {
			get {
				return _strName;
			}
			set {
				_strName = value;
			}
		}

		#endregion

		#region Path

		/// <summary>
		/// Gets the path to the news feed.
		/// </summary>
		/// <value>The path to the new feed.</value>
		internal string Path {
			get {
				// Characters that are invalid in file names become '_'. The folder therefore
				// follows the current Name, and renaming the feed moves its logs to another
				// folder.
				string name			= LANNEVEL.Common.IO.FileName.ReplaceInvalidChars(this.Name, '_');
				string basePath		= LANNEVEL.BrariZo.Common.Modules.InstallPath;
				string newsFeedPath	= System.IO.Path.Combine(basePath, "News Feeds");
				string	path		= System.IO.Path.Combine(newsFeedPath, name);
				// Every read of Path creates the folder if it does not exist yet.
				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);
				return path;
			}
		}

		#endregion

		#region Enabled

		/// <summary>
		/// Gets or sets a value indicating whether the feed is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public bool Enabled {
			get {
				return _bEnabled;
			}
			set {
				_bEnabled = value;
			}
		}

		#endregion

		#region Server

		/// <summary>
		/// Gets or sets the server for the news feed.
		/// </summary>
		/// <value>The server for the news feed.</value>
		public string Server {
			get {
				return _strServer;
			}
			set {
				_strServer = value;
			}
		}

		#endregion

		#region Port

		/// <summary>
		/// Gets or sets the port to use when connecting to the server for files.
		/// </summary>
		/// <value>The port to use when connecting to the server for files.</value>
		public int Port {
			get {
				return _iPort;
			}
			set {
				_iPort = value;
			}
		}

		#endregion

		#region Username

		/// <summary>
		/// Gets or sets the username to use when connecting to the server for files.
		/// </summary>
		/// <value>The username to use when connecting to the server for files.</value>
		public string Username {
			get {
				return _strUsername;
			}
			set {
				_strUsername = value;
			}
		}

		#endregion

		#region Password

		/// <summary>
		/// Gets or sets the password to use when connecting to the server for files.
		/// </summary>
		/// <value>The password to use when connecting to the server for files.</value>
		public string Password {
			get {
				return _strPassword;
			}
			set {
				_strPassword = value;
			}
		}

		#endregion

		#region MaxLogs

		/// <summary>
		/// Gets or sets the maximum number of log files that will be preserved before they are deleted.
		/// </summary>
		/// <value>The maximum number of logs.</value>
		public int MaxLogs {
			get {
				return _iMaxLogs;
			}
			set {
				_iMaxLogs = value;
			}
		}

		#endregion

		#region PullFeed

		/// <summary>
		/// Gets or sets the pull feed.
		/// </summary>
		/// <value>The pull feed.</value>
		public PullFeed PullFeed {
			get {
				return _oPullFeed;
			}
			set {
				// Assigning a feed makes this instance its owner, so a feed taken from a clone or
				// another NewsFeed points back here.
				if (value != null)
					value.NewsFeed = this;
				_oPullFeed = value;
			}
		}

		/// <summary>
		/// Creates a new pull feed object if a pull feed has not already been created.
		/// </summary>
		public void CreatePullFeed() {
			// An existing pull feed is kept, so calling this again does not discard its state.
			if (_oPullFeed == null)
				_oPullFeed = new PullFeed(this);
		}

		#endregion

		#region PushFeed

		/// <summary>
		/// Gets or sets the push feed.
		/// </summary>
		/// <value>The push feed.</value>
		public PushFeed PushFeed {
			get {
				return _oPushFeed;
			}
			set {
				if (value != null)
					value.NewsFeed = this;
				_oPushFeed = value;
			}
		}

		/// <summary>
		/// Creates a new push feed object if a push feed has not already been created.
		/// </summary>
		public void CreatePushFeed() {
			if (_oPushFeed == null)
				_oPushFeed = new PushFeed(this);
		}

		#endregion

		#region TerminateEvent

		/// <summary>
		/// Gets the terminate event that will be signalled when the feed is terminated.
		/// </summary>
		/// <value>The terminate event.</value>
		internal ManualResetEvent TerminateEvent {
			get {
				return _oTerminate;
			}
		}

		#endregion

		#region LogFiles

		/// <summary>
		/// Gets the log files.
		/// </summary>
		/// <value>The log files.</value>
		[XmlIgnore()]
		public LogFiles LogFiles {
			get {
				return _oLogFiles;
			}
		}

		#endregion

		#endregion

		#region Public Methods

		/// <summary>
		/// Parses the response line.
		/// </summary>
		/// <param name="line">The line.</param>
		/// <param name="code">The code.</param>
		/// <param name="description">The description.</param>
		public void ParseResponseLine(string line, ref int code, ref string description) {
			// A null line leaves code and description as the caller passed them.
			if (line == null)
				return;
			// A line must start with three digits. With "200 ready", code is 200 and description
			// is "ready". With "200" or "200 ", description is empty.
			if (line.Length < 3)
				throw new FormatException(String.Format("Incorrectly formatted response line - {0}", line));
			try {
				code = int.Parse(line.Substring(0, 3), System.Globalization.CultureInfo.InvariantCulture);
				if (line.Length > 4)
					description = line.Substring(4);
				else
					description = String.Empty;
			}
			catch {
				// A parse failure is rethrown as a FormatException that carries the whole line.
				throw new FormatException(String.Format("Incorrectly formatted response line - {0}", line));
			}
		}

		/// <summary>
		/// Connects to server.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="counter">The counter.</param>
		/// <param name="reader">The reader.</param>
		/// <param name="writer">The writer.</param>
		public void ConnectToServer(
			TcpClient client,
			System.Diagnostics.PerformanceCounter counter,
			ref BinaryLineReader reader,
			ref StreamWriter writer) 
		{
			// Both timeouts are in milliseconds, so 180000 means a read or write may block for up
			// to three minutes before it fails.
			client.ReceiveTimeout = 180000;
			client.SendTimeout = 180000;
			// NoDelay turns off Nagle batching, so each short command line is sent at once instead
			// of waiting to be merged with later data.
			client.NoDelay = true;
			
			client.Connect(this.Server, this.Port);
			Stream stream = client.GetStream();
			// When a counter is given, the network stream is wrapped so that the reader and writer
			// below both go through it.
			if (counter != null)
				stream = new InstrumentedStream(counter, stream);
			reader = new BinaryLineReader(stream);
			writer = new StreamWriter(stream);
			writer.NewLine = "\r\n";
			// AutoFlush makes each WriteLine reach the server before the matching ReadStringLine,
			// so a command is never left in the buffer while its reply is awaited.
			writer.AutoFlush = true;

			// The server speaks first. In NNTP, 200 and 201 both accept the connection; they
			// differ only in whether posting is allowed. Any other code ends the logon.
			string line = reader.ReadStringLine();
			int code = 0;
			string desc = String.Empty;
			// If the line is null, ParseResponseLine leaves code at 0, so the check below throws.
			this.ParseResponseLine(line, ref code, ref desc);
			if (code != 200 && code != 201)
				throw new UnexpectedResponseException(String.Format("Could not log on to feed {0} - {1}", this.Name, desc));

			// Credentials are only sent when a username is set. 381 asks for the password and 281
			// accepts it. Any other reply throws, and the connection is left open for the caller
			// to close.
			if (this.Username != null && this.Username != String.Empty) {
				writer.WriteLine("AUTHINFO USER {0}", this.Username);
				line = reader.ReadStringLine();
				// If this line is null, code keeps its earlier value of 200 or 201, and the 381
				// check then fails.
				this.ParseResponseLine(line, ref code, ref desc);
				if (code != 381)
					throw new UnexpectedResponseException(String.Format("Could not log on to feed {0} - {1}", this.Name, desc));
				writer.WriteLine("AUTHINFO PASS {0}", this.Password);
				line = reader.ReadStringLine();
				this.ParseResponseLine(line, ref code, ref desc);
				if (code != 281)
					throw new UnexpectedResponseException(String.Format("Could not log on to feed {0} - {1}", this.Name, desc));
			}
		}

		/// <summary>
		/// Starts the pull and push feeds.
		/// </summary>
		public void Start() {
			// A disabled feed starts nothing and does not create log files.
			if (!this.Enabled)
				return;

			// The reset is needed so that a feed stopped earlier can run again.
			if (this.TerminateEvent != null)
				this.TerminateEvent.Reset();

			// Log files are created before the feeds start, and Stop releases them again.
			if (_oLogFiles == null)
				_oLogFiles = new LogFiles(this);

			if (this.PullFeed != null)
				this.PullFeed.Start();

			if (this.PushFeed != null)
				this.PushFeed.Start();
		}

		/// <summary>
		/// Stops the pull and push feeds.
		/// </summary>
		public void Stop() {
			// The terminate event is signalled before either feed is stopped.
			if (this.TerminateEvent != null)
				this.TerminateEvent.Set();

			if (this.PullFeed != null)
				this.PullFeed.Stop();

			if (this.PushFeed != null)
				this.PushFeed.Stop();

			// Log files are disposed only after both feeds have been stopped.
			if (this.LogFiles != null) {
				this.LogFiles.Dispose();
				_oLogFiles = null;
			}
		}

		/// <summary>
		/// Load log files for feed from the file system.
		/// </summary>
		internal void Load() {
			// Ignore if shutting down
			if (CoreService.Current.ShuttingDown)
				return;

			// Load logs
			if (this.LogFiles == null)
				_oLogFiles = new LogFiles(this);

			// Load groups and groupLists
			if (this.PullFeed != null)
				this.PullFeed.Load();
		}

		/// <summary>
		/// Only the pull feed is saved. Log files are then released, and Load or Start creates them
		/// again.
		/// </summary>
		internal void Save() {
			if (this.PullFeed != null)
				this.PullFeed.Save(false);
			if (this.LogFiles != null) {
				this.LogFiles.Dispose();
				_oLogFiles = null;
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public object Clone() {
			// The clone gets a fresh ID from the constructor, and Enabled keeps its default of
			// true. Only the fields listed below are carried over.
			NewsFeed feed = new NewsFeed();
			feed.Name		= this.Name;
			feed.Password	= this.Password;
			feed.Port		= this.Port;
			feed.Server		= this.Server;
			feed.Username	= this.Username;
			feed.MaxLogs	= this.MaxLogs;

			// Assigning through the property makes the cloned feeds belong to the new NewsFeed.
			if (this.PullFeed != null)
				feed.PullFeed = (PullFeed) this.PullFeed.Clone();
			if (this.PushFeed != null)
				feed.PushFeed = (PushFeed) this.PushFeed.Clone();

			return feed;
		}

		/// <summary>
		/// Copies the specified news feed.
		/// </summary>
		/// <param name="copy">The copy.</param>
		/// <param name="resetGroupList">if set to <c>true</c> resets the group list.</param>
		public void Copy(NewsFeed copy, bool resetGroupList) {
			this.Name		= copy.Name;
			this.Password	= copy.Password;
			this.Port		= copy.Port;
			this.Server		= copy.Server;
			this.Username	= copy.Username;
			this.MaxLogs	= copy.MaxLogs;

			// A missing pull or push feed is created before it is copied into. A feed that exists
			// here but not in the source is kept unchanged.
			if (this.PullFeed == null && copy.PullFeed != null)
				this.CreatePullFeed();
			if (copy.PullFeed != null)
				this.PullFeed.Copy(copy.PullFeed, resetGroupList);
			if (this.PushFeed == null && copy.PushFeed != null)
				this.CreatePushFeed();
			if (copy.PushFeed != null)
				this.PushFeed.Copy(copy.PushFeed);
		}
		#endregion
	}

	#endregion

	#region LogFiles Class

	/// <summary>
	/// The LogFiles class represents a collection of LogFile objects.
	/// </summary>
	public class LogFiles : RolloverLogFiles {

		#region Private Variables

		/// <summary>
		/// The feed that the log files belong to.
		/// </summary>
		private NewsFeed	_oFeed;

		/// <summary>
		/// Use to synchronize writing to the log file.
		/// </summary>
		private object		_oSyncLock;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="T:LogFiles"/> class.
		/// </summary>
		/// <param name="feed">The feed.</param>
		public LogFiles(NewsFeed feed) : base(feed.Path) {
			// MaxLogs reads _oFeed, so the field is set before Initialize runs.
			_oFeed		= feed;
			_oSyncLock	= new object();

			base.Initialize();
		}

		#endregion

		#region Internal Properties

		/// <summary>
		/// Gets the <see cref="T:NewsFeed"/> that the log files represent.
		/// </summary>
		/// <value>The <see cref="T:NewsFeed"/>.</value>
		internal NewsFeed Feed {
			get {
				return _oFeed;
			}
		}

		#endregion

		#region Protected Properties

		/// <summary>
		/// Gets the maximum number of log files.
		/// </summary>
		/// <value>The maximum number of logs.</value>
		protected override int MaxLogs {
			get {
				return _oFeed.MaxLogs;
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Creates the log file.
		/// </summary>
		/// <param name="date">The date.</param>
		/// <returns></returns>
		protected override RolloverLogFile CreateLogFile(DateTime date) {
			// Only one log file exists per date: an existing file for the date is returned, and a
			// new one is added only when none matches.
			lock (_oSyncLock) {
				RolloverLogFile file;
				foreach (RolloverLogFile logFile in this) {
					if (logFile.Date == date)
						return logFile;
				}

				file = new LogFile(this, date);
				base.Add(file);
				return file;
			}
		}

		#endregion
	}

	#endregion

	#region LogFile Class

	/// <summary>
	/// The LogFile class represents a log file of log entries.
	/// </summary>
	public class LogFile : RolloverLogFile {

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="T:LogFile"/> class.
		/// </summary>
		/// <param name="logFiles">The log files.</param>
		/// <param name="date">The date.</param>
		public LogFile(LogFiles logFiles, DateTime date) : base(logFiles, date) { }

		#endregion

		#region Internal Methods

		/// <summary>
		/// Writes the log entry using the supplied information.
		/// </summary>
		/// <param name="severity">The severity.</param>
		/// <param name="message">The message.</param>
		/// <param name="article">The article.</param>
		internal void WriteEntry(System.Diagnostics.EventLogEntryType severity, string message, NewsArticle article) {
			// If there is no article, the message ID column is written empty.
			string messageID = String.Empty;
			if (article != null)
				messageID = article.MessageID;
			this.WriteEntry(severity, message, messageID, article != null);
		}

		/// <summary>
		/// Writes a log entry using the supplied information.
		/// </summary>
		/// <param name="severity">The severity.</param>
		/// <param name="message">The message.</param>
		/// <param name="messageID">The message ID.</param>
		/// <param name="useMessageID">if set to <c>true</c> uses the message ID.</param>
		internal void WriteEntry(System.Diagnostics.EventLogEntryType severity, string message, string messageID, bool useMessageID) {
			if (messageID == null)
				messageID = String.Empty;
			// Tabs and CRLF pairs are replaced with spaces, so each entry stays on one line with
			// four tab-separated fields. A lone LF or CR is left as it is.
			message = message.Replace('\t', ' ').Replace("\r\n", " ");
			// The fields are the local time in the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss), the
			// severity name such as Error, the message, and the message ID.
			base.WriteEntry(String.Format("{0}\t{1}\t{2}\t{3}",
				DateTime.Now.ToString("s", CultureInfo.InvariantCulture),
				severity, message, messageID));
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Parses the specified contents.
		/// </summary>
		/// <param name="contents">The contents.</param>
		/// <returns></returns>
		protected override object Parse(string contents) {
			// Reading stored entries is handed to LogEntry.Parse, which has to match the
			// four-field layout written above.
			return LogEntry.Parse(contents);
		}

		#endregion
	}

	#endregion
}
