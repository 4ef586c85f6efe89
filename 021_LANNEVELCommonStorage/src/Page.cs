namespace LANNEVEL.Common.Storage
{
    /// <summary>
    /// The first page of a record: its number, its header and the record's key. Write stores a
    /// changed header back.
    /// </summary>
    public class Page
    {
        private Paged _oOwner;
        private long _lPageNum;
        private PageHeader _oPageHeader;
        private Key _oKey;

        internal Page(Paged owner, long pageNum, PageHeader pageHeader, Key key)
        {
            _oOwner = owner;
            _lPageNum = pageNum;
            _oPageHeader = pageHeader;
            _oKey = key;
        }

        public PageHeader PageHeader
        {
            get { return _oPageHeader; }
        }

        public Key Key
        {
            get { return _oKey; }
        }

        public long PageNum
        {
            get { return _lPageNum; }
        }

        public void Write()
        {
            _oOwner.WritePageHeader(_lPageNum, _oPageHeader);
            _oPageHeader.Dirty = false;
            _oOwner.SyncFlush();
        }
    }
}
