using System;
using System.Collections.Generic;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Represents an write log where progress will be tracked
    /// </summary>
    public interface IStorageToken : IDisposable {
        /// <summary>
        /// The Message-ID under which the article was written.
        /// </summary>
        string MessageID {
            get;
        }
        /// <summary>
        /// Indexes are collected here as the article is stored in each newsgroup.
        /// </summary>
        IList<ArticleIndex> Indexes {
            get;
        }
        /// <summary>
        /// True when the message id was already stored, so no new copy was written.
        /// </summary>
        bool Existing {
            get;
        }
    }
}
