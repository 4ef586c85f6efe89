/*
 * Opens one listening socket for each endpoint and keeps an asynchronous accept loop running on
 * it. The constructor may load a certificate from the machine's personal store by thumbprint, then
 * binds, listens and issues the first BeginAccept. Each AcceptSocket callback re-arms the next
 * accept before it handles its own socket. An accepted socket gets the server's timeouts, is
 * wrapped in a NetworkStream, may be upgraded to TLS, and is then handed to a new TcpConnection.
 * The server's NewConnection callback chooses that connection's first read. Stop closes the
 * socket, and the loop then ends through ObjectDisposedException.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Net.Security;

namespace LANNEVEL.Common.TcpServer
{
    class Listener
    {
        private TcpServer _oServer;
        private Socket    _oListener;
        X509Certificate2  _oCertificate;

        public Listener(TcpServer server, EndPoint endPoint)
        {
            // A failure looking up the certificate throws out of the constructor; without a single
            // match _oCertificate stays null and the endpoint accepts plain connections.
            if(endPoint.Ssl && server.Certificate != null)
            {
                try
                {
                    // Searches the local machine's personal store. Passing false for validOnly to
                    // Find also returns certificates that fail chain validation, such as expired
                    // ones.
                    X509Store store = new X509Store(StoreName.My,
                        StoreLocation.LocalMachine);
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection col =
                        store.Certificates.Find(
                            X509FindType.FindByThumbprint,
                            server.Certificate, false);

                    if(col != null && col.Count == 1)
                    {
                        _oCertificate = col[0];
                    }
                } catch(Exception)
                {
                    throw;
                }
            }

            _oServer   = server;
            _oListener = new Socket(endPoint.ToIPEndPoint().AddressFamily,
                SocketType.Stream, ProtocolType.Tcp);
            // Int32.MaxValue asks for the largest backlog, and the operating system caps it at its
            // own limit.
            int maxQueue = Int32.MaxValue;

            _oListener.Bind(endPoint.ToIPEndPoint());
            _oListener.Listen(maxQueue);

            // Accepting begins inside the constructor, so connections can arrive before Start has
            // added this listener to the server's list.
            _oListener.BeginAccept(
                new AsyncCallback(AcceptSocket), _oListener);
        }

        internal void Stop()
        {
            _oListener.Close();
        }

        private void AcceptSocket(IAsyncResult result)
        {
            try
            {
                Socket accept = null;
                bool closed = false;

                try
                {
                    // ObjectDisposedException means Stop closed the socket, which ends the loop. A
                    // SocketException loses only this one connection.
                    accept = _oListener.EndAccept(result);
                } catch(ObjectDisposedException)
                {
                    closed = true;
                } catch(SocketException)
                {
                }
                finally
                {
                    // The next accept is issued before this socket is set up, so other clients can
                    // still be accepted while this callback thread blocks in the TLS handshake.
                    if(!closed)
                    {
                        _oListener.BeginAccept(
                            new AsyncCallback(AcceptSocket), _oListener);
                    }
                }

                if(accept != null)
                {
                    if(accept.Connected == false) return;

                    // Timeouts are set in whole milliseconds. A zero TimeSpan gives 0, which these
                    // socket options treat as no timeout.
                    accept.SetSocketOption(SocketOptionLevel.Socket,
                        SocketOptionName.ReceiveTimeout, 
                        (int) _oServer.ReceiveTimeout.TotalMilliseconds);
                    accept.SetSocketOption(SocketOptionLevel.Socket,
                        SocketOptionName.SendTimeout,
                        (int) _oServer.SendTimeout.TotalMilliseconds);
                    if(_oServer.NoDelay)
                    {
                        accept.SetSocketOption(SocketOptionLevel.Tcp,
                            SocketOptionName.Debug, 1);
                    }

                    if(accept.Connected == false) return;

                    // The true flag makes the stream own the socket, so closing the stream also
                    // closes the socket.
                    Stream stream = new NetworkStream(accept, true);

                    if(_oCertificate != null)
                    {
                        // Passing false for leaveInnerStreamOpen means closing the SslStream also
                        // closes the NetworkStream and the socket.
                        stream = new SslStream(stream, false);
                        // This is a server-side handshake that asks for no client certificate,
                        // allows only TLS 1.1 and 1.2, and checks revocation. A failed handshake
                        // drops the client without any report.
                        try
                        {
                            ((SslStream) stream).AuthenticateAsServer(
                                _oCertificate, false,
                                SslProtocols.Tls11 | SslProtocols.Tls12, true);
                        } catch(AuthenticationException)
                        {
                            stream.Close();
                            return;
                        } catch(IOException)
                        {
                            stream.Close();
                            return;
                        }
                    }

                    this.Accept(accept, stream);
                }
            } catch(Exception e)
            {
                // Any other failure in this callback goes to the server's handler if one is set,
                // and is otherwise swallowed.
                if(this._oServer.UnhandledException != null)
                {
                    this._oServer.UnhandledException.Invoke(this,
                        new UnhandledExceptionEventArgs(e, false));
                }
            }
        }

        private void Accept(Socket socket, Stream stream)
        {
            TcpConnection conn = new TcpConnection(_oServer, socket, stream);
            // A null NewConnection throws here and is caught by the outer handler. The returned
            // ReadData decides whether the first read waits for a byte count or a terminator, or
            // whether the connection closes at once.
            ReadData rd = _oServer.NewConnection.Invoke(conn);
            conn.ProcessRead(rd);
        }
    }
}
