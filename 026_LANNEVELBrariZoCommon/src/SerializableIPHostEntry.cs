/*
 * Copies an IPHostEntry's address list, aliases and host name into a serializable subclass.
 * GetObjectData writes the three values under fixed keys, and the deserialization constructor
 * reads them back by the same keys, so a key renamed on one side breaks the round trip.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace LANNEVEL.BrariZo.Common
{
	[Serializable]
	class SerializableIPHostEntry: IPHostEntry, ISerializable
	{
		public SerializableIPHostEntry(IPHostEntry host)
		{
			this.AddressList = host.AddressList;
			this.Aliases = host.Aliases;
			this.HostName = host.HostName;
		}

		public SerializableIPHostEntry(SerializationInfo information, StreamingContext context) : 
			base()
		{
			this.AddressList = (IPAddress[])information.GetValue("AddressList", typeof(IPAddress[]));
			this.Aliases = (string[])information.GetValue("Aliases", typeof(string[]));
			this.HostName = information.GetString("HostName");
		}

		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("AddressList", this.AddressList);
			info.AddValue("Aliases", this.Aliases);
			info.AddValue("HostName", this.HostName);
		}
	}
}
