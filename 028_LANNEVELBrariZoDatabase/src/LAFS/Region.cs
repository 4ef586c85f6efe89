/*
 * Stores large article bodies in a set of block files under one directory. A lafs.index file lists
 * those blocks in order, and a Wildmat plus a minimum size decide which articles the region
 * accepts. Open loads the index and the directory, Write appends to the front block, and Read
 * finds a block by the ID in a key. Blocks that could not be opened are kept by name and loaded
 * when first read. Once MaxBlocks is reached, the oldest block is reused. Open must run before any
 * block access, since Close and Delete set the collections to null.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Database.LAFS
{
    // Large Attachments File Storage

    public class Region : MarshalByRefObject, IObjectWithIdentity
    {
        /// <summary>
        /// Used in this code only as the 1024 divisor in ArticleSize; the default minimum article
        /// size set by the constructor is 5120.
        /// </summary>
        public const int MIN_ARTICLE_SIZE = 1024;

        private Guid _oID;
        private String _strNewsgroups;
        private Wildmat _oNewsgroups; // Should not be accessed outside of object
        private Int32 _iSize;   // Region size in MB
        private Int32 _iMinArticleSize;
        private String _strPath;

        /// <summary>
        /// Open blocks in use order: index 0 is the block that receives writes, and the last one is
        /// the next to be reused.
        /// </summary>
        private ArrayList _oBlocks;
        /// <summary>
        /// The same blocks, keyed by block ID, for Read's lookups.
        /// </summary>
        private Hashtable _oBlocksByID;
        /// <summary>
        /// File names that are listed in the index or found in the directory but could not be
        /// opened; Read loads them on demand.
        /// </summary>
        private ArrayList _oUnloadedBlocks;

        public Region()
        {
            _oID = Guid.NewGuid();

            _iSize = 1024 * 10;
            _iMinArticleSize = 1024 * 5;
            // The path is built from the first ID, so setting ID later does not move it.
            _strPath = System.IO.Path.Combine(Modules.InstallPath, ID.ToString());
        }

        public Guid ID
        {
            get { return _oID; }
            set { _oID = value; }
        }
        public String Newsgroups
        {
            get { return _strNewsgroups; }
            set
            {
                _strNewsgroups = value;
                // Each assignment recompiles the pattern; Matches needs this to have been set at
                // least once.
                _oNewsgroups = Wildmat.Compile(value);
            }
        }
        public Int32 Size
        {
            get { return _iSize; }
            set { _iSize = value; }
        }
        public Int32 MinArticleSize
        {
            get { return _iMinArticleSize; }
            set { _iMinArticleSize = value; }
        }
        public String Path
        {
            get { return _strPath; }
            set { _strPath = value; }
        }

        public void ChangeSettings(String newsgroups, Int32 minArticleSize, String path, Int32 size)
        {
            // Files are moved only for an open region whose path changes; otherwise the new path
            // is just recorded.
            if (path != Path && _oBlocks != null)
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                // The old index is deleted because Close below writes a new one into the new path.
                File.Delete(System.IO.Path.Combine(Path, "lafs.index"));

                lock (_oBlocks.SyncRoot)
                {
                    foreach (Block block in _oBlocks)
                    {
                        block.Close();
                        File.Move(System.IO.Path.Combine(Path, block.FileName), System.IO.Path.Combine(path, block.FileName));
                    }
                }
                Path = path;
                // Close saves the index under the new path, and Open reloads the blocks from the
                // moved files.
                Close();
                Open();

            }
            Path = path;
            Newsgroups = newsgroups;
            MinArticleSize = minArticleSize;
            Size = size;
        }
        public Int64 DiskSpace
        {
            get
            {
                Int64 iSpace = 0;

                lock (_oBlocks.SyncRoot)
                {
                    foreach (Block block in _oBlocks)
                    {
                        using (FileStream fs = new FileStream(System.IO.Path.Combine(Path, block.FileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // Each file is counted in whole megabytes, truncated on its own: a 1.5
                            // MB block adds 1, so several small blocks can add up to 0.
                            iSpace += fs.Length / 1024 / 1024;
                            fs.Close();
                        }

                    }
                }

                return iSpace;
            }
        }
        public Int64 ArticleSize
        {
            get
            {
                Int64 iSize = 0;

                lock (_oBlocks.SyncRoot)
                {
                    foreach (Block block in _oBlocks)
                    {
                        // Dividing twice by 1024 gives whole megabytes of used space per block,
                        // truncated as in DiskSpace.
                        iSize += block.UsedSpace / MIN_ARTICLE_SIZE / MIN_ARTICLE_SIZE;
                    }
                }

                return iSize;
            }
        }

        internal Boolean Matches(NewsArticle article)
        {
            // Both tests must pass: an article in a matching newsgroup with a 4000-byte body is
            // rejected at the default minimum of 5120.
            return _oNewsgroups.Match(article.Newsgroups) && (article.BodyData.Length >= this.MinArticleSize);
        }

        private Int32 MaxBlocks
        {
            get
            {
                // With the default Size of 10240 this allows 1024 blocks; a Size below 10 gives 0,
                // so GetBlock always reuses a block.
                return this.Size / 10;
            }
        }

        private String IndexFileName
        {
            get
            {
                return System.IO.Path.Combine(this.Path, "lafs.index");
            }
        }
        /// <summary>
        /// Rebuilds all three collections from the index file first, then from any .lafs files the
        /// index does not list, and rewrites the index from the result.
        /// </summary>
        private void LoadIndex()
        {
            _oBlocks.Clear();
            _oBlocksByID.Clear();
            _oUnloadedBlocks.Clear();

            StreamReader oReader = null;
            try
            {
                oReader = new StreamReader(IndexFileName);
                // A missing index file throws an IOException, which the catch below swallows, so
                // the directory scan alone rebuilds the block list.
                while (true)
                {
                    String strFileName = oReader.ReadLine();
                    if (strFileName == null)
                    {
                        break;
                    }

                    if (File.Exists(System.IO.Path.Combine(this.Path, strFileName)))
                    {
                        Block oBlock;
                        try
                        {
                            oBlock = new Block(this, strFileName);
                        }
                        catch (IOException)
                        {
                            // A listed file that fails to open is skipped here; the directory scan
                            // below tries it again and records it as unloaded if it fails a second
                            // time.
                            continue;
                        }
                        _oBlocks.Add(oBlock);
                        _oBlocksByID.Add(oBlock.ID, oBlock);
                    }
                    else
                    {
                        // A listed file that no longer exists is kept by name, so Read can still
                        // report it as known.
                        _oUnloadedBlocks.Add(strFileName);
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (oReader != null)
                {
                    oReader.Close();
                }
            }

            foreach (String file in Directory.GetFiles(this.Path, "*.lafs"))
            {
                String strFileName = System.IO.Path.GetFileName(file);
                String strBlockID = System.IO.Path.GetFileNameWithoutExtension(strFileName);
                // Files are matched to loaded blocks by file name without extension, compared with
                // the block IDs.
                if (!_oBlocksByID.ContainsKey(strBlockID))
                {
                    try
                    {
                        Block oBlock = new Block(this, strFileName);
                        _oBlocks.Add(oBlock);
                        _oBlocksByID.Add(oBlock.ID, oBlock);
                    }
                    catch (IOException)
                    {
                        _oUnloadedBlocks.Add(strFileName);
                    }
                }
            }

            SaveIndex();
        }
        /// <summary>
        /// Loaded blocks are written first, in _oBlocks order, then the unloaded names, so the next
        /// LoadIndex puts the current write block back at index 0.
        /// </summary>
        private void SaveIndex()
        {
            StreamWriter oWriter = null;

            try
            {
                oWriter = new StreamWriter(this.IndexFileName);
                foreach (Block oBlock in _oBlocks)
                {
                    oWriter.WriteLine(oBlock.FileName);
                }
                foreach (String fileName in _oUnloadedBlocks)
                {
                    oWriter.WriteLine(fileName);
                }
            }
            finally
            {
                if (oWriter != null)
                {
                    oWriter.Close();
                }
            }
        }

        internal void Open()
        {
            if (!Directory.Exists(Path))
                Directory.CreateDirectory(Path);

            _oBlocks = new ArrayList();
            _oBlocksByID = new Hashtable();
            _oUnloadedBlocks = new ArrayList();

            LoadIndex();

            // GetBlock reads _oBlocks[0] without a check, so an empty region always gets a fresh
            // block here.
            if (_oBlocks.Count == 0)
            {
                this.CreateNewBlock();
            }
        }
        /// <summary>
        /// The index is saved before the blocks are closed; calling Close on a region that is not
        /// open only resets the fields to null.
        /// </summary>
        internal void Close()
        {
            if (_oBlocks != null)
            {
                SaveIndex();
                foreach (Block oBlock in _oBlocks)
                {
                    oBlock.Close();
                }
            }

            _oBlocks = null;
            _oBlocksByID = null;
            _oUnloadedBlocks = null;
        }
        internal void Delete()
        {
            if (_oBlocks != null)
            {
                foreach (Block oBlock in _oBlocks)
                {
                    oBlock.Close();
                    File.Delete(System.IO.Path.Combine(this.Path, oBlock.FileName));
                }
            }

            File.Delete(System.IO.Path.Combine(this.Path, "lafs.index"));
            // An IOException from removing the directory, such as one for a directory that is not
            // empty, is ignored.
            try
            {
                Directory.Delete(this.Path);
            }
            catch (IOException)
            {
            }
            _oBlocks = null;
            _oBlocksByID = null;
            _oUnloadedBlocks = null;
        }

        private Block CreateNewBlock()
        {
            Block oBlock = new Block(this, (Guid.NewGuid().ToString("N")) + ".lafs");
            // The new block goes to the front, where it becomes the write target.
            _oBlocks.Insert(0, oBlock);
            _oBlocksByID.Add(oBlock.ID, oBlock);

            SaveIndex();

            return oBlock;
        }

        private Block GetBlock(Int32 dataLength, out Int32 offset)
        {
            lock (_oBlocks.SyncRoot)
            {
                Block oSelectedBlock = null;
                // Only the front block is checked for space; older blocks are never filled again
                // unless reused.
                if (((Block)_oBlocks[0]).RemainingSpace >= dataLength)
                {
                    oSelectedBlock = (Block)_oBlocks[0];
                }
                else if (_oBlocks.Count < this.MaxBlocks)
                {
                    oSelectedBlock = CreateNewBlock();
                }
                else
                {
                    // When the limit is reached, the last block is moved to the front and the
                    // index is saved, so writes go on in the oldest block.
                    oSelectedBlock = (Block)_oBlocks[_oBlocks.Count - 1];
                    this._oBlocks.RemoveAt(this._oBlocks.Count - 1);
                    this._oBlocks.Insert(0, oSelectedBlock);
                    SaveIndex();
                }

                // The offset comes from the block's reservation; Write treats a negative offset as
                // failure.
                offset = oSelectedBlock.ReserveSpace(dataLength);

                return oSelectedBlock;
            }
        }

        internal String Write(Byte[] id, Byte[] data)
        {
            // Eight bytes on top of the ID and data lengths, for example 8 + 20 + 1000 = 1028 for
            // a 20-byte ID and a 1000-byte body.
            Int32 iBlockLength = 4 + id.Length + 4 + data.Length;

            Int32 iOffset = -1;
            Block oBlock = GetBlock(iBlockLength, out iOffset);
            if (iOffset < 0)
            {
                // Returns null with no log entry when the block could not reserve space.
                return null;
            }

            // The key is the region ID, the block ID and the string the block returns for this
            // write, joined by colons; Read expects those same three parts.
            String key = this.ID.ToString("N") + ":" + oBlock.ID + ":" + oBlock.Write(id, data, iOffset);
            return key;
        }
        internal Byte[] Read(String[] key)
        {
            // Anything other than exactly three parts is logged and gives null.
            if (key.Length != 3)
            {
                CoreService.Current.LogError(String.Format("Cannot load message body with invalid LAFS key {0}", key), EventLogEntryType.Error, FailureTypes.MailBodyNotFound, FailureCategories.Host);
                return null;
            }
            String strBlockID = key[1];
            String strOffset = key[2];

            // The lock is on the ID table, and loading a block here also takes the _oBlocks lock
            // that GetBlock uses, since both collections are changed.
            lock (_oBlocksByID.SyncRoot)
            {
                Block oBlock = (Block)_oBlocksByID[strBlockID];
                // An unknown ID is looked up among the unloaded file names; a name in neither set
                // is logged as unknown and gives null.
                if (oBlock == null)
                {
                    // The block will only be loaded once
                    String strBlockFileName = strBlockID + ".lafs";
                    if (!_oUnloadedBlocks.Contains(strBlockFileName))
                    {
                        CoreService.Current.LogError(String.Format("Cannot load message body from unknown LAFS block {0}", strBlockFileName), EventLogEntryType.Error, FailureTypes.MailBodyNotFound, FailureCategories.Host);
                        return null;
                    }
                    try
                    {
                        oBlock = new Block(this, strBlockFileName);
                        lock (_oBlocks.SyncRoot)
                        {
                            // The loaded block is added at the end of _oBlocks, which makes it the
                            // next one GetBlock reuses, and its name is removed from the unloaded
                            // list so it is loaded only once.
                            _oBlocks.Add(oBlock);
                            _oBlocksByID[oBlock.ID] = oBlock;
                            _oUnloadedBlocks.Remove(strBlockFileName);
                        }
                    }
                    catch (IOException x)
                    {
                        // A failed load is logged, and the name stays in the unloaded list, so a
                        // later read tries again.
                        CoreService.Current.LogError(String.Format("Cannot load message body from LAFS block {0} - {1}", strBlockFileName, x.Message), EventLogEntryType.Error, FailureTypes.MailBodyNotFound, FailureCategories.Host);
                        return null;
                    }
                }
                return oBlock.Read(strOffset);
            }
        }
    }
}
