/*
 * Tests helpers from the shared library: RFC 822 and Usenet dates with their zones, a loopback
 * SMTP round trip, the scheduler, a one-shot event, file-name cleaning, MD5 hex output, PGP
 * verification of a clear-signed text and joining WAV files. StartSmtpServer starts an in-process
 * SMTP server that appends each delivered mail to a list. Gpg runs the gpg tool in batch mode
 * against a temporary home directory, so the PGP test needs gpg and gpgconf on the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Threading;
using LANNEVEL.Common.Cryptography;
using LANNEVEL.Common.Globalization;
using LANNEVEL.Common.IO;
using LANNEVEL.Common.Media;
using LANNEVEL.Common.Net;
using LANNEVEL.Common.SmtpServer;
using LANNEVEL.Common.Threading;
using Xunit;

namespace BrariZo.Tests
{
    public class CommonNetTests
    {
        [Fact]
        public void DateTimeTZReadsAndWritesAnRfc822DateWithItsZone()
        {
            // The parenthesised zone name after the numeric offset is accepted but not kept.
            DateTimeTZ oDate = new DateTimeTZ("Sun, 13 Dec 2026 10:20:05 +0130 (XYZ)");

            Assert.Equal(new DateTime(2026, 12, 13, 10, 20, 5), oDate.DateTime);
            // The bias is in minutes east of UTC: +0130 gives 60 + 30 = 90.
            Assert.Equal(90, oDate.TimeZoneBias);
            // UTC is the local time minus the bias: 10:20:05 minus 90 minutes is 08:50:05.
            Assert.Equal(new DateTime(2026, 12, 13, 8, 50, 5), oDate.UtcDateTime);
            // When the date is written back, only the numeric offset is kept.
            Assert.Equal("Sun, 13 Dec 2026 10:20:05 +0130", oDate.ToString());
            // A bias of -480 minutes is written as -0800, that is 480 / 60 = 8 hours west.
            Assert.Equal("Sun, 13 Dec 2026 10:20:05 -0800", new DateTimeTZ(oDate.DateTime, -480).ToString());
        }

        [Fact]
        public void DateTimeTZReadsUsenetFormsAndRefusesOthersWithFormatException()
        {
            // The weekday-first Usenet form with a two-digit year and a zone name is read, and
            // EST's five hours are added: 03:04 becomes 08:04 UTC.
            Assert.Equal(new DateTime(1999, 1, 2, 8, 4, 0), new DateTimeTZ("Saturday, 02-Jan-99 03:04 EST").UtcDateTime);
            // The asctime form carries no zone, and its time is taken as UTC unchanged.
            Assert.Equal(new DateTime(2026, 12, 3, 10, 20, 5), new DateTimeTZ("Thu Dec  3 10:20:05 2026").UtcDateTime);
            // Each refused input raises FormatException: an unknown month name, a day past the
            // month's end, and a date with no time.
            Assert.Throws<FormatException>(() => new DateTimeTZ("13 Foo 2026 10:20:05 GMT"));
            Assert.Throws<FormatException>(() => new DateTimeTZ("31 Feb 2026 10:20:05 GMT"));
            Assert.Throws<FormatException>(() => new DateTimeTZ("13 Dec"));
        }

        [Fact]
        public void CurrentTimeInASystemTimeZoneCarriesItsOffset()
        {
            // Finds a system zone by its standard name.
            Win32TimeZone oKolkata = Array.Find(TimeZones.GetTimeZones(), zone => zone.StandardName == "Asia/Kolkata");

            DateTimeTZ oNow = DateTimeTZ.GetCurrentTime(oKolkata);

            // The zone's 5 hours 30 minutes give a bias of 330 minutes.
            Assert.Equal(330, oNow.TimeZoneBias);
            // The current time's UTC value must fall within one minute before the test's own
            // clock.
            Assert.InRange(DateTime.UtcNow - oNow.UtcDateTime, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            Assert.Equal(0, DateTimeTZ.GetCurrentTime(new UtcTimeZone()).TimeZoneBias);
        }

        internal static SmtpServer StartSmtpServer(int port, List<string> received)
        {
            SmtpServer oServer = new SmtpServer();
            LANNEVEL.Common.TcpServer.EndPoint oEndPoint = new LANNEVEL.Common.TcpServer.EndPoint();
            oEndPoint.IPAddress = "127.0.0.1";
            oEndPoint.Port = port;
            oServer.BindTo(oEndPoint);
            // Returning true accepts the sender without any check.
            oServer.CheckSender = delegate(SmtpState state, string data) { return true; };
            // A false result here refuses the recipient, which the second send in the SMTP test
            // relies on.
            oServer.CheckRecipient = delegate(SmtpState state, string data) { return !data.StartsWith("nobody"); };
            oServer.SendMail = delegate(SmtpState state, byte[] data)
            {
                // The recipients are joined with commas, and the raw data bytes are decoded as
                // UTF-8.
                received.Add(state.From + " -> " + String.Join(",", state.To) + "\n" + System.Text.Encoding.UTF8.GetString(data));
                return true;
            };
            oServer.Start();
            return oServer;
        }

        [Fact]
        public void SmtpDeliversToTheSmtpServerWhichHandsOverSenderRecipientsAndBody()
        {
            int iPort = Loopback.FreePort();
            List<string> oReceived = new List<string>();
            SmtpServer oServer = StartSmtpServer(iPort, oReceived);
            try
            {
                Smtp oClient = new Smtp("127.0.0.1", iPort, null, null);
                // A sender given with a display name reaches the server as its bare address, and
                // the CC recipient follows the To recipient.
                oClient.SendRaw("Sender <from@example.org>", "to@example.org", new string[] { "cc@example.org" }, "Subject: hi\r\n\r\nline\r\n.dot");
                // The only recipient is refused by CheckRecipient, so the client throws and
                // nothing is delivered.
                Assert.Throws<SmtpException>(() => oClient.SendRaw("from@example.org", "nobody@example.org", null, "Subject: no\r\n\r\nbody"));
            }
            finally
            {
                oServer.Stop();
            }

            // Exactly one mail arrives. Its data is as sent on the wire: the line starting with a
            // dot is dot-stuffed to "..dot", and the CRLF, dot, CRLF terminator is included.
            Assert.Equal(new string[] { "from@example.org -> to@example.org,cc@example.org\nSubject: hi\r\n\r\nline\r\n..dot\r\n.\r\n" }, oReceived.ToArray());
        }

        [Fact]
        public void SchedulerFiresAConstantPeriodScheduleUntilTheTaskUnregistersItself()
        {
            int iRuns = 0;
            // The variable is declared before the delegate so that the delegate can read the
            // handle RegisterTask returns.
            object oTask = null;
            ManualResetEvent oSecond = new ManualResetEvent(false);
            // The task runs every 100 ms and unregisters itself on its second run, then signals
            // the test.
            oTask = Scheduler.RegisterTask(delegate(object state)
            {
                if (Interlocked.Increment(ref iRuns) == 2)
                {
                    Scheduler.UnregisterTask(oTask);
                    oSecond.Set();
                }
            }, null, new ConstantPeriodSchedule(TimeSpan.FromMilliseconds(100), false));

            Assert.True(oSecond.WaitOne(5000));
            // After 400 ms, four more periods would have passed; the count staying at 2 shows the
            // task stopped firing.
            Thread.Sleep(400);
            Assert.Equal(2, iRuns);
        }

        [Fact]
        public void SingleUseEventReleasesEveryWaiterWithTheValue()
        {
            SingleUseEvent oEvent = new SingleUseEvent();
            object oSeen = null;
            // The waiter blocks in Wait until Set is called, then stores the value it was handed.
            Thread oWaiter = new Thread(delegate() { oSeen = oEvent.Wait(); });
            oWaiter.Start();
            // The pause gives the waiter time to block before the event is set.
            Thread.Sleep(100);
            Assert.False(oEvent.Complete);

            oEvent.Set("article");

            Assert.True(oWaiter.Join(5000));
            Assert.Equal("article", oSeen);
            // Once the event is set, a later Wait returns the same value without blocking.
            Assert.Equal("article", oEvent.Wait());
            Assert.True(oEvent.Complete);
        }

        [Fact]
        public void FileNameReplacesTheWindowsInvalidCharacters()
        {
            // Colon, backslash, slash and question mark are each replaced with the given
            // character; the dot before the extension stays.
            Assert.Equal("a_b_c_d_e.f", FileName.ReplaceInvalidChars("a:b\\c/d?e.f", '_'));
        }

        [Fact]
        public void MD5HexEncodedHashIsUpperCaseHex()
        {
            // The hex digits come back in upper case.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5.HexEncodedHash("abc", System.Text.Encoding.ASCII));
        }

        internal static void Gpg(string home, string arguments)
        {
            // Runs gpg unattended on the given home directory with an empty passphrase, and fails
            // the test if it has not exited within 30 seconds.
            using (System.Diagnostics.Process oGpg = System.Diagnostics.Process.Start("gpg", "--batch --homedir " + home + " --passphrase '' " + arguments))
            {
                Assert.True(oGpg.WaitForExit(30000));
            }
        }

        [Fact]
        public void PGPVerifiesAClearSignedTextAgainstAKeyRingFile()
        {
            // A fresh temporary home directory keeps the generated key out of any existing
            // keyring.
            string strHome = Path.Combine(Path.GetTempPath(), "gpgtest" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(strHome);
            try
            {
                File.WriteAllText(Path.Combine(strHome, "control.txt"), "newgroup example.test\r\n");
                // The steps must run in this order: make a signing key, clear-sign the control
                // text, then export the public keyring in armored form.
                Gpg(strHome, "--quick-gen-key \"Control <control@example.org>\" ed25519 sign never");
                Gpg(strHome, "--clearsign --output " + strHome + "/control.asc " + strHome + "/control.txt");
                Gpg(strHome, "--armor --output " + strHome + "/keyring.asc --export");
                // Stops the agent that gpg started for this home directory before the directory is
                // deleted.
                System.Diagnostics.Process.Start("gpgconf", "--homedir " + strHome + " --kill gpg-agent").WaitForExit(30000);
                string strSigned = File.ReadAllText(Path.Combine(strHome, "control.asc"));

                PGP oPGP = new PGP("");
                // The signed text verifies against the exported keyring.
                Assert.True(oPGP.VerifySignature(strSigned, Path.Combine(strHome, "keyring.asc")));
                // Changing a word inside the signed text makes verification fail.
                Assert.False(oPGP.VerifySignature(strSigned.Replace("example.test", "example.evil"), Path.Combine(strHome, "keyring.asc")));
            }
            finally
            {
                Directory.Delete(strHome, true);
            }
        }

        /// <summary>
        /// Builds an 8-bit mono PCM WAV file in memory with a 2-byte LIST chunk between the fmt and
        /// data chunks.
        /// </summary>
        private static byte[] Wave(params byte[] samples)
        {
            MemoryStream oStream = new MemoryStream();
            BinaryWriter oWriter = new BinaryWriter(oStream);
            oWriter.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size is 4 for "WAVE", 24 for the fmt chunk with its header, 10 for the LIST
            // chunk (8-byte header plus 2 bytes), and 8 for the data header, plus the sample
            // bytes.
            oWriter.Write(4 + 24 + 10 + 8 + samples.Length);
            oWriter.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
            oWriter.Write(16);
            // The fmt fields are: format 1 (PCM), 1 channel, 8000 samples per second, 8000 bytes
            // per second, block align 1 and 8 bits per sample.
            oWriter.Write((short)1); oWriter.Write((short)1); oWriter.Write(8000); oWriter.Write(8000); oWriter.Write((short)1); oWriter.Write((short)8);
            oWriter.Write(System.Text.Encoding.ASCII.GetBytes("LIST"));
            // The LIST chunk declares 1 byte of data, but 2 are written, because RIFF pads an
            // odd-sized chunk to an even length.
            oWriter.Write(1);
            oWriter.Write(new byte[2]);
            oWriter.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            oWriter.Write(samples.Length);
            oWriter.Write(samples);
            return oStream.ToArray();
        }

        [Fact]
        public void WaveFilesJoinTheirSamples()
        {
            // The + operator yields one wave holding the left file's samples followed by the
            // right's.
            WaveFile oJoined = new WaveFile(new MemoryStream(Wave(1, 2))) + new WaveFile(new MemoryStream(Wave(3)));
            MemoryStream oOut = new MemoryStream();
            oJoined.SaveToStream(oOut);

            byte[] aExpected = Wave(1, 2, 3);
            // The saved file keeps the format and the samples but not the LIST chunk; its sample
            // count is odd, so a pad byte follows.
            byte[] aOut = oOut.ToArray();
            // The RIFF size of the saved file is 4 + 24 + 8 + 3 + 1 = 40: "WAVE", the fmt chunk,
            // the data header, three samples and one pad byte.
            Assert.Equal(4 + 24 + 8 + 3 + 1, BitConverter.ToInt32(aOut, 4));
            // Bytes 12 to 35 hold the fmt chunk, which must match the source format exactly.
            Assert.Equal(new ArraySegment<byte>(aExpected, 12, 24), new ArraySegment<byte>(aOut, 12, 24));
            // From byte 40 come the data size 3 as a little-endian int, the samples 1, 2 and 3,
            // and the pad byte 0.
            Assert.Equal(new byte[] { 3, 0, 0, 0, 1, 2, 3, 0 }, new ArraySegment<byte>(aOut, 40, 8));
        }
    }
}
