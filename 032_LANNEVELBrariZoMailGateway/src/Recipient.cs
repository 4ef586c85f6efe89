/*
 * One mailing-list subscriber: an address plus the confirmation text kept for it, with ToString
 * giving the address.
 */
using System;

namespace LANNEVEL.BrariZo.MailGateway
{
	public class Recipient : MarshalByRefObject
	{
		private string _strAddress;
		private string _strConfirmation;

		public Recipient()
		{
		}

		public string Address
		{
			get {return _strAddress;}
			set {_strAddress = value;}
		}

		public string Confirmation
		{
			get {return _strConfirmation;}
			// A bare LF becomes CRLF only when the text has no CRLF at all: "a\nb" becomes
			// "a\r\nb", while mixed text is kept as it is.
			set
			{
				// mmmm... this is a hack
				if ((value != null) && (value.IndexOf("\n") > -1) && (value.IndexOf("\r\n") == -1))
					value = value.Replace("\n", "\r\n");

				_strConfirmation = value;
			}
		}

		public override string ToString()
		{
			return Address;
		}
	}
}
