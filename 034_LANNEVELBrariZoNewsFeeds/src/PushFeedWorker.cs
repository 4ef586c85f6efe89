/*
 * Runs a dedicated background thread that repeatedly takes an article from a push feed and offers
 * it to an NNTP server with IHAVE or POST. When the feed uses POST, a copy of the article is sent
 * with the listed headers removed or renamed. Each outcome goes back to the feed through
 * FinishedArticle, with a flag saying whether to retry. The constructor starts the thread at once,
 * and Stop aborts it and waits for it to exit.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.NewsFeeds
{
	/// <summary>
	/// Class used for processing news articles for push feeds
	/// </summary>
	public class PushFeedWorker : FeedWorker
	{
		/// <summary>
		/// Article currently being pushed, so the log entries written in Feed can attach it; it is
		/// cleared after every attempt.
		/// </summary>
		private NewsArticle _oCurrentArticle;
		private Thread _oThread;
		
		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="feed">Feed for which this worker will process news</param>
		public PushFeedWorker(PushFeed feed)
			: base(feed)
		{
			_oThread = new Thread(new ThreadStart(this.FeedBase));
			_oThread.Name = feed.NewsFeed.Name + " feed worker thread";
			
			// The worker begins feeding as soon as it is constructed.
			Start();
		}
		
		/// <summary>
		/// Method used to start the threat
		/// </summary>
		public override void Start()
		{
			base.Start();
			
			if(_oThread != null)
			{
				// As a background thread it does not keep the process alive.
				_oThread.IsBackground = true;
				_oThread.Priority = ThreadPriority.BelowNormal;
				_oThread.Start();
			}
		}
		
		/// <summary>
		/// Method used to stop the feed process
		/// </summary>
		public override void Stop()
		{
			// The abort is joined before base.Stop, so base.Stop runs only after the worker thread
			// has exited.
			_oThread.Abort();
			_oThread.Join();
			
			base.Stop();
		}
		
		private void FeedBase()
		{
			((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, "Starting feed worker thread", null);
			
			// Feed loops forever, so this becomes true only through an abort; any other escaping
			// exception produces the error entry instead.
			bool bFinished = false;
			
			try
			{
				Feed();
				bFinished = true;
			}
			catch(ThreadAbortException)
			{
				bFinished = true;
			}
			catch(Exception)
			{
			}
			finally
			{
				if(bFinished == true)
				{
					((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, "Feed worker thread finished", null);
				}
				else
				{
					((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Error, "Feed worker thread terminated unexpectedly - see main event log for details", null);
				}
			}
		}
		
		private void Feed()
		{
			// The loop ends only on abort, because the runtime rethrows ThreadAbortException at
			// the end of each catch block that handles it.
			while(true)
			{
				try
				{
					PushMessage();
				}
				catch(SocketException sex)
				{
					((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Connection error - {0}. Will retry", sex.Message), _oCurrentArticle);
					// After a socket failure the connection is dropped and the worker waits 30
					// seconds before fetching the next article. An unexpected response, by
					// contrast, keeps the connection.
					Disconnect();					
					
					// Try feeding again after a while
					Thread.Sleep(TimeSpan.FromSeconds(30));
				}
				catch(UnexpectedResponseException uex)
				{
					((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Unexpected response received from server - {0}. Will retry", uex.Message), _oCurrentArticle);
				}
				catch(ThreadAbortException)
				{
				}
				catch(IOException ioe)
				{
					// Thread may be aborted during Read/Write call. In this case exception is processed the same way as ThreadAbortException
					if (this._oThread.ThreadState == System.Threading.ThreadState.Running || this._oThread.ThreadState == System.Threading.ThreadState.Background)
					{
						((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Connection error - {0}. Will retry", ioe.Message), _oCurrentArticle);
						// The connection is dropped only when the thread is still live, meaning
						// this was a real I/O error rather than an abort.
						Disconnect();
					}
				}
				catch(Exception ex)
				{					
					CoreService.Current.LogUnexpectedError(ex);
					
					Disconnect();
				}
				finally
				{
					_oCurrentArticle = null;
				}
			}
		}
		
		private void PushMessage()
		{
			// Get the message
			NewsArticle article = ((PushFeed)_oFeed).GetArticle();
			// FinishedArticle receives this original article, never the renamed copy made for
			// POST.
			_oCurrentArticle = article;
			// Starts true, so any exception thrown before a final response reports the article for
			// retry.
			bool retry = true;
			
			try
			{
				Connect();
				
				if(((PushFeed)_oFeed).Method == PushFeed.PushMethod.POST)
				{
					// Create a copy of article so that original headers are not renamed when used by POST
					article = new NewsArticle(article);
					RenameHeaders(article);
				}
				
				string messageID = article.MessageID;

				string strCommand;
				
				// Send the correct command
				if(((PushFeed)_oFeed).Method == PushFeed.PushMethod.IHAVE)
				{
					strCommand =  string.Format("IHAVE {0}", messageID);
				}
				else
				{
					strCommand = "POST";
				}

				// Send the command
				_oWriter.WriteLine(strCommand);

				//Parse the response
				string line = _oReader.ReadStringLine();
				int iReadCode = 0;
				string strReadStatus = string.Empty;
				// ParseResponseLine yields the numeric reply code and status text used by the
				// checks below.
				_oFeed.NewsFeed.ParseResponseLine(line, ref iReadCode, ref strReadStatus);
								
				// If we are ok to send the message
				if(iReadCode == 335 || iReadCode == 340)
				{
					// Send the message
					byte[] data = article.ToString(true, true);
					// The article bytes go straight to the underlying stream; the terminator is
					// then written through the writer.
					_oWriter.BaseStream.Write(data, 0, data.Length);
					// A line holding a single dot, surrounded by CRLFs, ends the article body.
					_oWriter.Write("\r\n.\r\n");
				
					// Check what happended
					line = _oReader.ReadStringLine();
					_oFeed.NewsFeed.ParseResponseLine(line, ref iReadCode, ref strReadStatus);

					// In NNTP, 235 and 240 mean the article was accepted for IHAVE and POST
					// respectively. 436 means try again later, and any other code is treated as
					// final.
					switch(iReadCode)
					{
						case 235:
						case 240:
							((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, "Article was sent successfully", article);
							retry = false;
							break;
						case 436:
							retry = true;
							((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Article was rejected - {0}. {1}", strReadStatus, retry?"Will retry":"Will not retry" ), article);
							break;
						default:
							retry = false;
							((LogFile)_oFeed.NewsFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Article was rejected - {0}. {1}", strReadStatus, retry?"Will retry":"Will not retry"), article);
							break;
					}

					// Counted whenever the body was sent, whether or not the server accepted it.
					_oFeed.ArticlesCounter.Increment();
				}
				else if (iReadCode == 435)
				{
					(((LogFile)_oFeed.NewsFeed.LogFiles.Current)).WriteEntry(EventLogEntryType.Warning, string.Format("Article was rejected - {0}. Will not retry", strReadStatus), article);
					// 435 means the server does not want this article, so it is dropped without
					// sending.
					retry = false;
				}
				else
				{
					// Unexpected response
					throw new UnexpectedResponseException(strReadStatus);
				}
			}
			finally
			{			
				((PushFeed)_oFeed).FinishedArticle(_oCurrentArticle, retry);				
			}
		}


		/// <summary>
		/// From, Subject and Newsgroups stay, since a posted article must carry them.
		/// </summary>
		private void RenameHeaders(NewsArticle article)
		{
			RenameHeader(article, Headers.Bytes);
			RenameHeader(article, Headers.Lines);
			RenameHeader(article, Headers.Control);
			RenameHeader(article, Headers.Date);
			RenameHeader(article, Headers.Distribution);
			RenameHeader(article, Headers.FollowUpTo);
			RenameHeader(article, Headers.Expiration);
			RenameHeader(article, Headers.References);
		}

		private void RenameHeader(NewsArticle article, Headers header)
		{
			IEnumerable values = article.GetMultilineHeader(header);
			
			// A null result means the header is absent, and the article is left unchanged.
			if(values != null)
			{
				article.DeleteHeaderValue(header);

				// With KeepOriginalHeaders, each value is re-added under a prefixed name, e.g.
				// Date becomes X-Original-Date; otherwise the header is simply dropped.
				if(((PushFeed)_oFeed).KeepOriginalHeaders)
				{
					string originalHeader = string.Format("X-Original-{0}", NewsArticle.GetHeaderName(header));

					foreach(byte[] value in values)
					{
						article.AddHeaderValue(originalHeader, value);
					}
				}
			}
		}
	}
}
