using System;
using System.Net;
using System.Xml.Serialization;

using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// This type represents a range of addresses that can be detected. It has an Internet address
	/// and a sub-net to allow the framework to detect which addresses are included within a network
	/// range described by an IP address and subnet mask.
	/// </summary>
	public class NetworkAddressRange : MarshalByRefObject, IObjectWithIdentity
	{
		#region Constructors
		/// <summary>
		/// This is the default constructor, it just makes ths type creatable.
		/// </summary>
		public NetworkAddressRange()
		{
			// Each new range gets a fresh identifier; the public setter lets serialized data
			// restore the stored one.
			_oID = Guid.NewGuid ();
		}
		#endregion


		#region Variables/Properties
		/// <summary>
		/// The IP address of the network
		/// </summary>
		IPAddress _oNetAddress;

		/// <summary>
		/// The subnet mask assigned to this range
		/// </summary>
		IPAddress _oSubnetMask;

		/// <summary>
		/// The identifier for objects fo this type. This is immutable property that is derived from
		/// the system on every constructor.
		/// </summary>
		Guid _oID;

		/// <summary>
		/// This is the IP address bytes of the address
		/// </summary>
		byte[] _oNetAddressBytes;

		/// <summary>
		/// This is the subnet mask bytes of the address
		/// </summary>
		byte[] _oSubnetMaskBytes;

		/// <summary>
		/// The identifier for objects fo this type. This is immutable property that is derived from
		/// the system on every constructor.
		/// </summary>
		public Guid ID
		{
			get { return _oID; }
			set { _oID = value; }
		}

		/// <summary>
		/// The IP address of the network
		/// </summary>
		[XmlIgnore]
		public IPAddress NetAddress
		{
			get { return _oNetAddress; }
			set
			{
				_oNetAddress = value;
				// The byte form is cached on every set, and IsInRange relies on both caches being
				// set.
				_oNetAddressBytes = value.GetAddressBytes ();
			}
		}

		/// <summary>
		/// The subnet mask assigned to this range
		/// </summary>
		[XmlIgnore]
		public IPAddress SubnetMask
		{
			get { return _oSubnetMask; }
			set
			{
				_oSubnetMask = value;
				_oSubnetMaskBytes = value.GetAddressBytes ();
			}
		}

		/// <summary>
		/// The IP address of the network
		/// </summary>
		public string NetAddressString
		{
			get { return NetAddress.ToString (); }
			// These string forms are what XML serialization stores, because the IPAddress
			// properties are ignored.
			set { NetAddress = IPAddress.Parse (value); }
		}

		/// <summary>
		/// The subnet mask assigned to this range
		/// </summary>
		public string SubnetMaskString
		{
			get { return SubnetMask.ToString (); }
			set { SubnetMask = IPAddress.Parse (value); }
		}
		#endregion


		#region Range Management
		/// <summary>
		/// This method returns whether the specified IP address is within this range or not.
		/// </summary>
		/// <param name="address">The IP address to check against this network address range</param>
		/// <returns>Whether the address is in this range or not</returns>
		public bool IsInRange(IPAddress address)
		{
			// A mask and address of different families, for example IPv4 with a 16-byte mask,
			// never match.
			if (_oNetAddressBytes.Length != _oSubnetMaskBytes.Length)
			{
				return false;
			}

			byte[] oCompareBytes = address.GetAddressBytes ();

			if (oCompareBytes.Length != _oNetAddressBytes.Length)
			{
				return false;
			}

			for (int i = 0; i < oCompareBytes.Length; i++)
			{
				if ((oCompareBytes [i] & _oSubnetMaskBytes [i])
						!=
						(_oNetAddressBytes [i] & _oSubnetMaskBytes [i]))
				{
					return false;
				}
			}

			return true;
		}
		#endregion
	}
}
