using System;
using System.Collections;
using System.IO;
using System.Threading;

using LANNEVEL.Common;

using Lucene.Net.Index;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using Lucene.Net.Search.Highlight;
using Lucene.Net.Store;
using Lucene.Net.Util;

using ArrayList = System.Collections.ArrayList;
using Directory = System.IO.Directory;
using System.Text;
using System.Diagnostics;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// This class handles the updating and querying of the underlying search engine APIs.
	/// </summary>
	/// <remarks>
	/// <para><b>Multi-Threading</b></para>
	/// This type is thread-safe.
	/// <para><b>Nesting level and lock sequence</b></para>
	/// This type has a nesting level of #0.
	/// </remarks>
	public class SearchEngine : MarshalByRefObject
	{
		#region Constructors
		internal SearchEngine()
		{
			// Newsgroup names are looked up without regard to case.
			_oIndexFiles = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
			_oCompactLock = new ReaderWriterLock();
		}
		#endregion


		#region Variables/Properties
		/// <summary>
		/// This is the singleton instance of the <see cref="SearchEngine"/> for the system.
		/// </summary>
		private static SearchEngine _oCurrent;

		/// <summary>
		/// This is a collection of <see cref="IndexDetails"/> objects keyed off of newsgroup names.
		/// When the first index is registered periodic optimization is scheduled.
		/// </summary>
		Hashtable _oIndexFiles;

		/// <summary>
		/// This is the handle of the scheduled automatic compact task
		/// </summary>
		object _oAutoCompactThread;

		/// <summary>
		/// This is a lock for synchronizing multi-read single-write access to the indexes.
		/// </summary>
		ReaderWriterLock _oCompactLock;
		#endregion


		#region Database Lifetime Management
		internal void RegisterDatabase (Newsgroup newsgroup, string filename)
		{
			lock (_oIndexFiles.SyncRoot)
			{
				// A second registration for the same name replaces the earlier details.
				_oIndexFiles [newsgroup.Name] = new IndexDetails (filename);

				// if this is the first index being registered then enable the auto compact task
				if (_oIndexFiles.Count == 1)
				{
					// The compact task is scheduled only on the transition from zero to one index,
					// so it runs once however many indexes are registered.
					_oAutoCompactThread = LANNEVEL.Common.Threading.Scheduler.RegisterTask (new WaitCallback (AutoCompact), null,
																									new LANNEVEL.Common.Threading.ConstantPeriodSchedule (TimeSpan.FromHours (CommonSettings.Current.AutoCompactSearchInterval), false));
				}
			}
		}

		internal void UnregisterDatabase (Newsgroup newsgroup)
		{
			lock (_oIndexFiles.SyncRoot)
			{
				IndexDetails oDetails = GetIndexDetails (newsgroup);

				if (oDetails != null)
					oDetails.Close ();

				_oIndexFiles.Remove (newsgroup.Name);

				// if there are no more indexes registered then terminate the auto compact task
				if (_oIndexFiles.Count == 0)
				{
					// The task is cancelled when the last index goes and is scheduled again when a
					// later index is registered.
					TerminateAutoCompact ();
				}
			}
		}

		internal void RenameDatabase(Newsgroup newsgroup, string oldName, string from, string to)
		{
			lock (_oIndexFiles.SyncRoot)
			{
				try
				{
					// If the writer lock is not granted within one second, the rename is skipped
					// and the index stays at its old path.
					CompactLock.AcquireWriterLock (TimeSpan.FromSeconds (1));
				}
				catch (ApplicationException)
				{
					return;
				}

				try
				{
					// The index is unregistered before the move and registered again at the new
					// path, while the writer lock keeps searches and compaction out.
					UnregisterDatabase (newsgroup);

					try
					{
						// A failed move is ignored and the index is still registered at the new
						// path.
						Directory.Move (from, to);
					}
					catch (IOException)
					{
					}

					RegisterDatabase (newsgroup, to);
				}
				finally
				{
					CompactLock.ReleaseWriterLock ();
				}
			}
		}
		#endregion


		#region Static Management
		/// <summary>
		/// This is the current instance of the <see cref="SearchEngine"/> type for the local core service
		/// implementation.
		/// </summary>
		public static SearchEngine Current
		{
			get { return _oCurrent; }
		}

		internal static void Initialize()
		{
			// Only the first call creates the instance and registers the cache factory; later
			// calls do nothing.
			if (_oCurrent == null)
			{
				_oCurrent = new SearchEngine ();
				NewsgroupCache.RegisterCachedItemFactory (new FTSDatabaseFactory ());
			}
		}

		internal static void Delete()
		{
			if (_oCurrent != null)
			{
				_oCurrent.DeleteDatabases ();
				_oCurrent = null;
				NewsgroupCache.UnregisterCachedItemFactory (typeof (FTSDatabaseFactory));
			}
		}

		internal void Rebuild(Progress progress)
		{
			// The rebuild runs on a pool thread and reports through the progress callback, not
			// through this call.
			ThreadPool.QueueUserWorkItem (new WaitCallback (RebuildWorker), progress);
		}

		void RebuildWorker(object state)
		{
			Progress progress = (Progress)state;

			try
			{
				// Progress is reported as a percentage. int.MaxValue signals completion, and a
				// non-null exception signals failure.
				progress (0, null);
			
				Initialize ();

				// The writer lock is held for the whole rebuild, so searches and compaction wait
				// until every newsgroup is indexed.
				Current.CompactLock.AcquireWriterLock (Timeout.Infinite);

				try
				{
					int iArticleCount = 0;
					foreach (Newsgroup oNewsgroup in CoreService.Current.NewsgroupCache)
					{
						iArticleCount += oNewsgroup.ArticleCount;
					}

					int iIndexedArticles = 0;
					DateTime dtLastProgressUpdate = DateTime.Now;

					foreach (Newsgroup oNewsgroup in CoreService.Current.NewsgroupCache)
					{
						// Dropping and requesting the cached object again makes the factory
						// reinitialise and register a fresh index for the newsgroup.
						oNewsgroup.DeleteCachedObject (typeof (FTSDatabaseFactory));
						oNewsgroup.GetCachedObject (typeof (FTSDatabaseFactory));

						using (INewsgroupStorage oStorage = CoreService.Current.Storage.Open (oNewsgroup))
						{
							using (Writer oIndexWriter = GetIndexDetails (oNewsgroup).GetWriter ())
							{
								using (IOverviewStorage oOverviews = oStorage.OpenOverview ())
								{
									foreach (Overview oOverview in oOverviews.GetOverview (oNewsgroup.FirstMessageID, oNewsgroup.LastMessageID))
									{
										NewsArticle oArticle = oStorage.Load (oOverview.Index);

										SaveArticle (oIndexWriter, oNewsgroup, oArticle);

										iIndexedArticles++;

										if (DateTime.Now - dtLastProgressUpdate >= TimeSpan.FromSeconds (1))
										{
											// For example, 250 of 1000 articles reports 25. The
											// product overflows once the indexed count reaches
											// about 21 million, and the division fails when the
											// total is zero.
											progress (iIndexedArticles * 100 / iArticleCount, null);
											dtLastProgressUpdate = DateTime.Now;
										}
									}
								}

								oIndexWriter.Optimize ();
							}
						}
					}
				}
				finally
				{
					Current.CompactLock.ReleaseWriterLock ();
				}

				progress (int.MaxValue, null);
			}
			catch (Exception ex)
			{
				progress (0, ex);
			}
		}
		#endregion

		#region Adding/Updating
		internal void SaveArticle(Newsgroup newsgroup, NewsArticle article)
		{
			// With no writer, the call opens its own writer and disposes it after adding the
			// document.
			SaveArticle ((Writer)null, newsgroup, article);
		}

		private void SaveArticle(Writer writer, Newsgroup newsgroup, NewsArticle article)
		{
			string strText = article.ClientArticle.Text;

			string strHtml = article.ClientArticle.Html;

			string strAttachments = null;

			foreach (ClientNewsArticleAttachment oAttachment in article.ClientArticle.Attachments)
			{
				if (strAttachments == null)
				{
					strAttachments = oAttachment.FileName;
				}
				else
				{
					strAttachments = strAttachments + " " + oAttachment.FileName;
				}
			}

			Document oDocument = new Document ();

			if (article.Subject != null)
				oDocument.Add (new TextField (FIELD_SUBJECT, article.ClientArticle.Subject, Field.Store.YES));

			if (article.From != null)
				oDocument.Add (new TextField (FIELD_AUTHOR, article.ClientArticle.From, Field.Store.YES));

			if (strText != null)
				oDocument.Add (new TextField (FIELD_BODY, strText, Field.Store.YES));
			else if (strHtml != null)
				oDocument.Add (new TextField (FIELD_BODY, StripHtml (strHtml), Field.Store.YES));

			if (strAttachments != null)
				oDocument.Add (new TextField (FIELD_ATTACHMENTS, strAttachments, Field.Store.YES));

			if (article.Date != null)
			{
				// The yyyyMMdd keyword form sorts and compares as text in date order, for example
				// 20240105.
				oDocument.Add (new StringField (FIELD_DATE, article.ClientArticle.Date.UtcDateTime.ToString ("yyyyMMdd"), Field.Store.YES));

				// do this one seperately because I don't want it to be tokenized, it's only used for storage.
				oDocument.Add (new StoredField (FIELD_DATE_TEXT, article.Date));
			}

			if (article.MessageID != null)
			{
				oDocument.Add (new StringField (FIELD_MESSAGEID, article.ClientArticle.MessageID, Field.Store.YES));
			}

			Writer oIndexWriter = writer;
			if (oIndexWriter == null)
			{
				oIndexWriter = GetIndexDetails (newsgroup).GetWriter ();
			}

			oIndexWriter.AddDocument (oDocument);

			if (writer == null)
			{
				oIndexWriter.Dispose ();
			}
		}

		static string StripHtml(string s)
		{
			// Text between tags is kept and tags are dropped. Each kept run is prefixed by a space
			// so that words on either side of a tag do not join.
			StringBuilder sb = new StringBuilder ();

			bool bInTag = false;

			bool bInQuote = false;

			char chQuote = '\0';

			int iPreviousEnd = 0;

			for (int i = 0; i < s.Length; i++)
			{
				char chCurrent = s [i];

				// Quoted attribute values may contain '>' without ending the tag.
				if (bInTag && !bInQuote && chCurrent == '>')
				{
					bInTag = false;
					iPreviousEnd = i + 1;
				}
				else if (bInTag && !bInQuote && (chCurrent == '"' || chCurrent == '\''))
				{
					bInQuote = true;
					chQuote = chCurrent;
				}
				else if (bInTag && bInQuote && chQuote == chCurrent)
				{
					bInQuote = false;
					chQuote = '\0';
				}
				else if (!bInTag && chCurrent == '<')
				{
					bInTag = true;

					// Runs of only one character before a tag are not copied, for example the "x"
					// in ">x<".
					if (i - 1 > iPreviousEnd)
					{
						sb.Append (" ");
						sb.Append (s.Substring (iPreviousEnd, i - iPreviousEnd));
					}
				}
			}

			// A trailing run of only one character after the last tag is dropped.
			if (iPreviousEnd < s.Length - 1)
			{
				sb.Append (" ");
				sb.Append (s.Substring (iPreviousEnd, s.Length - iPreviousEnd));
			}

			return sb.ToString ();
		}
		#endregion


		#region Deleting
		internal ReaderWriterLock CompactLock
		{
			get { return _oCompactLock; }
		}

		private IndexDetails GetIndexDetails(Newsgroup newsgroup)
		{
			return (IndexDetails)_oIndexFiles [newsgroup.Name];
		}

		internal void DeleteArticle(Newsgroup newsgroup, string messageID)
		{
			// Lucene's readers are read-only, so the writer deletes every document whose message
			// ID term matches.
			using (Writer oIndexWriter = GetIndexDetails (newsgroup).GetWriter ())
			{
				oIndexWriter.DeleteDocuments (new Term (FIELD_MESSAGEID, messageID));
			}
		}

		private IndexReader GetIndexReader(Newsgroup newsgroup)
		{
			return GetIndexDetails(newsgroup).GetReader();
		}
		#endregion


		#region Querying
		/// <summary>
		/// Creates a query instance at with the specified <see cref="Newsgroup"/>s to search
		/// </summary>
		/// <param name="newsgroups">The newsgroups to include in the search</param>
		/// <returns>The newly created query instance</returns>
		public SearchQuery CreateQuery (Newsgroup[] newsgroups)
		{
			return new SearchQuery (newsgroups);
		}

		/// <summary>
		/// Creates a query instance with the specified server to search.
		/// </summary>
		/// <param name="server">The server to acquire and search newsgroups for.</param>
		/// <returns>The newly created query instance.</returns>
		public SearchQuery CreateQuery (VirtualServer server)
		{
			return new SearchQuery (server);
		}

		/// <summary>
		/// Creates a query with the specified search terms and <see cref="Newsgroup"/>s to search
		/// </summary>
		/// <param name="search">The raw search terms that make up the query (passed directly to the
		/// query parser of the implementation</param>
		/// <param name="newsgroups">The newsgroups to include in the search</param>
		/// <returns>The newly created query instance</returns>
		public SearchQuery CreateQuery (string search, Newsgroup[] newsgroups)
		{
			return new SearchQuery (search, newsgroups);
		}

		internal SearchResult[] FindMessages(SearchQuery query, bool highlight)
		{
			// If the reader lock is not granted within one second, the exception propagates to the
			// caller, and the finally block is not reached.
			CompactLock.AcquireReaderLock (TimeSpan.FromSeconds (1));

			try
			{
				ArrayList oReaders = new ArrayList ();

				foreach (Newsgroup oNewsgroup in query.Newsgroups)
				{
					IndexReader oReader = GetIndexReader (oNewsgroup);

					oReaders.Add (oReader);
				}

				// One searcher spans the readers of all the newsgroups.
				IndexSearcher oSearcher = new IndexSearcher (new MultiReader ((IndexReader [])oReaders.ToArray (typeof (IndexReader))));

				TopDocs oResultsHits = oSearcher.Search (query.Query, Math.Max (1, CommonSettings.Current.MaxSearchResults));

				// Documents are loaded through the still-open readers, which are closed only after
				// the loop.

				ArrayList oResults = new ArrayList ();

				Highlighter oHighlighter = null;

				if (highlight)
				{
					oHighlighter = new Highlighter (
						new SpanGradientFormatter (0.8f, null, null, "#FFFFFF", "#7F9DB9"),
						new SimpleHTMLEncoder (),
						new QueryScorer (query.Query));
				}

				// Results are capped at MaxSearchResults, and TopDocs holds them by descending
				// score.
				for (int i = 0; i < oResultsHits.ScoreDocs.Length && i < CommonSettings.Current.MaxSearchResults; i++)
				{
					Document oResult = oSearcher.Doc (oResultsHits.ScoreDocs [i].Doc);
					SearchResult info;

					info.MessageID = oResult.Get (FIELD_MESSAGEID);
					info.Subject = oResult.Get (FIELD_SUBJECT);
					info.Author = oResult.Get (FIELD_AUTHOR);
					info.Date = oResult.Get (FIELD_DATE_TEXT);
					info.MatchRating = oResultsHits.ScoreDocs [i].Score;

					if (highlight)
					{
						string strBody = oResult.Get (FIELD_BODY);
						// The highlight is up to three body fragments joined with "...". A new
						// analyzer is built for each result.
						info.Highlight = oHighlighter.GetBestFragments (new Search.Analyzer (CommonSettings.Current.CommonWords).GetTokenStream (FIELD_BODY, new StringReader (strBody)), strBody, 3, "...");
					}
					else
					{
						info.Highlight = null;
					}

					oResults.Add (info);
				}

				// Closing the searcher's reader closes the newsgroups' readers with it.
				oSearcher.IndexReader.Dispose ();

				return (SearchResult [])oResults.ToArray (typeof (SearchResult));
			}
			finally
			{
				CompactLock.ReleaseReaderLock ();
			}
		}
		#endregion


		#region Rebuild/Delete/Compact
		internal void DeleteDatabases()
		{
			// The compact task is stopped first so that it cannot run against indexes being
			// deleted.
			TerminateAutoCompact ();
			
			foreach (Newsgroup oNewsgroup in CoreService.Current.NewsgroupCache)
			{
				oNewsgroup.DeleteCachedObject (typeof(FTSDatabaseFactory));
			}
		}

		/// <summary>
		/// This method optimizes the indexes of the search engine.
		/// <para>
		/// It is recommended practice that you run this method periodically to ensure maximum
		/// performance. This method is also run automatically at the interval set by
		/// <see cref="CommonSettings.AutoCompactSearchInterval"/>.
		/// </para>
		/// </summary>
		public void Compact ()
		{
			try
			{
				// Compaction is skipped when the lock is busy for more than one second; the
				// scheduler calls it again at the next interval.
				CompactLock.AcquireWriterLock (TimeSpan.FromSeconds (1));
			}
			catch (ApplicationException)
			{
				return;
			}

			try
			{
				foreach (Newsgroup oNewsgroup in CoreService.Current.NewsgroupCache)
				{
					// Every cached newsgroup is assumed to have a registered index; one that is
					// not registered makes this loop throw.
					IndexDetails oDetails = GetIndexDetails (oNewsgroup);

					using (Writer oIndexWriter = oDetails.GetWriter ())
					{
						oIndexWriter.Optimize ();
					}
				}
			}
			finally
			{
				CompactLock.ReleaseWriterLock ();
			}
		}

		private void AutoCompact(object state)
		{
			Compact ();
		}

		private void TerminateAutoCompact()
		{
			if (_oAutoCompactThread != null)
			{
				LANNEVEL.Common.Threading.Scheduler.UnregisterTask (_oAutoCompactThread);
				_oAutoCompactThread = null;
			}
		}

		public void Rebuild(Progress progress, Newsgroup newsgroup)
		{
			CoreService.Current.LogError ("Rebuilding search index for newsgroup " + newsgroup.Name,
				EventLogEntryType.Information, FailureTypes.SearchIndexRebuild,
				FailureCategories.ServerAdmin);

			// this overload of the rebuild method is done inproc
			try
			{
				if (progress != null)
					progress (0, null);
			
				Initialize ();

				// This overload runs on the calling thread and blocks until the newsgroup is
				// indexed.
				Current.CompactLock.AcquireWriterLock (Timeout.Infinite);

				try
				{
					int iArticleCount = newsgroup.ArticleCount;

					int iIndexedArticles = 0;
					DateTime dtLastProgressUpdate = DateTime.Now;

					using (INewsgroupStorage oStorage = CoreService.Current.Storage.Open (newsgroup))
					{
						using (Writer oIndexWriter = GetIndexDetails (newsgroup).GetWriter ())
						{
							using (IOverviewStorage oOverviews = oStorage.OpenOverview ())
							{
								foreach (Overview oOverview in oOverviews.GetOverview (newsgroup.FirstMessageID, newsgroup.LastMessageID))
								{
									NewsArticle oArticle = oStorage.Load (oOverview.Index);

									SaveArticle (oIndexWriter, newsgroup, oArticle);

									iIndexedArticles++;

									if (DateTime.Now - dtLastProgressUpdate >= TimeSpan.FromSeconds (1))
									{
										if (progress != null)
											progress (iIndexedArticles * 100 / iArticleCount, null);
										dtLastProgressUpdate = DateTime.Now;
									}
								}
							}

							oIndexWriter.Optimize ();
						}
					}
				}
				finally
				{
					Current.CompactLock.ReleaseWriterLock ();
				}

				if (progress != null)
					progress (int.MaxValue, null);
			}
			catch (Exception ex)
			{
				if (progress != null)
					progress (0, ex);
			}

			CoreService.Current.LogError ("Finished rebuilding search index for newsgroup " + newsgroup.Name,
				EventLogEntryType.Information, FailureTypes.SearchIndexRebuild,
				FailureCategories.ServerAdmin);
		}
		#endregion


		#region Fields
		/// <summary>
		/// The message ID field
		/// </summary>
		internal const string FIELD_MESSAGEID = "messageid";

		/// <summary>
		/// The subject field
		/// </summary>
		internal const string FIELD_SUBJECT = "subject";

		/// <summary>
		/// The author field
		/// </summary>
		internal const string FIELD_AUTHOR = "author";

		/// <summary>
		/// The body field
		/// </summary>
		internal const string FIELD_BODY = "body";

		/// <summary>
		/// The attachments field
		/// </summary>
		internal const string FIELD_ATTACHMENTS = "attachments";

		/// <summary>
		/// The sent date field
		/// </summary>
		internal const string FIELD_DATE = "date";

		/// <summary>
		/// The textual date field
		/// </summary>
		internal const string FIELD_DATE_TEXT = "datetext";
		#endregion

		#region Embedded Types
		private class Writer : IDisposable
		{
			IndexWriter _oIndexWriter;
			IndexDetails _oIndex;

			public Writer(IndexDetails index)
			{
				_oIndex = index;
				// The monitor on the index details is held from construction until Dispose, so
				// only one writer per index exists at a time. Dispose must run on the same thread
				// that created the writer.
				Monitor.Enter (_oIndex);
				// APPEND opens an existing index instead of creating a new one.
				_oIndexWriter = new IndexWriter(FSDirectory.Open (index.Path), new IndexWriterConfig (LuceneVersion.LUCENE_48, new Search.Analyzer (CommonSettings.Current.CommonWords)) { OpenMode = OpenMode.APPEND });
			}

			public void Dispose()
			{
				_oIndexWriter.Dispose ();
				Monitor.Exit (_oIndex);
			}

			public void Optimize()
			{
				_oIndexWriter.ForceMerge (1);
			}

			public void AddDocument (Document document)
			{
				_oIndexWriter.AddDocument(document, new Search.Analyzer (CommonSettings.Current.CommonWords));
			}

			public void DeleteDocuments (Term term)
			{
				_oIndexWriter.DeleteDocuments(term);
			}
		}

		private class IndexDetails
		{
			string _strPath;

			public IndexDetails(string path)
			{
				_strPath = path;

				// ensure that the database is initialized and ready to read/write to
				if (!DirectoryReader.IndexExists (FSDirectory.Open (path)))
				{
					// Creating and closing a writer in CREATE mode produces an empty index that
					// readers can open.
					IndexWriter iw = new IndexWriter (FSDirectory.Open (path), new IndexWriterConfig (LuceneVersion.LUCENE_48, new Search.Analyzer (CommonSettings.Current.CommonWords)) { OpenMode = OpenMode.CREATE });
					iw.Dispose ();
				}
			}

			public string Path
			{
				get { return _strPath; }
			}

			public IndexReader GetReader()
			{
				return DirectoryReader.Open (FSDirectory.Open (Path));
			}

			public Writer GetWriter()
			{
				return new Writer (this);
			}

			public void Close()
			{

			}
		}
		#endregion
	}

	class FTSDatabaseFactory : INewsgroupCachedItemFactory
	{
		internal FTSDatabaseFactory()
		{
		}

		private string GetDatabasePath(string newsgroup)
		{
			// remove illegal path chars
			foreach (char chIllegal in Path.GetInvalidFileNameChars())
			{
				// Every character that is invalid in a file name becomes '_', so distinct names
				// can map to the same folder.
				newsgroup = newsgroup.Replace (chIllegal, '_');
			}

			string strPath = Path.Combine (Modules.InstallPath, @"Search");
			strPath = Path.Combine (strPath, newsgroup);

			return strPath;
		}

		private string GetDatabasePath(Newsgroup newsgroup)
		{
			return GetDatabasePath (newsgroup.Name);
		}

		#region Implementation of INewsgroupCachedItemFactory
		public object GetValue(Newsgroup newsgroup)
		{
			return Initialize (newsgroup);
		}

		public object ArticleSaved(object value, Newsgroup newsgroup, NewsArticle article, int index)
		{
			if (article != null)
			{
				SearchEngine.Current.SaveArticle (newsgroup, article);
			}

			return value;
		}

		public object ArticleUpdated(object value, Newsgroup newsgroup, NewsArticle article, int index)
		{
			// An update is carried out as a delete of the old document by message ID followed by a
			// fresh save.
			ArticleDeleted (value, newsgroup, article, index);
			ArticleSaved (value, newsgroup, article, index);

			return value;
		}

		public object ArticleDeleted(object value, Newsgroup newsgroup, NewsArticle article, int index)
		{
			SearchEngine.Current.DeleteArticle (newsgroup, article.MessageID);

			return value;
		}

		public object Initialize(Newsgroup newsgroup)
		{
			if (!CommonSettings.Current.EnableSearch)
			{
				return null;
			}

			string strPath = GetDatabasePath (newsgroup);

			// Existence is checked before the folder is created, so only a newly created folder
			// triggers a full rebuild.
			bool bExists = Directory.Exists (strPath);

			if (!bExists)
			{
				Directory.CreateDirectory (strPath);
			}

			// Registration must come before the rebuild, which looks up the index details by
			// newsgroup name.
			SearchEngine.Current.RegisterDatabase (newsgroup, strPath);

			// A full rebuild holds the writer lock on this thread and indexes the newsgroup itself.
			if (!bExists && !SearchEngine.Current.CompactLock.IsWriterLockHeld)
			{
				SearchEngine.Current.Rebuild (null, newsgroup);
			}

			return strPath;
		}

		public void Close (object value, Newsgroup newsgroup)
		{
			if (SearchEngine.Current != null)
			{
				SearchEngine.Current.UnregisterDatabase (newsgroup);
			}
		}

		public void Delete(object value, Newsgroup newsgroup)
		{
			Close (value, newsgroup);

			string strPath = (string)value;

			try
			{
				// The path is recomputed from the current name, not taken from the stored value.
				Directory.Delete (GetDatabasePath (newsgroup), true);
			}
			catch (IOException)
			{
			}
		}

		public object NewsgroupRenamed(object value, Newsgroup newsgroup, string from, string to)
		{
			string strFromPath = GetDatabasePath (from);
			string strToPath = GetDatabasePath (to);

			// Move the index to the location for the new newsgroup name
			if (SearchEngine.Current != null)
			{
				SearchEngine.Current.RenameDatabase (newsgroup, from, strFromPath, strToPath);
			}

			return strToPath;
		}
		#endregion
	}
}
