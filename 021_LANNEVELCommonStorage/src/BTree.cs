using System;
using System.Collections.Generic;
using System.IO;
using LANNEVEL.Common.Collections;

namespace LANNEVEL.Common.Storage
{
    /// <summary>
    /// A B+tree in a paged file. Each record (key and value) lives in a chain of pages whose first
    /// page number is the record's ID; the tree's nodes, also page chains, map keys in byte order
    /// to those pages. Nodes are not merged on removal, so a leaf may stay empty.
    /// </summary>
    public class BTree : Paged
    {
        private const int NodeKeys = 16;

        private INodeCache _oNodeCache;

        public BTree()
        {
        }

        public BTree(FileInfo file)
            : base(file)
        {
        }

        /// <summary>The default cache keeps this tree's most recently used nodes.</summary>
        protected virtual INodeCache CreateNodeCache()
        {
            return new NodeCache();
        }

        public override FileHeader CreateFileHeader()
        {
            return new BTreeFileHeader(this);
        }

        public override FileHeader CreateFileHeader(bool read)
        {
            return new BTreeFileHeader(this, read);
        }

        public override PageHeader CreatePageHeader()
        {
            return new BTreePageHeader();
        }

        /// <summary>Creates the file with an empty root leaf.</summary>
        public override bool Create()
        {
            if (!base.Create())
            {
                return false;
            }
            BTreeNode oRoot = new BTreeNode();
            oRoot.Leaf = true;
            RootPage = WriteNode(-1, oRoot);
            Flush();
            return true;
        }

        /// <summary>
        /// Stores the value under the key, replacing any value it had; returns the record's page.
        /// </summary>
        public long AddValue(Key key, Value value)
        {
            if (key.Length > PagedFileHeader.MaxKeySize)
            {
                throw new ArgumentException("Keys are at most " + PagedFileHeader.MaxKeySize + " bytes", "key");
            }
            long lPage;
            if (ContainsKey(key, out lPage))
            {
                WriteValue(lPage, value);
                return lPage;
            }
            lPage = AllocatePage();
            WriteData(lPage, CreatePageHeader(), Record(key, value), false);
            byte[] abSeparator;
            long lRight;
            if (Insert(RootPage, key.Data, lPage, out abSeparator, out lRight))
            {
                BTreeNode oRoot = new BTreeNode();
                oRoot.Keys.Add(abSeparator);
                oRoot.Links.Add(RootPage);
                oRoot.Links.Add(lRight);
                RootPage = WriteNode(-1, oRoot);
            }
            SyncFlush();
            return lPage;
        }

        /// <summary>Removes the key and its record; an absent key is ignored.</summary>
        public void DeleteValue(Key key)
        {
            long lLeaf = RootPage;
            BTreeNode oNode = ReadNode(lLeaf);
            while (!oNode.Leaf)
            {
                lLeaf = oNode.Links[UpperBound(oNode, key.Data)];
                oNode = ReadNode(lLeaf);
            }
            int i = Search(oNode, key.Data);
            if (i >= 0)
            {
                long lRecord = oNode.Links[i];
                oNode.Keys.RemoveAt(i);
                oNode.Links.RemoveAt(i);
                WriteNode(lLeaf, oNode);
                FreePages(lRecord);
                SyncFlush();
            }
        }

        public void RemoveValue(Key key)
        {
            DeleteValue(key);
        }

        public long FindValue(Value key)
        {
            return FindValue(key, false);
        }

        /// <summary>
        /// The record page of the key, or -1. The flag is taken for the callers' sake; every
        /// lookup is exact.
        /// </summary>
        public long FindValue(Value key, bool flag)
        {
            BTreeNode oNode = ReadNode(RootPage);
            while (!oNode.Leaf)
            {
                oNode = ReadNode(oNode.Links[UpperBound(oNode, key.Data)]);
            }
            int i = Search(oNode, key.Data);
            return i >= 0 ? oNode.Links[i] : -1;
        }

        public bool ContainsKey(Key key)
        {
            return FindValue(key) != -1;
        }

        public bool ContainsKey(Key key, out long page)
        {
            page = FindValue(key);
            return page != -1;
        }

        public Value ReadValue(long page)
        {
            byte[] abRecord = ReadData(page);
            int iStart = 4 + ReadInt(abRecord, 0);
            byte[] abValue = new byte[abRecord.Length - iStart];
            Array.Copy(abRecord, iStart, abValue, 0, abValue.Length);
            return new Value(abValue);
        }

        public Value ReadValue(Page page)
        {
            return ReadValue(page.PageNum);
        }

        /// <summary>The value stored under the key, or null.</summary>
        public Value ReadValue(Value key, bool flag)
        {
            long lPage = FindValue(key, flag);
            return lPage == -1 ? null : ReadValue(lPage);
        }

        /// <summary>Replaces the value of the record at the page; its key and header stay.</summary>
        public void WriteValue(long page, Value value)
        {
            Key oKey = GetPage(page).Key;
            WriteData(page, ReadPageHeader(page), Record(oKey, value), true);
            SyncFlush();
        }

        /// <summary>
        /// The smallest key after the given one (an empty key starts the walk), with its record
        /// page; null at the end.
        /// </summary>
        public Value NextKey(Value after, out long page)
        {
            return Next(RootPage, after.Data, out page);
        }

        #region Nodes

        private long RootPage
        {
            get { return ((BTreeFileHeader)PagedFileHeader).RootPage; }
            set { ((BTreeFileHeader)PagedFileHeader).RootPage = value; }
        }

