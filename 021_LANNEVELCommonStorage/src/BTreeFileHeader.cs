/*
 * Extends a B-tree file's header with the root page number, stored as a long directly after the
 * base header fields and guarded by a lock on the header.
 */
using System.IO;

namespace LANNEVEL.Common.Storage
{
    public class BTreeFileHeader : FileHeader
    {
        private long rootPage;

        public BTreeFileHeader(BTree btree)
            : base(btree)
        {
        }

        public BTreeFileHeader(BTree btree, long pageCount)
            : base(btree, pageCount)
        {
        }

        public BTreeFileHeader(BTree btree, long pageCount, int pageSize)
            : base(btree, pageCount, pageSize)
        {
        }
        public BTreeFileHeader(BTree btree, bool read)
            : base(btree, read)
        {
        }

        public override void Read(FileStream raf)
        {
            lock (this)
            {
                base.Read(raf);
                // Base fields are read first, so Read and Write must keep this order or the root
                // page comes from the wrong offset.
                rootPage = Paged.ReadLong(raf);
            };
        }

        public override void Write(FileStream raf)
        {
            lock (this)
            {
                base.Write(raf);
                Paged.WriteLong(raf, rootPage);
            };
        }

        public long RootPage
        {
            get { lock (this) return rootPage; }
            set
            {
                lock (this)
                {
                    rootPage = value;
                    // The header is marked Dirty even when the value is unchanged.
                    Dirty = true;
                };
            }
        }

    }
}
