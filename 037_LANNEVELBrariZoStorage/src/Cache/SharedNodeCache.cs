/*
 * Maps B-tree node reads and writes onto one process-wide most-recently-used cache, so nodes from
 * every tree compete for the same capacity. SharedNodeCache is the per-tree adapter: it pairs its
 * tree with a node index to form a composite key into SharedCache.Current. That shared instance is
 * created lazily on first access, with a capacity taken from the TradIndex module settings.
 */
using LANNEVEL.Common.Collections;
using LANNEVEL.Common.Storage;

namespace LANNEVEL.BrariZo.Storage.Cache
{
	class SharedNodeCache : INodeCache
	{
		public SharedNodeCache(BTree tree)
		{
			_oTree = tree;
		}

		#region INodeCache Members

		public BTreeNode this[long index]
		{
			get
			{
				return (BTreeNode)SharedCache.Current[_oTree, index];
			}
			set
			{
				SharedCache.Current[_oTree, index] = value;
			}
		}

		#endregion

		private LANNEVEL.Common.Storage.BTree _oTree;

	}

	class SharedCache
	{
		private SharedCache()
		{
			TradIndexSettings settings = (TradIndexSettings)LANNEVEL.BrariZo.Common.CoreService.Current.GetModuleSettings(typeof(TradIndex));
			// Without registered settings the capacity falls back to 50 entries.
			_oCache = new MostRecentlyUsed(settings == null ? 50 : (uint)settings.MaxCacheSize);
		}

		public uint MaxCacheSize
		{
			get
			{
				return _oCache.Capacity;
			}
			set
			{
				_oCache.Capacity=value;
			}
		}

		class Key
		{
			public Key(LANNEVEL.Common.Storage.Paged owner, long key)
			{
				_oOwner=owner;
				_lKey=key;
			}

			public override int GetHashCode()
			{
				// XOR of both hashes, so equal keys always hash alike and Equals then separates
				// colliding ones.
				return _oOwner.GetHashCode() ^ _lKey.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				Key oKey=((Key)obj);
				return oKey._oOwner==_oOwner && oKey._lKey==_lKey;
			}


			private LANNEVEL.Common.Storage.Paged _oOwner;
			private long _lKey;
		}

		public object this [LANNEVEL.Common.Storage.Paged owner, long index]
		{
			get
			{
				object obj = _oCache[new Key(owner, index)];
				return obj;
			}
			set
			{
				Key key=new Key(owner, index);

				_oCache[key]=value;
			}
		}

		private MostRecentlyUsed _oCache;

		private static SharedCache _oInstance=null;

		public static SharedCache Current
		{
			get
			{

				lock(typeof(SharedCache))
				{
					if(_oInstance==null)
					{
						_oInstance=new SharedCache();
					}
				}
				return _oInstance;
			}
		}

	}
}
