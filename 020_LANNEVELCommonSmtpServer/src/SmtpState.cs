/*
 * Tracks the SMTP dialogue of one connection: the server creates one SmtpState per connection,
 * passes each received line or message block to AcceptCommand and writes back the reply text it
 * returns. The server then reads NextCommandTerminator to choose how the next read ends, and
 * disconnects once the state is Closed. Commands must come in order: HELO, then MAIL FROM, then
 * one or more RCPT TO, then DATA and the message body. QUIT, RSET and NOOP are checked before that
 * order applies. The server's CheckSender, CheckRecipient and SendMail delegates decide whether a
 * sender, a recipient or a message is accepted.
 */
using System;
using System.Text;
using System.Globalization;

namespace LANNEVEL.Common.SmtpServer
{
    /// <summary>
    /// Determines the acceptable states of the SMTP connection.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Initial connection state.
        /// </summary>
        Open,

        /// <summary>
        /// Connection state after "HELO" or "RSET" has been received.
        /// </summary>
        /// <seealso cref="F:LANNEVEL.Common.SmtpServer.State.Open"/>
        Hello,

        /// <summary>
        /// Connection state after "MAIL FROM: ..." has been received.
        /// </summary>
        MailFrom,
        /// <summary>
        /// Connection state after "DATA" has been received.
        /// </summary>
        Data,

