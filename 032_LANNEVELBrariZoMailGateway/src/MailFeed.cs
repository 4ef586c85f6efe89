using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Xml.Serialization;
using System.Diagnostics;

using LANNEVEL.Common.Collections;
using LANNEVEL.Common.IO;
using LANNEVEL.Common.Net;
using LANNEVEL.Common.Threading;
using LANNEVEL.Common.SmtpServer;
using LANNEVEL.Common.TcpServer;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.AccessControl;


namespace LANNEVEL.BrariZo.MailGateway
{
	/// <summary>
	/// Links a newsgroup (or wildmat of newsgroups) to mail. Articles posted to matching groups go
	/// out to subscribers by SMTP, and mail sent to the list address is posted back into the
	/// newsgroup.
	/// </summary>
	public class MailFeed : MarshalByRefObject, IObjectWithIdentity
	{
		// members
		private Guid					_oID;
		private bool					_bEnabled;
		private string					_strName;
		private string					_strPathName;
		private string					_strNewsgroup;
		private Wildmat					_oNewsgroup;
		private PullFeed				_oPullFeed;
		private PushFeed				_oPushFeed;
		private string					_strSmtpReceiveAddress;
		private string					_strSubscribeAddress;
		private string					_strUnsubscribeAddress;
		private bool					_bInternalMailingList;
		private bool					_bSubscriptionRequired;
		private bool					_bReplyToList;
		private bool					_bBypassAccessControl;
		private ManualResetEvent		_oTerminate;
		private Hashtable				_oConnections;
		private LogFiles				_oLogFiles;
		private int						_iMaxLogs;
		private string					_strWelcomeMessage;
		private string					_strGoodbyeMessage;
		private string					_strWebInfo;
		private string					_strSubjectTag;
		private bool					_bRemoveSubjectTag;
		private VirtualServer			_oServer;


		/// <summary>
		/// Default constructor
		/// </summary>
		public MailFeed()
		{
			// set defaults
			_oID = Guid.NewGuid();
			// The PullFeed and PushFeed setters also point each child feed back at this MailFeed,
			// so the children must be created through these properties rather than through the
			// fields.
			Enabled = true;
			Name = "New mailing list";
			this.PullFeed = new PullFeed();
			this.PushFeed = new PushFeed();
			
			_oConnections = new Hashtable();

			// default settings
			_bSubscriptionRequired = true;
			_bReplyToList = true;

			// Matches the fallback used by the MaxLogs setter.
			_iMaxLogs = 5;
			_bRemoveSubjectTag = true;
		}


		/// <summary>
		/// Unique identifier for mail feed
		/// </summary>
		public Guid ID
		{
			set
			{
				_oID = value;
			}
			get
			{
				return _oID;
			}
		}


		/// <summary>
		/// Indicates whether feed is enabled
		/// </summary>
		public bool Enabled
		{
			set
			{
				_bEnabled = value;
			}
			get
			{
				return _bEnabled;
			}
		}


		/// <summary>
		/// Name for this feed
		/// </summary>
		public string Name
		{
			set
			{
				// remove bad chars
				_strName = value;
				_strPathName = "";
				// PathName keeps only letters and digits and is used as this feed's element in the
				// Path header, e.g. "New mailing list" becomes "Newmailinglist". A name with no
				// letters or digits gives an empty element.
				foreach(char c in _strName)
				{
					if(Char.IsLetterOrDigit(c))
						_strPathName += c;
				}
			}
			get
			{
				return _strName;
			}
		}


		/// <summary>
		/// Get the directory of the mail feed
		/// </summary>
		internal string Path
		{
			get 
			{
				// The directory name is built separately from PathName: invalid file name
				// characters become '_' and spaces are kept. Reading Path creates the directory if
				// it does not exist.
				string name = LANNEVEL.Common.IO.FileName.ReplaceInvalidChars(this.Name, '_');
				string installpath = Modules.InstallPath;
				string feeds = System.IO.Path.Combine(installpath, "Mail Feeds");
				string path = System.IO.Path.Combine(feeds, name);
				if(!Directory.Exists(path))
					Directory.CreateDirectory(path);
				return path;
			}
		}


		/// <summary>
		/// Newsgroup to send articles from - supports wildmats
		/// </summary>
		public string Newsgroup
		{
			set
			{
				_strNewsgroup = value;
				// SendArticle matches against this compiled form, so Newsgroup must be set before
				// any article reaches SendArticle.
				_oNewsgroup = Wildmat.Compile(value);
			}
			get
			{
				return _strNewsgroup;
			}
		}

		
		/// <summary>
		/// Maximum number of log files to create before overwriting
		/// </summary>
		public int MaxLogs
		{
			set
			{
				// Values below 1 reset to the default of 5, not to 1.
				if(value < 1)
					value = 5;
				_iMaxLogs = value;
			}
			get
			{
				return _iMaxLogs;
			}
		}


