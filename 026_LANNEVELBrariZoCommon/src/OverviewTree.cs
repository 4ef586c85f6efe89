using System;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Representing a single Overview object, multiple Overview objects should be returned
    /// </summary>
    [Serializable]
    public struct OverviewTree {
        /// <summary>
        /// Each node holds one article and its direct replies; Replies nest recursively to form the
        /// tree.
        /// </summary>
        public Overview Message;
        public OverviewTree[] Replies;
    }
}
