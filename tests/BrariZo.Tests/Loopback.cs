using System;
using System.Net;
using System.Net.Sockets;

namespace BrariZo.Tests
{
    /// <summary>
    /// A free port on 127.0.0.1 and a bounded client for the servers under test.
    /// </summary>
    public static class Loopback
    {
        public static int FreePort()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int iPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            return iPort;
        }

        public static TcpClient Connect(int port)
        {
            TcpClient oClient = new TcpClient();
            oClient.ReceiveTimeout = oClient.SendTimeout = 10000;
            oClient.Connect(IPAddress.Loopback, port);
            return oClient;
        }
    }
}
