/*
 * Lists a POP3 mailbox: the constructor sends LIST once and stores the message numbers from the
 * reply. Pop3Message objects are then built on demand from those numbers. The IList is read-only
 * and fixed-size; the removal members call Delete on messages instead of shrinking the stored
 * list.
 */
using System;
using System.Collections;

namespace LANNEVEL.BrariZo.MailGateway
{
	/// <summary>
	/// Summary description for Pop3MessageCollection.
	/// </summary>
	public class Pop3MessageCollection : IList
	{
		#region Inner classes

		private class Pop3MessageEnumerator : IEnumerator
		{
			private Pop3MessageCollection _oMessages;
			private int _iMessageIndex;

			public Pop3MessageEnumerator(Pop3MessageCollection messages)
			{
				_oMessages = messages;
				// Starting at -1 makes the first MoveNext land on position 0.
				_iMessageIndex = -1;
			}

			public void Reset()
			{
				_iMessageIndex = -1;
			}

			public object Current
			{
				get
				{
                    // Goes through the public indexer, so each read of Current builds a new
                    // Pop3Message.
                    return _oMessages[_iMessageIndex];
				}
			}

			public bool MoveNext()
			{
				_iMessageIndex++;
				return (_iMessageIndex < _oMessages.Count);
			}
		}
			#endregion 

		private Pop3Client _oClient;
		private ArrayList _oMessageIndexes;

		internal Pop3MessageCollection(Pop3Client client)
		{
			_oClient = client;
			_oMessageIndexes = new ArrayList();

			// After the status line, lines are read until a lone "." ends the multi-line reply.
			client.WriteLine("LIST");
			client.ReadResponseLine();
			while (true)
			{
				string strLine = client.ReadLine();
				if (strLine == ".")
				{
					break;
				}

				// Only the text before the first space is kept, for example "3 1200" gives 3. A
				// non-numeric line makes Int32.Parse throw.
				if (strLine.IndexOf(" ") > -1)
				{
					strLine = strLine.Substring(0, strLine.IndexOf(" "));
				}

				_oMessageIndexes.Add(
					Int32.Parse(strLine));
			}
		}

		#region Public members

		public int Count
		{
			get
			{
				return _oMessageIndexes.Count;
			}
		}

		public Pop3Message this[int index]
		{
			get
			{
				// Positions map to POP3 message numbers. For example, with stored numbers [1, 2,
				// 4], this[2] builds message 4.
				int iMessageIndex = (int) _oMessageIndexes[index];
			return new Pop3Message(_oClient, iMessageIndex);
			}
		}

		#endregion 

		#region IList Members

		bool IList.IsReadOnly
		{
			get
			{
				return true;
			}
		}

		object IList.this[int index]
		{
			get
			{
				return null;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		void IList.RemoveAt(int index)
		{
			// Count and the stored numbers stay unchanged after the delete.
			Pop3Message msg = this[index];
			msg.Delete();
		}

		void IList.Insert(int index, object value)
		{
			throw new NotImplementedException();
		}

		void IList.Remove(object value)
		{
			if (value is Pop3Message)
			{
				((Pop3Message) value).Delete();
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		bool IList.Contains(object value)
		{
			throw new NotImplementedException();
		}

		void IList.Clear()
		{
			// Enumerates through this collection and calls Delete on each message in turn.
			foreach (Pop3Message msg in this)
			{
				msg.Delete();
			}
		}

		int IList.IndexOf(object value)
		{
			if (value is Pop3Message)
			{
				// Returns the message's own Index property rather than searching the stored list.
				return ((Pop3Message) value).Index;
			}
			else
			{
				return -1;
			}
		}

		int IList.Add(object value)
		{
			throw new NotImplementedException();
		}

		bool IList.IsFixedSize
		{
			get
			{
				return true;
			}
		}

		#endregion 

		#region ICollection Members

		bool ICollection.IsSynchronized
		{
			get
			{
				return false;
			}
		}

		void ICollection.CopyTo(Array array, int index)
		{
			throw new NotImplementedException();
		}

		object ICollection.SyncRoot
		{
			get
			{
				// Locking uses the internal list's SyncRoot.
				return _oMessageIndexes.SyncRoot;
			}
		}

		#endregion 

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new Pop3MessageEnumerator(this);
		}

		#endregion 
	}
}
