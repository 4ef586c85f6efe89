using System.IO;

namespace LANNEVEL.Common.Storage
{
    /// <summary>
    /// The start of every page: the next page of the same chain (-1 at its end, or the next free
    /// page) and how many data bytes this page holds. Subclasses add their fields after these.
    /// </summary>
    public class PageHeader
    {
        private long _lNextPage = -1;
        private int _iLength;
        private bool _bDirty;

        public PageHeader()
        {
        }

        public PageHeader(Stream dis)
        {
            Read(dis);
        }

        public virtual void Read(Stream dis)
        {
            _lNextPage = Paged.ReadLong(dis);
            _iLength = Paged.ReadInt(dis);
        }

        public virtual void Write(Stream dos)
        {
            Paged.WriteLong(dos, _lNextPage);
            Paged.WriteInt(dos, _iLength);
        }

        public bool Dirty
        {
            get { return _bDirty; }
            set { _bDirty = value; }
        }

        internal long NextPage
        {
            get { return _lNextPage; }
            set { _lNextPage = value; }
        }

        internal int Length
        {
            get { return _iLength; }
            set { _iLength = value; }
        }
    }

    /// <summary>
    /// The page header of a B-tree file; subclasses add per-record fields after the base ones.
    /// </summary>
    public class BTreePageHeader : PageHeader
    {
        public BTreePageHeader()
        {
        }

        public BTreePageHeader(Stream dis)
            : base(dis)
        {
        }
    }
}
