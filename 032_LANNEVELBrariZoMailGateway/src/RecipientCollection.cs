/*
 * A remotable list of Recipient objects looked up by address and checked against a shared block
 * list when adding. Lookups, Contains and Remove compare addresses with exact, case-sensitive
 * equality and act on the first match.
 */
using System;

using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.MailGateway
{
	public class RecipientCollection : RemoteCollection
	{
		private RemoteStringCollection _oBlockedRecipients;


		public RecipientCollection(RemoteStringCollection blocked)
		{
			_oBlockedRecipients = blocked;
		}

		public new Recipient this[int index]
		{
			get {return (Recipient) base[index];}
			set {base[index] = value;}
		}

		public Recipient this[string address]
		{
			get
			{
				foreach (Recipient r in this)
					if (r.Address == address)
						return r;

				return null;
			}
		}

		public bool Contains(string address)
		{
			foreach (Recipient r in this)
				if (r.Address == address)
					return true;

			return false;
		}

		public void Add(string address)
		{
			Add(address, null);
		}

		public void Add(string address, string confirmation)
		{
			if (Contains(address))
				throw new ArgumentException(address + " is already subscribed");

			bool wholeDomain = false, exact = false, allow = false;

			foreach (string item in _oBlockedRecipients)
			{
				if (item.StartsWith("*@"))
				{
					if (address.EndsWith(item.Substring(1)))
						wholeDomain = true;
				}
				else if (address == item)
				{
					exact = true;
				}
				else if ("!" + address == item)
				{
					allow = true;
				}
			}

			if (!allow)
			{
				if (wholeDomain)
					throw new ArgumentException("*" + address.Substring(address.IndexOf("@")) + " is blocked");

				if (exact)
					throw new ArgumentException(address + " is blocked");
			}

			Recipient r = new Recipient();
			r.Address      = address;
			r.Confirmation = confirmation;

			base.Add(r);
		}

		public void Remove(string address)
		{
			// An address that is not in the list is ignored.
			foreach (Recipient r in this)
			{
				if (r.Address == address)
				{
					base.Remove(r);
					break;
				}
			}
		}
	}
}
