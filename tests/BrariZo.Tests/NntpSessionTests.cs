/*
 * Starts an NNTP module for the shared core server on a free loopback port, then talks to it over
 * TCP as a newsreader would and checks the first reply line of several commands. The test sets the
 * module's end point in its settings before loading them and before ServerStarted, so the listener
 * is open before the client connects. ServerStopped runs in the finally block, so the port is
 * released even when an assertion fails.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.NNTP;
using Xunit;

namespace BrariZo.Tests
{
    [Collection("Core")]
    public class NntpSessionTests
    {
        /// <summary>
        /// Shared fixture of the "Core" collection; its Server gives the ID and the settings key
        /// for the end point.
        /// </summary>
        private readonly CoreFixture _oCore;

        public NntpSessionTests(CoreFixture core)
        {
            _oCore = core;
        }

        [Fact]
        public void NewsreaderGetsGreetingAndAnswers()
        {
            // Newsreader access is not a Basic module, so it is created behind the licence check
            // and given its settings and hooks as CoreService.AddModule would.
            int iPort = Loopback.FreePort();
            NNTPModule oModule = new NNTPModule();
            ServerEndPoint oEndPoint = new ServerEndPoint();
            oEndPoint.Server = _oCore.Server.ID;
            // Loopback only, on the port just found free; the third argument is false, as is Ssl
            // in the service tests' end points.
            oEndPoint.EndPoints.Add("127.0.0.1", iPort, false);
            oModule.Settings[_oCore.Server] = oEndPoint;
            oModule.Settings.Load();
            oModule.ServerStarted(_oCore.Server);
            try
            {
                using (TcpClient oClient = Loopback.Connect(iPort))
                {
                    StreamReader oReader = new StreamReader(oClient.GetStream(), Encoding.UTF8);
                    // UTF8Encoding(false) writes no byte order mark; Encoding.UTF8 would put one
                    // in front of the first command.
                    StreamWriter oWriter = new StreamWriter(oClient.GetStream(), new UTF8Encoding(false));
                    // NNTP lines end in CRLF, and WriteLine would otherwise use the platform's
                    // "\n"; AutoFlush sends each command at once, so the ReadLine after it does
                    // not wait forever.
                    oWriter.NewLine = "\r\n";
                    oWriter.AutoFlush = true;

                    Assert.StartsWith("200 test news server", oReader.ReadLine());

                    oWriter.WriteLine("HELP");
                    Assert.StartsWith("100 ", oReader.ReadLine());
                    string strLine;
                    string strHelp = "";
                    // The HELP text ends at a line holding only "."; the lines before it are
                    // collected so that one command name can be searched for.
                    while ((strLine = oReader.ReadLine()) != ".")
                    {
                        strHelp += strLine + "\n";
                    }
                    Assert.Contains("NEWNEWS", strHelp);

                    oWriter.WriteLine("DATE");
                    Assert.Matches(@"^111 \d{14}$", oReader.ReadLine());

                    oWriter.WriteLine("MODE READER");
                    Assert.StartsWith("200 ", oReader.ReadLine());

                    oWriter.WriteLine("FROBNICATE");
                    Assert.StartsWith("500 ", oReader.ReadLine());

                    // Only the 340 go-ahead is checked; no article follows before the connection
                    // is closed.
                    oWriter.WriteLine("POST");
                    Assert.StartsWith("340 ", oReader.ReadLine());
                }
            }
            finally
            {
                oModule.ServerStopped(_oCore.Server);
            }
        }
    }
}
