using System;
using System.Collections.Generic;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Represents the on-disk storage for an instances of <code>Overview</code>
    /// </summary>
    public interface IOverviewStorage : IDisposable {

        /// <summary>
        /// Save overview information to file
        /// </summary>
        void Save(Overview overview);

        /// <summary>
        /// Remove an overview from the inner list
        /// </summary>
        void Delete(int index);

        /// <summary>
        /// Returns a collection of overviews. Always return a list
        /// even if it is a single item.
        /// </summary>
        IEnumerable<Overview> GetOverview(int min, int max);
    }
}