        private static byte[] Record(Key key, Value value)
        {
            MemoryStream oStream = new MemoryStream();
            WriteBytes(oStream, key.Data);
            value.StreamTo(oStream);
            return oStream.ToArray();
        }

        /// <summary>Unsigned byte order; a prefix comes first.</summary>
        internal static int Compare(byte[] a, byte[] b)
        {
            for (int i = 0; i < a.Length && i < b.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i] - b[i];
                }
            }
            return a.Length - b.Length;
        }

        private static int Search(BTreeNode node, byte[] key)
        {
            int iLow = 0;
            int iHigh = node.Keys.Count - 1;
            while (iLow <= iHigh)
            {
                int iMid = (iLow + iHigh) / 2;
                int iCompare = Compare(node.Keys[iMid], key);
                if (iCompare == 0)
                {
                    return iMid;
                }
                if (iCompare < 0)
                {
                    iLow = iMid + 1;
                }
                else
                {
                    iHigh = iMid - 1;
                }
            }
            return ~iLow;
        }

        private static int UpperBound(BTreeNode node, byte[] key)
        {
            int i = Search(node, key);
            return i >= 0 ? i + 1 : ~i;
        }

        private Value Next(long id, byte[] key, out long page)
        {
            BTreeNode oNode = ReadNode(id);
            int iStart = key == null ? 0 : UpperBound(oNode, key);
            page = -1;
            if (oNode.Leaf)
            {
                if (iStart >= oNode.Keys.Count)
                {
                    return null;
                }
                page = oNode.Links[iStart];
                return new Key(oNode.Keys[iStart]);
            }
            for (int i = iStart; i < oNode.Links.Count; i++)
            {
                Value oKey = Next(oNode.Links[i], i == iStart ? key : null, out page);
                if (oKey != null)
                {
                    return oKey;
                }
            }
            return null;
        }

        /// <summary>
        /// Puts the key into the subtree; returns true when the node split, giving the first key of
        /// the new right node and its page.
        /// </summary>
        private bool Insert(long id, byte[] key, long record, out byte[] separator, out long right)
        {
            BTreeNode oNode = ReadNode(id);
            separator = null;
            right = -1;
            if (oNode.Leaf)
            {
                int i = ~Search(oNode, key);
                oNode.Keys.Insert(i, key);
                oNode.Links.Insert(i, record);
            }
            else
            {
                int iChild = UpperBound(oNode, key);
                byte[] abSeparator;
                long lRight;
                if (!Insert(oNode.Links[iChild], key, record, out abSeparator, out lRight))
                {
                    return false;
                }
                oNode.Keys.Insert(iChild, abSeparator);
                oNode.Links.Insert(iChild + 1, lRight);
            }
            if (oNode.Keys.Count > NodeKeys)
            {
                BTreeNode oRight = new BTreeNode();
                oRight.Leaf = oNode.Leaf;
                int iMid = oNode.Keys.Count / 2;
                // A leaf keeps its middle key on the right; an inner node moves it up.
                int iFrom = oNode.Leaf ? iMid : iMid + 1;
                separator = oNode.Keys[iMid];
                oRight.Keys.AddRange(oNode.Keys.GetRange(iFrom, oNode.Keys.Count - iFrom));
                oRight.Links.AddRange(oNode.Links.GetRange(iFrom, oNode.Links.Count - iFrom));
                oNode.Keys.RemoveRange(iMid, oNode.Keys.Count - iMid);
                oNode.Links.RemoveRange(iFrom, oNode.Links.Count - iFrom);
                right = WriteNode(-1, oRight);
            }
            WriteNode(id, oNode);
            return right != -1;
        }

        private INodeCache Cache
        {
            get
            {
                if (_oNodeCache == null)
                {
                    _oNodeCache = CreateNodeCache();
                }
                return _oNodeCache;
            }
        }

        private BTreeNode ReadNode(long page)
        {
            BTreeNode oNode = Cache[page];
            if (oNode != null)
            {
                return oNode;
            }
            MemoryStream oStream = new MemoryStream(ReadData(page));
            oNode = new BTreeNode();
            oNode.Leaf = oStream.ReadByte() == 1;
            int iCount = ReadInt(oStream);
            for (int i = 0; i < iCount; i++)
            {
                oNode.Keys.Add(ReadBytes(oStream));
            }
            for (int i = 0; i < iCount + (oNode.Leaf ? 0 : 1); i++)
            {
                oNode.Links.Add(ReadLong(oStream));
            }
            Cache[page] = oNode;
            return oNode;
        }

        /// <summary>Writes the node to its page, or to a new page when page is -1; returns the page.</summary>
        private long WriteNode(long page, BTreeNode node)
        {
            MemoryStream oStream = new MemoryStream();
            oStream.WriteByte(node.Leaf ? (byte)1 : (byte)0);
            WriteInt(oStream, node.Keys.Count);
            foreach (byte[] abKey in node.Keys)
            {
                WriteBytes(oStream, abKey);
            }
            foreach (long lLink in node.Links)
            {
                WriteLong(oStream, lLink);
            }
            if (page == -1)
            {
                page = AllocatePage();
                WriteData(page, CreatePageHeader(), oStream.ToArray(), false);
            }
            else
            {
                WriteData(page, ReadPageHeader(page), oStream.ToArray(), true);
            }
            Cache[page] = node;
            return page;
        }

        private class NodeCache : INodeCache
        {
            private MostRecentlyUsed _oCache = new MostRecentlyUsed(256);

            public BTreeNode this[long index]
            {
                get { return (BTreeNode)_oCache[index]; }
                set { _oCache[index] = value; }
            }
        }

        #endregion
    }
}