		/// <summary>
		/// Pull feed settings
		/// </summary>
		public PullFeed PullFeed
		{
			set
			{
				_oPullFeed = value;
				// The value is dereferenced at once, so null throws here.
				_oPullFeed.MailFeed = this;
			}
			get
			{
				return _oPullFeed;
			}
		}


		/// <summary>
		/// Push feed settings
		/// </summary>
		public PushFeed PushFeed
		{
			set
			{
				_oPushFeed = value;
				_oPushFeed.MailFeed = this;
			}
			get
			{
				return _oPushFeed;
			}
		}


		/// <summary>
		/// Incoming mail address which should be intercepted by the mail server
		/// </summary>
		public string SmtpReceiveAddress
		{
			set
			{
				this._strSmtpReceiveAddress = value;
			}
			get
			{
				return this._strSmtpReceiveAddress;
			}
		}
		

		/// <summary>
		/// The email address users should mail in order to subscribe
		/// </summary>
		public string SubscribeAddress
		{
			set
			{
				this._strSubscribeAddress = value;
			}
			get
			{
				return this._strSubscribeAddress;
			}
		}


		/// <summary>
		/// The email address users should mail in order to unsubscribe
		/// </summary>
		public string UnsubscribeAddress
		{
			set
			{
				this._strUnsubscribeAddress = value;
			}
			get
			{
				return this._strUnsubscribeAddress;
			}
		}


		/// <summary>
		/// True if this should be considered an email user mailing list
		/// </summary>
		public bool IsMailingList
		{
			set
			{
				this._bInternalMailingList = value;
			}
			get
			{
				return this._bInternalMailingList;
			}
		}


		/// <summary>
		/// Indicates whether only subscribers can post messages to newsgroups
		/// </summary>
		public bool SubscriptionRequired
		{
			set
			{
				this._bSubscriptionRequired = value;
			}
			get
			{
				return this._bSubscriptionRequired;
			}
		}


		/// <summary>
		/// Indicates whether replies to feed articles should be sent to the list instead of the sender
		/// </summary>
		public bool ReplyToList
		{
			set
			{
				this._bReplyToList = value;
			}
			get
			{
				return this._bReplyToList;
			}
		}


		/// <summary>
		/// Indicates whether subscribers have access to newsgroups regardless of access control settings
		/// </summary>
		public bool BypassAccessControl
		{
			set
			{
				this._bBypassAccessControl = value;
			}
			get
			{
				return this._bBypassAccessControl;
			}
		}

		
		/// <summary>
		/// The welcome message that will be sent to new subscribers
		/// </summary>
		public string WelcomeMessage
		{
			set
			{
				this._strWelcomeMessage = value;
			}
			get
			{
				return this._strWelcomeMessage;
			}
		}

		
		/// <summary>
		/// The goodbye message that will be sent to users after unsubscibing
		/// </summary>
		public string GoodbyeMessage
		{
			set
			{
				this._strGoodbyeMessage = value;
			}
			get
			{
				return this._strGoodbyeMessage;
			}
		}


		/// <summary>
		/// Giving a website describing the list and how to unsubscribe works nicely with some mail readers
		/// </summary>
		public string WebInfo
		{
			set
			{
				this._strWebInfo = value;
			}
			get
			{
				return this._strWebInfo;
			}
		}


		/// <summary>
		/// A tag to add to the beginning of post subjects if non-existent
		/// </summary>
		public string SubjectTag
		{
			set
			{
				this._strSubjectTag = value;
			}
			get
			{
				return this._strSubjectTag;
			}
		}


		/// <summary>
		/// Remove the subject tag when it exists in a message being passed to the list or subscribed users
		/// </summary>
		public bool RemoveSubjectTag
		{
			set
			{
				this._bRemoveSubjectTag = value;
			}
			get
			{
				return this._bRemoveSubjectTag;
			}
		}


		internal string PathName
		{
			get
			{
				return this._strPathName;
			}
		}


		internal ManualResetEvent TerminateEvent
		{
			get
			{
				return this._oTerminate;
			}
		}


		internal VirtualServer VirtualServer
		{
			get
			{
				return this._oServer;
			}
		}


		/// <summary>
		/// The log file children feeds should use
		/// </summary>
		[XmlIgnore()]
		public LogFiles LogFiles
		{
			get
			{
				return this._oLogFiles;
			}
		}


		internal void Load(int server)
		{
			// Zero selects the main virtual server; any other value is a key into the server
			// cache.
			if(server == 0)
				this._oServer = CoreService.Current.VirtualServerCache.MainServer;
			else
				this._oServer = CoreService.Current.VirtualServerCache[server];

			// Created only when missing, because Stop disposes the log files and clears the field.
			// Start repeats this check for the same reason.
			if(this._oLogFiles == null)
				this._oLogFiles = new LogFiles(this);
		}


