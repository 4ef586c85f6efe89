/*
 * Adapts a request of the program's own HTTP server to the HttpWorkerRequest calls of the web page
 * runtime. The constructor fetches all request fields as one dictionary through Serialize, and
 * every getter reads from that copy, with the whole body offered as preloaded. The status line and
 * headers collect in a buffer that is sent once, before the first body bytes or at a flush. Body
 * bytes go to the request's SendData as they arrive. EndOfRequest makes the last flush and
 * releases WaitForEnd.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LANNEVEL.Common.HttpServer;

namespace LANNEVEL.Common.AspNetHandler
{
    /// <summary>
    /// A request of the product's own HTTP server, seen by the web page runtime. The request's
    /// fields are read in one call across the domains; the response is built here and written
    /// back through the request.
    /// </summary>
    internal class WorkerRequest : HostedWorkerRequest
    {
        private Request _oRequest;
        private IDictionary<string, object> _oFields;
        private System.Text.StringBuilder _oResponseHeaders = new System.Text.StringBuilder();
        private bool _bHeadersSent;
        private bool _bContentLength;
        /// <summary>
        /// Stays unset until EndOfRequest; WaitForEnd blocks on it.
        /// </summary>
        private ManualResetEvent _oEnded = new ManualResetEvent( false );

        public WorkerRequest( AspNetHandler handler, Request request, string serverHeader ) : base( handler, serverHeader )
        {
            _oRequest = request;
            _oFields = request.Serialize();
            foreach ( KeyValuePair<string, IList<string>> oHeader in (IDictionary<string, IList<string>>)_oFields["Headers"] )
            {
                // A header sent several times becomes one value, with its values joined by ", ".
                _oHeaders[oHeader.Key] = string.Join( ", ", new List<string>( oHeader.Value ).ToArray() );
            }
            // Writes a default "200 OK" status line in case the runtime never calls SendStatus.
            SendStatus( 200, "OK" );
        }

        /// <summary>
        /// Waits until the runtime has ended the request, so the server reads the connection's
        /// next request only after this response.
        /// </summary>
        internal void WaitForEnd()
        {
            _oEnded.WaitOne();
        }

        public override string GetUriPath()
        {
            // Percent-escapes are decoded: "/a%20b.aspx" becomes "/a b.aspx".
            return Uri.UnescapeDataString( (string)_oFields["UriPath"] );
        }

        public override string GetQueryString()
        {
            return ( (string)_oFields["QueryString"] ).TrimStart( '?' );
        }

        public override string GetRawUrl()
        {
            return (string)_oFields["RawUrl"];
        }

        public override string GetHttpVerbName()
        {
            return (string)_oFields["HttpVerb"];
        }

        public override string GetHttpVersion()
        {
            // A request with no version field is treated as HTTP/1.0.
            return (string)_oFields["HttpVersion"] ?? "HTTP/1.0";
        }

        public override string GetLocalAddress()
        {
            return (string)_oFields["LocalAddress"];
        }

        public override int GetLocalPort()
        {
            return (int)_oFields["LocalPort"];
        }

        public override string GetRemoteAddress()
        {
            return (string)_oFields["RemoteAddress"];
        }

        public override int GetRemotePort()
        {
            return (int)_oFields["RemotePort"];
        }

        public override bool IsSecure()
        {
            return (bool)_oFields["IsSecure"];
        }

        public override IntPtr GetUserToken()
        {
            return (IntPtr)_oFields["UserToken"];
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return (byte[])_oFields["RawData"];
        }

        public override bool IsEntireEntityBodyIsPreloaded()
        {
            // The runtime need not call ReadEntityBody, because GetPreloadedEntityBody already
            // holds the whole body.
            return true;
        }

        public override void SendStatus( int statusCode, string statusDescription )
        {
            // Starting over discards every header added so far, including a Server header from an
            // earlier status, which is added again below.
            _oResponseHeaders.Length = 0;
            _oResponseHeaders.Append( GetHttpVersion() ).Append( ' ' ).Append( statusCode ).Append( ' ' ).Append( statusDescription ).Append( "\r\n" );
            if ( !string.IsNullOrEmpty( _strServerHeader ) )
            {
                SendUnknownResponseHeader( "Server", _strServerHeader );
            }
        }

        public override void SendKnownResponseHeader( int index, string value )
        {
            SendUnknownResponseHeader( GetKnownResponseHeaderName( index ), value );
        }

        public override void SendUnknownResponseHeader( string name, string value )
        {
            if ( string.Equals( name, "Content-Length", StringComparison.OrdinalIgnoreCase ) )
            {
                // Remembered so that EndOfRequest does not add a second Content-Length.
                _bContentLength = true;
            }
            _oResponseHeaders.Append( name ).Append( ": " ).Append( value ).Append( "\r\n" );
        }

        public override void SendResponseFromMemory( byte[] data, int length )
        {
            SendHeaders();
            if ( length > 0 )
            {
                // SendData takes a whole array, so the first length bytes are copied out of the
                // runtime's buffer.
                byte[] aData = new byte[length];
                Array.Copy( data, aData, length );
                _oRequest.SendData( aData );
            }
        }

        public override void FlushResponse( bool finalFlush )
        {
            SendHeaders();
            _oRequest.FlushResponse( finalFlush );
        }

        public override void EndOfRequest()
        {
            // A response without a body (a redirect) still tells a keep-alive client where it ends.
            if ( !_bHeadersSent && !_bContentLength )
            {
                SendUnknownResponseHeader( "Content-Length", "0" );
            }
            FlushResponse( true );
            // Released only after the final flush, so the waiting server thread goes on only once
            // the whole response has been handed to the request.
            _oEnded.Set();
        }

        private void SendHeaders()
        {
            if ( !_bHeadersSent )
            {
                _bHeadersSent = true;
                // Ends the header block with a blank line and sends it as ASCII. Only the first
                // call sends it; headers added later stay in the buffer and are never written.
                _oRequest.SendData( System.Text.Encoding.ASCII.GetBytes( _oResponseHeaders.Append( "\r\n" ).ToString() ) );
            }
        }
    }
}
