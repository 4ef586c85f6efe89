/*
 * Manages a file laid out as a header followed by fixed-size pages, where page n starts at
 * HeaderSize + n * PageSize. Subclasses choose the header types through CreateFileHeader and
 * CreatePageHeader, which Open and the page routines call. Callers must Create or Open a file
 * before any page access. AllocatePage and FreePages keep a linked free list whose head lives in
 * the file header, and ReadData and WriteData walk chains linked through each page header's
 * NextPage. Header changes stay in memory until Flush, which SyncFlush calls only when Sync is on.
 */
using System;
using System.IO;

namespace LANNEVEL.Common.Storage
{
    /// <summary>
    /// A file of fixed-size pages after a file header. Data longer than a page runs on through a
    /// chain of pages linked by their page headers; freed pages form a chain of their own. The
    /// static helpers read and write big-endian numbers and length-prefixed strings and byte
    /// arrays, with -1 for null.
    /// </summary>
    public abstract class Paged
    {
        private FileInfo _oFile;
        private FileStream _oStream;
        private FileHeader _oHeader;
        private bool _bSync;

        public Paged()
        {
            // Calling a virtual factory here means a subclass override runs before the subclass's
            // own constructor body. The header exists from the start, so its sizes can be set
            // before Create.
            _oHeader = CreateFileHeader();
        }

        public Paged(FileInfo file)
            : this()
        {
            _oFile = file;
        }

        public FileHeader PagedFileHeader
        {
            get { return _oHeader; }
        }

        /// <summary>When set, every change is flushed to disk at once.</summary>
        public bool Sync
        {
            get { return _bSync; }
            set { _bSync = value; }
        }

        internal FileStream Stream
        {
            get { return _oStream; }
        }

        /// <summary>Opens an existing file and reads its header; false when there is none.</summary>
        public virtual bool Open()
        {
            Close();
            _oFile.Refresh();
            // A zero-length file counts as missing, just like an absent one.
            if (!_oFile.Exists || _oFile.Length == 0)
            {
                return false;
            }
            _oStream = _oFile.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            // Replaces the constructor's header with the one on disk, so any sizes set before Open
            // are overwritten.
            _oHeader = CreateFileHeader(true);
            return true;
        }

        /// <summary>
        /// Creates the file, empty, with the header as set so far, and leaves it open.
        /// </summary>
        public virtual bool Create()
        {
            Close();
            _oStream = _oFile.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            // Going through the setters marks the header dirty, so the Flush below writes it even
            // when the header is fresh.
            _oHeader.PageCount = 0;
            _oHeader.FreePage = -1;
            // Sizing the file to HeaderSize reserves the header area; page 0 starts right after
            // it.
            _oStream.SetLength(_oHeader.HeaderSize);
            Flush();
            return true;
        }

        public void Close()
        {
            if (_oStream != null)
            {
                // Flushing first saves a dirty header before the stream goes away.
                Flush();
                _oStream.Close();
                _oStream = null;
            }
        }

        public void Flush()
        {
            // Only a dirty header is rewritten, and the stream flush then pushes any buffered page
            // writes.
            if (_oHeader.Dirty)
            {
                _oHeader.Write(_oStream);
                _oHeader.Dirty = false;
            }
            _oStream.Flush();
        }

        internal void SyncFlush()
        {
            if (_bSync)
            {
                Flush();
            }
        }

        public virtual FileHeader CreateFileHeader()
        {
            return new FileHeader(this);
        }

        public virtual FileHeader CreateFileHeader(bool read)
        {
            return new FileHeader(this, read);
        }

        public virtual FileHeader CreateFileHeader(long pageCount)
        {
            return new FileHeader(this, pageCount);
        }

        public virtual FileHeader CreateFileHeader(long pageCount, int pageSize)
        {
            return new FileHeader(this, pageCount, pageSize);
        }

        public virtual PageHeader CreatePageHeader()
        {
            return new PageHeader();
        }

        /// <summary>The first page of the record stored there, with its key.</summary>
        public Page GetPage(long page)
        {
            // A record starts with a big-endian key length followed by the key bytes, so a 3-byte
            // key occupies bytes 4 to 6. The whole chain is read even though only the key is
            // needed.
            byte[] abRecord = ReadData(page);
            byte[] abKey = new byte[ReadInt(abRecord, 0)];
            Array.Copy(abRecord, 4, abKey, 0, abKey.Length);
            return new Page(this, page, ReadPageHeader(page), new Key(abKey));
        }

        #region Pages

        private long PageOffset(long page)
        {
            // With the default sizes, page 3 starts at 256 + 3 * 512 = 1792.
            return _oHeader.HeaderSize + page * _oHeader.PageSize;
        }

        internal PageHeader ReadPageHeader(long page)
        {
            // Built by the factory so that a subclass header reads its own extra fields.
            PageHeader oHeader = CreatePageHeader();
            _oStream.Position = PageOffset(page);
            oHeader.Read(_oStream);
            return oHeader;
        }

        internal void WritePageHeader(long page, PageHeader header)
        {
            _oStream.Position = PageOffset(page);
            header.Write(_oStream);
        }

        internal long AllocatePage()
        {
            long lPage = _oHeader.FreePage;
            if (lPage == -1)
            {
                // The post-increment hands out the current count as the new page number: with 5
                // pages and no free page, page 5 is returned and the count becomes 6. The file
                // grows only when that page is written.
                lPage = _oHeader.PageCount++;
            }
            else
            {
                // Pops the head of the free list; that page's NextPage names the next free page.
                _oHeader.FreePage = ReadPageHeader(lPage).NextPage;
            }
            return lPage;
        }

