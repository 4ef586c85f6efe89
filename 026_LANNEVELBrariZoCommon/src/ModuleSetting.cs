using System;

using LANNEVEL.Common;
using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Common
{
    /// <summary>
    /// Base for module settings shared over remoting; Load and Save do nothing by default.
    /// </summary>
    public abstract class ModuleSetting : MarshalByRefObject
    {
        public virtual void Load()
        {}

        public virtual void Save()
        {}

		/// <summary>Grants initial lease for this object to be
		/// perpetual (null).  Note: do not override this behavior.
		/// </summary>
        public override object InitializeLifetimeService()
        {
            // Return null, indicating that the class's list of clients
            // can remain empty indefinitely.
            return null;
        }
    }
}
