using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using System.Xml.Serialization;

using LANNEVEL.Common;
using LANNEVEL.Common.Collections;
using LANNEVEL.Common.Threading;
using LANNEVEL.Common.IO;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.NewsFeeds
{
	/// <summary>
	/// Contains details of a push feed to be sent to another NNTP server.
	/// </summary>
	public class PushFeed : Feed
	{
		private PushMethod _eMethod;
		private string _strWildmat;
		private Wildmat _oWildmat;
		private string _strPath;

		/// <summary>
		/// Articles waiting for a worker; each enqueue is paired with one semaphore release, so the
		/// semaphore count tracks the number of entries.
		/// </summary>
		private Queue _oQueue;
		/// <summary>
		/// Articles cancelled while still queued. They stay in the queue and are dropped only when
		/// a worker dequeues them, so a removal never has to search the queue.
		/// </summary>
		private ArrayList _oRemoved;
		private Semaphore _oSemaphore;
		/// <summary>
		/// Articles handed to a worker and not yet finished, including those waiting on a retry
		/// delay. Stop saves them to the backlog so they are sent again after a restart.
		/// </summary>
		private ArrayList _oSending;
		private StringCollection _oBacklog;
		private int _iRetryLimit;
		private int _iRetryDelay;
		/// <summary>
		/// Maps article to the number of times it has been queued. The first queue counts as 1, so
		/// a RetryLimit of 5 allows four resends after the first attempt.
		/// </summary>
		private Hashtable _oRetryAttempts;

		private RetryDelayManager _oRetryDelay;

		private bool _bKeepOriginalHeaders;
		private bool _bNumberingServer;

		/// <summary>
		/// Creates a new push feed.
		/// </summary>
		/// <param name="feed">The owning NewsFeed object.</param>
		public PushFeed(NewsFeed feed) : this()
		{
			NewsFeed = feed;
		}

		/// <summary>
		/// Creates a new push feed.
		/// </summary>
		public PushFeed()
		{
			_oQueue = new Queue();
			_oRemoved = new ArrayList();
			// Starts at zero so workers block in GetArticle until QueueArticle releases it.
			_oSemaphore = new Semaphore(0, int.MaxValue);
			_oSending = ArrayList.Synchronized(new ArrayList());

			_strWildmat = string.Empty;
			_strPath = string.Empty;

			_iRetryLimit = 5;
			_iRetryDelay = 30;

			_oRetryAttempts = Hashtable.Synchronized(new Hashtable());
			_oRetryDelay = new RetryDelayManager(this);

			_bKeepOriginalHeaders = true;
		}

		/// <summary>
		/// The owning NewsFeed object.
		/// </summary>
		[XmlIgnore]
		public override NewsFeed NewsFeed
		{
			get { return base.NewsFeed; }
			set
			{
				base.NewsFeed = value;	// parent first so that ID property gets initialised
				// These counters are keyed by the feed name, so they can only be built once the
				// owning NewsFeed is assigned.
				_oBytesCounter = new System.Diagnostics.PerformanceCounter("BrariZo Feeds", "Push feed bytes/sec", NewsFeed.Name, false);
				_oArticlesCounter = new System.Diagnostics.PerformanceCounter("BrariZo Feeds", "Push feed articles/sec", NewsFeed.Name, false);
			}
		}

		/// <summary>
		/// Specifies the method that should be used when pushing
		/// NNTP articles.
		/// </summary>
		/// <remarks>
		/// <para>Some servers will accept either method, while others
		/// may only accept one or the other.  If in doubt, specify
		/// <see cref="PushMethod.IHAVE"/>, as this works with most
		/// servers.</para>
		/// </remarks>
		public PushMethod Method
		{
			get { return _eMethod; }
			set { _eMethod = value; }
		}

		/// <summary>
		/// A wildmat expression used to select the newsgroupss that should
		/// be pushed.
		/// </summary>
		public string Wildmat
		{
			get { return _strWildmat; }
			set
			{
				_strWildmat = value;
				// Kept compiled with the pattern text; while it is null, SendArticle matches
				// nothing.
				_oWildmat = LANNEVEL.BrariZo.Common.Wildmat.Compile(value);
			}
		}

		/// <summary>
		/// The value to insert in the path header when articles are
		/// pushed to the remote server.
		/// </summary>
		public string Path
		{
			get { return _strPath; }
			set { _strPath = value; }
		}

		/// <summary>
		/// List of article message-ids that should be queued
		/// for pushing next time this push feed is started.
		/// </summary>
		/// <remarks>
		/// <para>This is initialised when the feed is stopped.  Once
		/// the feed is started, the backlog is cleared.</para>
		/// </remarks>
		public StringCollection Backlog
		{
			get { return _oBacklog; }
			set { _oBacklog = value; }
		}

		/// <summary>
		/// The number of times to retry sending articles that were
		/// rejected by the remote server.
		/// </summary>
		public int RetryLimit
		{
			get { return _iRetryLimit; }
			set { _iRetryLimit = value; }
		}

		/// <summary>
		/// The number of seconds to wait between retry attempts.
		/// </summary>
		public int RetryDelay
		{
			get { return _iRetryDelay; }
			set { _iRetryDelay = value; }
		}

		/// <summary>
		/// If true (default), the original headers of the article will
		/// be preserved when pushing the article.  Otherwise, all
		/// custom headers added for BrariZo, as well as all X-
		/// extended headers, will be removed.
		/// </summary>
		public bool KeepOriginalHeaders
		{
			get { return _bKeepOriginalHeaders; }
			set { _bKeepOriginalHeaders = value; }
		}

		/// <summary>
		/// If true, the remote server will be considered the numbering
		/// server for this feed.
		/// </summary>
		public bool NumberingServer
		{
			get { return _bNumberingServer; }
			set { _bNumberingServer = value; }
		}

		internal Semaphore Semaphore { get { return _oSemaphore; } }

		/// <summary>
		/// <para>This method is overriden by subclasses to create an object
		/// that implements <see cref="FeedWorker"/>.</para>
		/// </summary>
		/// <param name="index">The index of this worker object in the worker array.</param>
		/// <returns>An implementation of <see cref="FeedWorker"/>.</returns>
		protected override FeedWorker CreateWorker(int index)
		{
			return new PushFeedWorker(this);
		}

		/// <summary>
		/// Called when the process containing this feed is started;
		/// could be the admin interface, BrariZo service, or a user
		/// application using the BrariZo dlls.
		/// </summary>
		/// <remarks>
		/// <para>Start is called after the feed objects are initialised
		/// and loaded from the database, immediately before the worker
		/// threads are started.</para>
		/// </remarks>
		public override void Start()
		{
			// add backlog articles to send queue
			if ( _oBacklog != null )
			{
				NewsArticle article;
				foreach ( string msgid in _oBacklog )
				{
					// Message-ids are looked up again on the main server; articles that no longer
					// exist there are skipped.
					article = CoreService.Current.VirtualServerCache.MainServer.Articles[msgid];
					if ( article != null )
					{
						QueueArticle(article);
					}
				}
				// Cleared so that a later Stop builds a fresh list and a second Start does not
				// queue the same articles again.
				_oBacklog = null;
			}
			base.Start();
		}

		/// <summary>
		/// Called when the process containing this feed is stopped, whether
		/// this is a normal process termination, an unhandled exception, or
		/// a kill.
		/// </summary>
		/// <remarks>
		/// Stop is called immediately after the worker threads have stopped,
		/// but before the feed object is saved.
		/// </remarks>
		public override void Stop()
		{
			// Workers stop first, so neither collection changes while the backlog is read below.
			base.Stop();
			// Pending retry timers are cancelled. Their articles are still in the sending list, so
			// they are saved with it.
			_oRetryDelay.Stop();
			// compile list of backlog for next start
			if ( _oQueue.Count > 0 || _oSending.Count > 0 )
			{
				_oBacklog = new StringCollection();
				lock ( _oQueue.SyncRoot ) lock ( _oRemoved.SyncRoot )
				while ( _oQueue.Count > 0 )
				{
					_oSemaphore.WaitOne(0);
					NewsArticle article = (NewsArticle) _oQueue.Dequeue();
					if ( _oRemoved.Contains(article) )
					{
						_oRemoved.Remove(article);
						continue;
					}
					_oBacklog.Add(article.MessageID);
				}
				foreach ( NewsArticle sending in _oSending )
				{
					_oBacklog.Add(sending.MessageID);
				}
			}
		}

		/// <summary>
		/// Called when the administrator posts an article to the server.
		/// </summary>
		/// <param name="article">The article to sent.</param>
		/// <returns>True if the article meets the newsgroups pattern defined for the feed and does
		/// not match the path header; otherwise false.</returns>
		public bool SendArticle(NewsArticle article)
		{
			string newsgroups = article.Newsgroups;

			if (newsgroups == null)
			{
				return false;
			}
			else
			{
				// With no pattern set, the feed accepts nothing.
				if ( _oWildmat == null || !_oWildmat.Match(newsgroups) )
				{
					return false;
				}

				string path = article.GetSingleHeaderString(Headers.Path);
				if ( path != null )
				{
					// Loop prevention: a Path entry equal to this feed's Path value, in any case,
					// means the article has already passed through, so it is not sent back. For
					// "a!peer!b" with Path "PEER", the article is refused.
					string[] paths = path.Split('!');
					foreach ( string p in paths )
					{
						if ( CaseInsensitiveComparer.DefaultInvariant.Compare(p, Path) == 0 )
						{
							return false;
						}
					}
				}

				QueueArticle(article);

				return true;
			}
		}

		/// <summary>
		/// Called when the feed is acting as the numbering server.
		/// </summary>
		/// <param name="article">The article to send.</param>
		/// <returns>False if the remote server is not the numbering server; otherwise
		/// the result of <see cref="SendArticle"/>.</returns>
		public bool NumberArticle(NewsArticle article)
		{
			if (!NumberingServer)
			{
				return false;
			}
			else
			{
				return SendArticle(article);
			}
		}

		internal NewsArticle GetArticle()
		{
			NewsArticle article;
			while ( true )
			{
				// One wait per dequeue. A cancelled entry still used up a release, so the loop
				// waits again for the next one.
				_oSemaphore.WaitOne();
				lock ( _oQueue.SyncRoot )
				{
					article = (NewsArticle) _oQueue.Dequeue();
				}
				lock ( _oRemoved.SyncRoot )
				{
					// Each cancellation mark is used up once, so the same article can be queued
					// again later and still be sent.
					if ( _oRemoved.Contains(article) )
					{
						_oRemoved.Remove(article);
						continue;
					}
				}
				break;
			}

			_oSending.Add(article);

			return article;
		}

		internal void FinishedArticle(NewsArticle article, bool retry)
		{
			if ( retry )
			{
				// The count was incremented on every queue, so this compares total attempts, not
				// retries, against the limit.
				if ( (int) _oRetryAttempts[article] < RetryLimit )
				{
					// The article stays in the sending list while its delay runs, so a Stop during
					// the wait still saves it.
					_oRetryDelay.Retry(article);
					return;
				}
				else
				{
					((LogFile)NewsFeed.LogFiles.Current).WriteEntry(System.Diagnostics.EventLogEntryType.Warning, "Article exceeded rejection retry limit", article);
				}
			}

			_oSending.Remove(article);
			_oRetryAttempts.Remove(article);
		}

		private void QueueArticle(NewsArticle article)
		{
			if ( _oRetryAttempts.ContainsKey(article) )
			{
				_oRetryAttempts[article] = (int) _oRetryAttempts[article] + 1;
			}
			else
			{
				_oRetryAttempts.Add(article, 1);
			}

			lock ( _oQueue.SyncRoot )
			{
				_oQueue.Enqueue(article);
			}
			// After a retry the article returns to the queue, so it is taken off the sending list
			// to avoid listing it twice in the backlog.
			_oSending.Remove(article);
			_oSemaphore.Release();
		}

		/// <summary>
		/// Returns an array of articles that are queued for
		/// pushing to this feed.
		/// </summary>
		public NewsArticle[] Queue
		{
			get
			{
				ArrayList copy;
				lock ( _oQueue.SyncRoot )
				{
					// Copied under the lock so callers get a snapshot and never enumerate the live
					// queue.
					copy = new ArrayList(_oQueue);
				}
				lock ( _oRemoved.SyncRoot )
				{
					foreach ( NewsArticle a in _oRemoved )
					{
						copy.Remove(a);
					}
				}

				return (NewsArticle[]) copy.ToArray(typeof(NewsArticle));
			}
		}

		/// <summary>
		/// Removes the specified article from the push queue if it
		/// is queued.
		/// </summary>
		/// <param name="article">The article to remove from the queue.</param>
		public void RemoveArticle(NewsArticle article)
		{
			lock ( _oQueue.SyncRoot )
			{
				lock ( _oRemoved.SyncRoot )
				{
					// The article is only marked if it is actually queued and not already marked,
					// so one mark matches one queued entry.
					if ( _oQueue.Contains(article) && !_oRemoved.Contains(article) )
					{
						_oRemoved.Add(article);
						((LogFile)NewsFeed.LogFiles.Current).WriteEntry(System.Diagnostics.EventLogEntryType.Information, "Admin cancelled sending article", article);
					}
				}
			}
		}

		/// <summary>
		/// Queues all articles in all newsgroups to be pushed to this feed.
		/// </summary>
		/// <remarks>
		/// This method is called by the admin interface (or some other
		/// configuration tool) when it is desired that all articles be
		/// sent to the feed.
		/// </remarks>
		public void PushAll()
		{
			// do this asynchronously, queuing articles might take a while
			Thread t = new Thread(new ThreadStart(PushAllAsync));
			t.IsBackground = true;
			t.Start();
		}

		private void PushAllAsync()
		{
			try
			{
				foreach ( Newsgroup g in CoreService.Current.NewsgroupCache )
				{
					// Unlike SendArticle, a null pattern throws here; the catch below logs it.
					if ( _oWildmat.Match(g.Name) )
					{
						int first = g.FirstMessageID;
						int last = g.LastMessageID;
						// Every number from first to last is tried. Gaps, such as expired
						// articles, come back null and are skipped.
						for ( int i = first; i <= last; i++ )
						{
							NewsArticle article = g.Articles[i];
							if ( article != null )
							{
								QueueArticle(article);
							}
						}
					}
				}
			}
			catch ( Exception x )
			{
				CoreService.Current.LogUnexpectedError(x);
			}
		}

		/// <summary>
		/// Attempts to detect the actual server name expected by the
		/// remote server from a list of groups.
		/// </summary>
		/// <returns>The server name found in the message header pathname
		/// of a message in the first group that allows connections.</returns>
		public string DetectServerName()
		{
			// ensure we can list newsgroups
			if ( NewsFeed.PullFeed == null )
			{
				NewsFeed.CreatePullFeed();
				NewsFeed.PullFeed.RefreshGroupList(null);
				// The group list loads asynchronously, so the first call may still see an empty
				// list and fall through to the exception below.
				Thread.Sleep(TimeSpan.FromSeconds(0.5)); // wait a bit for the list to be initialised
			}

			// trial and error approach - try to connect with each group in the
			// remote server, until one is found that allows connections.  From
			// this, the head is requested, and the first Path header is returned.

			using ( System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient() )
			{
				string response;
				int code;
				string param;
				BinaryLineReader reader = null;
				System.IO.StreamWriter writer = null;
				NewsFeed.ConnectToServer(client, null, ref reader, ref writer);

				foreach ( GroupDetails remote in NewsFeed.PullFeed.Groups )
				{
					writer.WriteLine("GROUP {0}", remote.Name);
					response = reader.ReadStringLine();
					code = 0;
					param = string.Empty;
					// Reset before parsing so an unparsable line cannot leave the previous group's
					// 211 in place.
					NewsFeed.ParseResponseLine(response, ref code, ref param);
					if ( code == 211 )		// group selected
					{
						writer.WriteLine("HEAD");
						response = reader.ReadStringLine();
						NewsFeed.ParseResponseLine(response, ref code, ref param);
						if ( code == 221 )	// headers of article follow
						{
							NewsArticle article = new NewsArticle(CoreService.Current.VirtualServerCache.MainServer, reader, true);
							string path = article.GetSingleHeaderString(Headers.Path);
							if ( path != null && path != string.Empty )
							{
								string[] paths = path.Split('!');
								if ( paths.Length > 0 )
								{
									// The first Path element is the server that last handled the
									// article; for "news.remote!peer!origin" this gives
									// "news.remote".
									return paths[0];
								}
							}
						}
					}
				}
			}

			throw new ApplicationException("No messages could be found on the remote server to detect the server name from.\r\n\r\nThe list of available newsgroups may still be being downloaded - please try again later.");
		}

		/// <summary>
		/// Creates a new push feed with the same values as this one.
		/// </summary>
		/// <returns>A new object of the same type as this one, with all values
		/// copied from this one.</returns>
		public override object Clone()
		{
			PushFeed clone = new PushFeed();
			clone.KeepOriginalHeaders = KeepOriginalHeaders;
			clone.Method = Method;
			clone.NumberingServer = NumberingServer;
			clone.Path = Path;
			clone.Wildmat = Wildmat;
			// Runtime state (queue, retry counts, backlog, retry settings) is not copied; the
			// clone keeps the constructor defaults.
			clone.WorkerCount = WorkerCount;
			// don't copy backlog
			return clone;
		}

		internal void Copy(PushFeed copy)
		{
			KeepOriginalHeaders = copy.KeepOriginalHeaders;
			Method = copy.Method;
			NumberingServer = copy.NumberingServer;
			Path = copy.Path;
			Wildmat = copy.Wildmat;
			WorkerCount = copy.WorkerCount;
		}

		private class RetryDelayManager
		{
			private PushFeed _oFeed;
			private ArrayList _oWorkers;

			public RetryDelayManager(PushFeed feed)
			{
				_oFeed = feed;
				_oWorkers = ArrayList.Synchronized(new ArrayList());
			}

			public PushFeed Feed { get { return _oFeed; } }

			public void Retry(NewsArticle article)
			{
				RetryDelayWorker worker = new RetryDelayWorker(this, article);
				// The list holds a reference to each pending worker until it finishes or Stop
				// runs.
				_oWorkers.Add(worker);	// ensures worker object isn't GC'ed
				worker.Start();
			}

			public void Stop()
			{
				// A copy is enumerated because workers remove themselves in Finished while
				// running.
				foreach ( RetryDelayWorker worker in new ArrayList(_oWorkers) )
				{
					worker.Stop();
				}
				_oWorkers.Clear();
			}

			public void Finished(RetryDelayWorker worker)
			{
				_oWorkers.Remove(worker);
			}
		}

		private class RetryDelayWorker
		{
			private RetryDelayManager _oRetryDelay;
			private NewsArticle _oArticle;
			private object _oThread;

			public RetryDelayWorker(RetryDelayManager retryDelay, NewsArticle article)
			{
				_oRetryDelay = retryDelay;
				_oArticle = article;
			}

			private void Retry(object state)
			{
				try
				{
					// delay
					if ( _oRetryDelay.Feed.NewsFeed.TerminateEvent.WaitOne(TimeSpan.FromSeconds(_oRetryDelay.Feed.RetryDelay), false) )
					{
						return;	// terminating
					}
					// queue for pushing again
					_oRetryDelay.Feed.QueueArticle(_oArticle);
				}
				catch ( Exception x )
				{
					CoreService.Current.LogUnexpectedError(x);
				}
				finally
				{
					_oRetryDelay.Finished(this);
					// The schedule is periodic; unregistering after the first run makes it fire
					// once.
					Scheduler.UnregisterTask(_oThread);
				}
			}

			public void Start()
			{
				// The scheduler's period already equals RetryDelay, so the article is queued about
				// two delays after rejection: one for the schedule and one for the wait in Retry.
				_oThread = Scheduler.RegisterTask(
					new WaitCallback(Retry),
					null,
					new ConstantPeriodSchedule(TimeSpan.FromSeconds(_oRetryDelay.Feed.RetryDelay), false)
				);
			}

			public void Stop()
			{
				Scheduler.UnregisterTask(_oThread);
			}
		}

		/// <summary>
		/// Specifies the NNTP command to use to push articles.
		/// </summary>
		public enum PushMethod
		{
			/// <summary>
			/// IHAVE.<br/>
			/// Send IHAVE &lt;message-id&gt;, wait for acceptance of article and
			/// for article to be sent, assume success if article doesn't bounce
			/// with invalid id.
			/// </summary>
			IHAVE,
			/// <summary>
			/// POST.<br/>
			/// Send POST, wait for 340, send article, wait for success response.
			/// </summary>
			POST
		}
	}
}
