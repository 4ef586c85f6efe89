/*
 * Pulls news from a remote NNTP server on a repeating schedule and stores it locally, with each
 * worker taking its own share of the feed's group list. Each scheduled run of Feed first lets the
 * offset-0 worker fetch newly created groups. It then walks this worker's groups, and for each one
 * PullGroup works out the unread number range and hands 1000-number batches to either the overview
 * path or the per-article path. The overview path stores placeholder articles built from XOVER
 * lines, while the per-article path fetches HEAD or ARTICLE replies and submits them through the
 * local command pipeline as TAKETHIS. Progress is kept in each group's LastHigh and Timeouts, and
 * the _bStop flag and _oStopped event let Stop end a run early and wait for it to finish.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using EventLogEntryType = System.Diagnostics.EventLogEntryType;

using LANNEVEL.Common.Net;

using LANNEVEL.Common.Threading;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.NewsFeeds
{
	/// <summary>
	/// A worker that pulls articles from a remote NNTP server.
	/// </summary>
	public class PullFeedWorker : FeedWorker
	{
		/// <summary>
		/// Position of this worker's first group in the feed's group list; runs step from here by
		/// the feed's WorkerCount, so workers with different offsets below WorkerCount take
		/// disjoint groups.
		/// </summary>
		private int _iGroupOffset;
		/// <summary>
		/// Connection through which PullMessageDetails feeds downloaded articles to
		/// CoreService.ProcessCommand as TAKETHIS commands.
		/// </summary>
		private ConnectionData _oConnection;
		/// <summary>
		/// Handle returned by Scheduler.RegisterTask; it is null while no task is registered, and
		/// it is passed back to UnregisterTask and ForceTask.
		/// </summary>
		private object _oThread;
		/// <summary>
		/// Set at the start of every run to the current time plus the feed's Interval in minutes.
		/// </summary>
		private DateTime _dtNextPull;
		/// <summary>
		/// Checked by the group, batch, overview-reading and article loops, so a Stop ends a run
		/// after its current step.
		/// </summary>
		private bool _bStop;
		/// <summary>
		/// Unsignalled while Feed runs and signalled otherwise; it is created signalled so Stop
		/// does not block when no run has happened yet.
		/// </summary>
		private ManualResetEvent _oStopped;

		/// <summary>
		/// One parsed line of an XOVER reply, with tab-separated fields in overview order: number,
		/// subject, from, date, message ID, references, byte count and line count.
		/// </summary>
		private class OverviewData
		{
			private int _iIndex;
			private string _strSubject;
			private string _strFrom;
			private DateTimeTZ _dtDate;
			private string _strID;
			private string _strReferences;
			private int _iBytes;
			private int _iLines;

			private OverviewData(int index, string subject, string from, DateTimeTZ date, string id, string references, int bytes, int lines)
			{
				_iIndex = index;
				_strSubject = subject;
				_strFrom = from;
				_dtDate = date;
				_strID = id;
				_strReferences = references;
				_iBytes = bytes;
				_iLines = lines;

				// An empty references field is stored as null, so PullGroupOverview can skip
				// adding a References header.
				if(_strReferences == string.Empty)
				{
					_strReferences = null;
				}
			}

			public static OverviewData Parse(string line)
			{
				string[] ls = line.Split('\t');
				// Lines with fewer than eight fields are rejected; any fields past the eighth are
				// ignored.
				if(ls.Length < 8)
				{
					return null;
				}

				try
				{
					// A FormatException raised by the number, date or byte-count conversion
					// rejects the whole line, but an out-of-range number raises OverflowException,
					// which is not caught here and ends the current group in Feed's general
					// handler.
					int index = int.Parse(ls[0]);
					string subject = ls[1];
					string from = ls[2];
					DateTimeTZ date = new DateTimeTZ(ls[3]);
					string id = ls[4];
					string references = ls[5];
					int bytes = int.Parse(ls[6]);
					int lines;
					// An unreadable line count alone does not reject the line; it becomes 0
					// instead.
					try
					{
						lines = int.Parse(ls[7]);
					}
					catch(FormatException)
					{
						lines = 0;
					}

					return new OverviewData(index, subject, from, date, id, references, bytes, lines);
				}
				catch(FormatException)
				{
					return null;
				}
			}

			public int Index
			{
				get {return _iIndex;}
			}

			public string Subject
			{
				get {return _strSubject;}
			}

			public string From
			{
				get {return _strFrom;}
			}

			public DateTimeTZ Date
			{
				get {return _dtDate;}
			}

			public string ID
			{
				get {return _strID;}
			}

			public string References
			{
				get {return _strReferences;}
			}

			public int Bytes
			{
				get {return _iBytes;}
			}

			public int Lines
			{
				get {return _iLines;}
			}
		}

		/// <summary>
		/// Initializes a new PullFeedWorker class.
		/// </summary>
		/// <param name="feed">The feed the worker is to pull articles from.</param>
		/// <param name="groupOffset">The index of the first group to pull.</param>
		public PullFeedWorker(PullFeed feed, int groupOffset) : base(feed)
		{
			_iGroupOffset = groupOffset;
			_oConnection = ConnectionData.CreateInternalConnection();
			_oStopped = new ManualResetEvent(true);
			// As in PushFeedWorker: the base constructor's Start runs before these fields are set,
			// so the task, whose first run comes at once, is registered only now.
			Start();
		}

		/// <summary>
		/// Starts the feed worker executing.
		/// </summary>
		public override void Start()
		{
			base.Start();
			// _oStopped is null only until this class's constructor has set it, so a call made
			// during base construction registers no task.
			if(_oStopped != null)
			{
				_bStop = false;
				// Clearing _bStop first lets a stopped worker run again; the task repeats every
				// Interval minutes of the feed, with Feed as its callback.
				_oThread = Scheduler.RegisterTask(new WaitCallback(Feed), null, new ConstantPeriodSchedule(TimeSpan.FromMinutes(((PullFeed)_oFeed).Interval), true));
			}
		}

		/// <summary>
		/// Stops the feed worker.
		/// </summary>
		public override void Stop()
		{
			// Unregistering before waiting keeps a new run from starting; _bStop then makes a run
			// in progress leave its loops, and WaitOne blocks until that run's finally sets
			// _oStopped.
			Scheduler.UnregisterTask(_oThread);
			_oThread = null;
			_bStop = true;
			_oStopped.WaitOne();
			base.Stop();
		}

		/// <summary>
		/// The date and time the feed will pull next.
		/// </summary>
		public DateTime NextPull
		{
			get
			{
				return _dtNextPull;
			}
		}

		internal ConnectionData Connection
		{
			get {return _oConnection;}
		}

		/// <summary>
		/// Carries out one scheduled run. Exceptions from the new-group check and from each group
		/// are caught per step, logged and usually followed by Disconnect, so one failing group
		/// does not stop the loop; the finally blocks close the client and signal _oStopped.
		/// </summary>
		private void Feed(object state)
		{
			_oStopped.Reset();

			try
			{
				// Reset the next pull date
				_dtNextPull = DateTime.Now + TimeSpan.FromMinutes(((PullFeed)_oFeed).Interval);

				// A worker whose offset is at or past the group count does nothing in this run and
				// logs nothing.
				if(_iGroupOffset < ((PullFeed)_oFeed).Groups.Count)
				{
					((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, "Starting pull feed run", null);

					DateTime start = DateTime.Now;
					// ActiveWorkerCount is shared by all workers of the feed, so it is updated
					// under a lock on the feed object.
					lock(_oFeed)
					{
						((PullFeed)_oFeed).ActiveWorkerCount += 1;
					}

					try
					{
						// Only the worker with offset 0 checks for new groups, so the other
						// workers do not repeat the check.
						if(_iGroupOffset == 0)
						{
							try
							{
								GetNewGroups();
							}
							catch(SocketException e)
							{
								((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Connection error - {0}", e.Message), null);
								Disconnect();
							}
							catch(UnexpectedResponseException e)
							{
								((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Unexpected response received from server - {0}", e.Message), null);
							}
							catch(ThreadAbortException)
							{
								// No logging necessary
							}
							catch(IOException e)
							{
								// An IOException is logged and the connection dropped only while
								// the thread state equals Running or Background; in any other
								// state, such as when an abort has been requested, it is
								// swallowed.
								if(Thread.CurrentThread.ThreadState == System.Threading.ThreadState.Running || Thread.CurrentThread.ThreadState == System.Threading.ThreadState.Background)
								{
									((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Connection error - {0}", e.Message), null);
									Disconnect();
								}
							}
							catch(Exception e)
							{
								// Any other error is reported as unexpected, and the connection is
								// dropped before the next group calls Connect.
								CoreService.Current.LogUnexpectedError(e);
								Disconnect();
							}
						}

						// Example: with WorkerCount 3 and offset 1, this worker takes groups 1, 4,
						// 7 and so on; a set _bStop ends the loop before the next group.
						for(int i = _iGroupOffset; i < ((PullFeed)_oFeed).Groups.Count && !_bStop; i += _oFeed.WorkerCount)
						{
							GroupDetails group = ((PullFeed)_oFeed).Groups[i];
							// Groups whose Pull flag is false are skipped but still take up their
							// slot in the stride.
							if(group.Pull)
							{
								try
								{
									PullGroup(group);
								}
								catch(SocketException e)
								{
									((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Connection error - {0}", e.Message), null);
									Disconnect();
								}
								catch(UnexpectedResponseException e)
								{
									((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Unexpected response received from server - {0}", e.Message), null);
								}
								catch(ThreadAbortException)
								{
									// No logging necessary
								}
								catch(IOException e)
								{
									if(Thread.CurrentThread.ThreadState == System.Threading.ThreadState.Running || Thread.CurrentThread.ThreadState == System.Threading.ThreadState.Background)
									{
										((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Connection error - {0}", e.Message), null);
										Disconnect();
									}
								}
								catch(Exception e)
								{
									CoreService.Current.LogUnexpectedError(e);
									Disconnect();
								}
							}
						}
					}
					finally
					{
						// QUIT is sent and its reply read with any error ignored, because the
						// client is closed and cleared either way.
						if(_oClient != null)
						{
							try
							{
								_oWriter.WriteLine("QUIT");
								_oReader.ReadLine();
							}
							catch(Exception)
							{
							}

							_oClient.Close();
							_oClient = null;
						}

						// The run time covers both the new-group check and every group pull made
						// by this worker.
						TimeSpan duration = DateTime.Now - start;
						((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Finished pull feed run - run time {0}", duration), null);

						lock(_oFeed)
						{
							((PullFeed)_oFeed).ActiveWorkerCount -= 1;
						}
					}
					((PullFeed)_oFeed).Save(true);
				}
			}
			finally
			{
				// Set in the outer finally, so Stop is released even when the worker had no groups
				// or the run threw.
				_oStopped.Set();
			}
		}

		internal void PullNow()
		{
			// Asks the scheduler to run at once the task registered by Start.
			Scheduler.ForceTask(_oThread);
		}

		/// <summary>
		/// Lists the groups created on the server since LastNewGroupsCheck. Groups matching the
		/// feed's NewGroups wildmat are created locally, added to the feed's virtual servers and
		/// recorded with 0 and true; the others are only recorded, with their high number from the
		/// listing and false.
		/// </summary>
		private void GetNewGroups()
		{
			Connect();

			// DATE is sent before NEWGROUPS so the server's clock is read before the listing; its
			// reply is parsed only at the end, to set the next cutoff.
			_oWriter.WriteLine("DATE");
			string response = _oReader.ReadStringLine();
			int responseCode = 0;
			string responseDetails = string.Empty;

			// The cutoff is sent as a two-digit-year date and a time, marked GMT.
			_oWriter.WriteLine("NEWGROUPS {0} GMT", ((PullFeed)_oFeed).LastNewGroupsCheck.ToString("yyMMdd HHmmss"));
			string newGroupResponse = _oReader.ReadStringLine();
			_oFeed.NewsFeed.ParseResponseLine(newGroupResponse, ref responseCode, ref responseDetails);

			// A 231 reply introduces the list of new groups, which ends with a line holding a
			// single dot.
			if(responseCode == 231)
			{
				Wildmat wildmat = Wildmat.Compile(((PullFeed)_oFeed).NewGroups);

				while(true)
				{
					string line = _oReader.ReadStringLine();
					if(line == ".")
					{
						break;
					}
					// Each line is expected to hold a name, high, low and status separated by
					// spaces; lines with any other field count are skipped.
					string[] bits = line.Split(' ');
					if(bits.Length == 4)
					{
						string name = bits[0];
						string status = bits[3];
						if(Newsgroup.NameIsValid(name))
						{
							// Groups the feed already knows are left unchanged.
							GroupDetails details = ((PullFeed)_oFeed).GetGroupDetails(name);
							if(details == null)
							{
								// If the high number does not parse, int.Parse throws out to
								// Feed's handlers and ends the new-group check.
								if(!wildmat.Match(name))
								{
									((PullFeed)_oFeed).AddGroup(new GroupDetails(name, int.Parse(bits[1]), DateTime.Now, false, status));
								}
								else
								{
									GroupStatus gStatus;
									try
									{
										// An empty status string makes status[0] throw, and the
										// group then falls back to Moderated.
										gStatus = (GroupStatus)status[0];
									}
									catch(Exception)
									{
										gStatus = GroupStatus.Moderated;
									}
									// When the cache returns null, the group is neither attached
									// to any server nor recorded in the feed.
									Newsgroup newsgroup = CoreService.Current.NewsgroupCache.Add(name, string.Empty, gStatus);
									if(newsgroup != null)
									{
										// The server IDs are copied into a new list first, so the
										// loop walks a snapshot; a failure for one server is
										// logged and the remaining servers are still tried.
										ArrayList virtualServerIDs = new ArrayList(((PullFeed)_oFeed).VirtualServers);
										foreach(int virtualServerID in virtualServerIDs)
										{
											VirtualServer server = CoreService.Current.VirtualServerCache[virtualServerID];
											try
											{
												server.Newsgroups.Add(newsgroup);
											}
											catch(Exception e)
											{
												CoreService.Current.LogError(string.Format("Could not add newsgroup {0} to virtual server {1} - {2}", newsgroup.Name, server.Name, e.Message), EventLogEntryType.Error, FailureTypes.CouldNotCreateNewsgroup, FailureCategories.FeedError);
											}
										}
										((PullFeed)_oFeed).AddGroup(new GroupDetails(name, 0, DateTime.Now, true, status));
									}
								}
							}
						}
					}
				}
			}
			else
			{
				((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Unexpected response retrieving new newsgroups - {0}", responseDetails), null);
			}

			// Reuses responseCode and responseDetails for the DATE reply. A 111 reply carries the
			// server time as yyyyMMddHHmmss; any other reply, or a time that cannot be read, falls
			// back to the local UTC clock.
			_oFeed.NewsFeed.ParseResponseLine(response, ref responseCode, ref responseDetails);
			if(responseCode == 111)
			{
				try
				{
					((PullFeed)_oFeed).LastNewGroupsCheck = DateTime.ParseExact(responseDetails, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
				}
				catch(FormatException)
				{
					((PullFeed)_oFeed).LastNewGroupsCheck = DateTime.UtcNow;
				}
			}
			else
			{
				((PullFeed)_oFeed).LastNewGroupsCheck = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Works out which article numbers in one group are new and pulls them in batches; LastHigh
		/// holds the highest number already handled.
		/// </summary>
		private void PullGroup(GroupDetails group)
		{
			// MaxAge is in days, and a value of 0 or less disables the check. Example: with MaxAge
			// 30, a group last accessed 45 days ago is skipped.
			if(((PullFeed)_oFeed).MaxAge > 0)
			{
				if((DateTime.Now - group.LastAccess).TotalDays > ((PullFeed)_oFeed).MaxAge)
				{
					((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Not checking for new articles in {0} - newsgroup has not been accessed recently", group.Name), null);
					return;
				}
			}

			// A group missing from the local cache has nowhere to be stored, so it is logged and
			// skipped before any connection is made.
			Newsgroup newsgroup = CoreService.Current.NewsgroupCache[group.Name];

			if(newsgroup == null)
			{
				((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Error, string.Format("Cannot pull group {0} - group does not exist locally", group.Name), null);
				return;
			}

			Connect();

			((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Checking for new articles in {0}", group.Name), null);

			// A 211 reply is required; its details hold the article count, the low and high
			// numbers and the group name.
			_oWriter.WriteLine("GROUP {0}", group.Name);
			string response = _oReader.ReadStringLine();
			int responseCode = 0;
			string responseDetails = string.Empty;
			_oFeed.NewsFeed.ParseResponseLine(response, ref responseCode, ref responseDetails);
			if(responseCode != 211)
			{
				((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Could not select group {0} to pull messages - {1}", group.Name, responseDetails), null);
				return;
			}

			string[] details = responseDetails.Split(' ');
			int high;
			int low;
			try
			{
				high = int.Parse(details[2]);
				low = int.Parse(details[1]);
				// Numbers below the server's low mark no longer exist there, so LastHigh is raised
				// to just below it. Example: details "120 500 620 misc.test" with LastHigh 300
				// give low 500, high 620 and LastHigh 499.
				if(low > group.LastHigh)
				{
					group.LastHigh = low - 1;
				}
			}
			catch(Exception)
			{
				((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Could not select group {0} to pull messages - {1}", group.Name, responseDetails), null);
				return;
			}

			// A high number at or below LastHigh means nothing has arrived since the last run.
			if(high <= group.LastHigh)
			{
				((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("No new articles to retrieve from {0}", group.Name), null);
				return;
			}

			((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Up to {0} new articles to retrieve from {1}", high-group.LastHigh, group.Name), null);

			// Start retrieving messages.
			for(int pullStart = group.LastHigh + 1; pullStart <= high && !_bStop; pullStart += 1000)
			{
				// Each batch covers up to 1000 numbers. Example: LastHigh 0 and high 2500 give
				// 1-1000, 1001-2000 and 2001-2500, with _bStop checked before each batch.
				int start = pullStart;
				int end = start + 999;
				if(end > high)
				{
					end = high;
				}

				// OverviewOnly builds placeholders from XOVER, while every other method fetches
				// each article by number.
				if(((PullFeed)_oFeed).Method == PullFeed.PullMethod.OverviewOnly)
				{
					PullGroupOverview(group, start, end, newsgroup);
				}
				else
				{
					PullMessageDetails(group, start, end, newsgroup);
				}
			}
		}

		/// <summary>
		/// Turns one XOVER batch into placeholder articles and stores each one under a newly
		/// reserved local number in the group; only the articles stored here advance LastHigh.
		/// </summary>
		private void PullGroupOverview(GroupDetails group, int startIndex, int endIndex, Newsgroup newsgroup)
		{
			((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Requesting overview of articles in group {0} in range {1}-{2}", group.Name, startIndex, endIndex), null);

			_oWriter.WriteLine("XOVER {0}-{1}", startIndex, endIndex);
			string response = _oReader.ReadStringLine();
			int responseCode = 0;
			string responseDetails = "";
			_oFeed.NewsFeed.ParseResponseLine(response, ref responseCode, ref responseDetails);

			// A 224 reply comes before the overview lines, which end with a single dot.
			if(responseCode != 224)
			{
				((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Error, string.Format("Could not retrieve overview of group {0} - {1}", group.Name, responseDetails), null);
				return;
			}

			// Get the list of overview data.
			ArrayList overviews = new ArrayList();
			while(!_bStop)
			{
				string articleOverview = _oReader.ReadStringLine();
				if(articleOverview == ".")
				{
					break;
				}

				// Any line received resets the group's timeout count, since the server is
				// answering.
				group.Timeouts = 0;

				// Malformed lines are dropped without logging and are not counted.
				OverviewData overview = OverviewData.Parse(articleOverview);
				if(overview != null)
				{
					overviews.Add(overview);
					if(_oFeed.ArticlesCounter != null)
					{
						_oFeed.ArticlesCounter.Increment();
					}
				}
			}

			((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Retrieved overview of {0} articles in group {1}", overviews.Count, group.Name), null);

			using(INewsgroupStorage storage = CoreService.Current.Storage.Open(newsgroup))
			{
				int maxHigh = 0;

				// 0 means no local number is held; a number is reserved only just before saving.
				int reservedIndex = 0;

				// currentIndex walks the requested range alongside the overviews in the order
				// received, so it can log the numbers the server left out. Example: start 100 with
				// overviews 100 and 103 logs 101 and 102 as missing.
				int currentIndex = startIndex;
				foreach(OverviewData overview in overviews)
				{
					for(; currentIndex < overview.Index; currentIndex++)
					{
						((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Article {0}:{1} was not downloaded - article does not exist", group.Name, currentIndex), null);
					}
					currentIndex++;

					// The body is a placeholder made of a marker line, the feed name, then
					// group:number on the remote server; PullMessageDetails treats bodies that
					// start with this marker as not yet downloaded.
					string body = string.Format("{0}{1}\r\n{2}:{3}", "\u0001\r\n", _oFeed.NewsFeed.Name, group.Name, overview.Index);
					string pullFeedHeaderValue = string.Format("{0}:{1}:{2}", _oFeed.NewsFeed.Name, group.Name, overview.Index);
					NewsArticle article = new NewsArticle();
					article.Body = body;
					article.MessageID = overview.ID;
					article.From = overview.From;
					article.Subject = overview.Subject;
					article.Date = overview.Date.ToString();
					article.Newsgroups = newsgroup.Name;
					article.BodyLines = overview.Lines;
					article.BodyBytes = overview.Bytes;
					if(overview.References != null)
					{
						article.SetHeaderValue(Headers.References, overview.References);
					}
					// X-Pull-Feed records the article's remote origin as feed:group:number.
					article.SetHeaderValue("X-Pull-Feed", pullFeedHeaderValue);

					bool dateOk = false;
					bool isInNewsgroup = false;
					IStorageToken storeToken = null;
					try
					{
						// Storage.Save returns a token whose Indexes list the groups the article
						// already has numbers in; dateOk becomes true only if this call did not
						// throw.
						storeToken = CoreService.Current.Storage.Save(article, false);
						dateOk = true;
						// A case-insensitive match with this group means the article is already
						// stored here, so it is not given a second number.
						foreach(ArticleIndex index in storeToken.Indexes)
						{
							if(StringComparer.InvariantCultureIgnoreCase.Compare(index.Newsgroup, group.Name) == 0)
							{
								isInNewsgroup = true;
								break;
							}
						}
					}
					catch(Exception e)
					{
						((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Error saving article overview for {0}:{1} - {2}", group.Name, overview.Index, e.Message), null);
					}

					if(dateOk && !isInNewsgroup)
					{
						try
						{
							if(reservedIndex == 0)
							{
								reservedIndex = newsgroup.ReserveArticleIndex();
							}

							// After a successful save, the number is announced to the newsgroup
							// and added to the token's indexes, and the remote number counts
							// toward maxHigh.
							storage.Save(article, reservedIndex, storeToken);

							newsgroup.ArticleSaved(null, reservedIndex);
							storeToken.Indexes.Add(new ArticleIndex(group.Name, reservedIndex));
							maxHigh = Math.Max(maxHigh, overview.Index);
							reservedIndex = 0;
							((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, "Article retrieved", overview.ID, true);
						}
						catch(Exception)
						{
							// Any failure in saving or announcing is logged as the number being in
							// use, and the reservation is dropped.
							reservedIndex = 0;
							((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Article {0} in {1} was rejected - message index is already in use", overview.ID, group.Name), null);
						}
					}

					// Every token from a successful Storage.Save is reported as saved and then
					// disposed, whether or not the article was stored in this group.
					if(storeToken != null)
					{
						CoreService.Current.Storage.Saved(storeToken);
						storeToken.Dispose();
					}
				}

				// Numbers after the last overview, up to but not including endIndex, are logged as
				// missing.
				for(; currentIndex < endIndex; currentIndex++)
				{
					((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Article {0}:{1} was not downloaded - article does not exist", group.Name, currentIndex), null);
				}

				// LastHigh moves only up to the highest remote number stored by this call, so a
				// batch in which nothing was stored leaves it unchanged.
				group.LastHigh = Math.Max(group.LastHigh, maxHigh);
			}
		}

		/// <summary>
		/// Fetches each number in the batch with HEAD or ARTICLE and submits it through the local
		/// command path, after optional XHDR passes that collect line counts, byte counts and
		/// message IDs by number.
		/// </summary>
		private void PullMessageDetails(GroupDetails group, int startIndex, int endIndex, Newsgroup newsgroup)
		{
			Hashtable lineCounts = null;
			Hashtable sizeCounts = null;
			// With HeadersAndOverview only headers are downloaded, so line and byte counts come
			// from XHDR; the tables are keyed by the boxed int article number.
			if(((PullFeed)_oFeed).Method == PullFeed.PullMethod.HeadersAndOverview)
			{
				lineCounts = new Hashtable();
				sizeCounts = new Hashtable();
				PullMessageHeader(group, startIndex, endIndex, "Lines", lineCounts);
				PullMessageHeader(group, startIndex, endIndex, "Bytes", sizeCounts);
			}

			Hashtable existingArticles = null;
			// With CheckExisting, message IDs are fetched first so that articles already held
			// locally can be skipped without a download; skipped numbers do not advance LastHigh.
			if(((PullFeed)_oFeed).CheckExisting)
			{
				existingArticles = new Hashtable();
				PullMessageHeader(group, startIndex, endIndex, "Message-ID", existingArticles);
			}

			// Stays true until the first article of this call is fetched; only an I/O error before
			// that point counts toward the group's timeouts.
			bool doFirst = true;
			for(int i = startIndex; i <= endIndex && !_bStop; i++)
			{
				if(existingArticles != null)
				{
					string articleId = (string)existingArticles[i];
					NewsArticle localArticle = null;
					if(articleId != null)
					{
						localArticle = CoreService.Current.VirtualServerCache.MainServer.Articles[articleId];
						// A local article whose body starts with the placeholder marker is not
						// treated as present, so it is fetched again.
						if(localArticle != null && !localArticle.Body.StartsWith("\u0001\r\n"))
						{
							((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, "Article already present", localArticle);
							continue;
						}
					}
				}

				// HEAD is used for every method except EntireArticle; 221 answers HEAD and 220
				// answers ARTICLE.
				string articleCommand = "HEAD";
				if(((PullFeed)_oFeed).Method == PullFeed.PullMethod.EntireArticle)
				{
					articleCommand = "ARTICLE";
				}
				string command = string.Format("{0} {1}", articleCommand, i);
				_oWriter.WriteLine(command);

				string response = _oReader.ReadStringLine();
				int responseCode = 0;
				string responseDetails = "";
				_oFeed.NewsFeed.ParseResponseLine(response, ref responseCode, ref responseDetails);

				if(responseCode == 220 || responseCode == 221)
				{
					try
					{
						NewsArticle article = new NewsArticle(CoreService.Current.VirtualServerCache.MainServer, _oReader);
						if(((PullFeed)_oFeed).Method != PullFeed.PullMethod.EntireArticle)
						{
							// Header-only pulls get the same placeholder body as the overview
							// path, encoded as UTF-8.
							article.BodyData = Encoding.UTF8.GetBytes(string.Format("{0}{1}\r\n{2}:{3}", "\u0001\r\n", _oFeed.NewsFeed.Name, group.Name, i));
						}

						string id = article.MessageID;

						// XHDR values override the counts, and a value that does not parse leaves
						// the article's count untouched.
						if(lineCounts != null && lineCounts.ContainsKey(i))
						{
							try
							{
								article.BodyLines = int.Parse((string)lineCounts[i]);
							}
							catch(FormatException)
							{}
						}

						if(sizeCounts != null && sizeCounts.ContainsKey(i))
						{
							try
							{
								article.BodyBytes = int.Parse((string)sizeCounts[i]);
							}
							catch(FormatException)
							{}
						}

						// The article is offered as TAKETHIS on the internal connection, so it
						// goes through the same processing as a streamed article; only
						// ArticleStreamed counts as accepted.
						_oConnection.CurrentCommand = new CommandData(string.Format("TAKETHIS {0}", id));
						_oConnection.CurrentCommand.PostedArticle = article;

						CoreService.Current.ProcessCommand(_oConnection);

						if(_oConnection.CurrentResponse.ResponseCode != ResponseCode.ArticleStreamed)
						{
							((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Downloaded article was rejected - {0}", _oConnection.CurrentResponse.ResponseLine), article);
						}
						else
						{
							((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, "Article retrieved", article);
						}
					}
					catch(FormatException e)
					{
						((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Downloaded article {0}:{1} is not in a correct format - {2}", group.Name, i, e.Message), null);
					}
					catch(IOException)
					{
						// Example: with MaxTimeouts 3, three runs in a row whose first fetch fails
						// at the same number raise LastHigh to that number, so it is skipped next
						// time. The rethrow ends the group and reaches Feed's IOException handler.
						if(doFirst)
						{
							group.Timeouts++;
							if(group.Timeouts >= ((PullFeed)_oFeed).MaxTimeouts)
							{
								group.LastHigh = Math.Max(group.LastHigh, i);
								((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("I/O error retrieving article {0}:{1} - article will be skipped next time", group.Name, i), null);
							}
						}
						throw;
					}

					// A fetched article counts as handled even when the local pipeline rejects it,
					// so LastHigh moves past it.
					group.Timeouts = 0;
					group.LastHigh = Math.Max(group.LastHigh, i);
					if(_oFeed.ArticlesCounter != null)
					{
						_oFeed.ArticlesCounter.Increment();
					}

					doFirst = false;
				}
				else if(responseCode == 423)
				{
					((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Article {0}:{1} was not downloaded - article does not exist", group.Name, i), null);
					// A missing article (423) also advances LastHigh; other replies do not move it
					// themselves, though a later success in the batch still moves it past this
					// number.
					group.LastHigh = Math.Max(group.LastHigh, i);
				}
				else
				{
					((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Unexpected response retrieving article {0}:{1} - {2}", group.Name, i, responseDetails), null);
				}
			}
		}

		/// <summary>
		/// Fills data with one header's value for each article number in the range, using XHDR;
		/// values are keyed by int number, and only the first space-separated word of each value is
		/// kept.
		/// </summary>
		private void PullMessageHeader(GroupDetails group, int startIndex, int endIndex, string header, Hashtable data)
		{
			_oWriter.WriteLine("XHDR {0} {1}-{2}", header, startIndex, endIndex);
			string response = _oReader.ReadStringLine();
			int responseCode = 0;
			string responseDetails = string.Empty;
			_oFeed.NewsFeed.ParseResponseLine(response, ref responseCode, ref responseDetails);

			// A 221 reply comes before one line per article, holding the number and then the
			// value, and ends with a single dot; lines whose number does not parse are skipped.
			if(responseCode == 221)
			{
				while(true)
				{
					response = _oReader.ReadStringLine();
					if(response == ".")
					{
						break;
					}
					string[] bits = response.Split(' ');
					try
					{
						int index = int.Parse(bits[0]);
						data[index] = bits[1];
					}
					catch(FormatException)
					{}
				}
			}
			else if(responseCode == 430) // No articles
			{
				// Do nothing
			}
			else
			{
				((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Unexpected response retrieving article sizes {0}:{1} - {0}:{2} - {3}", group.Name, startIndex, endIndex, responseDetails), null);
			}
		}
	}
}
