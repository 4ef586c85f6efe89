/*
 * Wraps one serialized block so that the block after it is reached through a remote reference. Its
 * lease starts at ten seconds and is renewed to at least ten seconds on each call, so a link that
 * no client calls or sponsors expires quickly.
 */
using System;
using System.Runtime.Remoting.Lifetime;

namespace LANNEVEL.Common.Collections
{
    /// <summary>
    /// Contains a reference to the next block of a serialized collection
    /// </summary>
    internal class NextBlockReference : MarshalByRefObject
    {
        private SerializedRemoteCollection _oNextBlock;

        public NextBlockReference(SerializedRemoteCollection collection)
        {
            _oNextBlock = collection;
        }

        public SerializedRemoteCollection NextBlock
        {
            get
            {
                return _oNextBlock;
            }
        }

        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();
            lease.InitialLeaseTime = TimeSpan.FromSeconds(10);
            lease.RenewOnCallTime = TimeSpan.FromSeconds(10);

            return lease;
        }
    }
}
