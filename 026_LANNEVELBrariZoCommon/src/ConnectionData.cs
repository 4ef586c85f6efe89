/*
 * Carries the state of one client session: the addresses, login details, virtual server, selected
 * newsgroup and message, and the command being handled with its response. A session built from a
 * TcpConnection registers itself as that connection's State and takes both addresses from its
 * endpoints. A session without a socket uses loopback or the given addresses, reports zero bytes
 * and no security, and cannot be disconnected. Selecting a group resets the message pointer, and
 * assigning a command creates a fresh response, so set the group before the message and the
 * command before filling its response.
 */
using System;
using System.Net;
using System.Net.Sockets;
using LANNEVEL.Common.TcpServer;

namespace LANNEVEL.BrariZo.Common
{
	public class ConnectionData: MarshalByRefObject
	{
		private bool _bIsInternal;
		private bool _bArticlesApproved;
		private TcpConnection _oClient;
		private IPAddress _oClientAddress;
		private IPHostEntry _oClientHost;
		private bool _bClientHostLookupFailed;
		private IPAddress _oLocalAddress;
		private string _strUserName;
		private string _strPassword;
		private bool _bUserNameValid;
		private string _strEmailAddress;
		private VirtualServer _oVirtualServer;
		private Newsgroup _oCurrentGroup;
		private int _iCurrentMessage;
		private CommandData _oCurrentCommand;
		private ResponseData _oCurrentResponse;

		public ConnectionData(TcpConnection client, VirtualServer virtualServer): this(client, virtualServer, false, false)
		{
		}

		/// <summary>
		/// Used when there is no socket: the chained constructor first sets loopback, and these two
		/// assignments then replace it with the caller's addresses.
		/// </summary>
		public ConnectionData(IPAddress clientAddress, IPAddress localAddress, VirtualServer virtualServer): this((TcpConnection)null, virtualServer, false, false)
		{
			_oClientAddress = clientAddress;
			_oLocalAddress = localAddress;
		}

		private ConnectionData(TcpConnection client, VirtualServer virtualServer, bool isInternal, bool articlesApproved)
		{
			_bIsInternal = isInternal;
			_bArticlesApproved = articlesApproved;
			_oClient = client;
			if(_oClient != null)
			{
				// Storing this object on the connection lets code that holds only the
				// TcpConnection reach the session state.
				_oClient.State = this;
				_oClientAddress = ((IPEndPoint)(client.RemoteEndPoint)).Address;
				_oLocalAddress = ((IPEndPoint)(client.LocalEndPoint)).Address;
			}
			else
			{
				_oClientAddress = IPAddress.Loopback;
				_oLocalAddress = IPAddress.Loopback;
			}
			_strUserName = null;
			_strPassword = null;
			_oVirtualServer = virtualServer;
			_oCurrentGroup = null;
			_iCurrentMessage = 0;
			_oCurrentCommand = null;
			_oCurrentResponse = null;
		}

		public bool IsInternal
		{
			get
			{
				return _bIsInternal;
			}
		}

		public bool ArticlesApproved
		{
			get
			{
				return _bArticlesApproved;
			}
		}

		public IPAddress ClientAddress
		{
			get
			{
				return _oClientAddress;
			}
		}

		public IPHostEntry ClientHost
		{
			get
			{
				// The result is cached in _oClientHost, and a SocketException sets
				// _bClientHostLookupFailed, so later reads return null without another reverse
				// lookup.
				if(_oClientHost == null && _bClientHostLookupFailed == false)
				{
					try
					{
						_oClientHost = Dns.GetHostByAddress(ClientAddress);
						if(_oClientHost != null)
						{
							// Wrapping the entry in SerializableIPHostEntry lets it be serialized
							// when read across a remoting boundary.
							_oClientHost = new SerializableIPHostEntry(_oClientHost);
						}
					}
					catch(SocketException)
					{
						_oClientHost = null;
						_bClientHostLookupFailed = true;
					}
				}
				return _oClientHost;
			}
		}

		public IPAddress LocalAddress
		{
			get
			{
				return _oLocalAddress;
			}
		}

		public string UserName
		{
			get
			{
				return _strUserName;
			}
			set
			{
				_strUserName = value;
			}
		}

		public string Password
		{
			get
			{
				return _strPassword;
			}
			set
			{
				_strPassword = value;
			}
		}

		public bool UserNameValid
		{
			get
			{
				return _bUserNameValid;
			}
			set
			{
				_bUserNameValid = value;
			}
		}

		public string EmailAddress
		{
			get
			{
				return _strEmailAddress;
			}
			set
			{
				_strEmailAddress = value;
			}
		}

		public VirtualServer VirtualServer
		{
			get
			{
				return _oVirtualServer;
			}
		}

		public Newsgroup CurrentGroup
		{
			get
			{
				return _oCurrentGroup;
			}
			set
			{
				// This compares references, so assigning the same group again keeps the current
				// message. A different group moves CurrentMessage to that group's FirstMessageID,
				// and clearing the group sets it to 0.
				if((object)_oCurrentGroup != (object)value)
				{
					_oCurrentGroup = value;
					if(CurrentGroup == null)
					{
						this.CurrentMessage = 0;
					}
					else
					{
						this.CurrentMessage = CurrentGroup.FirstMessageID;
					}
				}
			}
		}

		public int CurrentMessage
		{
			get
			{
				return _iCurrentMessage;
			}
			set
			{
				_iCurrentMessage = value;
			}
		}

		public CommandData CurrentCommand
		{
			get
			{
				return _oCurrentCommand;
			}
			set
			{
				// Each new command gets an empty ResponseData, so no response carries over from
				// the previous command. Clearing the command drops the response too.
				_oCurrentCommand = value;
				if(value == null)
				{
					_oCurrentResponse = null;
				}
				else
				{
					_oCurrentResponse = new ResponseData();
				}
			}
		}

		public ResponseData CurrentResponse
		{
			get
			{
				return _oCurrentResponse;
			}
		}

		public void Disconnect()
		{
			// Only socket-backed sessions can be closed; a session made without a TcpConnection
			// throws InvalidOperationException.
			if(_oClient != null)
			{
				_oClient.Close();
			}
			else
			{
				throw new InvalidOperationException("Cannot disconnect connection - there is no socket associated with the connection");
			}
		}

		public long BytesSent
		{
			get
			{
				if(_oClient == null)
				{
					return 0;
				}
				return _oClient.BytesSent;
			}
		}

		public long BytesReceived
		{
			get
			{
				if(_oClient == null)
				{
					return 0;
				}
				return _oClient.BytesReceived;
			}
		}

		public bool Secure
		{
			get
			{
				if(_oClient == null)
				{
					return false;
				}
				return _oClient.Secure;
			}
		}

		public static ConnectionData CreateInternalConnection()
		{
			return CreateInternalConnection(false);
		}

		public static ConnectionData CreateInternalConnection(bool articlesApproved)
		{
			return CreateInternalConnection(null, articlesApproved);
		}

		public static ConnectionData CreateInternalConnection(VirtualServer server, bool articlesApproved)
		{
			// Internal sessions have no socket, are flagged IsInternal, and are bound to the
			// cache's main server.
			return new ConnectionData(null, CoreService.Current.VirtualServerCache.MainServer, true, articlesApproved);
		}
	}
}
