using System;
using System.Collections.Generic;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// VirtualServerList that is maintained in a database
    /// </summary>
    public interface IVirtualServerList : IEnumerable<VirtualServer>, IDisposable {

        /// <summary>
        /// Adds a new virtual server to the collection and 
        /// saves it to the database immediately
        /// </summary>
        void Add(VirtualServer server);

        /// <summary>
        /// Removes a <code>VirtualServer</code> from the collection
        /// and saves it to the database immediately
        /// </summary>
        void Delete(VirtualServer server);

        /// <summary>
        /// Replace the current virtual server with the variable supplied
        /// then save it to the database immediately
        /// </summary>
        void Update(VirtualServer server);
    }
}
