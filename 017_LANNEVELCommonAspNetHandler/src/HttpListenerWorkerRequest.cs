/*
 * Adapts a listener request to the HttpWorkerRequest calls of the web page runtime, reaching it
 * through the remote request and response wrappers. Most request data is read from the wrapper on
 * each call. The URL is taken once in the constructor, and the headers are copied into the base
 * class's collection there. Status and headers go to the response wrapper's properties, body bytes
 * go to its output stream, and EndOfRequest closes the response.
 */
using System;
using System.IO;
using System.Net;

namespace LANNEVEL.Common.AspNetHandler
{
    /// <summary>
    /// A request of an HttpListener, seen by the web page runtime through the two remote wrappers.
    /// </summary>
    internal class HttpListenerWorkerRequest : HostedWorkerRequest
    {
        private RemoteHttpListenerRequest _oRequest;
        private RemoteHttpListenerResponse _oResponse;
        private Uri _oUrl;
        private Stream _oOutput;

        public HttpListenerWorkerRequest( AspNetHandler handler, RemoteHttpListenerRequest request, RemoteHttpListenerResponse response, string serverHeader ) : base( handler, serverHeader )
        {
            _oRequest = request;
            _oResponse = response;
            _oUrl = request.Url;
            // Copies every header before the runtime asks for any, so the base class's header
            // getters work from this copy.
            _oHeaders.Add( request.Headers );
            if ( !string.IsNullOrEmpty( serverHeader ) )
            {
                // Added before the runtime sends any header of its own.
                response.AddHeader( "Server", serverHeader );
            }
        }

        public override string GetUriPath()
        {
            return _oUrl.AbsolutePath;
        }

        public override string GetQueryString()
        {
            // Uri.Query keeps its leading "?", which the runtime does not expect: "?a=1" becomes
            // "a=1".
            return _oUrl.Query.TrimStart( '?' );
        }

        public override string GetRawUrl()
        {
            return _oRequest.RawUrl;
        }

        public override string GetHttpVerbName()
        {
            return _oRequest.HttpMethod;
        }

        public override string GetHttpVersion()
        {
            // Prefixes the protocol version, giving for example "HTTP/1.1".
            return "HTTP/" + _oRequest.ProtocolVersion;
        }

        public override string GetLocalAddress()
        {
            return _oRequest.LocalEndPoint.Address.ToString();
        }

        public override int GetLocalPort()
        {
            return _oRequest.LocalEndPoint.Port;
        }

        public override string GetRemoteAddress()
        {
            return _oRequest.RemoteEndPoint.Address.ToString();
        }

        public override int GetRemotePort()
        {
            return _oRequest.RemoteEndPoint.Port;
        }

        public override bool IsSecure()
        {
            return _oRequest.IsSecureConnection;
        }

        public override int ReadEntityBody( byte[] buffer, int size )
        {
            // Fills the buffer from its start and returns the number of bytes read, which is 0 at
            // the end of the body.
            return _oRequest.InputStream.Read( buffer, 0, size );
        }

        public override void SendStatus( int statusCode, string statusDescription )
        {
            _oResponse.StatusCode = statusCode;
            _oResponse.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader( int index, string value )
        {
            SendUnknownResponseHeader( GetKnownResponseHeaderName( index ), value );
        }

        /// <summary>
        /// The listener sets the length, type and framing headers itself.
        /// </summary>
        public override void SendUnknownResponseHeader( string name, string value )
        {
            if ( string.Equals( name, "Content-Length", StringComparison.OrdinalIgnoreCase ) )
            {
                // long.Parse throws on a value that is not a whole number.
                _oResponse.ContentLength64 = long.Parse( value );
            }
            else if ( string.Equals( name, "Content-Type", StringComparison.OrdinalIgnoreCase ) )
            {
                _oResponse.ContentType = value;
            }
            else if ( !string.Equals( name, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase ) )
            {
                _oResponse.AppendHeader( name, value );
            }
        }

        public override void SendResponseFromMemory( byte[] data, int length )
        {
            if ( _oOutput == null )
            {
                // The output stream is fetched on the first body write and then kept, so
                // FlushResponse does nothing for a response that has no body.
                _oOutput = _oResponse.OutputStream;
            }
            _oOutput.Write( data, 0, length );
        }

        public override void FlushResponse( bool finalFlush )
        {
            if ( _oOutput != null )
            {
                _oOutput.Flush();
            }
        }

        public override void EndOfRequest()
        {
            // Closing the response is the last step for the request; nothing is written after it.
            _oResponse.Close();
        }
    }
}
