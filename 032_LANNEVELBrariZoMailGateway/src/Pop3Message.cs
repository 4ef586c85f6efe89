/*
 * Fetches one message from an open POP3 session by number with RETR and parses the reply into the
 * article. Delete sends DELE for that number on the same session.
 */
using System;
using LANNEVEL.Common.IO;

namespace LANNEVEL.BrariZo.MailGateway
{
	public class Pop3Message : MailMessage
	{
		#region Instance Variables
		private Pop3Client _oClient;
		private int _iIndex;
		#endregion

		#region Constructors
		internal Pop3Message(Pop3Client client, int index)
		{
			_oClient = client;
			_iIndex = index;

			// Read the data
			_oClient.WriteLine("RETR {0}", index);
			_oClient.ReadResponseLine();

			Read(client.Reader);
		}
		#endregion

		#region Public Properties
		public int Index
		{
			get
			{
				return _iIndex;
			}
		}
		#endregion

		#region Public Methods
		public void Delete()
		{
			_oClient.WriteLine("DELE {0}", Index);
			_oClient.ReadResponseLine();
		}
		#endregion
	}
}
