using System;
using System.Collections;
using System.Collections.Generic;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// A newsgroup: its description, its article counters and the objects that modules cache for
	/// it. Changes are saved by the newsgroup cache's updater thread, or at once by Update.
	/// </summary>
	public class Newsgroup : MarshalByRefObject, IComparable
	{
		private IStorage _oStorage;
		private int _iID;
		private string _strName;
		private string _strDescription;
		private int _iFirstMessageID;
		private int _iLastMessageID;
		private DateTime _dtCreated;
		private GroupStatus _eStatus;
		private int _iArticleCount;
		private DateTime _dtLastMessageDate;
		private string _strFriendlyName;
		private NewsgroupType _eType;
		private bool _bOverrideModified;
		private NewsArticleCache _oArticles;

		/// <summary>
		/// Cached items keyed by the type of the factory that made them
		/// </summary>
		private Hashtable _oCachedObjects;

		/// <summary>
		/// Creates a newsgroup held by the storage given; an ID of 0 marks a group not yet stored.
		/// </summary>
		public Newsgroup(IStorage storage, int id, string name, string description, int firstMessageID, int lastMessageID, DateTime created, GroupStatus status, int articleCount, DateTime lastMessageDate, string friendlyName, NewsgroupType type)
		{
			_oStorage = storage;
			_iID = id;
			_strName = name;
			_strDescription = description;
			_iFirstMessageID = firstMessageID;
			_iLastMessageID = lastMessageID;
			_dtCreated = created;
			_eStatus = status;
			_iArticleCount = articleCount;
			_dtLastMessageDate = lastMessageDate;
			_strFriendlyName = friendlyName;
			_eType = type;
			_oArticles = new NewsArticleCache(this);
			_oCachedObjects = Hashtable.Synchronized(new Hashtable());
		}

		/// <summary>
		/// Loads the master list of newsgroups from storage; its null server marks it as the
		/// master list.
		/// </summary>
		internal static Newsgroups LoadNewsgroups()
		{
			Newsgroups list = new Newsgroups(null);

			foreach (Newsgroup group in CoreService.Current.Storage.MasterNewsgroupList)
				list.AddInternal(group);

			return list;
		}

		/// <summary>
		/// A name is one or more parts separated by periods, each made of letters, digits and
		/// + - _ / ? =, and it starts with a letter or a digit.
		/// </summary>
		public static bool NameIsValid(string name)
		{
			if (name == null || name.Length == 0 || !char.IsLetterOrDigit(name[0]))
				return false;

			foreach (string part in name.Split('.'))
			{
				if (part.Length == 0)
					return false;

				foreach (char c in part)
				{
					if (!(((c >= 'a') && (c <= 'z')) || ((c >= 'A') && (c <= 'Z')) || ((c >= '0') && (c <= '9')) || (c == '+') || (c == '-') || (c == '_') || (c == '/') || (c == '?') || (c == '=')))
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Marks the group for the updater thread, unless the cache is rewriting the counters
		/// itself or the group is not one of the cache's (a moderation queue).
		/// </summary>
		private void Modified()
		{
			NewsgroupCache cache = NewsgroupCache.Current;

			if (!_bOverrideModified && cache != null && cache[_strName] == this)
				cache.AddModified(this);
		}

		public int ID
		{
			get {return _iID;}
			set {_iID = value;}
		}

		public string Name
		{
			get {return _strName;}
			set
			{
				// A rename moves the group under its new name in the caches and tells each cached
				// item, then the storage renames it when the group is saved.
				string from = _strName;
				if (from == value)
					return;
				_strName = value;
				if (NewsgroupCache.Current != null)
					NewsgroupCache.Current.ChangedName(from, value);
				foreach (Type type in new ArrayList(_oCachedObjects.Keys))
					_oCachedObjects[type] = NewsgroupCache.GetCacheFactory(type).NewsgroupRenamed(_oCachedObjects[type], this, from, value);
				Modified();
			}
		}

		public string Description
		{
			get {return _strDescription;}
			set {_strDescription = value; Modified();}
		}

		public string FriendlyName
		{
			get {return _strFriendlyName;}
			set {_strFriendlyName = value; Modified();}
		}

		public GroupStatus Status
		{
			get {return _eStatus;}
			set {_eStatus = value; Modified();}
		}

		public NewsgroupType Type
		{
			get {return _eType;}
			set {_eType = value; Modified();}
		}

		public int FirstMessageID
		{
			get {return _iFirstMessageID;}
		}

		public int LastMessageID
		{
			get {return _iLastMessageID;}
		}

		public int ArticleCount
		{
			get {return _iArticleCount;}
		}

		public DateTime Created
		{
			get {return _dtCreated;}
		}

		public DateTime LastMessageDate
		{
			get {return _dtLastMessageDate;}
		}

		internal int FirstMessageIDInternal
		{
			get {return _iFirstMessageID;}
			set {_iFirstMessageID = value; Modified();}
		}

		internal int LastMessageIDInternal
		{
			get {return _iLastMessageID;}
			set {_iLastMessageID = value; Modified();}
		}

		internal int ArticleCountInternal
		{
			get {return _iArticleCount;}
			set {_iArticleCount = value; Modified();}
		}

		/// <summary>
		/// While true, changes to the group do not mark it modified.
		/// </summary>
		internal bool OverrideModified
		{
			get {return _bOverrideModified;}
			set {_bOverrideModified = value;}
		}

		public IStorage Storage
		{
			get {return _oStorage;}
		}

		public NewsArticleCache Articles
		{
			get {return _oArticles;}
		}

		/// <summary>
		/// No group is post-only: its articles can always be read.
		/// </summary>
		public bool PostOnly
		{
			get {return false;}
		}

		/// <summary>
		/// Hands out the next article number of the group.
		/// </summary>
		public int ReserveArticleIndex()
		{
			lock (this)
			{
				int index = ++_iLastMessageID;
				Modified();
				return index;
			}
		}

		/// <summary>
		/// Counts a new article in the group and tells the cached items of it. The article may
		/// be null.
		/// </summary>
		public void ArticleSaved(NewsArticle article, int index)
		{
			lock (this)
			{
				if (_iArticleCount == 0 || index < _iFirstMessageID)
					_iFirstMessageID = index;

				_iLastMessageID = Math.Max(_iLastMessageID, index);
				_iArticleCount++;
				_dtLastMessageDate = DateTime.UtcNow;
			}

			_oArticles.ArticleSaved(article, index);

			foreach (Type type in new ArrayList(_oCachedObjects.Keys))
				_oCachedObjects[type] = NewsgroupCache.GetCacheFactory(type).ArticleSaved(_oCachedObjects[type], this, article, index);

			Modified();
		}

		public void ArticleUpdated(NewsArticle article, int index)
		{
			foreach (Type type in new ArrayList(_oCachedObjects.Keys))
				_oCachedObjects[type] = NewsgroupCache.GetCacheFactory(type).ArticleUpdated(_oCachedObjects[type], this, article, index);

			Modified();
		}

		/// <summary>
		/// Takes a removed article off the counters and tells the cached items of it.
		/// </summary>
		public void ArticleDeleted(NewsArticle article, int index)
		{
			lock (this)
			{
				if (_iArticleCount > 0)
					_iArticleCount--;

				if (_iArticleCount == 0)
					_iFirstMessageID = _iLastMessageID + 1;
				else if (index == _iFirstMessageID)
					_iFirstMessageID++;
			}

			_oArticles.ArticleDeleted(article, index);

			foreach (Type type in new ArrayList(_oCachedObjects.Keys))
				_oCachedObjects[type] = NewsgroupCache.GetCacheFactory(type).ArticleDeleted(_oCachedObjects[type], this, article, index);

			Modified();
		}

		/// <summary>
		/// Saves the group to storage, adding it when it has not been stored yet.
		/// </summary>
		public void Update()
		{
			if (ID == 0)
				Storage.MasterNewsgroupList.Add(this);
			else
				Storage.MasterNewsgroupList.Update(this);
		}

		#region Cached items

		internal void InitializeCachedObject(Type type)
		{
			_oCachedObjects[type] = NewsgroupCache.GetCacheFactory(type).Initialize(this);
		}

		public object GetCachedObject(Type type)
		{
			lock (_oCachedObjects.SyncRoot)
			{
				if (!_oCachedObjects.ContainsKey(type))
					_oCachedObjects[type] = NewsgroupCache.GetCacheFactory(type).GetValue(this);

				return _oCachedObjects[type];
			}
		}

		internal void DeleteCachedObject(Type type)
		{
			if (_oCachedObjects.ContainsKey(type))
			{
				NewsgroupCache.GetCacheFactory(type).Delete(_oCachedObjects[type], this);
				_oCachedObjects.Remove(type);
			}
		}

		internal void CloseCache(Type type)
		{
			if (_oCachedObjects.ContainsKey(type))
			{
				NewsgroupCache.GetCacheFactory(type).Close(_oCachedObjects[type], this);
				_oCachedObjects.Remove(type);
			}
		}

		internal void CloseCache()
		{
			foreach (Type type in new ArrayList(_oCachedObjects.Keys))
				CloseCache(type);
		}

		#endregion

		#region Threads

		/// <summary>
		/// The thread replied to (or started) last; an empty overview when the group has none.
		/// </summary>
		public ThreadOverview LatestThread
		{
			get
			{
				int total;
				ThreadOverview[] threads = GetThreadOverview(ThreadSortOrder.RecentRepliesFirst, 0, 1, out total);
				return threads.Length == 0 ? new ThreadOverview() : threads[0];
			}
		}

		/// <summary>
		/// The number of threads in the group.
		/// </summary>
		public int ThreadCount
		{
			get
			{
				using (INewsgroupStorage storage = Storage.Open(this))
				{
					using (IThreadedOverviewStorage overview = (IThreadedOverviewStorage) storage.OpenOverview())
					{
						return overview.ThreadCount;
					}
				}
			}
		}

		/// <summary>
		/// Returns count threads from the start given, in the order given; total is the number
		/// of threads in the group.
		/// </summary>
		public ThreadOverview[] GetThreadOverview(ThreadSortOrder order, int start, int count, out int total)
		{
			List<ThreadOverview> threads = new List<ThreadOverview>();

			using (INewsgroupStorage storage = Storage.Open(this))
			{
				using (IThreadedOverviewStorage overview = (IThreadedOverviewStorage) storage.OpenOverview())
				{
					total = overview.ThreadCount;
					int i = 0;

					foreach (ThreadOverview thread in overview.GetThreads(order))
					{
						if (i >= start + count)
							break;

						if (i >= start)
							threads.Add(thread);

						i++;
					}
				}
			}

			return threads.ToArray();
		}

		/// <summary>
		/// Returns the whole thread that holds the article given, as a tree of replies.
		/// </summary>
		public OverviewTree GetThreadStructure(int index)
		{
			using (INewsgroupStorage storage = Storage.Open(this))
			{
				using (IThreadedOverviewStorage overview = (IThreadedOverviewStorage) storage.OpenOverview())
				{
					return GetThreadStructure(overview, overview.GetThreadFromArticle(index).StartMessage);
				}
			}
		}

		private static OverviewTree GetThreadStructure(IThreadedOverviewStorage overview, Overview message)
		{
			List<OverviewTree> replies = new List<OverviewTree>();

			foreach (Overview reply in overview.GetReplies(message.Index))
				replies.Add(GetThreadStructure(overview, reply));

			OverviewTree tree;
			tree.Message = message;
			tree.Replies = replies.ToArray();
			return tree;
		}

		#endregion

		/// <summary>
		/// Groups sort by name, ignoring case.
		/// </summary>
		public int CompareTo(object obj)
		{
			return string.Compare(Name, ((Newsgroup) obj).Name, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Groups are handed to the web application domains and live as long as the service.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
