using System;
using System.Collections;
using System.Collections.Generic;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Represents a collection of newsgroups. The concrete implementation
    /// of this interface depends on which internal database format you
    /// are using.
    /// </summary>
    public interface INewsgroupList : IEnumerable<Newsgroup>, IDisposable {

        /// <summary>
        /// Add a new newsgroup to the collection
        /// </summary>
        void Add(Newsgroup newsgroup);

        /// <summary>
        /// Remove a newsgroup from the collection
        /// </summary>
        void Delete(Newsgroup newsgroup);

        /// <summary>
        /// Replace a newsgroup with another, used when making changes
        /// to a newsgroup, changing Expiry for example
        /// </summary>
        void Update(Newsgroup newsgroup);
    }
}
