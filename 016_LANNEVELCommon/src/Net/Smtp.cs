/*
 * Sends one message per call over a new TCP connection, in a fixed dialogue: greeting, HELO (or
 * EHLO with AUTH LOGIN), MAIL FROM, one RCPT TO per recipient, DATA, the message bytes, the
 * closing dot, then QUIT. Send builds a MIME text message from a System.Web.Mail.MailMessage and
 * hands it to SendRaw. Each command goes through Command, which writes a line and lets Expect
 * check the reply code. Any unexpected reply ends the send with an SmtpException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using LANNEVEL.Common.IO;

namespace LANNEVEL.Common.Net
{
    /// <summary>
    /// Sends mail to an SMTP server, logging on with AUTH LOGIN when a user name is given.
    /// </summary>
    public class Smtp
    {
        private string _strServer;
        private int _iPort;
        private string _strUsername;
        private string _strPassword;
        /// <summary>
        /// Defaults to true, so SendRaw dot-stuffs the message unless a caller turns it off.
        /// </summary>
        private bool _bEscapeData = true;

        public Smtp(string server, int port, string username, string password)
        {
            _strServer = server;
            _iPort = port;
            _strUsername = username;
            _strPassword = password;
        }

        /// <summary>
        /// Whether lines of the message that start with a dot get a second dot before sending.
        /// Turn it off for data that is escaped already.
        /// </summary>
        public bool EscapeData
        {
            get { return _bEscapeData; }
            set { _bEscapeData = value; }
        }

        /// <summary>
        /// Sends a message whose headers and body are written already.
        /// </summary>
        public void SendRaw(string from, string to, string[] cc, string message)
        {
            // The text is sent as UTF-8 bytes.
            SendRaw(from, to, cc, System.Text.Encoding.UTF8.GetBytes(message));
        }

        public void SendRaw(string from, string to, string[] cc, byte[] message)
        {
            using (TcpClient oClient = new TcpClient())
            {
                // Both timeouts are 60 seconds, so a server that stops answering makes a read or
                // write fail instead of hanging.
                oClient.ReceiveTimeout = oClient.SendTimeout = 60000;
                oClient.Connect(_strServer, _iPort);
                NetworkStream oStream = oClient.GetStream();
                BinaryLineReader oReader = new BinaryLineReader(oStream);

                Expect(oReader, 220);
                // Without a user name, plain HELO is used and no login is tried. With one, EHLO is
                // sent, then the base64 user name and password as AUTH LOGIN prompts for them; the
                // replies must be 334, 334, then 235.
                if (String.IsNullOrEmpty(_strUsername))
                {
                    Command(oStream, oReader, "HELO " + Dns.GetHostName(), 250);
                }
                else
                {
                    Command(oStream, oReader, "EHLO " + Dns.GetHostName(), 250);
                    Command(oStream, oReader, "AUTH LOGIN", 334);
                    Command(oStream, oReader, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_strUsername)), 334);
                    Command(oStream, oReader, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_strPassword ?? "")), 235);
                }
                Command(oStream, oReader, "MAIL FROM:<" + Address(from) + ">", 250);
                Command(oStream, oReader, "RCPT TO:<" + Address(to) + ">", 250);
                // Each copy recipient gets its own RCPT TO, and each must be accepted with 250.
                if (cc != null)
                {
                    foreach (string strCc in cc)
                    {
                        Command(oStream, oReader, "RCPT TO:<" + Address(strCc) + ">", 250);
                    }
                }
                Command(oStream, oReader, "DATA", 354);

                byte[] aData = EscapeData ? Escape(message) : message;
                oStream.Write(aData, 0, aData.Length);
                // The end-of-data dot must stand on its own line. A CRLF is added before it only
                // when the message does not already end with one, so "Hi" is sent as
                // "Hi\r\n.\r\n", not as "Hi.".
                bool bEndsWithLine = aData.Length >= 2 && aData[aData.Length - 2] == 13 && aData[aData.Length - 1] == 10;
                Command(oStream, oReader, (bEndsWithLine ? "" : "\r\n") + ".", 250);
                byte[] aQuit = System.Text.Encoding.ASCII.GetBytes("QUIT\r\n");
                oStream.Write(aQuit, 0, aQuit.Length);
                // The reply to QUIT is read but its code is not checked.
                oReader.ReadStringLine();
            }
        }

        /// <summary>
        /// Sends a message built from a MailMessage to its To, Cc and Bcc recipients, with
        /// <paramref name="from"/> as the envelope sender.
        /// </summary>
        public void Send(System.Web.Mail.MailMessage message, string from)
        {
            List<string> oRecipients = new List<string>();
            // Bcc addresses become envelope recipients but never appear in a header, which keeps
            // them hidden from the other recipients.
            foreach (string strList in new string[] { message.To, message.Cc, message.Bcc })
            {
                if (strList != null)
                {
                    foreach (string strRecipient in strList.Split(';'))
                    {
                        if (strRecipient.Trim().Length > 0)
                        {
                            // Stored untrimmed; Address trims later or takes the part inside the
                            // angle brackets.
                            oRecipients.Add(strRecipient);
                        }
                    }
                }
            }

            System.Text.Encoding oEncoding = message.BodyEncoding ?? System.Text.Encoding.UTF8;
            string strBody = message.Body ?? "";
            // An ASCII body goes out as 7bit text. Any other body is encoded to bytes with
            // BodyEncoding and written as base64 with line breaks, and the charset header names
            // that same encoding.
            bool bAscii = IsAscii(strBody);
            string strText = "From: " + message.From + "\r\n"
                + "To: " + message.To + "\r\n"
                + (String.IsNullOrEmpty(message.Cc) ? "" : "Cc: " + message.Cc + "\r\n")
                + "Subject: " + (IsAscii(message.Subject ?? "") ? message.Subject : "=?utf-8?B?" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(message.Subject)) + "?=") + "\r\n"
                + "Date: " + DateTimeTZ.Now + "\r\n"
                + "MIME-Version: 1.0\r\n"
                + "Content-Type: " + (message.BodyFormat == System.Web.Mail.MailFormat.Html ? "text/html" : "text/plain") + "; charset=" + oEncoding.WebName + "\r\n"
                + "Content-Transfer-Encoding: " + (bAscii ? "7bit" : "base64") + "\r\n"
                + "\r\n"
                + (bAscii ? strBody : Convert.ToBase64String(oEncoding.GetBytes(strBody), Base64FormattingOptions.InsertLineBreaks)) + "\r\n";
            // The first recipient becomes the RCPT TO target and the rest go in the copy list.
            // With no recipients at all, oRecipients[0] throws ArgumentOutOfRangeException.
            SendRaw(from, oRecipients[0], oRecipients.GetRange(1, oRecipients.Count - 1).ToArray(), strText);
        }

        private static bool IsAscii(string text)
        {
            foreach (char c in text)
            {
                if (c > 127)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The address inside angle brackets, or the whole text when it has none.
        /// </summary>
        private static string Address(string address)
        {
            int iStart = address.LastIndexOf('<');
            int iEnd = address.LastIndexOf('>');
            return iStart >= 0 && iEnd > iStart ? address.Substring(iStart + 1, iEnd - iStart - 1) : address.Trim();
        }

        private static byte[] Escape(byte[] data)
        {
            // The extra 16 bytes are only a capacity hint for the added dots; the stream grows as
            // needed.
            MemoryStream oEscaped = new MemoryStream(data.Length + 16);
            for (int i = 0; i < data.Length; i++)
            {
                // Doubles a dot at the start of the data or after a line feed, so "a\r\n.b"
                // becomes "a\r\n..b". This keeps the server from reading a line that starts with a
                // dot as the end of the data.
                if (data[i] == '.' && (i == 0 || data[i - 1] == 10))
                {
                    oEscaped.WriteByte((byte)'.');
                }
                oEscaped.WriteByte(data[i]);
            }
            return oEscaped.ToArray();
        }

        private static void Command(NetworkStream stream, BinaryLineReader reader, string command, int expected)
        {
            byte[] aCommand = System.Text.Encoding.UTF8.GetBytes(command + "\r\n");
            stream.Write(aCommand, 0, aCommand.Length);
            Expect(reader, expected);
        }

        /// <summary>
        /// Reads a reply, all its lines, and throws unless its code is the one expected.
        /// </summary>
        private static void Expect(BinaryLineReader reader, int expected)
        {
            string strLine;
            do
            {
                // A multiline reply marks each line but the last with '-' after the code, as in
                // "250-SIZE". The loop reads on to the final line, and only that line's code is
                // checked.
                strLine = reader.ReadStringLine();
                if (strLine == null)
                {
                    throw new SmtpException("The SMTP server closed the connection");
                }
            }
            while (strLine.Length > 3 && strLine[3] == '-');

            // Only the start of the line is compared, so an expected 250 matches "250 OK".
            if (!strLine.StartsWith(expected.ToString()))
            {
                throw new SmtpException(strLine);
            }
        }
    }
}
