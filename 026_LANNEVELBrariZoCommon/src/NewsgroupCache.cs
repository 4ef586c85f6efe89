using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using LANNEVEL.Common;
using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>Caches information about newsgroups.</summary>
	public sealed class NewsgroupCache : MarshalByRefObject, IEnumerable
	{
		/// <summary>
		/// Single live cache instance; null before Startup and after Shutdown, so static members
		/// that touch groups must check it first.
		/// </summary>
		private static NewsgroupCache _oCurrent;

		private Newsgroups _oAllNewsgroups;
		private Hashtable _oNewsgroupsByVirtualServer;
		private Hashtable _oNewsgroupsByID;
		private ArrayList _oModifiedGroups;
		private AutoResetEvent _oStopGroupUpdater;
		private Thread _oGroupUpdaterThread;

		/// <summary>
		/// Factories keyed by their concrete type, so at most one factory of each type is
		/// registered at a time.
		/// </summary>
		private static Hashtable _oCacheFactories = new Hashtable();

		public static void RegisterCachedItemFactory(INewsgroupCachedItemFactory factory)
		{
			Type type = factory.GetType();

			// Registering a second factory of an already registered type is silently ignored; the
			// first one stays in use.
			if (_oCacheFactories.ContainsKey(type))
				return;

			_oCacheFactories.Add(type, factory);

			// Groups that already exist get the new cached item at once; groups loaded later get
			// it from Initialize or Add.
			if (_oCurrent != null)
				foreach (Newsgroup group in _oCurrent)
					group.InitializeCachedObject(type);
		}

		public static void UnregisterCachedItemFactory(Type factoryType)
		{
			// The looked-up factory is discarded here.
			GetCacheFactory(factoryType);

			if (_oCurrent != null)
				foreach (Newsgroup group in _oCurrent)
					group.CloseCache(factoryType);

			// Caches are closed before the factory is removed, so groups never hold items whose
			// factory is no longer registered.
			_oCacheFactories.Remove(factoryType);
		}

		internal static INewsgroupCachedItemFactory GetCacheFactory(Type type)
		{
			return (INewsgroupCachedItemFactory) _oCacheFactories[type];
		}

		private NewsgroupCache()
		{
		}

		private void Initialize()
		{
			CoreService.Current.VirtualServerCache.ServerAdded += ServerAdded;
			CoreService.Current.VirtualServerCache.ServerDeleted += ServerDeleted;

			_oModifiedGroups = new ArrayList();
			_oStopGroupUpdater = new AutoResetEvent(false);

			// Load groups out of database and check that the database was properly shut down
			_oAllNewsgroups = Newsgroup.LoadNewsgroups();

			// The flag is set to 1 only by a Stop that had no pending group updates, so 0 (or no
			// setting) means counts on disk may be stale and must be rescanned.
			if ((int) Module.GetModuleSetting(null, "Cache Shutdown", 0) == 0)
			{
				CoreService.Current.LogError("BrariZo was not shutdown correctly - rebuilding newsgroup cache", EventLogEntryType.Warning, FailureTypes.RebuildingNewsgroupCache, FailureCategories.SystemError);
				Refresh();
				CoreService.Current.LogError("Finished rebuilding newsgroup cache", EventLogEntryType.Information, FailureTypes.RebuiltNewsgroupCache, FailureCategories.ServerAdmin);
			}
			
			if (_oAllNewsgroups["control"] == null && _oAllNewsgroups["control.cancel"] == null)
				CoreService.Current.LogError("There is no \"control\" or \"control.cancel\" newsgroup. Any cancel messages will be displayed in the newsgroup containing the original message", EventLogEntryType.Warning, FailureTypes.MissingControlGroup, FailureCategories.ServerAdmin);

			// Cleared straight after the check, so a crash from here on forces another rebuild on
			// the next start.
			Module.SetModuleSetting(null, "Cache Shutdown", 0);
			
			// Scan all groups and find their virtual servers
			_oNewsgroupsByID = new Hashtable();

			foreach (Newsgroup newsgroup in this)
				_oNewsgroupsByID.Add(newsgroup.ID, newsgroup);

			// Synchronized because server add and delete events can arrive on other threads while
			// lookups run.
			_oNewsgroupsByVirtualServer = Hashtable.Synchronized(new Hashtable());

			foreach (VirtualServer server in CoreService.Current.VirtualServerCache)
				LoadVirtualServerNewsgroups(server);

			// Runs after the per-server lists are built, so every group in the master list has one
			// cached item per registered factory.
			foreach (Type type in _oCacheFactories.Keys)
				foreach (Newsgroup newsgroup in this)
					newsgroup.InitializeCachedObject(type);

			// The updater thread is started last, once every collection it may touch exists.
			_oGroupUpdaterThread = new Thread(UpdateGroups);
			_oGroupUpdaterThread.Name = "Newsgroup cache updater thread";
			_oGroupUpdaterThread.Start();
			
			CoreService.Current.LogError("Started newsgroup cache", EventLogEntryType.Information, FailureTypes.StartedNewsgroupCache, FailureCategories.ServerAdmin);
		}

		private void ServerAdded(object sender, VirtualServerEventArgs e)
		{
			LoadVirtualServerNewsgroups(e.Server);
		}

		private void ServerDeleted(object sender, VirtualServerEventArgs e)
		{
			_oNewsgroupsByVirtualServer.Remove(e.Server);
		}

		private void LoadVirtualServerNewsgroups(VirtualServer server)
		{
			Newsgroups newsgroups = new Newsgroups(server);

			foreach (Newsgroup newsgroup in CoreService.Current.Storage.GetVirtualServerNewsgroupList(server))
				newsgroups.AddInternal(newsgroup);

			_oNewsgroupsByVirtualServer[server] = newsgroups;
		}

		internal void ChangedName(string from, string to)
		{
			_oAllNewsgroups.ChangedName(from, to);

			foreach (Newsgroups newsgroups in _oNewsgroupsByVirtualServer.Values)
				newsgroups.ChangedName(from, to);
		}

		internal Newsgroups this[VirtualServer server]
		{
			get
			{
				// The main server sees every group; other servers see only the list loaded for
				// them, or null if none was loaded.
				if (server == CoreService.Current.VirtualServerCache.MainServer)
					return _oAllNewsgroups;
				else
					return (Newsgroups) _oNewsgroupsByVirtualServer[server];
			}
		}

		public Newsgroup this[string newsgroup]
		{
			get {return _oAllNewsgroups[newsgroup];}
		}

		public void Delete(Newsgroup newsgroup, Progress progress)
		{
			Delete(newsgroup, null, progress);
		}

		public void DeleteWithMove(Newsgroup newsgroup, Newsgroup alternate, Progress progress)
		{
			Delete(newsgroup, alternate, progress);
		}

		private void Delete(Newsgroup newsgroup, Newsgroup alternate, Progress progress)
		{
			// Returns at once; the work runs on a thread pool thread and reports through the
			// progress callback.
			new DeleteNewsgroupWorker(newsgroup, alternate, progress);
		}

		private class DeleteNewsgroupWorker
		{
			private Newsgroup _oNewsgroup;
			private Newsgroup _oAlternate;
			private Progress _oProgress;

			public DeleteNewsgroupWorker(Newsgroup newsgroup, Newsgroup alternate, Progress progress)
			{
				_oNewsgroup = newsgroup;
				_oAlternate = alternate;
				_oProgress = progress;

				ThreadPool.QueueUserWorkItem(Delete);
			}

			private void Delete(object state)
			{
				try
				{
					// Tell the progress bar we've started
					if (_oProgress != null)
						_oProgress(0, null);

					DateTime last = DateTime.Now;

					// Clear the object caches
					foreach (Type type in _oCacheFactories.Keys)
						_oNewsgroup.DeleteCachedObject(type);
					
					// Move every article in the newsgroup to the alternate newsgroup, if appropriate
					if (_oAlternate != null)
					{
						// Perform the move
						int index;
						NewsArticle article;
						int count = _oNewsgroup.ArticleCount;
						int done = 0;
					
						// Walks from newest to oldest article number; gaps return null and are
						// skipped without counting as done.
						for (index = _oNewsgroup.LastMessageID; index >= _oNewsgroup.FirstMessageID; index--)
						{
							article = _oNewsgroup.Articles[index];
						
							if (article != null)
							{
								// The article keeps its other groups and is linked to the
								// alternate only once, even if it was already posted there.
								article.LinkedNewsgroups.RemoveNewsgroup(_oNewsgroup);

								bool exists = false;

								foreach (NewsArticleNewsgroupLink link in article.LinkedNewsgroups)
								{
									if (link.Newsgroup == _oAlternate)
									{
										exists = true;
										break;
									}
								}

								if (!exists)
									article.LinkedNewsgroups.AddNewsgroup(_oAlternate);

								article.LinkedNewsgroups.UpdateArticle();
								done++;

								// Update the progress
								if (_oProgress != null && DateTime.Now >= last + TimeSpan.FromSeconds(1))
								{
									last = DateTime.Now;
									// Example: 250 of 1000 articles moved reports 25. Only
									// articles found advance done, so the last report may be below
									// 100.
									_oProgress(done * 100 / count, null);
								}
							}
						}
					}

					// Clear the object caches again to clear out any that were re-read by the move
					foreach (Type type in _oCacheFactories.Keys)
						_oNewsgroup.DeleteCachedObject(type);
			
					// Removal happens under the cache lock, so Add and Refresh never see a group
					// that is half removed.
					lock (NewsgroupCache.Current)
					{
						// Dropped from the pending updates so the updater thread does not save a
						// group that is being deleted.
						lock (NewsgroupCache.Current._oModifiedGroups.SyncRoot)
							NewsgroupCache.Current._oModifiedGroups.Remove(_oNewsgroup);
						NewsgroupCache.Current._oAllNewsgroups.Remove(_oNewsgroup);

						foreach (Newsgroups newsgroups in NewsgroupCache.Current._oNewsgroupsByVirtualServer.Values)
							newsgroups.Remove(_oNewsgroup);
					}
					
					CoreService.Current.Storage.MasterNewsgroupList.Delete(_oNewsgroup);

					// Signal that the work is complete
					if (_oProgress != null)
						_oProgress(int.MaxValue, null);
				}
				catch(Exception e)
				{
					// Failures are only logged; the caller gets no completion signal and the group
					// may stay partly moved.
					CoreService.Current.LogUnexpectedError(e);
				}
			}
		}

		/// <summary>Creates a new news group.</summary>
		/// <exception cref="ArgumentException">The name is not valid.</exception>
		public Newsgroup Add(string name, string description, GroupStatus status)
		{
			return Add(name, description, status, name);
		}

		/// <summary>Creates a new news group with the specified friendly name.</summary>
		/// <exception cref="ArgumentException">The name is not valid.</exception>
		public Newsgroup Add(string name, string description, GroupStatus status, string friendlyName)
		{
			// Return the existing group if it already exists
			lock (this)
			{
				// An existing group is returned as it is; description, status and friendly name
				// are not applied to it.
				Newsgroup group = _oAllNewsgroups[name];

				if (group != null)
					return group;

				// Check parameters
				if (!Newsgroup.NameIsValid(name))
					throw new ArgumentException(string.Format("The newsgroup name {0} is invalid.\n\nNames must be composed of one or more parts, separated by periods. Each part can contain only the characters A-Z, the digits 0-9, and the special characters + - _ / ? =.\n\nSpecial characters may not be used in the first part of the name.", name));

				// Create and save information
				group = new Newsgroup(CoreService.Current.Storage, 0, name, description, 1, 0, DateTime.UtcNow, status, 0, DateTime.UtcNow, friendlyName, NewsgroupType.Forum);

				try
				{
					// Saved to storage before being added to the in-memory list, so a failed save
					// leaves no cached group behind.
					group.Update();

					// Save in collection
					_oAllNewsgroups.AddInternal(group);

					// Initialize the modified module cache
					foreach (Type type in _oCacheFactories.Keys)
						group.InitializeCachedObject(type);

					// Log a notice
					CoreService.Current.LogError(string.Format("Created new newsgroup {0}", name), EventLogEntryType.Information, FailureTypes.CreatedNewsgroup, FailureCategories.ServerAdmin);

					// Return value
					return group;
				}
				catch(Exception e)
				{
					// Failed to create new group
					CoreService.Current.LogError(string.Format("Error creating new newsgroup {0} - {1}", name, e.Message), EventLogEntryType.Warning, FailureTypes.UnexpectedError, FailureCategories.SystemError);

					// Storage failures give null instead of an exception; only an invalid name
					// throws.
					return null;
				}
			}
		}

		/// <summary>Invalidates the cached newsgroup information and rescans it.</summary>
		public void Refresh()
		{
			// Lock down all newsgroups and access to the newsgroup list
			lock (this)
			{
				// Every group monitor is held for the whole rebuild so no article activity changes
				// counts while they are recomputed.
				foreach (Newsgroup group in this)
					Monitor.Enter(group);

				try
				{
					// Clear First/Last Message
					foreach (Newsgroup group in this)
					{
						group.OverrideModified = true;

						// Open for exclusive use
						using (INewsgroupStorage storage = CoreService.Current.Storage.Open(group))
						{
							// Get overview storage object
							using (IOverviewStorage index = storage.OpenOverview())
							{
								// Run through the overview list and find out the actual values
								int first, last;
								int count;

								first = 0;
								last = 0;
								count = 0;

								foreach (Overview item in index.GetOverview(1, int.MaxValue))
								{
									// Assumes GetOverview yields items in ascending index order,
									// so the first item is the lowest article number.
									if (first == 0)
										first = item.Index;

									last = item.Index;
									count++;
								}

								// Save the summary values to the group
								if (count == 0)
								{
									// No messages any more
									group.FirstMessageIDInternal = group.LastMessageID + 1;
									group.ArticleCountInternal = 0;
								}
								else
								{
									group.FirstMessageIDInternal = first;
									// The last number is never lowered, so numbers of deleted
									// articles are not handed out again.
									group.LastMessageIDInternal = Math.Max(group.LastMessageIDInternal, last);
									group.ArticleCountInternal = count;
								}

								// Update regardless
								AddModified(group);
								// OverrideModified is on only while the summary fields are
								// rewritten during the rebuild.
								group.OverrideModified = false;

								// Flush the articles from memory
								group.Articles.Flush();
							}
						}
					}
				}
				finally
				{
					foreach (Newsgroup group in this)
						Monitor.Exit(group);
				}
			}
		}

		internal void AddModified(Newsgroup newsgroup)
		{
			// Duplicates are skipped so a group is saved once per pass, however often it changed.
			lock (_oModifiedGroups.SyncRoot)
			{
				if (!_oModifiedGroups.Contains(newsgroup))
					_oModifiedGroups.Add(newsgroup);
			}
		}

		private void UpdateGroups()
		{
			bool stop;

			do
			{
				stop = true;

				try
				{
					try
					{
						// Wait 5 minutes for the exit event
						stop = _oStopGroupUpdater.WaitOne(new TimeSpan(0, 5, 0), false);
					}
					finally
					{
						// Update the newsgroups
						lock (_oModifiedGroups.SyncRoot)
						{
							foreach (Newsgroup group in new ArrayList(_oModifiedGroups))
							{
								try
								{
									group.Update();

									// Only saved groups leave the list; a group whose save throws
									// is retried on the next pass.
									_oModifiedGroups.Remove(group);
								}
								catch (Exception e)
								{
									CoreService.Current.LogUnexpectedError(e);
								}
							}
						}
					}
				}
				catch(Exception e)
				{
					CoreService.Current.LogUnexpectedError(e);
				}
			}
			while (!stop);
		}

		private void Stop()
		{
			// Unreference current - ties in to load order
			Current = null;

			// Tell the save thread to stop and wait for it to finish
			_oStopGroupUpdater.Set();

			try
			{
				// Joined before reading the pending list, so the count below reflects the final
				// save pass.
				_oGroupUpdaterThread.Join();
			}
			catch (Exception e)
			{
				CoreService.Current.LogUnexpectedError(e);
			}

			// Discard all object caches
			foreach (Newsgroup group in _oAllNewsgroups)
				group.CloseCache();

			// No need to save the groups - it is all saved before the thread finishes
			lock (_oModifiedGroups.SyncRoot)
			{
				if (_oModifiedGroups.Count == 0)
				{
					// Marks a clean shutdown only when every change was saved; otherwise the next
					// start rebuilds counts.
					Module.SetModuleSetting(null, "Cache Shutdown", 1);
					CoreService.Current.LogError("Newsgroup cache successfully shutdown", EventLogEntryType.Information, FailureTypes.ShutdownNewsgroupCache, FailureCategories.ServerAdmin);
				}
				else
					CoreService.Current.LogError(string.Format("Newsgroup cache shutdown with {0} newsgroups still waiting to be updated", _oModifiedGroups.Count), EventLogEntryType.Warning, FailureTypes.ShutdownNewsgroupCache, FailureCategories.ServerAdmin);
			}
		}

		internal static NewsgroupCache Current
		{
			get {return _oCurrent;}
			set {_oCurrent = value;}
		}

		public static void Startup()
		{
			// Restart the cache
			Shutdown();

			// Create the cache
			Current = new NewsgroupCache();

			// Init the new cache
			Current.Initialize();
		}

		public static void Shutdown()
		{
			// Disable the cache
			if (_oCurrent != null)
			{
				_oCurrent.Stop();
				_oCurrent = null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			// Enumerate the all groups hash table
			return _oAllNewsgroups.GetEnumerator();
		}
	}
}
