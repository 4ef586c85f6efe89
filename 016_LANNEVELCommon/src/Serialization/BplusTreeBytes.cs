using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace LANNEVEL.Common.Serialization
{
    /// <summary>
    /// An on-disk B+tree from string keys of at most KeyLength characters to byte arrays. The tree
    /// file holds fixed-size nodes; the block file holds each value in a chain of fixed-size
    /// blocks. Keys are ordered by the culture given to Initialize (ordinal on a tie). Changes stay
    /// in memory until Commit writes them; Abort, and Shutdown without Commit, drop them.
    /// </summary>
    public class BplusTreeBytes
    {
        private const int TreeMagic = 0x42505431;
        private const int BlockMagic = 0x42504231;
        private const int TreeHeaderSize = 64;
        private const int BlockHeaderSize = 32;
        private const int CacheLimit = 1024;
        // Link of a leaf entry whose value is only in memory (Values) until the next Commit.
        private const long PendingValue = -2;

        private class Node
        {
            public bool Leaf;
            public List<string> Keys = new List<string>();
            // Leaf: first block of each value. Inner node: the children, one more than the keys.
            public List<long> Links = new List<long>();
            public List<byte[]> Values = new List<byte[]>();
        }

        private FileStream _oTreeFile;
        private FileStream _oBlockFile;
        private int _iKeyLength;
        private int _iCultureId;
        private int _iNodeSize;
        private uint _uBlockSize;
        private CompareInfo _oCompare;
        private long _lRoot;
        private long _lNodeCount;
        private long _lFreeBlock;
        private long _lBlockCount;
        private Dictionary<long, Node> _oNodes = new Dictionary<long, Node>();
        private Dictionary<long, Node> _oDirty = new Dictionary<long, Node>();
        private List<long> _oFreeOnCommit = new List<long>();

        private BplusTreeBytes()
        {
        }

        /// <summary>
        /// Creates (or overwrites) both files with an empty tree. nodeSize is the most keys a node
        /// holds, blockSize the size of one value block.
        /// </summary>
        public static BplusTreeBytes Initialize(string treeFile, string blockFile, int keyLength, int cultureId, int nodeSize, uint blockSize)
        {
            BplusTreeBytes oTree = new BplusTreeBytes();
            oTree._iKeyLength = keyLength;
            oTree._iCultureId = cultureId;
            oTree._iNodeSize = nodeSize;
            oTree._uBlockSize = blockSize;
            oTree._oTreeFile = new FileStream(treeFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            oTree._oBlockFile = new FileStream(blockFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            oTree._oCompare = CultureInfo.GetCultureInfo(cultureId).CompareInfo;
            oTree._lRoot = 0;
            oTree._lNodeCount = 1;
            oTree._lFreeBlock = -1;
            oTree._lBlockCount = 0;
            Node oRoot = new Node();
            oRoot.Leaf = true;
            oTree._oDirty[0] = oRoot;
            oTree.Commit();
            return oTree;
        }

        /// <summary>
        /// Opens the files of a tree made by Initialize, at its last commit.
        /// </summary>
        public static BplusTreeBytes ReOpen(string treeFile, string blockFile)
        {
            BplusTreeBytes oTree = new BplusTreeBytes();
            oTree._oTreeFile = new FileStream(treeFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            oTree._oBlockFile = new FileStream(blockFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            try
            {
                oTree.ReadHeaders();
            }
            catch
            {
                oTree.Shutdown();
                throw;
            }
            oTree._oCompare = CultureInfo.GetCultureInfo(oTree._iCultureId).CompareInfo;
            return oTree;
        }

        public byte[] this[string key]
        {
            get
            {
                Node oLeaf = FindLeaf(key);
                int i = Search(oLeaf, key);
                if (i < 0)
                {
                    throw new KeyNotFoundException(key);
                }
                return oLeaf.Links[i] == PendingValue ? oLeaf.Values[i] : ReadValue(oLeaf.Links[i]);
            }
            set
            {
                if (key == null || key.Length > _iKeyLength)
                {
                    throw new ArgumentException("Keys are at most " + _iKeyLength + " characters", "key");
                }
                string strSeparator;
                long lRight;
                if (Insert(_lRoot, key, value, out strSeparator, out lRight))
                {
                    // The root split: a new root holds the two halves.
                    Node oRoot = new Node();
                    oRoot.Keys.Add(strSeparator);
                    oRoot.Links.Add(_lRoot);
                    oRoot.Links.Add(lRight);
                    _lRoot = _lNodeCount++;
                    _oDirty[_lRoot] = oRoot;
                }
            }
        }

        public bool ContainsKey(string key)
        {
            return Search(FindLeaf(key), key) >= 0;
        }

        /// <summary>
        /// Removes the key and its value; an absent key is ignored. Nodes are not merged, so a
        /// leaf may stay empty.
        /// </summary>
        public void RemoveKey(string key)
        {
            long lLeaf;
            Node oLeaf = FindLeaf(key, out lLeaf);
            int i = Search(oLeaf, key);
            if (i >= 0)
            {
                if (oLeaf.Links[i] != PendingValue)
                {
                    _oFreeOnCommit.Add(oLeaf.Links[i]);
                }
                oLeaf.Keys.RemoveAt(i);
                oLeaf.Links.RemoveAt(i);
                oLeaf.Values.RemoveAt(i);
                _oDirty[lLeaf] = oLeaf;
            }
        }

        /// <summary>The smallest key, or null when the tree is empty.</summary>
        public string FirstKey()
        {
            return Next(_lRoot, null);
        }

        /// <summary>
        /// The smallest key after the given one (which need not be in the tree), or null at the end.
        /// </summary>
        public string NextKey(string key)
        {
            return Next(_lRoot, key);
        }

        /// <summary>
        /// Writes every change since the last Commit: new values first, then the changed nodes,
        /// then the freed value blocks and the headers.
        /// </summary>
        public void Commit()
        {
            foreach (Node oNode in _oDirty.Values)
            {
                for (int i = 0; oNode.Leaf && i < oNode.Links.Count; i++)
                {
                    if (oNode.Links[i] == PendingValue)
                    {
                        oNode.Links[i] = WriteValue(oNode.Values[i]);
                        oNode.Values[i] = null;
                    }
                }
            }
            foreach (KeyValuePair<long, Node> oEntry in _oDirty)
            {
                WriteNode(oEntry.Key, oEntry.Value);
                _oNodes[oEntry.Key] = oEntry.Value;
            }
            foreach (long lBlock in _oFreeOnCommit)
            {
                FreeBlocks(lBlock);
            }
            _oDirty.Clear();
            _oFreeOnCommit.Clear();
            WriteHeaders();
            _oBlockFile.Flush();
            _oTreeFile.Flush();
        }

        /// <summary>Drops every change since the last Commit.</summary>
        public void Abort()
        {
            // Cached nodes may have been changed in place, so they are read again from disk.
            _oDirty.Clear();
            _oNodes.Clear();
            _oFreeOnCommit.Clear();
            ReadHeaders();
        }

        /// <summary>Closes both files; changes not committed are lost.</summary>
        public void Shutdown()
        {
            _oDirty.Clear();
            _oNodes.Clear();
            if (_oTreeFile != null)
            {
                _oTreeFile.Close();
                _oTreeFile = null;
            }
            if (_oBlockFile != null)
            {
                _oBlockFile.Close();
                _oBlockFile = null;
            }
        }

        #region Tree

        private int Compare(string a, string b)
        {
            int iResult = _oCompare.Compare(a, b, CompareOptions.None);
            return iResult != 0 ? iResult : string.CompareOrdinal(a, b);
        }

        /// <summary>The index of the key in the node, or the complement of where it would go.</summary>
        private int Search(Node node, string key)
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

        /// <summary>The number of keys in the node not greater than the key: the child to follow.</summary>
        private int UpperBound(Node node, string key)
        {
            int i = Search(node, key);
            return i >= 0 ? i + 1 : ~i;
        }

        private Node FindLeaf(string key)
        {
            long lLeaf;
            return FindLeaf(key, out lLeaf);
        }

        private Node FindLeaf(string key, out long id)
        {
            id = _lRoot;
            Node oNode = GetNode(id);
            while (!oNode.Leaf)
            {
                id = oNode.Links[UpperBound(oNode, key)];
                oNode = GetNode(id);
            }
            return oNode;
        }

        private string Next(long id, string key)
        {
            Node oNode = GetNode(id);
            int iStart = key == null ? 0 : UpperBound(oNode, key);
            if (oNode.Leaf)
            {
                return iStart < oNode.Keys.Count ? oNode.Keys[iStart] : null;
            }
            // Leaves may be empty after removals, so later children are tried in turn.
            for (int i = iStart; i < oNode.Links.Count; i++)
            {
                string strKey = Next(oNode.Links[i], i == iStart ? key : null);
                if (strKey != null)
                {
                    return strKey;
                }
            }
            return null;
        }

        /// <summary>
        /// Puts the key into the subtree; returns true when the node split, giving the first key of
        /// the new right node and that node's number.
        /// </summary>
        private bool Insert(long id, string key, byte[] value, out string separator, out long right)
        {
            Node oNode = GetNode(id);
            separator = null;
            right = -1;
            if (oNode.Leaf)
            {
                int i = Search(oNode, key);
                if (i >= 0)
                {
                    if (oNode.Links[i] != PendingValue)
                    {
                        _oFreeOnCommit.Add(oNode.Links[i]);
                    }
                    oNode.Links[i] = PendingValue;
                    oNode.Values[i] = value;
                }
                else
                {
                    oNode.Keys.Insert(~i, key);
                    oNode.Links.Insert(~i, PendingValue);
                    oNode.Values.Insert(~i, value);
                }
            }
            else
            {
                int iChild = UpperBound(oNode, key);
                string strSeparator;
                long lRight;
                if (!Insert(oNode.Links[iChild], key, value, out strSeparator, out lRight))
                {
                    return false;
                }
                oNode.Keys.Insert(iChild, strSeparator);
                oNode.Links.Insert(iChild + 1, lRight);
            }
            _oDirty[id] = oNode;
            if (oNode.Keys.Count <= _iNodeSize)
            {
                return false;
            }

            Node oRight = new Node();
            oRight.Leaf = oNode.Leaf;
            int iMid = oNode.Keys.Count / 2;
            if (oNode.Leaf)
            {
                oRight.Keys.AddRange(oNode.Keys.GetRange(iMid, oNode.Keys.Count - iMid));
                oRight.Links.AddRange(oNode.Links.GetRange(iMid, oNode.Links.Count - iMid));
                oRight.Values.AddRange(oNode.Values.GetRange(iMid, oNode.Values.Count - iMid));
                oNode.Values.RemoveRange(iMid, oNode.Values.Count - iMid);
                oNode.Links.RemoveRange(iMid, oNode.Links.Count - iMid);
                separator = oRight.Keys[0];
            }
            else
            {
                // The middle key moves up; its right side goes to the new node.
                separator = oNode.Keys[iMid];
                oRight.Keys.AddRange(oNode.Keys.GetRange(iMid + 1, oNode.Keys.Count - iMid - 1));
                oRight.Links.AddRange(oNode.Links.GetRange(iMid + 1, oNode.Links.Count - iMid - 1));
                oNode.Links.RemoveRange(iMid + 1, oNode.Links.Count - iMid - 1);
            }
            oNode.Keys.RemoveRange(iMid, oNode.Keys.Count - iMid);
            right = _lNodeCount++;
            _oDirty[right] = oRight;
            return true;
        }

        #endregion

        #region Files

        private int NodeBytes
        {
            // Leaf flag, key count, the keys (length and characters), one link more than keys.
            get { return 1 + 4 + _iNodeSize * (2 + 2 * _iKeyLength) + (_iNodeSize + 1) * 8; }
        }

        private Node GetNode(long id)
        {
            Node oNode;
            if (_oDirty.TryGetValue(id, out oNode) || _oNodes.TryGetValue(id, out oNode))
            {
                return oNode;
            }
            byte[] abData = new byte[NodeBytes];
            _oTreeFile.Position = TreeHeaderSize + id * NodeBytes;
            ReadFully(_oTreeFile, abData);
            BinaryReader oReader = new BinaryReader(new MemoryStream(abData));
            oNode = new Node();
            oNode.Leaf = oReader.ReadBoolean();
            int iCount = oReader.ReadInt32();
            for (int i = 0; i < iCount; i++)
            {
                char[] acKey = new char[oReader.ReadUInt16()];
                for (int j = 0; j < acKey.Length; j++)
                {
                    acKey[j] = (char)oReader.ReadUInt16();
                }
                oNode.Keys.Add(new string(acKey));
            }
            for (int i = 0; i < iCount + (oNode.Leaf ? 0 : 1); i++)
            {
                oNode.Links.Add(oReader.ReadInt64());
                if (oNode.Leaf)
                {
                    oNode.Values.Add(null);
                }
            }
            if (_oNodes.Count >= CacheLimit)
            {
                _oNodes.Clear();
            }
            _oNodes[id] = oNode;
            return oNode;
        }

        private void WriteNode(long id, Node node)
        {
            MemoryStream oStream = new MemoryStream(NodeBytes);
            BinaryWriter oWriter = new BinaryWriter(oStream);
            oWriter.Write(node.Leaf);
            oWriter.Write(node.Keys.Count);
            foreach (string strKey in node.Keys)
            {
                oWriter.Write((ushort)strKey.Length);
                foreach (char c in strKey)
                {
                    oWriter.Write((ushort)c);
                }
            }
            foreach (long lLink in node.Links)
            {
                oWriter.Write(lLink);
            }
            oWriter.Flush();
            _oTreeFile.Position = TreeHeaderSize + id * NodeBytes;
            _oTreeFile.Write(oStream.GetBuffer(), 0, (int)oStream.Length);
        }

        private long BlockOffset(long block)
        {
            return BlockHeaderSize + block * _uBlockSize;
        }

        private long ReadNextBlock(long block)
        {
            byte[] abNext = new byte[8];
            _oBlockFile.Position = BlockOffset(block);
            ReadFully(_oBlockFile, abNext);
            return BitConverter.ToInt64(abNext, 0);
        }

        /// <summary>
        /// Stores the value (a length, -1 for null, then the bytes) in a chain of blocks, each
        /// starting with the number of the next (-1 at the end); returns the first block.
        /// </summary>
        private long WriteValue(byte[] value)
        {
            int iPayload = (int)_uBlockSize - 8;
            int iLength = value == null ? 0 : value.Length;
            byte[] abData = new byte[4 + iLength];
            BitConverter.GetBytes(value == null ? -1 : iLength).CopyTo(abData, 0);
            if (value != null)
            {
                value.CopyTo(abData, 4);
            }
            long[] alBlocks = new long[(abData.Length + iPayload - 1) / iPayload];
            for (int i = 0; i < alBlocks.Length; i++)
            {
                if (_lFreeBlock != -1)
                {
                    alBlocks[i] = _lFreeBlock;
                    _lFreeBlock = ReadNextBlock(_lFreeBlock);
                }
                else
                {
                    alBlocks[i] = _lBlockCount++;
                }
            }
            for (int i = 0; i < alBlocks.Length; i++)
            {
                _oBlockFile.Position = BlockOffset(alBlocks[i]);
                _oBlockFile.Write(BitConverter.GetBytes(i + 1 < alBlocks.Length ? alBlocks[i + 1] : -1L), 0, 8);
                _oBlockFile.Write(abData, i * iPayload, Math.Min(iPayload, abData.Length - i * iPayload));
            }
            return alBlocks[0];
        }

        private byte[] ReadValue(long block)
        {
            int iPayload = (int)_uBlockSize - 8;
            MemoryStream oData = new MemoryStream();
            byte[] abBlock = new byte[_uBlockSize];
            while (block != -1)
            {
                _oBlockFile.Position = BlockOffset(block);
                int iRead = _oBlockFile.Read(abBlock, 0, abBlock.Length);
                block = BitConverter.ToInt64(abBlock, 0);
                oData.Write(abBlock, 8, Math.Min(iPayload, iRead - 8));
            }
            byte[] abData = oData.GetBuffer();
            int iLength = BitConverter.ToInt32(abData, 0);
            if (iLength < 0)
            {
                return null;
            }
            byte[] abValue = new byte[iLength];
            Array.Copy(abData, 4, abValue, 0, iLength);
            return abValue;
        }

        /// <summary>Puts the chain of blocks onto the free list.</summary>
        private void FreeBlocks(long block)
        {
            while (block != -1)
            {
                long lNext = ReadNextBlock(block);
                _oBlockFile.Position = BlockOffset(block);
                _oBlockFile.Write(BitConverter.GetBytes(_lFreeBlock), 0, 8);
                _lFreeBlock = block;
                block = lNext;
            }
        }

        private void WriteHeaders()
        {
            BinaryWriter oWriter = new BinaryWriter(_oTreeFile);
            _oTreeFile.Position = 0;
            oWriter.Write(TreeMagic);
            oWriter.Write(_iKeyLength);
            oWriter.Write(_iCultureId);
            oWriter.Write(_iNodeSize);
            oWriter.Write(_lRoot);
            oWriter.Write(_lNodeCount);
            oWriter.Flush();
            oWriter = new BinaryWriter(_oBlockFile);
            _oBlockFile.Position = 0;
            oWriter.Write(BlockMagic);
            oWriter.Write(_uBlockSize);
            oWriter.Write(_lFreeBlock);
            oWriter.Write(_lBlockCount);
            oWriter.Flush();
            if (_oBlockFile.Length < BlockHeaderSize)
            {
                _oBlockFile.SetLength(BlockHeaderSize);
            }
        }

        private void ReadHeaders()
        {
            BinaryReader oReader = new BinaryReader(_oTreeFile);
            _oTreeFile.Position = 0;
            if (_oTreeFile.Length < TreeHeaderSize || oReader.ReadInt32() != TreeMagic)
            {
                throw new InvalidDataException(_oTreeFile.Name + " is not a B+tree file");
            }
            _iKeyLength = oReader.ReadInt32();
            _iCultureId = oReader.ReadInt32();
            _iNodeSize = oReader.ReadInt32();
            _lRoot = oReader.ReadInt64();
            _lNodeCount = oReader.ReadInt64();
            oReader = new BinaryReader(_oBlockFile);
            _oBlockFile.Position = 0;
            if (_oBlockFile.Length < BlockHeaderSize || oReader.ReadInt32() != BlockMagic)
            {
                throw new InvalidDataException(_oBlockFile.Name + " is not a B+tree block file");
            }
            _uBlockSize = oReader.ReadUInt32();
            _lFreeBlock = oReader.ReadInt64();
            _lBlockCount = oReader.ReadInt64();
        }

        private static void ReadFully(Stream stream, byte[] buffer)
        {
            int iDone = 0;
            int iRead;
            while (iDone < buffer.Length && (iRead = stream.Read(buffer, iDone, buffer.Length - iDone)) > 0)
            {
                iDone += iRead;
            }
        }

        #endregion
    }
}
