/*
 * Runs NNTP commands through the core without a socket and parses raw article text, all on the
 * shared "Core" fixture. Run creates an internal connection, expects the ServerReady greeting,
 * sets the command, attaches a Lines filter that records each line of a multi-line response,
 * processes the command and disconnects. The tests then check the response code and the recorded
 * lines.
 */
using System.Collections.Generic;
using System.Text;
using LANNEVEL.BrariZo.Common;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection share one CoreFixture and do not run in parallel, which
    /// matters because they all use CoreService.Current.
    /// </summary>
    [Collection("Core")]
    public class CoreTests
    {
        private readonly CoreFixture _oCore;

        public CoreTests(CoreFixture core)
        {
            _oCore = core;
        }

        /// <summary>
        /// Collects the lines of a multi-line response.
        /// </summary>
        private class Lines : IMultilineResponseFilter
        {
            public List<string> Text = new List<string>();

            /// <summary>
            /// Records the line decoded as UTF-8 and returns it unchanged, so the response itself
            /// is not altered.
            /// </summary>
            public byte[] FilterLine(byte[] line)
            {
                Text.Add(Encoding.UTF8.GetString(line));
                return line;
            }
        }

        private static ConnectionData Run(string command, Lines lines)
        {
            ConnectionData oConnection = ConnectionData.CreateInternalConnection();
            Assert.Equal(ResponseCode.ServerReady, CoreService.Current.ConnectUser(oConnection).ResponseCode);
            oConnection.CurrentCommand = new CommandData(command);
            // The filter is attached before ProcessCommand, which produces the lines.
            oConnection.CurrentResponse.AddMultilineResponseFilter(lines);
            CoreService.Current.ProcessCommand(oConnection);
            CoreService.Current.DisconnectUser(oConnection);
            return oConnection;
        }

        [Fact]
        public void ArticleParsedFromRawTextKeepsHeadersBodyAndNewsgroups()
        {
            NewsArticle oArticle = new NewsArticle(CoreService.Current.VirtualServerCache.MainServer,
                "From: Ann <ann@example.org>\r\nSubject: Hello there\r\nNewsgroups: comp.test,alt.test\r\n" +
                "Message-ID: <1@example.org>\r\nX-Custom: kept\r\n\r\nFirst line\r\n..dotted\r\n");

            Assert.Equal("Ann <ann@example.org>", oArticle.From);
            Assert.Equal("Hello there", oArticle.Subject);
            Assert.Equal("comp.test,alt.test", oArticle.Newsgroups);
            Assert.Equal("<1@example.org>", oArticle.MessageID);
            Assert.Equal("kept", oArticle.GetSingleHeaderString("X-Custom"));
            Assert.StartsWith("First line\r\n", oArticle.Body);
        }

        [Fact]
        public void ListActiveWithWildmatListsOnlyTheMatchingGroups()
        {
            foreach (string strName in new string[] { "comp.lang.csharp", "comp.os.linux", "alt.test" })
            {
                Assert.NotNull(CoreService.Current.NewsgroupCache.Add(strName, "test group", GroupStatus.Active));
            }

            Lines oLines = new Lines();
            // The later negated pattern removes comp.os.linux from the comp.* matches, and
            // alt.test matches neither, so only comp.lang.csharp is listed, as an empty group.
            ConnectionData oConnection = Run("LIST ACTIVE comp.*,!comp.os.*", oLines);

            Assert.Equal(ResponseCode.NewsgroupList, oConnection.CurrentResponse.ResponseCode);
            Assert.Equal(new string[] { "comp.lang.csharp 0 1 y" }, oLines.Text.ToArray());

            // "?" stands for exactly one character.
            oLines = new Lines();
            // The name plus "?" needs one more character than comp.os.linux has, so no group
            // matches.
            Run("LIST ACTIVE comp.os.linux?", oLines);
            Assert.Empty(oLines.Text);
        }
    }
}
