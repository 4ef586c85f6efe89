/*
 * Serializable address, port and SSL flag for one listener. The empty constructor lets XML
 * serialization build it, and the other copies a stored EndPoint.
 */
using LANNEVEL.Common;
using LANNEVEL.Common.TcpServer;
using LANNEVEL.BrariZo.Common;

public class IPEndpoint
{
	private string _strAddress;
	private int    _iPort;
	private bool   _bSsl;

	public IPEndpoint (EndPoint endpoint)
	{
		this._strAddress = endpoint.IPAddress;
		this._iPort = endpoint.Port;
		this._bSsl = endpoint.Ssl;
	}
	public IPEndpoint ()
	{
	}

	public string Address {
        get{ return _strAddress; }
        set{ _strAddress = value; }
	}
	public int Port {
        get{ return _iPort; }
        set{ _iPort = value; }
	}
	public bool Ssl {
        get{ return _bSsl; }
        set{ _bSsl = value; }
	}
}
