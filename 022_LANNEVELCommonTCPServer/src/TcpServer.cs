/*
 * Application code sets the callbacks and options here, registers endpoints with BindTo, and calls
 * Start, which creates one Listener for each endpoint. NewConnection chooses the first ReadData
 * for each accepted connection. DataAvailable receives each framed message and returns the next
 * request, and ConnectionClosed hears once about each closed connection. Certificate is read only
 * when Start builds the listeners, while the timeouts, NoDelay and MaxBuffer are read at each
 * accept or read.
 */
using System;
using System.Net;
using System.IO;

namespace LANNEVEL.Common.TcpServer
{
    public delegate ReadData NewConnection(TcpConnection connection);
    public delegate ReadData DataAvailable(
        TcpConnection connection, byte[] data, object state);
    public delegate void ConnectionClosed(TcpConnection connection);

    /// <summary>
    /// ByteCount applies only to ByteCount reads and Terminator only to Terminator reads. State
    /// comes back to DataAvailable along with the bytes that satisfied the request.
    /// </summary>
    public struct ReadData
    {
        public ReadType Type;
        public long     ByteCount;
        public byte[]   Terminator;
        public object   State;
    }

    public enum ReadType
    {
        ByteCount,
        Terminator,
        Disconnect
    }

    public class TcpServer
    {
        private System.Collections.ArrayList           _oEndPoints;
        private System.Collections.ArrayList           _oListeners;
        private NewConnection        _oNewConnection;
        private DataAvailable        _oDataAvailable;
        private ConnectionClosed     _oConnectionClosed;
        private UnhandledExceptionEventHandler _oUnhandledException;
        private bool                 _bNoDelay;
        private TimeSpan             _oSendTimeout;
        private TimeSpan             _oReceiveTimeout;
        private string               _strCertificate;
        private int                  _iMaxBuffer;

        public TcpServer()
        {
            this._oEndPoints        = new System.Collections.ArrayList();
            this._oListeners        = new System.Collections.ArrayList();
            // 10 × 1024 × 1024 = 10,485,760 bytes.
            this._iMaxBuffer        = 1024 * 1024 * 10;
        }

        public NewConnection NewConnection
        {
            get { return _oNewConnection; }
            set { _oNewConnection = value; }
        }

        public DataAvailable DataAvailable
        {
            get { return _oDataAvailable; }
            set { _oDataAvailable = value; }
        }

        public ConnectionClosed ConnectionClosed
        {
            get { return _oConnectionClosed; }
            set { _oConnectionClosed = value; }
        }

        public UnhandledExceptionEventHandler UnhandledException
        {
            get { return _oUnhandledException; }
            set { _oUnhandledException = value; }
        }

        public void BindTo(EndPoint endPoint)
        {
            // Only records the endpoint; binding happens in Start, so an endpoint added later is
            // used only at the next Start.
            this._oEndPoints.Add(endPoint);
        }

        public bool NoDelay
        {
            get { return _bNoDelay; }
            set { _bNoDelay = value; }
        }

        public TimeSpan SendTimeout
        {
            get { return _oSendTimeout; }
            set { _oSendTimeout = value; }
        }

        public TimeSpan ReceiveTimeout
        {
            get { return _oReceiveTimeout; }
            set { _oReceiveTimeout = value; }
        }

        /// <summary>
        /// The thumbprint of a certificate in the local machine's personal store, used only for
        /// endpoints with Ssl set.
        /// </summary>
        public string Certificate
        {
            get { return _strCertificate; }
            set { _strCertificate = value; }
        }

        /// <summary>
        /// Gets or sets the maximum size a read can use in memory. Throws
        /// an IOException if the limit is exceeded. Default is 10 MB.
        /// </summary>
        public int MaxBuffer
        {
            get { return _iMaxBuffer; }
            set { _iMaxBuffer = value; }
        }

        public void Start()
        {
            // A bind failure on one endpoint throws out of Start, and listeners created before it
            // stay running and recorded.
            foreach(EndPoint endPoint in _oEndPoints)
            {
                Listener l = new Listener(this, endPoint);
                _oListeners.Add(l);
            }
        }

        public void Stop()
        {
            // Closes only the listening sockets, so connections already accepted stay open.
            foreach(Listener l in _oListeners)
            {
                l.Stop();
            }

            _oListeners.Clear();
        }

    }
}
