/*
 * Exercises the shared library pieces on their own: an XML round trip of a settings object holding
 * a RemoteCollection and EndPoints, row export from a collection, the purge order of the
 * MostRecentlyUsed cache, and the TCP and HTTP servers over loopback. RoundTrip writes to text and
 * reads a new object back, so any member that XmlSerializer drops fails the assertions. Each
 * socket test takes a port from Loopback.FreePort, starts the server, drives it with a raw client
 * and stops it in finally, so a failed assertion does not leave the listener bound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using EndPoint = LANNEVEL.Common.TcpServer.EndPoint;
using LANNEVEL.Common.Collections;
using LANNEVEL.Common.HttpServer;
using LANNEVEL.Common.TcpServer;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// Implements IObjectWithIdentity so that RemoteCollection can find a rule by its Guid ID, as
    /// the lookup by oFirst.ID below relies on.
    /// </summary>
    public class Rule : IObjectWithIdentity
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }

    public class RuleCollection : RemoteCollection<Rule>
    {
    }

    public class Settings
    {
        /// <summary>
        /// Public fields are serialized by XmlSerializer just as public properties are; both start
        /// as empty collections so a new Settings can be filled without null checks.
        /// </summary>
        public RuleCollection Rules = new RuleCollection();
        public EndPoints EndPoints = new EndPoints();
    }

    public class CommonTests
    {
        /// <summary>
        /// Serializes into a StringWriter and deserializes from that text, so the result is a
        /// separate object graph; T needs a public parameterless constructor for XmlSerializer.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            XmlSerializer oSerializer = new XmlSerializer(typeof(T));
            StringWriter oWriter = new StringWriter();
            oSerializer.Serialize(oWriter, value);
            return (T)oSerializer.Deserialize(new StringReader(oWriter.ToString()));
        }

        [Fact]
        public void RemoteCollectionSurvivesXmlRoundTripAndIsIndexedByGuid()
        {
            Settings oSettings = new Settings();
            Rule oFirst = new Rule { ID = Guid.NewGuid(), Name = "first" };
            oSettings.Rules.Add(oFirst);
            oSettings.Rules.Add(new Rule { ID = Guid.NewGuid(), Name = "second" });
            oSettings.EndPoints.Add("127.0.0.1", 119, true);

            // Every assertion below reads the deserialized copy, never oSettings.
            Settings oRead = RoundTrip(oSettings);

            Assert.Equal(2, oRead.Rules.Count);
            // The Guid indexer finds an item by its ID and the int indexer by position; an unknown
            // Guid yields null instead of throwing.
            Assert.Equal("first", oRead.Rules[oFirst.ID].Name);
            Assert.Equal("second", oRead.Rules[1].Name);
            Assert.Null(oRead.Rules[Guid.NewGuid()]);
            Assert.Equal(119, oRead.EndPoints[0].Port);
            Assert.True(oRead.EndPoints[0].Ssl);
        }

        [Fact]
        public void ToArrayShipsRowsInBlocks()
        {
            RuleCollection oRules = new RuleCollection();
            // With 2500 rows, the count and the name at index 2499 show that the enumeration
            // yields every row in insertion order, not only a first batch.
            for (int i = 0; i < 2500; i++)
            {
                oRules.Add(new Rule { ID = Guid.NewGuid(), Name = "r" + i });
            }

            List<string> oNames = new List<string>();
            // With an array of column names and CallSafe, each RemoteData carries only Data,
            // holding the requested columns in order (Data[0] is Name), and Object stays null.
            foreach (RemoteData oRow in oRules.ToArray(new string[] { "Name" }, RemoteArrayMethod.CallSafe))
            {
                Assert.Null(oRow.Object);
                oNames.Add((string)oRow.Data[0]);
            }

            Assert.Equal(2500, oNames.Count);
            Assert.Equal("r2499", oNames[2499]);
            // The single-name overload also sets Object to the item itself; the loop checks only
            // the first row, which must be oRules[0].
            foreach (RemoteData oRow in oRules.ToArray("Name"))
            {
                Assert.Same(oRules[0], oRow.Object);
                break;
            }
        }

        [Fact]
        public void MostRecentlyUsedPurgesTheLeastRecentlyUsed()
        {
            MostRecentlyUsed oCache = new MostRecentlyUsed(2);
            List<object> oPurged = new List<object>();
            oCache.OnPurgedFromCache += delegate(object key, object value) { oPurged.Add(key); };
            oCache.Add("a", 1);
            oCache.Add("b", 2);
            // Reading "a" makes it the most recently used entry, so adding "c" to the full
            // two-entry cache evicts "b", and the purge event reports only that key.
            Assert.Equal(1, oCache["a"]);
            oCache.Add("c", 3);

            Assert.Equal(new object[] { "b" }, oPurged.ToArray());
            Assert.True(oCache.Contains("a"));
            Assert.False(oCache.Contains("b"));
        }

        /// <summary>
        /// Sets every callback before Start. NewConnection returns the first ReadData, which says
        /// how to read the next piece; DataAvailable returns the ReadData for the piece after that.
        /// </summary>
        private static TcpServer StartTcpServer(int port, NewConnection newConnection, DataAvailable dataAvailable)
        {
            TcpServer oServer = new TcpServer();
            EndPoint oEndPoint = new EndPoint();
            oEndPoint.IPAddress = "127.0.0.1";
            oEndPoint.Port = port;
            oServer.BindTo(oEndPoint);
            oServer.NewConnection = newConnection;
            oServer.DataAvailable = dataAvailable;
            oServer.ConnectionClosed = delegate(TcpConnection connection) { };
            oServer.ReceiveTimeout = oServer.SendTimeout = TimeSpan.FromSeconds(10);
            oServer.Start();
            return oServer;
        }

        [Fact]
        public void TcpServerHandsDataByTerminatorAndByByteCount()
        {
            int iPort = Loopback.FreePort();
            List<string> oPieces = new List<string>();
            ManualResetEvent oDone = new ManualResetEvent(false);
            // The default read: bytes up to CRLF, with "line" handed back as the state. It is
            // reused after each piece.
            ReadData oLine = new ReadData { Type = ReadType.Terminator, Terminator = Encoding.ASCII.GetBytes("\r\n"), State = "line" };

            // The callbacks run on server threads, so oPieces is locked and the test thread waits
            // on oDone.
            TcpServer oServer = StartTcpServer(iPort, delegate(TcpConnection connection) { return oLine; },
                delegate(TcpConnection connection, byte[] data, object state)
                {
                    string sData = Encoding.ASCII.GetString(data);
                    lock (oPieces) oPieces.Add(state + ":" + sData);
                    // After a line starting with DATA the next read takes exactly 5 bytes, tagged
                    // "count"; "HELLO\r\nDATA\r\n12345" therefore arrives as HELLO, DATA, then
                    // 12345.
                    if ((string)state == "line" && sData.StartsWith("DATA"))
                    {
                        return new ReadData { Type = ReadType.ByteCount, ByteCount = 5, State = "count" };
                    }
                    if ((string)state == "count")
                    {
                        connection.Write(Encoding.ASCII.GetBytes("OK\r\n"));
                        oDone.Set();
                    }
                    return oLine;
                });
            try
            {
                using (TcpClient oClient = Loopback.Connect(iPort))
                {
                    NetworkStream oStream = oClient.GetStream();
                    byte[] aSend = Encoding.ASCII.GetBytes("HELLO\r\nDATA\r\n12345");
                    oStream.Write(aSend, 0, aSend.Length);
                    Assert.True(oDone.WaitOne(10000));
                    // ReadLine strips the CRLF, so it is added back before the comparison.
                    Assert.Equal("OK\r\n", new StreamReader(oStream).ReadLine() + "\r\n");
                }
            }
            finally
            {
                oServer.Stop();
            }

            // The line pieces are checked with StartsWith, which holds whether or not the
            // terminator is included in the data; the counted piece must match exactly.
            Assert.StartsWith("line:HELLO", oPieces[0]);
            Assert.StartsWith("line:DATA", oPieces[1]);
            Assert.Equal("count:12345", oPieces[2]);
        }

        [Fact]
        public void HttpServerAnswersGet()
        {
            int iPort = Loopback.FreePort();
            HttpServer oServer = new HttpServer();
            EndPoint oEndPoint = new EndPoint();
            oEndPoint.IPAddress = "127.0.0.1";
            oEndPoint.Port = iPort;
            oServer.BindTo(oEndPoint);
            string sPath = null;
            string sBody = null;
            // Records the verb and raw URL and the decoded body, then writes a complete HTTP/1.0
            // response with Content-Length 5, flushes it and closes the connection.
            oServer.ProcessRequest = delegate(Request request)
            {
                sPath = request.HttpVerb + " " + request.RawUrl;
                sBody = request.RawData == null ? null : Encoding.ASCII.GetString(request.RawData);
                request.SendData("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: 5\r\n\r\nhello");
                request.FlushResponse(true);
                request.CloseConnection();
            };
            oServer.Start();
            try
            {
                using (WebClient oClient = new WebClient())
                {
                    Assert.Equal("hello", oClient.DownloadString("http://127.0.0.1:" + iPort + "/page?x=1"));
                }
                Assert.Equal("GET /page?x=1", sPath);

                // A chunked body, its size in hex and its header name in lower case, reaches the
                // request whole.
                using (TcpClient oClient = new TcpClient("127.0.0.1", iPort))
                {
                    // Chunk size 1a is hex for 26, the length of the alphabet; the zero-size chunk
                    // ends the body.
                    byte[] aRequest = Encoding.ASCII.GetBytes("POST /form HTTP/1.1\r\nHost: x\r\ntransfer-encoding: chunked\r\n\r\n" +
                        "1a\r\nabcdefghijklmnopqrstuvwxyz\r\n0\r\n\r\n");
                    oClient.GetStream().Write(aRequest, 0, aRequest.Length);
                    // ReadToEnd returns because the handler closes the connection after the
                    // response.
                    Assert.EndsWith("hello", new StreamReader(oClient.GetStream()).ReadToEnd());
                }
                Assert.Equal("POST /form", sPath);
                Assert.Equal("abcdefghijklmnopqrstuvwxyz", sBody);
            }
            finally
            {
                oServer.Stop();
            }
        }
    }
}
