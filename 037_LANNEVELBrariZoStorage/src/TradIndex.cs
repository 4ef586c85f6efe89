/*
 * Stores newsgroups and articles under the settings root directory. The virtual server list,
 * master newsgroup list and history lookup are each built lazily on first access, and per-server
 * ".active" lists are cached by server name. Per-group TradIndexNewsgroup handles are shared
 * through _oNewsgroupDetails with a usage count: each Open wraps a handle and raises the count,
 * disposing the wrapper lowers it, and a ten-minute task disposes handles that sit at zero. Saving
 * takes two steps: Save checks the history and returns a token, and Saved writes the article into
 * every group the token lists and then replaces the history entry.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.Common.Threading;
using System.Diagnostics;

namespace LANNEVEL.BrariZo.Storage
{
	[BrariZoModule("TradIndex", "Stores articles and newsgroups on disk", 5, 0, 0, 0, true)]
	public class TradIndex : MarshalByRefObject, IStorage, IDisposable
	{
		TradIndexSettings					_oSettings;
		IVirtualServerList					_oVirtualServerList;
		INewsgroupList						_oNewsgroupList;
		IArticleIndexLookup					_oArticleLookup;
		IDictionary<string, INewsgroupList>	_oVirtualServerNewsgroupList;
		IDictionary<string, TradIndexNewsgroup>	_oNewsgroupDetails;
		object								_oNewsgroupCleanup;

		public TradIndex()
		{
			_oSettings						= new TradIndexSettings();
			_oVirtualServerNewsgroupList	= new Dictionary<string, INewsgroupList>();
			_oNewsgroupDetails				= new Dictionary<string, TradIndexNewsgroup>();
			_oNewsgroupCleanup				= Scheduler.RegisterTask(new WaitCallback(CleanupNewsgroups), null, new ConstantPeriodSchedule(TimeSpan.FromMinutes(10), false));
		}

		/// <summary>
		/// Entries are gathered into a separate list first, because removing from a Dictionary
		/// while enumerating it throws.
		/// </summary>
		void CleanupNewsgroups(object state)
		{
			lock(_oNewsgroupDetails)
			{
				List<KeyValuePair<string, TradIndexNewsgroup>>	ungrouped	= new List<KeyValuePair<string, TradIndexNewsgroup>>();
				foreach(KeyValuePair<string, TradIndexNewsgroup> grouped in _oNewsgroupDetails)
				{
					if (grouped.Value.UsageCount == 0)
						ungrouped.Add(grouped);
				}
				foreach(KeyValuePair<string, TradIndexNewsgroup> ungroup in ungrouped)
				{
					_oNewsgroupDetails.Remove(ungroup.Key);
					ungroup.Value.Dispose();
				}
			}
		}

		/// <summary>
		/// Removes and disposes the cached handle whatever its usage count is; later Opens of the
		/// group create a fresh one.
		/// </summary>
		internal void CloseNewsgroup(string name)
		{
			lock(_oNewsgroupDetails)
			{
				TradIndexNewsgroup	oNewsgroup;
				if (_oNewsgroupDetails.TryGetValue(name, out oNewsgroup))
				{
					_oNewsgroupDetails.Remove(name);
					oNewsgroup.Dispose();
				}
			}
		}

		public ModuleSettings	Settings
		{
			get
			{
				return _oSettings;
			}
			set
			{
				// The cast throws InvalidCastException for any settings type other than
				// TradIndexSettings.
				_oSettings	= (TradIndexSettings)value;
			}
		}

		public IVirtualServerList VirtualServerList
		{
			get
			{
				lock(this)
				{
					if (_oVirtualServerList == null)
					{
						string strDirectory		= Path.Combine(_oSettings.Locations.RootDirectory, "virtualservers.idx");

						_oVirtualServerList		= new VirtualServerDatabase(strDirectory);
					}
					return _oVirtualServerList;
				}
			}
		}

		public INewsgroupList MasterNewsgroupList
		{
			get
			{
				lock(this)
				{
					if (_oNewsgroupList == null)
					{
						string strDirectory		= Path.Combine(_oSettings.Locations.RootDirectory, "newsgroups.idx");

						_oNewsgroupList			= new NewsgroupDatabase(this, strDirectory);
					}
					return _oNewsgroupList;
				}
			}
		}

		/// <summary>
		/// One NewsgroupList is kept per server name, so repeated calls return the same instance
		/// and share its lock.
		/// </summary>
		public INewsgroupList GetVirtualServerNewsgroupList(VirtualServer server)
		{
			lock(_oVirtualServerNewsgroupList)
			{
				INewsgroupList	list;
				if (!_oVirtualServerNewsgroupList.TryGetValue(server.Name, out list))
				{
					// The name is escaped for use as a file name, for example server "a/b" maps to
					// "a_b.active".
					string filename						= Path.Combine(_oSettings.Locations.RootDirectory, EscapeFileName(server.Name) + ".active");
					list								= new NewsgroupList(filename);
					_oVirtualServerNewsgroupList.Add(server.Name, list);
				}
				return list;
			}
		}

		public IArticleIndexLookup ArticleLookup
		{
			get
			{
				lock(this)
				{
					if (_oArticleLookup == null)
					{
						string strDirectory		= Path.Combine(_oSettings.Locations.RootDirectory, "history.idx");
						// Existence is checked before History is constructed, so the rebuild
						// decision reflects the disk as it was before this access.
						bool notExisting		= !File.Exists(strDirectory);

						// Assigned before the rebuild because Open, used below, reads
						// ArticleLookup again. Monitor locks are re-entrant, so that nested read
						// returns this instance instead of starting another rebuild.
						_oArticleLookup			= new History(strDirectory);

						if (notExisting)
						{
							#region Rebuild the history index file
							{
								CoreService.Current.LogError("Rebuilding history file", EventLogEntryType.Warning, FailureTypes.HistoryRebuildStarted, FailureCategories.SystemError);

								foreach(Newsgroup newsgroup in MasterNewsgroupList)
								{
									using(INewsgroupStorage	oStorage	= Open(newsgroup))
									{
										using(IOverviewStorage	oOverview = oStorage.OpenOverview())
										{
											// Each overview entry adds one (group, index) pair to
											// whatever the history already holds for its id, so a
											// cross-posted article collects one entry per group.
											// This relies on FindArticle returning an empty array,
											// not null, for an unknown id.
											foreach(Overview ov in oOverview.GetOverview(newsgroup.FirstMessageID, newsgroup.LastMessageID))
											{
												string		strMessageID	= System.Text.Encoding.UTF8.GetString(ov.MessageID);
												ArticleIndex[]	oldIndex		= _oArticleLookup.FindArticle(strMessageID);
												ArticleIndex[]	newIndex		= new ArticleIndex[oldIndex.Length + 1];
												oldIndex.CopyTo(newIndex, 0);
												newIndex[newIndex.Length - 1]	= new ArticleIndex(newsgroup.Name, ov.Index);
												_oArticleLookup.StoreArticle(strMessageID, newIndex);
											}
										}
									}
									// Each group's handle is closed right after it is read, so the
									// rebuild does not keep every group's files open.
									CloseNewsgroup(newsgroup.Name);
								}
								CoreService.Current.LogError("Finished rebuilding history file", EventLogEntryType.Information, FailureTypes.HistoryRebuildFinished, FailureCategories.SystemError);
							}
							#endregion
						}
					}
					return _oArticleLookup;
				}
			}
		}

		public INewsgroupStorage Open(Newsgroup newsgroup)
		{
			return Open(newsgroup.Name);
		}

		public INewsgroupStorage Open(string newsgroup)
		{
			return new TradIndexNewsgroupAccess(this, newsgroup);
		}

		/// <summary>
		/// The history entry is removed before the group copies, and every group that recorded the
		/// id has its copy removed.
		/// </summary>
		public void Delete(string messageid)
		{
			ArticleIndex[]	indexes	= ArticleLookup.FindArticle(messageid);
			ArticleLookup.DeleteArticle(messageid);
			foreach(ArticleIndex index in indexes)
			{
				using(INewsgroupStorage oNewsgroup = Open(index.Newsgroup))
				{
					oNewsgroup.Remove(index.Index);
				}
			}
		}

		/// <summary>
		/// When an article sits in several groups, only the first recorded location is read.
		/// </summary>
		public NewsArticle Load(string messageid)
		{
			ArticleIndex[]	indexes	= ArticleLookup.FindArticle(messageid);
			if (indexes == null || indexes.Length == 0)
				return null;
			string			sNewsgroup	= indexes[0].Newsgroup;
			int				iIndex		= indexes[0].Index;
			using(INewsgroupStorage newsgroup = Open(sNewsgroup))
			{
				return newsgroup.Load(iIndex);
			}
		}

		/// <summary>
		/// Nothing is written here. The token carries any indexes already recorded, which may be
		/// null or empty, and a duplicate id is rejected only when unique is set.
		/// </summary>
		public IStorageToken Save(NewsArticle article, bool unique)
		{
			ArticleIndex[]	oldIndexes	= ArticleLookup.FindArticle(article.MessageID);
			if (oldIndexes != null && oldIndexes.Length > 0)
			{
				if (unique)
					throw new ArgumentException("Duplicate message-id '" + article.MessageID + "'");
			}
			TradIndexToken	token	= new TradIndexToken(article, oldIndexes);
			return token;
		}

		/// <summary>
		/// The access wrapper is disposed in finally so the usage count drops even when a group
		/// save throws. History is updated only after all groups are written: the old entry is
		/// deleted and the token's full index list is stored.
		/// </summary>
		public void Saved(IStorageToken token)
		{
			foreach(ArticleIndex index in token.Indexes)
			{
				TradIndexNewsgroupAccess	newsgroup	= (TradIndexNewsgroupAccess)Open(index.Newsgroup);
				try
				{
					newsgroup.SaveInternal(((TradIndexToken)token).Article, index.Index, token);
				}
				finally
				{
					newsgroup.Dispose();
				}
			}
			if (token.Existing)
				ArticleLookup.DeleteArticle(token.MessageID);

			ArticleIndex[]	indexes	= new ArticleIndex[token.Indexes.Count];
			token.Indexes.CopyTo(indexes, 0);
			ArticleLookup.StoreArticle(token.MessageID, indexes);
		}

		string GetDirectory(string newsgroup)
		{
			return _oSettings.Locations.GetNewsgroupPath(newsgroup);
		}

		/// <summary>
		/// Every character invalid in a file name on this platform becomes '_'.
		/// </summary>
		public static string EscapeFileName(string filename)
		{
			char[] invalid	= Path.GetInvalidFileNameChars();
			foreach(char c in invalid)
			{
				filename	= filename.Replace(c, '_');
			}
			return filename;
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Open group handles hold their overview files, which a storage opened again on the
			// same folder must be able to open.
			lock(_oNewsgroupDetails)
			{
				foreach(TradIndexNewsgroup oNewsgroup in _oNewsgroupDetails.Values)
				{
					oNewsgroup.Dispose();
				}
				_oNewsgroupDetails.Clear();
			}
			// Fields are nulled so that the lazy getters would build new instances if used after
			// disposal.
			if (_oArticleLookup != null)
			{
				_oArticleLookup.Dispose();
				_oArticleLookup		= null;
			}
			if (_oNewsgroupList != null)
			{
				_oNewsgroupList.Dispose();
				_oNewsgroupList		= null;
			}
			if (_oVirtualServerList != null)
			{
				_oVirtualServerList.Dispose();
				_oVirtualServerList	= null;
			}
		}

		#endregion

		#region TradIndexNewsgroupAccess class

		/// <summary>
		/// A per-caller view of a shared TradIndexNewsgroup; its lifetime only moves the shared
		/// handle's usage count.
		/// </summary>
		private class TradIndexNewsgroupAccess : MarshalByRefObject, INewsgroupStorage, IDisposable
		{
			TradIndex					_oStorage;
			string						_strNewsgroup;
			TradIndexNewsgroup			_oNewsgroup;

			public TradIndexNewsgroupAccess(TradIndex storage, string newsgroup)
			{
				_oStorage				= storage;
				_strNewsgroup			= newsgroup;

				// ArticleLookup is read before taking the _oNewsgroupDetails lock. Its getter
				// holds lock(this) and may call Open during a rebuild, so this keeps the lock
				// order as this, then details.
				IArticleIndexLookup	oLookup	= _oStorage.ArticleLookup;
				lock(_oStorage._oNewsgroupDetails)
				{
					if (!_oStorage._oNewsgroupDetails.TryGetValue(newsgroup, out _oNewsgroup))
					{
						_oNewsgroup = new TradIndexNewsgroup(_oStorage.GetDirectory(newsgroup), newsgroup, oLookup);
						_oStorage._oNewsgroupDetails.Add(newsgroup, _oNewsgroup);
					}
					// While the count is above zero, the scheduled cleanup leaves this handle
					// cached.
					_oNewsgroup.UsageCount++;
				}
			}

			public NewsArticle Load(int index)
			{
				return _oNewsgroup.Load(index);
			}

			/// <summary>
			/// Only reserves the index against the token. The article itself is written later, when
			/// Saved calls SaveInternal.
			/// </summary>
			public void Save(NewsArticle article, int index, IStorageToken token)
			{
				_oNewsgroup.ReserveIndex(index, token);
			}

			internal void SaveInternal(NewsArticle article, int index, IStorageToken token)
			{
				_oNewsgroup.Save(article, index, token);
			}

			public void Remove(int index)
			{
				_oNewsgroup.Remove(index);
			}

			public IOverviewStorage OpenOverview()
			{
				return _oNewsgroup.OpenOverview();
			}

			public void Update(NewsArticle article, int index, IStorageToken token)
			{
				_oNewsgroup.Update(article, index, token);
			}

			#region IDisposable Members

			/// <summary>
			/// Only lowers the count; the handle stays cached until cleanup or CloseNewsgroup
			/// disposes it.
			/// </summary>
			public void Dispose()
			{
				lock(_oStorage._oNewsgroupDetails)
				{
					_oNewsgroup.UsageCount--;
				}
			}

			#endregion
		}

		#endregion
	}
}
