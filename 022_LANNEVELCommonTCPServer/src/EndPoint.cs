/*
 * Holds the address text, port and TLS flag that say where a server should listen. Instances
 * derive from MarshalByRefObject, so they can be used by reference across application domains.
 */
using System;
using System.Net;

namespace LANNEVEL.Common.TcpServer
{
    public class EndPoint : MarshalByRefObject
    {
        private string _strIPAddress;
        private int _iPort;
        private bool _bSsl;

        public EndPoint()
        {
        }

        public string IPAddress
        {
            get { return _strIPAddress; }
            set { _strIPAddress = value; }
        }

        public int Port
        {
            get { return _iPort; }
            set { _iPort = value; }
        }

        public bool Ssl
        {
            get { return _bSsl; }
            set { _bSsl = value; }
        }

        public IPEndPoint ToIPEndPoint()
        {
            // IPAddress.Parse throws on a null or malformed address, so a bad endpoint fails only
            // when it is converted.
            IPEndPoint i = new IPEndPoint(
                System.Net.IPAddress.Parse(IPAddress), Port);
            return i;
        }

        public override string ToString()
        {
            return String.Format("{0}:{1}", IPAddress, Port);
        }
    }
}
