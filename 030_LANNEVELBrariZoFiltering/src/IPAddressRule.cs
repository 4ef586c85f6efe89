namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.Net;
	using System.ComponentModel;
	using LANNEVEL.BrariZo.Common;

	/// <summary>
	/// Summary description for IPAddressRule.
	/// </summary>
	[Description("Limit articles being sent from specific IP addresses")]
	public class IPAddressRule : Rule
	{
		private IPAddress _oNetAddress;
		private IPAddress _oIPMask;

		/// <summary>
		/// Initializes a new instance of the <see cref="IPAddressRule"/> class.
		/// </summary>
		public IPAddressRule()
		{
			// With no network address, IsMatch only checks that the client address has no bits
			// outside the mask.
			_oNetAddress = IPAddress.Any;
			// The default mask leaves every bit set, so no address falls outside it.
			_oIPMask = IPAddress.Broadcast;
		}

		/// <summary>
		/// Gets or sets the NetworkAddress property
		/// </summary>
		/// <value>A <see cref="System.String"/> value containing the IP network address.</value>
		[Category("Data"), Description("The network address to match")]
		public string NetworkAddress
		{
			get
			{
				return _oNetAddress.ToString();
			}
			set
			{
				try
				{
					// An address that cannot be parsed falls back to Any rather than raising an
					// error.
					_oNetAddress = IPAddress.Parse(value);
				}
				catch (FormatException)
				{
					_oNetAddress = IPAddress.Any;
				}
			}
		}

		/// <summary>
		/// Gets or sets the IPMask property
		/// </summary>
		/// <value>A <see cref="System.String"/> value containing the IP network mask.</value>
		[Category("Data"), Description("The IP address mask to apply")]
		public string IPMask
		{
			get
			{
				return _oIPMask.ToString();
			}
			set
			{
				try
				{
					_oIPMask = IPAddress.Parse(value);
				}
				catch (FormatException)
				{
					_oIPMask = IPAddress.Broadcast;
				}
			}
		}

		/// <summary>
		/// Test whether the rule is true for a connection
		/// </summary>
		/// <param name="connection">A connected user</param>
		/// <returns>True if the rule applies to the connection; otherwise false</returns>
		public override bool IsMatch(ConnectionData connection)
		{
			// Process each byte in the IP address; attempt to match any nonzero byte in the mask with the network address
			byte[] clientAddress = connection.ClientAddress.GetAddressBytes();
			byte[] mask = _oIPMask.GetAddressBytes();
			byte[] networkAddress = _oNetAddress.GetAddressBytes();

			// An address family differing from the mask or network, such as IPv6 against an IPv4
			// mask, counts as a match.
			if (clientAddress.Length != mask.Length)
			{
				return true;
			}
			if (clientAddress.Length != networkAddress.Length)
			{
				return true;
			}

			for (int i = 0 ; i < clientAddress.Length ; i++)
			{
				if (IPAddress.Any.Equals(_oNetAddress))
				{
					if ((clientAddress[i] & mask[i]) != clientAddress[i])
					{
						return true;
					}
				}
				else
				{
					if ((clientAddress[i] & mask[i]) != (networkAddress[i] & mask[i]))
					{
						return true;
					}
				}
			}

			// False means the client lies inside the configured network, so the rule does not
			// apply.
			return false;
		}

		public override void NotifySaved(ConnectionData connection)
		{
		}

		/// <summary>
		/// Gets a string representation of the IP address rule
		/// </summary>
		/// <returns>A string representation of the IP address rule</returns>
		public override string ToString()
		{
			if (IPAddress.Any.Equals(_oNetAddress))
			{
				return "the user is connected from a computer not matching the IP mask " + IPMask.ToString();
			}
			else
			{
				return "the user is connected from a computer not matching the IP mask " + NetworkAddress + "/" + IPMask;
			}
		}
	}
}
