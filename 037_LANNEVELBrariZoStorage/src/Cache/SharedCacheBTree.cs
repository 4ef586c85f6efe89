using System.IO;
using LANNEVEL.Common;
using LANNEVEL.Common.Storage;

namespace LANNEVEL.BrariZo.Storage.Cache
{
	/// <summary>
	/// A BTree that will cache using a single shared cache instance across all the
	/// trees used to store overview infomation.
	/// </summary>
	public class SharedCacheBTree : BTree
	{
		/// <summary>
		/// Create a Blank BTree
		/// </summary>
		public SharedCacheBTree()
		{
		}

		/// <summary>
		/// Construct a BTree file object
		/// </summary>
		public SharedCacheBTree(FileInfo file)
			:
			base(file)
		{
		}

		/// <summary>
		/// Create the node cache shared across all trees
		/// </summary>
		protected override INodeCache CreateNodeCache()
		{
			// Every tree of this type returns a SharedNodeCache bound to itself, so page caching
			// goes through that class rather than a per-tree cache.
			return new SharedNodeCache(this);
		}
	}
}
