namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Specifies sort order when calling <code>IThreadedOverviewStorage.GetThreads</code>
    /// </summary>
    public enum ThreadSortOrder {
        /// <summary>
        /// Most recent reply on top
        /// </summary>
        RecentRepliesFirst = 0,

        /// <summary>
        /// Most recent started threads on top
        /// </summary>
        RecentStartFirst,

        /// <summary>
        /// Oldest thread on top
        /// </summary>
        Date
    }
}
