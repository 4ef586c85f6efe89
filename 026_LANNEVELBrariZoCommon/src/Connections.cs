/*
 * Typed RemoteCollection of ConnectionData; the indexer casts stored items back to ConnectionData.
 */
using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Common
{
	public class Connections: RemoteCollection
	{
		public Connections()
		{
		}

		public new ConnectionData this[int index]
		{
			get
			{
				return (ConnectionData)(object)(base[index]);
			}
			set
			{
				base[index] = value;
			}
		}
	}
}
