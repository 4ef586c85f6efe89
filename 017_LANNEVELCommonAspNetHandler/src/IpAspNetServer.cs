/*
 * Routes each request from the HTTP server to one of the registered web application modules. The
 * constructor makes ProcessRequest the server's request callback. The settings properties and
 * BindTo, Start and Stop pass straight through to the server. Modules can be added while requests
 * are being served, because the list is read and changed under the same lock.
 */
using System;
using System.Collections.Generic;
using LANNEVEL.Common.HttpServer;

namespace LANNEVEL.Common.AspNetHandler
{
    /// <summary>
    /// The product's HTTP server on its end points, handing each request to the module whose
    /// virtual folder is the longest start of the request's path.
    /// </summary>
    public class IpAspNetServer
    {
        private HttpServer.HttpServer _oServer = new HttpServer.HttpServer();
        private List<IAspNetModule> _oModules = new List<IAspNetModule>();
        private string _strServerHeader;

        public IpAspNetServer()
        {
            _oServer.ProcessRequest = new RequestProcessor( ProcessRequest );
        }

        public string ServerHeader
        {
            get { return _strServerHeader; }
            set { _strServerHeader = value; }
        }

        public UnhandledExceptionEventHandler UnhandledException
        {
            get { return _oServer.UnhandledException; }
            set { _oServer.UnhandledException = value; }
        }

        public bool RequireWindowsAuth
        {
            get { return _oServer.RequireWindowsAuth; }
            set { _oServer.RequireWindowsAuth = value; }
        }

        public int MaxBuffer
        {
            get { return _oServer.MaxBuffer; }
            set { _oServer.MaxBuffer = value; }
        }

        public string Certificate
        {
            get { return _oServer.Certificate; }
            set { _oServer.Certificate = value; }
        }

        public void BindTo( LANNEVEL.Common.TcpServer.EndPoint endPoint )
        {
            _oServer.BindTo( endPoint );
        }

        public void AddModule( IAspNetModule module )
        {
            lock ( _oModules )
            {
                _oModules.Add( module );
            }
        }

        public void Start()
        {
            _oServer.Start();
        }

        public void Stop()
        {
            _oServer.Stop();
        }

        private void ProcessRequest( Request request )
        {
            string strPath = request.UriPath;
            IAspNetModule oModule = null;
            lock ( _oModules )
            {
                foreach ( IAspNetModule oCandidate in _oModules )
                {
                    // Picks the longest matching virtual folder and ignores case: with modules at
                    // "/" and "/~admin/", the path "/~admin/x" matches both and goes to
                    // "/~admin/". When two folders are the same length, the module added first is
                    // kept.
                    if ( strPath.StartsWith( oCandidate.VirtualDir, StringComparison.OrdinalIgnoreCase ) && ( oModule == null || oCandidate.VirtualDir.Length > oModule.VirtualDir.Length ) )
                    {
                        oModule = oCandidate;
                    }
                }
            }

            if ( oModule == null )
            {
                // No folder matches, so a bare 404 status line is written directly with a zero
                // length declared, and the client knows where the response ends.
                request.SendData( "HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\n\r\n" );
                request.FlushResponse( true );
                return;
            }

            // The module receives the current header on every request, so a change to ServerHeader
            // here reaches a module only on its next request.
            oModule.ServerHeader = _strServerHeader;
            oModule.ProcessRequest( request );
        }
    }
}
