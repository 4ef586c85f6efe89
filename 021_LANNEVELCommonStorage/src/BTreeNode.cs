using System.Collections.Generic;

namespace LANNEVEL.Common.Storage
{
    /// <summary>
    /// One node of a BTree as kept in its node cache. A leaf maps each key to the first page of
    /// its record; an inner node holds one child page more than keys.
    /// </summary>
    public class BTreeNode
    {
        internal bool Leaf;
        internal List<byte[]> Keys = new List<byte[]>();
        internal List<long> Links = new List<long>();
    }

    /// <summary>
    /// Where a BTree keeps the nodes it has read, by page number; a missing node reads as null.
    /// </summary>
    public interface INodeCache
    {
        BTreeNode this[long index] { get; set; }
    }
}
