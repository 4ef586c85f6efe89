/*
 * Pairs one article's Overview with integer links to its thread, parent, siblings by position and
 * by date, first and most recent child, plus a descendant count.
 */
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Storage
{
    internal struct OverviewRecord
    {
        public Overview Overview;
        public int NextSibling;
        public int PrevSibling;
        public int FirstChild;
        public int Parent;
        public int Thread;
        public int NextSiblingByDate;
        public int PrevSiblingByDate;
        public int MostRecentChild;
        public int NumDecendents;
    }
}
