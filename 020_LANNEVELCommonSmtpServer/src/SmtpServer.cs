using System;
using System.Text;
using System.Net;

namespace LANNEVEL.Common.SmtpServer
{
    /// <summary>
    /// Provides an SMTP server.
    /// </summary>
    public class SmtpServer
    {
        /// <summary>
        /// All connection handling goes through this TCP server, using the three callbacks wired up
        /// in the constructor.
        /// </summary>
        private LANNEVEL.Common.TcpServer.TcpServer _oServer;
        private string _strDomain;
        private string _strHello;

        private SmtpHandler _oCheckSender;
        private SmtpHandler _oCheckRecipient;
        private SmtpDataHandler _oSendMail;

        /// <summary>
        /// Initialises a new instance of the <see cref="T:LANNEVEL.Common.SmtpServer.SmtpServer"/> class.
        /// </summary>
        public SmtpServer()
        {
            _oServer = new LANNEVEL.Common.TcpServer.TcpServer();
            _strHello = "Ready";
            // The host name is the domain announced in the 220 greeting and in the reply to HELO.
            _strDomain = Dns.GetHostName();

            _oServer.NewConnection = new LANNEVEL.Common.TcpServer.NewConnection(NewConnection);
            _oServer.DataAvailable = new LANNEVEL.Common.TcpServer.DataAvailable(DataAvailable);
            _oServer.ConnectionClosed = new LANNEVEL.Common.TcpServer.ConnectionClosed(ConnectionClosed);

            // The TCP server applies these to each connection: one minute for reads and 30 seconds
            // for writes.
            _oServer.ReceiveTimeout = TimeSpan.FromMinutes(1);
            _oServer.SendTimeout = TimeSpan.FromSeconds(30);
        }

        /// <summary>
        /// Gets or sets the "hello" greeting to be sent after connection.
        /// </summary>
        public string Hello
        {
            get
            {
                return _strHello;
            }
            set
            {
                _strHello = value;
            }
        }

        internal string Domain
        {
            get
            {
                return _strDomain;
            }
        }

        /// <summary>
        /// Binds the server to an endpoint.
        /// </summary>
        /// <param name="endPoint">The endpoint to bind the server to.</param>
        public void BindTo(LANNEVEL.Common.TcpServer.EndPoint endPoint)
        {
            _oServer.BindTo(endPoint);
        }

        /// <summary>
        /// Starts the server.
        /// </summary>
        public void Start()
        {
            _oServer.Start();
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        public void Stop()
        {
            _oServer.Stop();
        }

        /// <summary>
        /// Determines which senders are accepted by the server.
        /// </summary>
        public SmtpHandler CheckSender
        {
            get
            {
                return _oCheckSender;
            }
            set
            {
                _oCheckSender = value;
            }
        }

        /// <summary>
        /// Determines which recipients are accepted by the server.
        /// </summary>
        public SmtpHandler CheckRecipient
        {
            get
            {
                return _oCheckRecipient;
            }
            set
            {
                _oCheckRecipient = value;
            }
        }

        /// <summary>
        /// Determines the behaviour of the server upon receiving data.
        /// </summary>
        public SmtpDataHandler SendMail
        {
            get
            {
                return _oSendMail;
            }
            set
            {
                _oSendMail = value;
            }
        }

        /// <summary>
        /// This nested enum hides the public State enum inside this class. That is why
        /// DataAvailable reaches the public one through global::.
        /// </summary>
        private enum State
        {
            Opening,
            Sending,
            Recipients,
            Data
        }

        /// <summary>
        /// Sends the greeting, e.g. "220 myhost Ready", and starts reading line by line. Each
        /// connection gets its own SmtpState. It travels in ReadData.State and is handed back on
        /// every DataAvailable call.
        /// </summary>
        private LANNEVEL.Common.TcpServer.ReadData NewConnection(LANNEVEL.Common.TcpServer.TcpConnection connection)
        {
            connection.Write(System.Text.Encoding.ASCII.GetBytes("220 " + _strDomain + " " + Hello + "\r\n"));
            LANNEVEL.Common.TcpServer.ReadData oReadData;
            oReadData.Type = LANNEVEL.Common.TcpServer.ReadType.Terminator;
            oReadData.Terminator = new byte[] { 13, 10 };
            oReadData.State = new SmtpState(this);
            oReadData.ByteCount = 0;
            return oReadData;
        }

        /// <summary>
        /// Handles one complete command line or message body. The reply is written before the read
        /// type is chosen, so a QUIT still gets its 250 before the disconnect.
        /// </summary>
        private LANNEVEL.Common.TcpServer.ReadData DataAvailable(LANNEVEL.Common.TcpServer.TcpConnection connection, byte[] data, object state)
        {
            SmtpState oState = (SmtpState)state;
            string strMessage = oState.AcceptCommand(data) + "\r\n";
            connection.Write(System.Text.Encoding.ASCII.GetBytes(strMessage));

            LANNEVEL.Common.TcpServer.ReadData oReadData;
            // Only QUIT sets Closed. The Disconnect read type then ends the connection.
            if (oState.CurrentState == global::LANNEVEL.Common.SmtpServer.State.Closed)
            {
                oReadData.Type = LANNEVEL.Common.TcpServer.ReadType.Disconnect;
                oReadData.Terminator = null;
            }
            else
            {
                oReadData.Type = LANNEVEL.Common.TcpServer.ReadType.Terminator;
                // This is read after AcceptCommand on purpose. A DATA command that was just
                // accepted switches the next read to the "\r\n.\r\n" terminator, so the whole body
                // arrives as one chunk.
                oReadData.Terminator = System.Text.Encoding.ASCII.GetBytes(oState.NextCommandTerminator);
            }
            oReadData.State = state;
            oReadData.ByteCount = 0;
            return oReadData;
        }

        private void ConnectionClosed(LANNEVEL.Common.TcpServer.TcpConnection connection)
        {
        }
    }

    /// <summary>
    /// Represents the method by which an SMTP server can be asked what to do with data.
    /// </summary>
    public delegate bool SmtpHandler(SmtpState state, string data);

    /// <summary>
    /// Represents the method by which an SMTP server can be asked what to do with data.
    /// </summary>
    public delegate bool SmtpDataHandler(SmtpState state, byte[] data);
}
