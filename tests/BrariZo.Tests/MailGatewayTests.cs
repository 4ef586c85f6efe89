/*
 * Tests the mail gateway module against the core and peers on loopback. WithList adds the feed's
 * newsgroup to the test server, an SMTP endpoint when a port is given, and the feed itself, then
 * joins the shared module, runs the test and, in finally, leaves and removes the feed and all
 * endpoints, so the shared settings are restored. Mail builds a minimal message; Sink starts an
 * SmtpServer and points the common SMTP settings at it, so outgoing mail is captured as text; Post
 * runs a newsreader POST through the core. Tests wait with NewsFeedTests.WaitFor for work done on
 * other threads, then assert after the cleanup has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.MailGateway;
using LANNEVEL.BrariZo.Web;
using LANNEVEL.Common.Net;
using LANNEVEL.Common.SmtpServer;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// Mailing lists of the test server on the core and its TradIndex storage, with peers on
    /// 127.0.0.1: the module's own SMTP listener, a scripted POP3 server, and 020's SmtpServer as
    /// the mail sink. One module serves every test, as in the running program, where the first
    /// module's item factory records the articles that its After hook mails on.
    /// </summary>
    [Collection("Core")]
    public class MailGatewayTests
    {
        // The gateway registers its newsgroup item factory for its first instance only, so every
        // test that joins one uses this one.
        internal static readonly MailGatewayModule _oModule = new MailGatewayModule();
        private readonly CoreFixture _oCore;
        /// <summary>
        /// The module's settings for the fixture's server. Every test changes this same object,
        /// which is why WithList undoes its additions.
        /// </summary>
        private readonly MailGatewaySettings.ServerSetting _oSetting;

        public MailGatewayTests(CoreFixture core)
        {
            _oCore = core;
            _oSetting = (MailGatewaySettings.ServerSetting)_oModule.Settings[_oCore.Server];
        }

        /// <summary>
        /// Runs a test with one list of the test server in the settings and the module joined to
        /// the core; the list is taken out again afterwards.
        /// </summary>
        private void WithList(MailFeed feed, int smtpPort, Action test)
        {
            // The group is created in the cache and attached to the server before the module
            // joins.
            _oCore.Server.Newsgroups.Add(CoreService.Current.NewsgroupCache.Add(feed.Newsgroup, "Mail test", GroupStatus.Active));
            // A port of 0 means the test needs no inbound SMTP listener, so no endpoint is added.
            if (smtpPort != 0)
            {
                _oSetting.EndPoints.Add("127.0.0.1", smtpPort, false);
            }
            _oSetting.Feeds.Add(feed);
            NewsFeedTests.Join(_oModule, _oCore.Server);
            try
            {
                test();
            }
            finally
            {
                // The module leaves before its feed is removed; Clear drops every endpoint, not
                // only the one added here.
                NewsFeedTests.Leave(_oModule, _oCore.Server);
                _oSetting.Feeds.Remove(feed);
                _oSetting.EndPoints.Clear();
            }
        }

        /// <summary>
        /// Creates the feed through the settings' own Feeds and fills in its name, group and
        /// receive address. SubscriptionRequired is turned off; the senders in these tests are
        /// never added as subscribers first.
        /// </summary>
        private MailFeed List(string name, string group, string address)
        {
            MailFeed oFeed = _oSetting.Feeds.CreateNew();
            oFeed.Name = name;
            oFeed.Newsgroup = group;
            oFeed.SmtpReceiveAddress = address;
            oFeed.SubscriptionRequired = false;
            return oFeed;
        }

        /// <summary>
        /// The body names the message ID, so each message is distinct; Date is taken from
        /// DateTimeTZ.Now.
        /// </summary>
        private static string Mail(string messageId, string subject)
        {
            return "From: Bob <bob@example.org>\r\nTo: list@example.org\r\nSubject: " + subject + "\r\nMessage-ID: " + messageId +
                "\r\nDate: " + DateTimeTZ.Now + "\r\n\r\nMail body of " + messageId + "\r\n";
        }

        [Fact]
        public void MailToTheListAddressBecomesAnArticleAndABounceUnsubscribes()
        {
            int iPort = Loopback.FreePort();
            MailFeed oFeed = List("list", "mail.list", "list@example.org");
            // The subject tag is removed from the article: "[list] Hello list" is stored as "Hello
            // list".
            oFeed.SubjectTag = "[list]";
            oFeed.PushFeed.Recipients.Add("gone@example.org");
            oFeed.PushFeed.Recipients.Add("gone+tag@example.org");
            WithList(oFeed, iPort, () =>
            {
                Smtp oClient = new Smtp("127.0.0.1", iPort, null, null);
                oClient.SendRaw("bob@example.org", "list@example.org", null, Mail("<1.list@example.org>", "[list] Hello list"));
                // A recipient that is not the list address is refused, and the client throws
                // SmtpException.
                Assert.Throws<System.Net.Mail.SmtpException>(() => oClient.SendRaw("bob@example.org", "other@example.org", null, Mail("<2.list@example.org>", "Hello")));

                oClient.SendRaw("mailer-daemon@example.org", "list+bounce=gone#example.org@example.org", null, Mail("<3.list@example.org>", "Undeliverable"));
                Assert.False(oFeed.PushFeed.Recipients.Contains("gone@example.org"));
                oClient.SendRaw("mailer-daemon@example.org", "list+bounce=gone+tag#example.org@example.org", null, Mail("<5.list@example.org>", "Undeliverable"));
                Assert.False(oFeed.PushFeed.Recipients.Contains("gone+tag@example.org"));

                // In one session the second message has only its own recipients: with its one
                // refused, DATA is out of sequence.
                using (TcpClient oRaw = new TcpClient("127.0.0.1", iPort))
                using (StreamReader oIn = new StreamReader(oRaw.GetStream()))
                using (StreamWriter oOut = new StreamWriter(oRaw.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    string strReply = oIn.ReadLine();
                    // Each reply is read right after its line, so after the loop strReply is the
                    // reply to the second DATA. The message followed by "." and the CRLF that
                    // WriteLine adds ends the first DATA.
                    foreach (string strLine in new[] { "HELO test", "MAIL FROM:<bob@example.org>", "RCPT TO:<list@example.org>", "DATA",
                        Mail("<4.list@example.org>", "Again") + ".", "MAIL FROM:<bob@example.org>", "RCPT TO:<other@example.org>", "DATA" })
                    {
                        oOut.WriteLine(strLine);
                        strReply = oIn.ReadLine();
                    }
                    Assert.StartsWith("503", strReply);
                }
            });

            // Checked after WithList returns: message 1 is stored in mail.list without its tag,
            // while bounce message 3 is not stored as an article.
            NewsArticle oArticle = CoreService.Current.Storage.Load("<1.list@example.org>");
            Assert.Equal("mail.list", oArticle.Newsgroups);
            Assert.Equal("Hello list", oArticle.Subject);
            Assert.Null(CoreService.Current.Storage.Load("<3.list@example.org>"));
        }

        [Fact]
        public void APop3MessageBecomesAnArticleAndIsDeleted()
        {
            // No receive address: this feed only pulls mail from the POP3 peer.
            MailFeed oFeed = List("pop3", "mail.pop3", null);
            using (Pop3Peer oPeer = new Pop3Peer(Mail("<1.pop3@example.org>", "By POP3")))
            {
                oFeed.PullFeed.Server = "127.0.0.1";
                oFeed.PullFeed.Port = oPeer.Port;
                oFeed.PullFeed.Username = "user";
                oFeed.PullFeed.Password = "secret";
                // An interval of 0 makes the one pull come at once.
                oFeed.PullFeed.Interval = 0;
                // The wait ends once the peer has received DELE, after the message has been
                // retrieved.
                WithList(oFeed, 0, () => NewsFeedTests.WaitFor(() => oPeer.Deleted));
                Assert.True(oPeer.Deleted);
                // The first two recorded logon lines must be USER and then PASS with the
                // configured credentials.
                Assert.Equal(new[] { "USER user", "PASS secret" }, oPeer.Logon.GetRange(0, 2));
            }
            Assert.Equal("By POP3", CoreService.Current.Storage.Load("<1.pop3@example.org>").Subject);
        }

        /// <summary>
        /// 020's SmtpServer on 127.0.0.1 as the relay that the core's SMTP settings name.
        /// </summary>
        private static SmtpServer Sink(List<string> received)
        {
            // The received list collects the mail that reaches the sink; the assertions read each
            // entry as the envelope sender, " -> ", the recipient and a newline, followed by the
            // message.
            int iSink = Loopback.FreePort();
            SmtpServer oSink = CommonNetTests.StartSmtpServer(iSink, received);
            CommonSettings.Current.SMTPServer = "127.0.0.1";
            CommonSettings.Current.SMTPPort = iSink;
            return oSink;
        }

        /// <summary>
        /// A newsreader's POST on the test server, which the core runs through the modules.
        /// </summary>
        private void Post(string messageId, string group)
        {
            // A connection from loopback to the test server, so the POST is handled as a
            // newsreader's on that server.
            ConnectionData oConnection = new ConnectionData(IPAddress.Loopback, IPAddress.Loopback, _oCore.Server);
            CoreService.Current.ConnectUser(oConnection);
            oConnection.CurrentCommand = new CommandData("POST");
            oConnection.CurrentCommand.PostedArticle = new NewsArticle(oConnection.VirtualServer, NewsFeedTests.Article(messageId, group, ""));
            CoreService.Current.ProcessCommand(oConnection);
            Assert.Equal(ResponseCode.ArticlePosted, oConnection.CurrentResponse.ResponseCode);
            CoreService.Current.DisconnectUser(oConnection);
        }

        [Fact]
        public void ANewArticleIsMailedToASubscriberWithItsBounceAddress()
        {
            List<string> oReceived = new List<string>();
            SmtpServer oSink = Sink(oReceived);
            MailFeed oFeed = List("push", "mail.push", "push@example.org");
            // As a mailing list, the mailed copy gains the List-Post and Reply-To headers checked
            // below.
            oFeed.IsMailingList = true;
            oFeed.PushFeed.Recipients.Add("sub@example.org");
            try
            {
                WithList(oFeed, 0, () =>
                {
                    Post("<1.mailing@example.org>", "mail.push");
                    NewsFeedTests.WaitFor(() => oReceived.Count > 0);
                });
            }
            finally
            {
                oSink.Stop();
            }

            Assert.Single(oReceived);
            Assert.StartsWith("push+bounce=sub#example.org@example.org -> sub@example.org\n", oReceived[0]);
            Assert.Contains("Message-ID: <1.mailing@example.org>\r\n", oReceived[0]);
            Assert.Contains("List-Post: <mailto:push@example.org>\r\n", oReceived[0]);
            Assert.Contains("Reply-To: push@example.org\r\n", oReceived[0]);
        }

        [Fact]
        public void ADueDigestIsMailedToDigestSubscribers()
        {
            List<string> oReceived = new List<string>();
            SmtpServer oSink = Sink(oReceived);
            MailFeed oFeed = List("digest", "mail.digest", "digest@example.org");
            oFeed.PushFeed.DigestRecipients.Add("reader@example.org");
            // The digest already holds one earlier article, and LastDigestSent two days back makes
            // it due, so joining the module sends it without any post.
            oFeed.PushFeed.Digest = "Subject: Earlier post\r\n\r\nEarlier text";
            oFeed.PushFeed.LastDigestSent = DateTime.Now.AddDays(-2);
            try
            {
                WithList(oFeed, 0, () => NewsFeedTests.WaitFor(() => oReceived.Count > 0));
            }
            finally
            {
                oSink.Stop();
            }

            Assert.Single(oReceived);
            Assert.StartsWith("digest+bounce=reader#example.org@example.org -> reader@example.org\n", oReceived[0]);
            Assert.Contains("Subject: digest Digest vol 1\r\n", oReceived[0]);
            Assert.Contains("Content-Type: multipart/digest; boundary=\"boundary\"\r\n", oReceived[0]);
            Assert.Contains("Earlier text\r\n\r\n--boundary--", oReceived[0]);
            // After sending, the accumulated digest text is emptied; the subject shows this as
            // volume 1.
            Assert.Equal(string.Empty, oFeed.PushFeed.Digest);
        }

        [Fact]
        public void ASubscriptionIsConfirmedByReplyingWithItsToken()
        {
            List<string> oReceived = new List<string>();
            SmtpServer oSink = Sink(oReceived);
            int iPort = Loopback.FreePort();
            MailFeed oFeed = List("join", "mail.join", "join@example.org");
            // Subscription requests go to their own address, separate from the list address.
            oFeed.SubscribeAddress = "join-request@example.org";
            oFeed.BypassAccessControl = true;
            oFeed.WelcomeMessage = "Welcome aboard";
            try
            {
                WithList(oFeed, iPort, () =>
                {
                    Smtp oClient = new Smtp("127.0.0.1", iPort, null, null);
                    oClient.SendRaw("carol@example.org", "join-request@example.org", null, Mail("<1.join@example.org>", "subscribe"));
                    NewsFeedTests.WaitFor(() => oReceived.Count > 0);
                    // The token is the bracketed run of word characters after the confirmation
                    // subject; a reply must quote it.
                    string strToken = System.Text.RegularExpressions.Regex.Match(oReceived[0], @"Subject: Confirm join subscription (\[\w+\])").Groups[1].Value;
                    Assert.NotEmpty(strToken);
                    // The request alone does not subscribe; only the confirmation does.
                    Assert.False(oFeed.PushFeed.Recipients.Contains("carol@example.org"));

                    // A reply with the wrong token is refused at the SMTP level.
                    Assert.Throws<System.Net.Mail.SmtpException>(() => oClient.SendRaw("carol@example.org", "join-request@example.org", null, Mail("<2.join@example.org>", "Re: [WRONG]")));
                    oClient.SendRaw("carol@example.org", "join-request@example.org", null, Mail("<3.join@example.org>", "Re: Confirm join subscription " + strToken));
                });
            }
            finally
            {
                oSink.Stop();
            }

            Assert.True(oFeed.PushFeed.Recipients.Contains("carol@example.org"));
            Assert.Equal(2, oReceived.Count);
            // The second mail is the welcome, sent with the bounce address of the new subscriber
            // as its envelope sender.
            Assert.StartsWith("join-request+bounce=carol#example.org@example.org -> carol@example.org\n", oReceived[1]);
            Assert.Contains("Subject: Welcome to join\r\n", oReceived[1]);
        }

        [Fact]
        public void AWatcherOfTheGroupIsMailedTheNewArticlesLink()
        {
            // The notification reads whether the Web module serves the server over SSL; Web access
            // is not Basic, so it is joined as AddModule would.
            WebModule oWeb = new WebModule();
            NewsFeedTests.Join(oWeb, _oCore.Server);
            List<string> oReceived = new List<string>();
            SmtpServer oSink = Sink(oReceived);
            Notification oNotification = _oSetting.Notifications.CreateNew();
            oNotification.Email = "watcher@example.org";
            oNotification.Newsgroup = "mail.notify";
            oNotification.Enabled = true;
            _oSetting.Notifications.Add(oNotification);
            // The host used in the links of the notification mail, as the URLs checked below show.
            _oSetting.NotifyConfirmHost = "news.example.org";
            try
            {
                WithList(List("notify", "mail.notify", null), 0, () =>
                {
                    Post("<1.notify@example.org>", "mail.notify");
                    NewsFeedTests.WaitFor(() => oReceived.Count > 0);
                });
            }
            finally
            {
                // The notification and the Web module are taken out again, since the settings and
                // core are shared.
                _oSetting.Notifications.Remove(oNotification);
                oSink.Stop();
                NewsFeedTests.Leave(oWeb, _oCore.Server);
            }

            Assert.Single(oReceived);
            Assert.Contains(" -> watcher@example.org\n", oReceived[0]);
            Assert.Contains("Subject: New article in mail.notify newsgroup\r\n", oReceived[0]);
            Assert.Contains("http://news.example.org/mail.notify/1/Feed-test.html\r\n", oReceived[0]);
            // The delete link carries the notification's own ID.
            Assert.Contains("http://news.example.org/Alerts/Delete.aspx?id=" + oNotification.ID, oReceived[0]);
        }
    }

    /// <summary>
    /// A scripted POP3 server on 127.0.0.1 holding one message until it is deleted; it serves one
    /// session at a time, keeps the USER and PASS lines and ends the session at a command that does
    /// not end in CRLF.
    /// </summary>
    internal class Pop3Peer : IDisposable
    {
        private TcpListener _oListener;
        private string _strMessage;

        /// <summary>
        /// Chosen by the OS from the listener bound to port 0.
        /// </summary>
        public int Port { get; private set; }
        public bool Deleted { get; private set; }
        public List<string> Logon = new List<string>();

        public Pop3Peer(string message)
        {
            _strMessage = message;
            _oListener = new TcpListener(IPAddress.Loopback, 0);
            _oListener.Start();
            Port = ((IPEndPoint)_oListener.LocalEndpoint).Port;
            // A background thread, so it does not keep the process alive when the tests end.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Accepts one client at a time and answers its commands until ReadLine returns null or an
        /// unknown command arrives, then closes it and accepts the next. Dispose stops the
        /// listener, which makes the blocked accept throw SocketException and ends the thread.
        /// </summary>
        private void Serve()
        {
            try
            {
                while (true)
                {
                    TcpClient oClient = _oListener.AcceptTcpClient();
                    StreamWriter oWriter = new StreamWriter(oClient.GetStream(), new UTF8Encoding(false));
                    oWriter.NewLine = "\r\n";
                    oWriter.AutoFlush = true;
                    oWriter.WriteLine("+OK ready");
                    string strLine;
                    while ((strLine = ReadLine(oClient.GetStream())) != null)
                    {
                        // The command is the first space-separated word; the rest of the line is
                        // ignored except in the logon lines.
                        string strCommand = strLine.Split(' ')[0];
                        if (strCommand == "USER" || strCommand == "PASS")
                        {
                            Logon.Add(strLine);
                            oWriter.WriteLine("+OK");
                        }
                        else if (strCommand == "LIST")
                        {
                            // The size reported is the length of the message string; once the
                            // message is deleted, LIST reports none.
                            oWriter.WriteLine(Deleted ? "+OK 0 messages\r\n." : "+OK 1 message\r\n1 " + _strMessage.Length + "\r\n.");
                        }
                        else if (strCommand == "RETR")
                        {
                            // The message already ends with CRLF, so ".\r\n" closes the multi-line
                            // answer.
                            oWriter.Write("+OK message follows\r\n" + _strMessage + ".\r\n");
                        }
                        else if (strCommand == "DELE")
                        {
                            Deleted = true;
                            oWriter.WriteLine("+OK deleted");
                        }
                        else
                        {
                            // Any other command, such as QUIT, gets a final reply and ends the
                            // session.
                            oWriter.WriteLine("+OK bye");
                            break;
                        }
                    }
                    oClient.Close();
                }
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>The next command, or null at the end of the session or at a line without CRLF.</summary>
        private static string ReadLine(Stream stream)
        {
            StringBuilder oLine = new StringBuilder();
            int iByte;
            // Reads byte by byte up to '\n', taking each byte as one character.
            while ((iByte = stream.ReadByte()) >= 0 && iByte != '\n')
            {
                oLine.Append((char)iByte);
            }
            // Returns null if the stream ended first, the line is empty, or it does not end in
            // '\r'; otherwise the '\r' is stripped. For example, "USER user\r\n" gives "USER
            // user", but "LIST\n" gives null and ends the session.
            return iByte < 0 || oLine.Length == 0 || oLine[oLine.Length - 1] != '\r' ? null : oLine.ToString(0, oLine.Length - 1);
        }

        public void Dispose()
        {
            _oListener.Stop();
        }
    }
}
