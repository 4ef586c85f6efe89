using System;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Indicates progress of a task
    /// </summary>
    [Serializable]
    public delegate void Progress(int progress, Exception e);
}
