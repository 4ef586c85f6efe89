using System;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Status of the licence file that is in the database
    /// </summary>
    [Serializable]
    public struct LicenceStatus {

        /// <summary>
        /// Type of licence
        /// </summary>
        public string Module;

        /// <summary>
        /// Is licenced or not
        /// </summary>
        public bool Licenced;

        /// <summary>
        /// Maximum number of clients that can connect, -1 for unlimited
        /// </summary>
        public long MaxClients;

        /// <summary>
        /// DateTime licence expires
        /// </summary>
        public DateTime Expires;
    }
}