		internal void Start()
		{
			// check if enabled
			if(!Enabled)
				return;

			// create termination object
			this._oTerminate = new ManualResetEvent(false);

			if(this._oLogFiles == null)
				this._oLogFiles = new LogFiles(this);

			// start pull feed
			if(SmtpReceiveAddress == null || SmtpReceiveAddress == string.Empty)
			{
				if(this._oPullFeed != null)
					this._oPullFeed.Start();
			}

			// start push feed
			if(this._oPushFeed != null)
				this._oPushFeed.Start();
		}


		/// <summary>
		/// The terminate event is signalled first so running threads can exit. The log files are
		/// closed last so the feeds can still log while they stop.
		/// </summary>
		internal void Stop()
		{
			// stop active threads
			if(this._oTerminate != null)
				this._oTerminate.Set();

			// stop pull feed
			if(this._oPullFeed != null)
				this._oPullFeed.Stop();

			// stop push feed
			if(this._oPushFeed != null)
				this._oPushFeed.Stop();

			// close log files
			if(this.LogFiles != null)
			{
				this.LogFiles.Dispose();
				this._oLogFiles = null;
			}
		}


		internal void InjectArticle(MailMessage message, bool pulled, string sender)
		{
			// convert mail message to article
			NewsArticle article = message.ConvertToNewsArticle(Newsgroup);

			// add mail feed to end of path
			string path = article.GetSingleHeaderString(Headers.Path);
			// Appends this feed to the relay path with "!", e.g. "a!b" becomes
			// "a!b!Newmailinglist". A missing header starts a new path.
			if(path == null || path == string.Empty)
				path = this.PathName;
			else
				path = path + "!" + this.PathName;
			article.SetHeaderValue(Headers.Path, path);

			// remove subject tag if one exists
			if(this.RemoveSubjectTag && this.SubjectTag != null && this.SubjectTag != string.Empty)
			{
				// Only the first occurrence of the tag is removed, along with one whitespace
				// character after it, e.g. "Re: [tag] Hi" becomes "Re: Hi".
				int tag = article.Subject.IndexOf(this.SubjectTag);
				if(tag > -1)
				{
					string p1 = article.Subject.Substring(0, tag);
					string p2 = article.Subject.Substring(tag + this.SubjectTag.Length);

					if(p2 != string.Empty && Char.IsWhiteSpace(p2[0]))
						p2 = p2.Substring(1);

					// set new subject
					article.Subject = p1 + p2;
				}
			}

			// retrieve in-reply-to
			string inreplyto = article.GetSingleHeaderString("In-Reply-To");
            
			// retrieve references
			string references = article.GetSingleHeaderString(Headers.References);

			// set references to inreplyto if references not present
			if(inreplyto != null) {
				// check if references missing
				if(references == null)
					references = inreplyto;
				else
					references = references + " " + inreplyto;

				// set references to in-reply-to
				article.SetHeaderValue(Headers.References, references);
			}

			// now attempt to work out thread
			if(inreplyto == null && references == null && article.Subject != null && article.Subject.ToUpper().Trim().StartsWith("RE:"))
			{
				// look for subject
				string subject = article.Subject.ToUpper();
				// Reached only when the mail has neither In-Reply-To nor References. Every leading
				// "RE:" is stripped, e.g. "Re: Re: Hello" becomes "HELLO".
				while(subject.StartsWith("RE:"))
					subject = subject.Substring(3).Trim();

				// get newsgroup
				Newsgroup group = CoreService.Current.NewsgroupCache[this.Newsgroup];
				if(group != null)
				{
					// search articles for subject
					for(int x = group.LastMessageID; x > group.LastMessageID - 100 && x > 0; x--)
					{
						// Checks at most the 100 newest article numbers, newest first, and stops
						// at 1. For example, with LastMessageID 250 it checks 250 down to 151.
						NewsArticle a = group.Articles[x];
						if(a != null)
						{
							// A suffix match, so an older subject such as "Re: Hello" also counts.
							// The newest match wins because of the break below.
							if(a.Subject != null && a.Subject.ToUpper().Trim().EndsWith(subject))
							{
								// work out references
								references = a.GetSingleHeaderString(Headers.References);
								if(references == null)
									references = a.MessageID;
								else
									references = a.MessageID + " " + references;

								// set references
								article.SetHeaderValue(Headers.References, references);
								break;
							}
						}
					}
				}
			}

			// pulled articles and bypassing subscribers use an internal connection without access control checks

			// create connection
			ConnectionData connection;
			// Bypass only applies when SubscriptionRequired is set, because only then has
			// CheckRecipient already confirmed the poster is a subscriber.
			if(pulled || (this.SubscriptionRequired && this.BypassAccessControl))
				connection = ConnectionData.CreateInternalConnection(this._oServer, false);
			else
				connection = new ConnectionData(null, this._oServer);
			// The connection is registered in _oConnections while posting so that SendArticle on
			// this feed can recognise articles this feed injected itself.
			connection.EmailAddress = sender;
			
			// flag connection
			lock(this._oConnections.SyncRoot)
				this._oConnections.Add(connection, connection);

			// post article to server
			try
			{
				// connect
				if(!pulled)
				{
					// Only non-pulled mail uses a real user connection. Pulled articles post over
					// the internal connection without connecting or disconnecting.
					ResponseData response = CoreService.Current.ConnectUser(connection);
					// Throwing here still runs the finally block, so the connection is
					// unregistered and disconnected.
					if(response.ResponseCode == ResponseCode.ServerNotReady)
						throw new ApplicationException(response.ResponseLine);
				}

				// post article
				connection.CurrentCommand = new CommandData("POST");
				// Posting goes through the normal POST command handling, so the core applies its
				// usual processing and responses.
				connection.CurrentCommand.PostedArticle = article;
				CoreService.Current.ProcessCommand(connection);

				// check response
				if(connection.CurrentResponse.ResponseCode == ResponseCode.ArticlePosted)
					((LogFile)this.LogFiles.Current).WriteEntry(EventLogEntryType.Information, "Article stored", article);
				else
					((LogFile)this.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Article rejected - {0}", connection.CurrentResponse.ResponseLine), article);
			}
			finally
			{
				// unflag connection
				lock(this._oConnections.SyncRoot)
					this._oConnections.Remove(connection);

				// disconnect
				if(!pulled)
					CoreService.Current.DisconnectUser(connection);
			}
		}


		/// <summary>
		/// True only while InjectArticle is posting through this connection.
		/// </summary>
		private bool OwnsConnection(ConnectionData connection)
		{
			bool found;
			lock(this._oConnections.SyncRoot)
				found = this._oConnections.ContainsKey(connection);
			return found;
		}


		/// <summary>
		/// Called for every posted article. Non-list feeds skip articles they injected themselves
		/// so mail is not echoed back out. Mailing lists still send them so every subscriber gets a
		/// copy.
		/// </summary>
		internal void SendArticle(ConnectionData connection, string newsgroups)
		{
			// check enabled flag
			if(!Enabled)
				return;

			// check whether we own connection already
			if(!IsMailingList && OwnsConnection(connection))
				return;

			// reference
			NewsArticle article = connection.CurrentCommand.PostedArticle;
			
			// check for match
			if(!this._oNewsgroup.Match(newsgroups))
				return;
		
			// if push - send article
			if(this.PushFeed != null)
            {
				// check if we need to change reply to
				bool changed = false;
				// The article is copied before any change so the stored article keeps its original
				// headers. Replies are then directed to the list address.
				if(this.ReplyToList && this.SmtpReceiveAddress != null && this.SmtpReceiveAddress != string.Empty)
				{
					article = new NewsArticle(article);
					article.SetHeaderValue("Reply-To", this.SmtpReceiveAddress);

					changed = true;
				}

				// check if we need to add subject tag
				if(this.IsMailingList && this.SubjectTag != string.Empty && this.SubjectTag != null && article.Subject.IndexOf(this.SubjectTag) == -1)
				{
					// check article duplication
					if(!changed)
					{
						// Copied at most once, even when both Reply-To and the subject are
						// changed.
						article = new NewsArticle(article);
						changed = true;
					}

					// modify subject - which is tricky due to follow ups
					string subject = article.Subject;
					int ins = 0;
					// Moves ins past the last "re:" or "fw:" found anywhere in the subject,
					// ignoring case. For example, "Re: Fw: Hello" gives ins 7 and the subject "Re:
					// Fw: [tag] Hello". With no match the tag is prefixed instead.
					while(subject.IndexOf("re:", ins, StringComparison.InvariantCultureIgnoreCase) != -1 || subject.IndexOf("fw:", ins, StringComparison.InvariantCultureIgnoreCase) != -1)
						ins = Math.Max(subject.IndexOf("re:", ins, StringComparison.InvariantCultureIgnoreCase), subject.IndexOf("fw:", ins, StringComparison.InvariantCultureIgnoreCase)) + 3;
					if(ins == 0)
						subject = this.SubjectTag + " " + subject;
					else
						subject = subject.Insert(ins, " " + this.SubjectTag);

					article.Subject = subject;
				}
				
				// send article to every recipient
				PushFeed.SendArticle(article);
			}
		}
	}
}
