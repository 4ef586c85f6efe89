using System;
using System.Collections.Generic;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Represents the on-disk storage for an instances of <code>Overview</code> that
    /// is optimised for threading
    /// </summary>
    public interface IThreadedOverviewStorage : IOverviewStorage, IDisposable {

        /// <summary>
        /// Find all replies for a single <code>Overview</code> pointed to
        /// with index argument.
        /// </summary>
        /// <returns>All directly referenced articles including direct references</returns>
        IEnumerable<Overview> GetReplies(int index);

        /// <summary>
        /// Returns all <code>ThreadOverview</code> objects in order specified by <code>ThreadSortOrder</code> argument.
        /// Implementor decides how this is carried out.
        /// </summary>
        IEnumerable<ThreadOverview> GetThreads(ThreadSortOrder order);

        /// <summary>
        /// Number of thread index entries this <code>IThreadedOverviewStorage</code> is carrying
        /// </summary>
        int ThreadCount {
            // Counts thread index entries, not articles, so it is at most the number of overviews.
            get;
        }

        /// <summary>
        /// Given an article (it can also be a reply) it will find the originator
        /// and create a thread object out of it.
        /// </summary>
        ThreadOverview GetThreadFromArticle(int index);
    }
}
