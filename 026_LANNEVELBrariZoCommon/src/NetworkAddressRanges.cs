using System.Net;

using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// This type is a collection of <see cref="NetworkAddressRange"/> items. It is a
	/// <see cref="RemoteCollection{T}"/> implementation, allowing it to be easily surfaced to administration
	/// UI's in the remoting system.
	/// </summary>
	public class NetworkAddressRanges : RemoteCollection<NetworkAddressRange>
	{
		/// <summary>
		/// This method returns <c>true</c> if the specifie IP address is in any of the network
		/// ranges that are held in the collection. Otherwise, it returns <c>false</c>.
		/// </summary>
		/// <param name="address">The IP address to check against the network ranges in this collection</param>
		/// <returns>Whether the address was in any of the network ranges or not</returns>
		public bool IsInRange(IPAddress address)
		{
			// The first matching range decides the result, and an empty collection returns false.
			foreach (NetworkAddressRange oRange in this)
			{
				if (oRange.IsInRange(address))
				{
					return true;
				}
			}

			return false;
		}


		#region Indexed Properties
		/// <summary>
		/// The indexer allows us to access NetworkAddressRange objects in this collection, by index. Just like an
		/// array.
		/// </summary>
		public new NetworkAddressRange this[int index]
		{
			// This hides the base indexer so that callers get the typed range without casting.
			get { return (NetworkAddressRange)base[index]; }
			set { base[index] = value; }
		}
		#endregion

		/// <summary>
		/// This method creates a new NetworkAddressRange with a new ID
		/// </summary>
		/// <returns>The newly created range</returns>
		public NetworkAddressRange CreateNew ()
		{
			// The new range is not added to the collection, so callers must add it themselves.
			return new NetworkAddressRange ();
		}
	}
}
