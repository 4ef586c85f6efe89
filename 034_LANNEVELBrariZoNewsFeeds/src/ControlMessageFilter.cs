using System;
using System.Collections;

using LANNEVEL.Common;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.NewsFeeds
{
	/// <summary>
	/// Provides extended functionality for validation of control messages.
	/// </summary>
	public class ControlMessageFilter : MarshalByRefObject
	{
		private bool _bEnabled;
		private string _strSender;
		private Wildmat _oSenderWildmat;
		private string _strNewsgroups;
		private Wildmat _oNewsgroupWildmat;
		private bool _bNewGroup;
		private bool _bRmGroup;
		private bool _bRequirePGP;
		private string _strPGPKeyRing;
		private RemoteCollection _oVirtualServers;

		/// <summary>
		/// Creates a new instance of the ControlMessageFilter class.
		/// </summary>
		public ControlMessageFilter()
		{
			_bEnabled = true;
			_strSender = string.Empty;
			_strNewsgroups = string.Empty;
			_strPGPKeyRing = string.Empty;

			_oVirtualServers = new RemoteCollection();
		}

		/// <summary>
		/// Specifies whether this filter is enabled or not.
		/// </summary>
		public bool Enabled
		{
			get { return _bEnabled; }
			set { _bEnabled = value; }
		}

		/// <summary>
		/// The pattern to be matched against the 'from' header of newgroup and rmgroup
		/// messages.
		/// </summary>
		public string Sender
		{
			get { return _strSender; }
			set
			{
				_strSender = value;
				// Cleared so the pattern is recompiled on next use from the new text.
				_oSenderWildmat = null;
			}
		}

		private Wildmat SenderWildmat
		{
			get
			{
				if ( _oSenderWildmat == null )
				{
					_oSenderWildmat = Wildmat.Compile(Sender);
				}
				return _oSenderWildmat;
			}
		}

		/// <summary>
		/// The pattern to be matched against the newsgroup names of newgroup and rmgroup
		/// messages.
		/// </summary>
		public string Newsgroups
		{
			get { return _strNewsgroups; }
			set
			{
				_strNewsgroups = value;
				_oNewsgroupWildmat = null;
			}
		}

		private Wildmat NewsgroupsWildmat
		{
			get
			{
				if ( _oNewsgroupWildmat == null )
				{
					_oNewsgroupWildmat = Wildmat.Compile(Newsgroups);
				}
				return _oNewsgroupWildmat;
			}
		}

		/// <summary>
		/// If true, newgroup messages matching the filter will be accepted; otherwise
		/// all newgroup messages will be rejected by this filter.
		/// </summary>
		public bool NewGroup
		{
			get { return _bNewGroup; }
			set { _bNewGroup = value; }
		}

		/// <summary>
		/// If true, rmgroup messages matching the filter will be accepted; otherwise
		/// all rmgroup messages will be rejected.
		/// </summary>
		public bool RmGroup
		{
			get { return _bRmGroup; }
			set { _bRmGroup = value; }
		}

		/// <summary>
		/// If true, newgroup and rmgroup messages will be verified using the public keys specified
		/// in the PGPKeyRing property.
		/// </summary>
		public bool RequirePGP
		{
			get { return _bRequirePGP; }
			set { _bRequirePGP = value; }
		}

		/// <summary>
		/// The path to the keyRing.asc file containing public keys against which the sender of
		/// control messages will be verified when RequirePGP is true.
		/// </summary>
		public string PGPKeyRing
		{
			get { return _strPGPKeyRing; }
			set { _strPGPKeyRing = value; }
		}

		/// <summary>
		/// The ID values of the virtual servers to which this filter applies.  If this array
		/// is empty, this filter applies to all virtual servers.
		/// </summary>
		public int[] VirtualServerIDs
		{
			get
			{
				// Only servers present in the collection are reported. The setter drops ids that
				// are not in the cache, so a round trip can return fewer ids than were set.
				ArrayList ids = new ArrayList();
				foreach ( VirtualServer server in VirtualServers )
				{
					ids.Add(server.ID);
				}
				return (int[]) ids.ToArray(typeof(int));
			}
			set
			{
				VirtualServers.Clear();
				foreach ( int id in value )
				{
					VirtualServer server = CoreService.Current.VirtualServerCache[id];
					if ( server != null )
					{
						VirtualServers.Add(server);
					}
				}
			}
		}

		/// <summary>
		/// The virtual servers to which this filter applies.  If this collection is empty,
		/// the filter applies to all virtual servers.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public RemoteCollection VirtualServers { get { return _oVirtualServers; } }

		/// <summary>
		/// Determines if the specified control message is valid and should be processed
		/// according to the policy defined by this filter.
		/// </summary>
		/// <param name="message">The control message to receive.</param>
		/// <returns>True if the control message should be processed, false otherwise.
		/// Always returns false if <see cref="Enabled"/> is false.</returns>
		public bool Validate(ControlMessage message)
		{
			if ( !Enabled )
			{
				return false;
			}
			// Other control message types skip both flag checks and are judged only by the sender,
			// newsgroup and PGP rules below.
			bool isNewGroup = message is NewGroupMessage;
			bool isRmGroup = message is RmGroupMessage;

			if ( isNewGroup && !NewGroup )
			{
				return false;
			}
			if ( isRmGroup && !RmGroup )
			{
				return false;
			}
			// test validation against wildmat and PGP
			if ( !SenderWildmat.Match(message.From) )
			{
				return false;
			}
			// A message that names no newsgroup never passes.
			if ( message.ControlParameters.Length == 0 )
			{
				return false;
			}
			string newsgroup = message.ControlParameters[0];
			if ( !NewsgroupsWildmat.Match(newsgroup) )
			{
				return false;
			}
			// The PGP check comes last, so it runs only for messages that passed every other test.
			if ( RequirePGP && !message.PGPValid(PGPKeyRing) )
			{
				return false;
			}

			return true;
		}
	}
}