        /// <summary>
        /// Connection state after "QUIT" has been received.
        /// </summary>
        Closed
    }

    /// <summary>
    /// Represents the <see cref="T:LANNEVEL.Common.SmtpServer.State"/> of an SMTP connection.
    /// </summary>
    public class SmtpState
    {
        /// <summary>
        /// Reply texts carrying SMTP status codes; the server appends CRLF before writing them.
        /// </summary>
        private const string COMMAND_OK = "250 Requested mail action okay, completed";
        private const string SEND_DATA = "354 Start mail input; end with <CRLF>.<CRLF>";
        private const string BAD_COMMAND_SEQUENCE = "503 Bad sequence of commands";
        private const string MESSAGE_REJECTED = "501 Rejected";

        /// <summary>
        /// Supplies the domain for the HELO reply and the three handler delegates.
        /// </summary>
        private SmtpServer _oServer;
        private State _eState;
        /// <summary>
        /// Set only when CheckSender accepts an address; cleared by RSET and after every message
        /// block.
        /// </summary>
        private string _strFrom;
        /// <summary>
        /// Null until the first recipient is accepted; grows by one per accepted RCPT TO.
        /// </summary>
        private string[] _strTo;

        /// <summary>
        /// Initialises a new instance of the <see cref="T:LANNEVEL.Common.SmtpServer.SmtpState"/> class, bound to a server.
        /// </summary>
        /// <param name="server">The server to which this SMTP connection is bound.</param>
        public SmtpState(SmtpServer server)
        {
            _oServer = server;
            _eState = State.Open;
        }

        /// <summary>
        /// Gets the current state of the SMTP connection.
        /// </summary>
        public State CurrentState
        {
            get
            {
                return _eState;
            }
        }

        /// <summary>
        /// Gets the email address of the sender of the current message, if any.
        /// </summary>
        public string From
        {
            get
            {
                return _strFrom;
            }
        }

        /// <summary>
        /// Gets the email address(es) of the recipient(s) of the current message, if any.
        /// </summary>
        public string[] To
        {
            get
            {
                return _strTo;
            }
        }

        /// <summary>
        /// Decodes the bytes as UTF-8, strips the terminator, handles the commands allowed in any
        /// state, then hands the text to the handler for the current state.
        /// </summary>
        internal string AcceptCommand(byte[] command)
        {
            string strCommand = System.Text.Encoding.UTF8.GetString(command);
            // Uses the terminator of the state that was current when this read was scheduled, so
            // it must run before any state change. For example, in Data the 7 characters
            // "Hi\r\n.\r\n" lose 5 and become "Hi".
            strCommand = strCommand.Substring(0, strCommand.Length - NextCommandTerminator.Length);
            string strCommandCompare = strCommand.ToUpper(CultureInfo.InvariantCulture);
            if (!IsKnownCommand(strCommandCompare))
            {
                return "500 Syntax error, command not recognized";
            }
            // These are exact matches after uppercasing: "QUITX" passes IsKnownCommand but does
            // not match here, so it falls through to the state handler.
            if (strCommandCompare == "QUIT")
            {
                this._eState = State.Closed;
                return COMMAND_OK;
            }
            if (strCommandCompare == "RSET")
            {
                this._strFrom = null;
                this._strTo = null;
                this._eState = State.Hello;
                return COMMAND_OK;
            }
            if (strCommandCompare == "NOOP")
            {
                return COMMAND_OK;
            }
            switch (CurrentState)
            {
                case State.Open:
                    return AcceptOpenCommand(strCommand);
                case State.Hello:
                    return AcceptHelloCommand(strCommand);
                case State.MailFrom:
                    return AcceptMailFromCommand(strCommand);
                case State.Data:
                    // Passes the raw bytes, not the stripped string.
                    return AcceptDataCommand(command);
            }
            // Closed has no case, so a command arriving after QUIT gets null.
            return null;
        }

        /// <summary>
        /// In Data the terminator is CRLF.CRLF, so the whole message body arrives as a single
        /// block.
        /// </summary>
        internal string NextCommandTerminator
        {
            get
            {
                if (CurrentState == State.Data)
                {
                    return "\r\n.\r\n";
                }
                return "\r\n";
            }
        }

        private bool IsKnownCommand(string command)
        {
            // Message content is free text, so every block is accepted in Data.
            if (CurrentState == State.Data)
            {
                return true;
            }
            // Prefixes are matched on uppercased text; HELO needs a trailing space, so a bare
            // "HELO" gets a 500 reply.
            if (command.StartsWith("HELO "))
            {
                return true;
            }
            if (command.StartsWith("MAIL FROM:"))
            {
                return true;
            }
            if (command.StartsWith("RCPT TO:"))
            {
                return true;
            }
            if (command.StartsWith("DATA"))
            {
                return true;
            }
            if (command.StartsWith("QUIT"))
            {
                return true;
            }
            if (command.StartsWith("RSET"))
            {
                return true;
            }
            if (command.StartsWith("NOOP"))
            {
                return true;
            }
            return false;
        }

        private string AcceptOpenCommand(string command)
        {
            if (command.ToUpper(CultureInfo.InvariantCulture).StartsWith("HELO "))
            {
                _eState = State.Hello;
                // Replies with the host name read when the server was constructed.
                return "250 " + _oServer.Domain;
            }
            return BAD_COMMAND_SEQUENCE;
        }

        private string AcceptHelloCommand(string command)
        {

            if (command.ToUpper(CultureInfo.InvariantCulture).StartsWith("MAIL FROM:"))
            {
                // 10 is the length of "MAIL FROM:"; everything after it goes to DecodeAddress.
                string from = command.Substring(10);
                string displayName, email;
                LANNEVEL.Common.MIME.Message.DecodeAddress(from, out displayName, out email);
                try
                {
                    // Any exception from the handler, including the NullReferenceException thrown
                    // when no handler is set, becomes a 501 reply with its message, and the state
                    // is left unchanged.
                    if (_oServer.CheckSender(this, email))
                    {
                        _strFrom = email;
                        _eState = State.MailFrom;
                        return COMMAND_OK;
                    }
                    else
                    {
                        return MESSAGE_REJECTED;
                    }
                }
                catch (Exception ex)
                {
                    return "501 " + ex.Message;
                }
            }
            else
            {
                return BAD_COMMAND_SEQUENCE;
            }
        }

        private string AcceptMailFromCommand(string command)
        {
            // The state stays MailFrom after each recipient, so several RCPT TO lines can follow.
            if (command.ToUpper(CultureInfo.InvariantCulture).StartsWith("RCPT TO:"))
            {
                // 8 is the length of "RCPT TO:".
                string to = command.Substring(8);
                string displayName, email;
                LANNEVEL.Common.MIME.Message.DecodeAddress(to, out displayName, out email);
                try
                {
                    if (_oServer.CheckRecipient(this, email))
                    {
                        if (_strTo == null)
                        {
                            _strTo = new string[] { email };
                        }
                        else
                        {
                            // Grows the array by one; with two recipients already accepted, the
                            // new array has length 3 and the new address goes at index 2.
                            string[] strNew = new string[_strTo.Length + 1];
                            Array.Copy(_strTo, 0, strNew, 0, _strTo.Length);
                            strNew[_strTo.Length] = email;
                            _strTo = strNew;
                        }
                        return COMMAND_OK;
                    }
                    else
                    {
                        return MESSAGE_REJECTED;
                    }
                }
                catch (Exception ex)
                {
                    return "501 " + ex.Message;
                }
            }
            else if (command.ToUpper(CultureInfo.InvariantCulture) == "DATA")
            {
                // DATA needs at least one accepted recipient; otherwise the reply is 503 and the
                // state stays MailFrom.
                if (!(this._strTo != null && this._strTo.Length != 0))
                {
                    return BAD_COMMAND_SEQUENCE;
                }
                _eState = State.Data;
                return SEND_DATA;
            }
            else
            {
                return BAD_COMMAND_SEQUENCE;
            }
        }

        /// <summary>
        /// Every outcome returns the connection to Hello, so the next message needs a new MAIL
        /// FROM.
        /// </summary>
        private string AcceptDataCommand(byte[] command)
        {
            try
            {
                // The handler receives the bytes as read, still ending with the CRLF.CRLF
                // terminator.
                if (_oServer.SendMail(this, command))
                {
                    _eState = State.Hello;
                    return COMMAND_OK;
                }
                else
                {
                    _eState = State.Hello;
                    return MESSAGE_REJECTED;
                }
            }
            catch (Exception ex)
            {
                _eState = State.Hello;
                return "501 " + ex.Message;
            }
            finally
            {
                // Runs after the reply has been chosen, so the handler can still read From and To
                // through this state during the call.
                _strFrom = null;
                _strTo = null;
            }
        }
    }
}