        /// <summary>Puts the chain of pages onto the free list.</summary>
        internal void FreePages(long page)
        {
            while (page != -1)
            {
                PageHeader oHeader = ReadPageHeader(page);
                long lNext = oHeader.NextPage;
                // Each page is pushed onto the head of the free list, so freeing the chain A then
                // B leaves the list as B, A, then the old head.
                oHeader.NextPage = _oHeader.FreePage;
                oHeader.Length = 0;
                WritePageHeader(page, oHeader);
                _oHeader.FreePage = page;
                page = lNext;
            }
        }

        /// <summary>All the data of the chain that starts at the page.</summary>
        internal byte[] ReadData(long page)
        {
            MemoryStream oData = new MemoryStream();
            while (page != -1)
            {
                PageHeader oHeader = ReadPageHeader(page);
                // Each page contributes only its Length bytes, read from just after its page
                // header.
                byte[] abPart = new byte[oHeader.Length];
                _oStream.Position = PageOffset(page) + _oHeader.PageHeaderSize;
                if (_oStream.Read(abPart, 0, abPart.Length) != abPart.Length)
                {
                    throw new EndOfStreamException("Page " + page + " is cut short");
                }
                oData.Write(abPart, 0, abPart.Length);
                page = oHeader.NextPage;
            }
            return oData.ToArray();
        }

        /// <summary>
        /// Writes the data into the chain that starts at the page, with the given header on its
        /// first page. An existing chain is reused as far as it goes, then grown or cut.
        /// </summary>
        internal void WriteData(long page, PageHeader header, byte[] data, bool existing)
        {
            // With the defaults this is 512 - 32 = 480 bytes per page, so 1000 bytes fill pages of
            // 480, 480 and 40 bytes.
            int iCapacity = _oHeader.PageSize - _oHeader.PageHeaderSize;
            int iOffset = 0;
            while (true)
            {
                // Only an existing chain's next link is followed; the NextPage of a fresh header
                // is ignored.
                long lOldNext = existing ? header.NextPage : -1;
                // Empty data still writes the first page, with Length 0 and no next page.
                int iCount = Math.Min(iCapacity, data.Length - iOffset);
                long lNext = -1;
                if (iOffset + iCount < data.Length)
                {
                    // Reuses the old chain's next page while data remains, and allocates new pages
                    // only past the end of that chain.
                    lNext = lOldNext != -1 ? lOldNext : AllocatePage();
                }
                else if (lOldNext != -1)
                {
                    // The data ends here, so the rest of the old chain goes to the free list.
                    FreePages(lOldNext);
                }
                header.NextPage = lNext;
                header.Length = iCount;
                WritePageHeader(page, header);
                _oStream.Position = PageOffset(page) + _oHeader.PageHeaderSize;
                _oStream.Write(data, iOffset, iCount);
                iOffset += iCount;
                if (lNext == -1)
                {
                    return;
                }
                // Once a page has been allocated, every following page is new. A page taken from
                // the free list gets a fresh header, not its stale one.
                existing = lNext == lOldNext;
                header = existing ? ReadPageHeader(lNext) : CreatePageHeader();
                page = lNext;
            }
        }

        #endregion

        #region Static helpers

        public static long ReadLong(Stream stream)
        {
            // The uint casts stop sign extension: a low half of -1 adds 0xFFFFFFFF instead of
            // setting all 64 bits.
            long lHigh = (uint)ReadInt(stream);
            return (lHigh << 32) | (uint)ReadInt(stream);
        }

        public static void WriteLong(Stream stream, long value)
        {
            WriteInt(stream, (int)(value >> 32));
            WriteInt(stream, (int)value);
        }

        public static int ReadInt(Stream stream)
        {
            return ReadInt(ReadFully(stream, 4), 0);
        }

        public static void WriteInt(Stream stream, int value)
        {
            stream.Write(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        public static short ReadShort(Stream stream)
        {
            byte[] abData = ReadFully(stream, 2);
            // The short cast restores the sign, so bytes 0xFF 0xFE read as -2.
            return (short)((abData[0] << 8) | abData[1]);
        }

        public static void WriteShort(Stream stream, short value)
        {
            stream.Write(new byte[] { (byte)(value >> 8), (byte)value }, 0, 2);
        }

        public static string ReadString(Stream stream)
        {
            byte[] abData = ReadBytes(stream);
            return abData == null ? null : System.Text.Encoding.UTF8.GetString(abData);
        }

        public static void WriteString(Stream stream, string value)
        {
            WriteBytes(stream, value == null ? null : System.Text.Encoding.UTF8.GetBytes(value));
        }

        public static byte[] ReadBytes(Stream stream)
        {
            int iLength = ReadInt(stream);
            return iLength == -1 ? null : ReadFully(stream, iLength);
        }

        public static void WriteBytes(Stream stream, byte[] value)
        {
            if (value == null)
            {
                WriteInt(stream, -1);
                return;
            }
            WriteInt(stream, value.Length);
            stream.Write(value, 0, value.Length);
        }

        internal static int ReadInt(byte[] data, int index)
        {
            // Shifting the top byte left by 24 sets the sign bit, so four 0xFF bytes read as -1.
            return (data[index] << 24) | (data[index + 1] << 16) | (data[index + 2] << 8) | data[index + 3];
        }

        private static byte[] ReadFully(Stream stream, int count)
        {
            byte[] abData = new byte[count];
            int iDone = 0;
            while (iDone < count)
            {
                // Read may return fewer bytes than asked, so the loop continues until the count is
                // met; a return of 0 means the stream ended first.
                int iRead = stream.Read(abData, iDone, count - iDone);
                if (iRead <= 0)
                {
                    throw new EndOfStreamException();
                }
                iDone += iRead;
            }
            return abData;
        }

        #endregion
    }
}
