/*
 * Tests the TradIndex storage both through a newsreader session over loopback and directly through
 * a newsgroup's thread overview. The class builds on NntpClientTests for Connect, Send, Block and
 * the socket reader and writer. StartNewsreader binds a fresh NNTPModule to a free port for the
 * fixture's server. SessionSurvivesARestart posts two articles, checks the reading and navigation
 * commands, then shuts the core down, restarts it through the given action and checks the articles
 * again. After that it moves the group into another group and restarts once more. The restart is
 * passed in as an Action, so the caller decides how the core comes back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.NNTP;
using LANNEVEL.BrariZo.Storage;
using Xunit;

namespace BrariZo.Tests
{
    [Collection("Core")]
    public class TradIndexSessionTests : NntpClientTests
    {
        /// <summary>
        /// The session's group; REPLY is posted with References set to FIRST, so they form one
        /// thread.
        /// </summary>
        private const string GROUP = "tradindex.session";
        private const string FIRST = "<1.session@example.org>";
        private const string REPLY = "<2.session@example.org>";

        private readonly CoreFixture _oCore;

        public TradIndexSessionTests(CoreFixture core)
        {
            _oCore = core;
        }

        /// <summary>
        /// Newsreader access is not a Basic module, so it is created behind the licence check and
        /// given its settings and hooks as CoreService.AddModule would.
        /// </summary>
        internal NNTPModule StartNewsreader(int port)
        {
            NNTPModule oModule = new NNTPModule();
            ServerEndPoint oEndPoint = new ServerEndPoint();
            oEndPoint.Server = _oCore.Server.ID;
            oEndPoint.EndPoints.Add("127.0.0.1", port, false);
            // The endpoint is assigned before Settings.Load, and the caller must call
            // ServerStopped when done.
            oModule.Settings[_oCore.Server] = oEndPoint;
            oModule.Settings.Load();
            oModule.ServerStarted(_oCore.Server);
            return oModule;
        }

        private void Post(string messageId, string references, string subject)
        {
            // POST must answer 340, then the article ends with a lone "." line and must be
            // accepted with 240.
            Assert.StartsWith("340 ", Send("POST"));
            // Invariant culture keeps day and month names in English, whatever the machine's
            // culture.
            string strDate = DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture);
            _oWriter.Write("From: Ann <ann@example.org>\r\nNewsgroups: " + GROUP + "\r\nSubject: " + subject +
                "\r\nMessage-ID: " + messageId + "\r\nDate: " + strDate + "\r\n" +
                (references == null ? "" : "References: " + references + "\r\n") +
                "\r\nBody of " + subject + "\r\n.\r\n");
            Assert.StartsWith("240 ", _oReader.ReadLine());
        }

        [Fact]
        public void ThreadsByRecentReplyStartWithTheThreadRepliedToLast()
        {
            // Saved in order a, b, c, with c replying to a: two threads in total, and a's thread
            // has the newest reply.
            Newsgroup oGroup = CoreService.Current.NewsgroupCache.Add("tradindex.threads", "Thread order", GroupStatus.Active);
            foreach (string strHeaders in new[] { "Message-ID: <a.threads@example.org>", "Message-ID: <b.threads@example.org>",
                "Message-ID: <c.threads@example.org>\r\nReferences: <a.threads@example.org>" })
            {
                new NewsArticle(CoreService.Current.VirtualServerCache.MainServer, "From: ann@example.org\r\nSubject: Thread\r\n" +
                    "Newsgroups: tradindex.threads\r\n" + strHeaders + "\r\n\r\nText\r\n").Save(ConnectionData.CreateInternalConnection());
            }

            int iTotal;
            // RecentRepliesFirst puts a first because of reply c, while RecentStartFirst below
            // puts b first as the newer start.
            ThreadOverview[] oThreads = oGroup.GetThreadOverview(ThreadSortOrder.RecentRepliesFirst, 0, 10, out iTotal);
            Assert.Equal(2, iTotal);
            Assert.Equal(new[] { "<a.threads@example.org>", "<b.threads@example.org>" }, oThreads.Select(t => Encoding.UTF8.GetString(t.StartMessage.MessageID)));
            Assert.Equal(1, oThreads[0].NumReplies);
            oThreads = oGroup.GetThreadOverview(ThreadSortOrder.RecentStartFirst, 0, 10, out iTotal);
            Assert.Equal(new[] { "<b.threads@example.org>", "<a.threads@example.org>" }, oThreads.Select(t => Encoding.UTF8.GetString(t.StartMessage.MessageID)));

            // Deleting the thread replied to last leaves the others in reply order, and deleting
            // the second of two replies leaves the first in its thread.
            CoreService.Current.Storage.Load("<a.threads@example.org>").Delete();
            oThreads = oGroup.GetThreadOverview(ThreadSortOrder.RecentRepliesFirst, 0, 10, out iTotal);
            Assert.Equal(new[] { "<c.threads@example.org>", "<b.threads@example.org>" }, oThreads.Select(t => Encoding.UTF8.GetString(t.StartMessage.MessageID)));
            foreach (string strId in new[] { "<d.threads@example.org>", "<e.threads@example.org>" })
            {
                new NewsArticle(CoreService.Current.VirtualServerCache.MainServer, "From: ann@example.org\r\nSubject: Re: Thread\r\n" +
                    "Newsgroups: tradindex.threads\r\nMessage-ID: " + strId + "\r\nReferences: <b.threads@example.org>\r\n\r\nText\r\n").Save(ConnectionData.CreateInternalConnection());
            }
            // d and e both reply to b; after deleting e, b's thread structure must hold only d.
            CoreService.Current.Storage.Load("<e.threads@example.org>").Delete();
            ThreadOverview oB = oGroup.GetThreadOverview(ThreadSortOrder.RecentStartFirst, 0, 10, out iTotal).Single(t => Encoding.UTF8.GetString(t.StartMessage.MessageID) == "<b.threads@example.org>");
            Assert.Single(oGroup.GetThreadStructure(oB.StartMessage.Index).Replies);
        }

        /// <summary>
        /// The old overview file's header, which the overview migration reads, keeps its thread
        /// count over a close and reopen.
        /// </summary>
        [Fact]
        public void OldOverviewHeaderKeepsItsThreadCount()
        {
            // The type is loaded by name through reflection and ThreadCount is set the same way.
            Type oType = typeof(TradIndex).Assembly.GetType("LANNEVEL.BrariZo.Storage.OldOverviewDatabase");
            // GetTempFileName creates an empty file, on which Create builds the new paged file.
            FileInfo oFile = new FileInfo(Path.GetTempFileName());
            LANNEVEL.Common.Storage.Paged oOld = (LANNEVEL.Common.Storage.Paged)Activator.CreateInstance(oType, oFile);
            oOld.Create();
            // Set to 7, then closed, reopened and read back.
            oOld.PagedFileHeader.GetType().GetProperty("ThreadCount").SetValue(oOld.PagedFileHeader, 7);
            oOld.Close();

            oOld = (LANNEVEL.Common.Storage.Paged)Activator.CreateInstance(oType, oFile);
            Assert.True(oOld.Open());
            Assert.Equal(7, oOld.PagedFileHeader.GetType().GetProperty("ThreadCount").GetValue(oOld.PagedFileHeader));
            oOld.Close();
            oFile.Delete();
        }

        [Fact]
        public void NewsreaderSessionOnTradIndexSurvivesARestart()
        {
            // Fails early if the core runs on any storage other than TradIndex.
            Assert.IsType<TradIndex>(CoreService.Current.Storage);
            SessionSurvivesARestart(_oCore.Start);
        }

        /// <summary>
        /// The whole session on the selected storage, then CoreService.Shutdown and restart (which
        /// starts the core again and sets the fixture's Server), then the articles read back.
        /// </summary>
        internal void SessionSurvivesARestart(Action restart)
        {
            _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add(GROUP, "Session test", GroupStatus.Active));
            // A day back in NNTP's "yyMMdd HHmmss GMT" form, so NEWGROUPS and NEWNEWS cover
            // everything this test creates.
            string strSince = DateTime.UtcNow.AddDays(-1).ToString("yyMMdd HHmmss", CultureInfo.InvariantCulture) + " GMT";

            int iPort = Loopback.FreePort();
            NNTPModule oModule = StartNewsreader(iPort);
            try
            {
                using (Connect(iPort))
                {
                    Post(FIRST, null, "Hello");
                    Post(REPLY, FIRST, "Re: Hello");

                    Assert.StartsWith("215 ", Send("LIST"));
                    // LIST gives "name high low y": high 2, low 1, posting allowed.
                    Assert.Equal(new[] { GROUP + " 2 1 y" }, Block());
                    Assert.StartsWith("411 ", Send("GROUP no.such.group"));
                    Assert.StartsWith("211 2 1 2 " + GROUP, Send("GROUP " + GROUP));
                    Assert.StartsWith("211 ", Send("LISTGROUP " + GROUP));
                    Assert.Equal(new[] { "1", "2" }, Block());

                    Assert.StartsWith("224 ", Send("XOVER 1-2"));
                    List<string> oOverview = Block();
                    Assert.Equal(2, oOverview.Count);
                    Assert.StartsWith("1\tHello\tAnn <ann@example.org>\t", oOverview[0]);
                    string[] oFields = oOverview[1].Split('\t');
                    // In an overview line, field 4 is the Message-ID and field 5 the References.
                    Assert.Equal(new[] { "2", "Re: Hello", REPLY, FIRST }, new[] { oFields[0], oFields[1], oFields[4], oFields[5] });
                    Assert.StartsWith("221 ", Send("XHDR Subject 1-2"));
                    Assert.Equal(new[] { "1 Hello", "2 Re: Hello" }, Block());

                    Assert.StartsWith("220 1 " + FIRST, Send("ARTICLE 1"));
                    List<string> oArticle = Block();
                    Assert.Contains("Subject: Hello", oArticle);
                    Assert.Equal("Body of Hello", oArticle[oArticle.Count - 1]);
                    Assert.StartsWith("221 2 " + REPLY, Send("HEAD 2"));
                    List<string> oHead = Block();
                    Assert.Contains("References: " + FIRST, oHead);
                    Assert.DoesNotContain("Body of Re: Hello", oHead);
                    Assert.StartsWith("222 1 " + FIRST, Send("BODY 1"));
                    Assert.Equal(new[] { "Body of Hello" }, Block());
                    Assert.StartsWith("222 ", Send("BODY " + REPLY));
                    Assert.Equal(new[] { "Body of Re: Hello" }, Block());
                    Assert.StartsWith("223 2 " + REPLY, Send("STAT 2"));
                    Assert.Matches("^223 [0-9]+ " + FIRST, Send("STAT " + FIRST));

                    // STAT 2 made 2 current (STAT by Message-ID does not change it), so NEXT fails
                    // with 421, LAST goes to 1, another LAST fails with 422, and NEXT returns to
                    // 2.
                    Assert.StartsWith("421 ", Send("NEXT"));
                    Assert.StartsWith("223 1 " + FIRST, Send("LAST"));
                    Assert.StartsWith("422 ", Send("LAST"));
                    Assert.StartsWith("223 2 " + REPLY, Send("NEXT"));
                    // 423 for a number the group lacks and 430 for an unknown Message-ID; the last
                    // check accepts either code.
                    Assert.StartsWith("423 ", Send("ARTICLE 3"));
                    Assert.StartsWith("430 ", Send("STAT <missing@example.invalid>"));
                    Assert.Matches("^4(23|30) ", Send("ARTICLE <none@example.org>"));

                    Assert.StartsWith("231 ", Send("NEWGROUPS " + strSince));
                    Assert.Equal(new[] { GROUP + " 2 1 y" }, Block());
                    Assert.StartsWith("230 ", Send("NEWNEWS tradindex.* " + strSince));
                    Assert.Equal(new[] { FIRST, REPLY }, Block());

                    // LAST from an article that has since gone below the group's first number.
                    Newsgroup oExpired = CoreService.Current.NewsgroupCache.Add(GROUP + ".expired", "Expired", GroupStatus.Active);
                    _oCore.Server.Newsgroups.Add(oExpired);
                    foreach (string strId in new[] { "<1.expired@example.org>", "<2.expired@example.org>" })
                        new NewsArticle(_oCore.Server, "From: ann@example.org\r\nSubject: Expired\r\nNewsgroups: " + oExpired.Name +
                            "\r\nMessage-ID: " + strId + "\r\n\r\nText\r\n").Save(ConnectionData.CreateInternalConnection());
                    // GROUP makes article 1 current; deleting it leaves LAST with nothing before
                    // it, and NEXT must still reach 2.
                    Assert.StartsWith("211 2 1 2 ", Send("GROUP " + oExpired.Name));
                    CoreService.Current.Storage.Load("<1.expired@example.org>").Delete();
                    Assert.StartsWith("422 ", Send("LAST"));
                    Assert.StartsWith("223 2 ", Send("NEXT"));
                    Assert.StartsWith("205 ", Send("QUIT"));
                }
            }
            finally
            {
                // The module is stopped even when an assertion fails.
                oModule.ServerStopped(_oCore.Server);
            }

            // The article numbers must stay the same after the restart: GROUP again reports 2
            // articles, numbered 1 to 2.
            CoreService.Shutdown();
            restart();

            iPort = Loopback.FreePort();
            oModule = StartNewsreader(iPort);
            try
            {
                using (Connect(iPort))
                {
                    Assert.StartsWith("211 2 1 2 " + GROUP, Send("GROUP " + GROUP));
                    Assert.StartsWith("224 ", Send("XOVER 1-2"));
                    List<string> oOverview = Block();
                    Assert.Equal(2, oOverview.Count);
                    Assert.StartsWith("2\tRe: Hello\t", oOverview[1]);
                    Assert.StartsWith("220 1 " + FIRST, Send("ARTICLE 1"));
                    List<string> oArticle = Block();
                    Assert.Equal("Body of Hello", oArticle[oArticle.Count - 1]);
                    Assert.Matches("^220 [0-9]+ " + REPLY, Send("ARTICLE " + REPLY));
                    Assert.Contains("References: " + FIRST, Block());

                    // "Delete and move messages": the articles are listed in the group they moved to.
                    Newsgroup oTarget = CoreService.Current.NewsgroupCache.Add(GROUP + ".moved", "Moved", GroupStatus.Active);
                    _oCore.Server.Newsgroups.Add(oTarget);
                    new NewsArticle(_oCore.Server, "From: ann@example.org\r\nSubject: Already there\r\nNewsgroups: " + oTarget.Name +
                        "\r\nMessage-ID: <3.session@example.org>\r\n\r\nText\r\n").Save(ConnectionData.CreateInternalConnection());
                    ManualResetEvent oMoved = new ManualResetEvent(false);
                    // The move runs in the background; a progress value of int.MaxValue marks the
                    // end, and the wait gives up after 30 seconds.
                    CoreService.Current.NewsgroupCache.DeleteWithMove(CoreService.Current.NewsgroupCache[GROUP], oTarget, delegate(int progress, Exception e) { if (progress == int.MaxValue) oMoved.Set(); });
                    Assert.True(oMoved.WaitOne(30000));
                    Assert.StartsWith("211 ", Send("LISTGROUP " + oTarget.Name));
                    // One article was already in the target and two were moved in, for three in
                    // all.
                    Assert.Equal(3, Block().Count);
                    Assert.StartsWith("224 ", Send("XOVER 1-"));
                    // Numbered in the order shown: "Already there" first, then "Re: Hello", then
                    // "Hello".
                    Assert.Equal(new[] { "Already there", "Re: Hello", "Hello" }, Block().Select(l => l.Split('\t')[1]));
                    Assert.StartsWith("205 ", Send("QUIT"));
                }
            }
            finally
            {
                oModule.ServerStopped(_oCore.Server);
            }

            // After another restart the moved count must remain 3, and the source group must be
            // gone from the cache.
            CoreService.Shutdown();
            restart();
            Assert.Equal(3, CoreService.Current.NewsgroupCache[GROUP + ".moved"].ArticleCount);
            Assert.Null(CoreService.Current.NewsgroupCache[GROUP]);
        }
    }
}
