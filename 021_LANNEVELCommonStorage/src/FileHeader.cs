/*
 * Holds the fixed fields at the start of a paged file and moves them to and from offset 0 of the
 * stream. They are stored as four big-endian ints followed by two longs, 32 bytes in all. Property
 * setters mark the header dirty, which Paged.Flush checks before writing it back. The constructors
 * and Read set the fields directly and leave the header clean.
 */
using System.IO;

namespace LANNEVEL.Common.Storage
{
    /// <summary>
    /// The start of a paged file: the sizes of the header, a page, a page header and a key, the
    /// number of pages and the first free page. Subclasses write their fields after these, within
    /// HeaderSize bytes.
    /// </summary>
    public class FileHeader
    {
        /// <summary>
        /// Defaults for a new file: a 256-byte header, 512-byte pages of which 32 bytes are page
        /// header, and keys of up to 255 bytes.
        /// </summary>
        private int _iHeaderSize = 256;
        private int _iPageSize = 512;
        private int _iPageHeaderSize = 32;
        private int _iMaxKeySize = 255;
        private long _lPageCount;
        /// <summary>
        /// -1 means the free list is empty, so AllocatePage appends a new page.
        /// </summary>
        private long _lFreePage = -1;
        private bool _bDirty;

        /// <summary>
        /// The owner is ignored here; only the read constructor uses it, to reach its stream.
        /// </summary>
        public FileHeader(Paged paged)
        {
        }

        public FileHeader(Paged paged, long pageCount)
        {
            _lPageCount = pageCount;
        }

        public FileHeader(Paged paged, long pageCount, int pageSize)
        {
            _lPageCount = pageCount;
            _iPageSize = pageSize;
        }

        /// <summary>
        /// With read set, the fields are read from the paged file, which must be open.
        /// </summary>
        public FileHeader(Paged paged, bool read)
        {
            if (read)
            {
                Read(paged.Stream);
            }
        }

        public virtual void Read(FileStream raf)
        {
            // Write locks the same instance, so a concurrent write cannot interleave its fields
            // with this read.
            lock (this)
            {
                // Position is reset first because page reads and writes leave it anywhere in the
                // file.
                raf.Position = 0;
                _iHeaderSize = Paged.ReadInt(raf);
                _iPageSize = Paged.ReadInt(raf);
                _iPageHeaderSize = Paged.ReadInt(raf);
                _iMaxKeySize = Paged.ReadInt(raf);
                _lPageCount = Paged.ReadLong(raf);
                _lFreePage = Paged.ReadLong(raf);
            }
        }

        public virtual void Write(FileStream raf)
        {
            lock (this)
            {
                raf.Position = 0;
                Paged.WriteInt(raf, _iHeaderSize);
                Paged.WriteInt(raf, _iPageSize);
                Paged.WriteInt(raf, _iPageHeaderSize);
                Paged.WriteInt(raf, _iMaxKeySize);
                Paged.WriteLong(raf, _lPageCount);
                Paged.WriteLong(raf, _lFreePage);
            }
        }

        public bool Dirty
        {
            get { return _bDirty; }
            set { _bDirty = value; }
        }

        public int HeaderSize
        {
            get { return _iHeaderSize; }
            set { _iHeaderSize = value; Dirty = true; }
        }

        public int PageSize
        {
            get { return _iPageSize; }
            set { _iPageSize = value; Dirty = true; }
        }

        public int PageHeaderSize
        {
            get { return _iPageHeaderSize; }
            set { _iPageHeaderSize = value; Dirty = true; }
        }

        public int MaxKeySize
        {
            get { return _iMaxKeySize; }
            set { _iMaxKeySize = value; Dirty = true; }
        }

        /// <summary>
        /// Internal, so code outside this assembly can set the size fields but not the page count
        /// or the free list head.
        /// </summary>
        internal long PageCount
        {
            get { return _lPageCount; }
            set { _lPageCount = value; Dirty = true; }
        }

        internal long FreePage
        {
            get { return _lFreePage; }
            set { _lFreePage = value; Dirty = true; }
        }
    }
}
