namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// Summary description for FailureTypes.
	/// </summary>
	public enum FailureTypes: short
	{
		/// <summary>
		/// Occurs when a module could not be loaded
		/// </summary>
		ModuleLoadError = 0,

		/// <summary>
		/// No database module could be found
		/// </summary>
		NoDatabaseModule = 1,

		/// <summary>
		/// An error has occurred while pulling a feed from another server
		/// </summary>
		PullFeedError = 2,

		/// <summary>
		/// Occurs when an error has occurred while pushing a article to a feeding server
		/// </summary>
		PushFeedError = 3,

		/// <summary>
		/// Occurs when the server has been contacted and re-started
		/// </summary>
		ServerStart = 4,

		/// <summary>
		/// Occurs when the server has been shut-down
		/// </summary>
		ServerStop = 5,

		/// <summary>
		/// Occurs when a module has exceeded it expiry date
		/// </summary>
		ModuleExpiry = 20,

		/// <summary>
		/// Occurs when a feed of articles is about to be performed
		/// </summary>
		FeedStart = 9,

		/// <summary>
		/// Occurs whent the articles feeding have completed
		/// </summary>
		FeedStop = 10,

		/// <summary>
		/// Occurs when the articles could not be added to the database because one or 
		/// more articles are already there
		/// </summary>
		ArticleRejected = 11,

		/// <summary>
		/// Occurs when the XSLT file specified could not be loaded
		/// </summary>
		InvalidXSLT = 12,

		/// <summary>
		/// Occurs when an attempt is made to insert an article into an index but that article
		/// is already there
		/// </summary>
		DuplicateIndex = 13,

		/// <summary>
		/// Occurs when the search index is starting, and logs information about the number
		/// of objects to index
		/// </summary>
		SearchIndexRebuild = 40,

		/// <summary>
		/// Occurs when an unexpected error has occurred
		/// </summary>
		UnexpectedError = 6,

		/// <summary>
		/// Occurs when an article has been read from an incoming feed, but is in an invalid format
		/// - such as missing headers or mal-formed headers
		/// </summary>
		InvalidArticleFormat = 7,

		/// <summary>
		/// Occurs when an unexpected response has been sent from a feed
		/// </summary>
		UnexpectedResponse = 8,

		/// <summary>
		/// Occurs when the newsgroup cache is about to be rebuilt
		/// </summary>
		RebuildingNewsgroupCache = 14,

		/// <summary>
		/// Occurs when the newsgroup cache was been rebuilt succesfully
		/// </summary>
		RebuiltNewsgroupCache = 15,

		/// <summary>
		/// Occurs when the newsgroup cache is about to be shutdown
		/// </summary>
		ShutdownNewsgroupCache = 16,

		/// <summary>
		/// Occurs when a new newsgroup is created
		/// </summary>
		CreatedNewsgroup = 17,

		/// <summary>
		/// Occurs when a newsgroup is deleted
		/// </summary>
		DeletedNewsgroup = 18,

		/// <summary>
		/// Occurs when an attempt was made to pull a feed and overwrite an article, but the pull feed
		/// overwrite option was turned off
		/// </summary>
		PullFeedOverwriteError = 19,

		/// <summary>
		/// Occurs when a client disconnects from the server
		/// </summary>
		ClientDisconnect = 21,

		/// <summary>
		/// Occurs when an article containing a control message is received, but the message is not
		/// a known control
		/// </summary>
		UnknownControlMessage = 22,

		/// <summary>
		/// Occurs when an article containing a pgp signature is modified
		/// </summary>
		BadPGPSignature = 23,

		/// <summary>
		/// Occurs when a call to an external program fails during a server operation, such as when
		/// trying to call Lynx to convert HTML to plain text
		/// </summary>
		ExternalProgramError = 24,

          /// <summary>
          /// Occurs when the database is upgraded
          /// </summary>
          UpgradedDatabase = 25,

		/// <summary>
		/// Occurs when the newsgroup cache has been started
		/// </summary>
		StartedNewsgroupCache = 26,

		/// <summary>
		/// Occurs when the virtual server cache has been started
		/// </summary>
		StartedVirtualServerCache = 27,

		/// <summary>
		/// Occurs when a database error has taken place
		/// </summary>
		DatabaseError = 28,
		/// <summary>
		/// Occurs when a plugin has failed to execute
		/// </summary>
		PluginError = 29,
		/// <summary>
		/// Occurs when the expiry process has started
		/// </summary>
		ExpireStart = 30,
		/// <summary>
		/// Occurs when the expiry process has stopped
		/// </summary>
		ExpireStop = 31,

		/// <summary>
		/// Occurs when an error has happened while sending an e-mail
		/// </summary>
		EMailError = 32,

		/// <summary>
		/// Occurs when error has happened while creating a blog posting
		/// </summary>
		BlogError = 33,

		/// <summary>
		/// Occurs when the body could not be located for an article
		/// </summary>
		BodyNotFound = 34,

		/// <summary>
		/// Occurs when an invalid user attempted to connect to a server
		/// </summary>
		InvalidUser = 35,

		/// <summary>
		/// Occurs when an error occurred while binding the server to an ip address
		/// and port
		/// </summary>
		BindError = 36,

		/// <summary>
		/// Occurs when an error occurred with the POP3 server
		/// </summary>
		POP3Error = 37,

		/// <summary>
		/// Values are stored as short and are not listed in order, so new members need a unique
		/// number: 41 and above are unused here.
		/// </summary>
		MissingControlGroup = 38,
		CouldNotCreateNewsgroup = 39,

		/// <summary>
		/// Other names of the values above that the modules use
		/// </summary>
		Database = DatabaseError,
		Blog = BlogError,
		BloggingFailures = BlogError,
		MailBodyNotFound = BodyNotFound,

		/// <summary>
		/// Errors of the filtering rules, the database and its LAFS body store, and the TradIndex
		/// history and folders, and of the access monitor
		/// </summary>
		Filtering = 41,
		DatabaseMaintenance = 42,
		LAFSError = 43,
		MissingDatabaseData = 44,
		FolderMoved = 45,
		HistoryRebuildStarted = 46,
		HistoryRebuildFinished = 47,
		Monitor = 48
	}
}
