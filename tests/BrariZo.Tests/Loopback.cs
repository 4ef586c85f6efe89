using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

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

    /// <summary>
    /// The tests that talk NNTP as a newsreader: Connect reads the greeting, Send writes a command
    /// line and reads the answer's first line, Block reads a multi-line answer up to ".".
    /// </summary>
    public abstract class NntpClientTests
    {
        protected StreamReader _oReader;
        protected StreamWriter _oWriter;

        protected TcpClient Connect(int port)
        {
            TcpClient oClient = Loopback.Connect(port);
            _oReader = new StreamReader(oClient.GetStream(), Encoding.UTF8);
            _oWriter = new StreamWriter(oClient.GetStream(), new UTF8Encoding(false));
            _oWriter.NewLine = "\r\n";
            _oWriter.AutoFlush = true;
            Assert.StartsWith("200 ", _oReader.ReadLine());
            return oClient;
        }

        protected string Send(string line)
        {
            _oWriter.WriteLine(line);
            return _oReader.ReadLine();
        }

        protected List<string> Block()
        {
            List<string> oLines = new List<string>();
            string strLine;
            while ((strLine = _oReader.ReadLine()) != ".")
            {
                oLines.Add(strLine);
            }
            return oLines;
        }
    }
}
