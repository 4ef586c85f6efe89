/*
 * Wraps an HttpListenerContext in a MarshalByRefObject so another AppDomain can build the response
 * through a remoting proxy. Each member reaches the response through context.Response at call time
 * and forwards the call or property access unchanged. HttpListenerResponse sends its status line
 * and headers when output begins. Status, headers, length, chunking and cookies therefore have to
 * be set before the first write to OutputStream, and Close or Abort ends the exchange.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Reflection.Emit;
using LANNEVEL.Common.Reflection;
using LANNEVEL.Common.HttpServer;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Net;

namespace LANNEVEL.Common.AspNetHandler
{
    internal class RemoteHttpListenerResponse : MarshalByRefObject
    {
        public RemoteHttpListenerResponse( HttpListenerContext context )
        {
            this._oContext = context;
        }

        /// <summary>
        /// Drops the connection without completing the response, unlike Close, which finishes
        /// sending it.
        /// </summary>
        public void Abort()
        {
            this._oContext.Response.Abort();
        }

        public void AddHeader( String name, String value )
        {
            this._oContext.Response.AddHeader( name, value );
        }

        public void AppendCookie( Cookie cookie )
        {
            this._oContext.Response.AppendCookie( cookie );
        }

        public void AppendHeader( String name, String value )
        {
            this._oContext.Response.AppendHeader( name, value );
        }

        public void Close()
        {
            this._oContext.Response.Close();
        }

        /// <summary>
        /// Sends responseEntity as the body and closes; willBlock set to true blocks until the data
        /// is flushed to the client.
        /// </summary>
        public void Close( Byte[] responseEntity, bool willBlock )
        {
            this._oContext.Response.Close( responseEntity, willBlock );
        }

        public System.Text.Encoding ContentEncoding
        {
            get
            {
                return this._oContext.Response.ContentEncoding;
            }
            set
            {
                this._oContext.Response.ContentEncoding = value;
            }
        }

        public Int64 ContentLength64
        {
            get
            {
                return this._oContext.Response.ContentLength64;
            }
            set
            {
                this._oContext.Response.ContentLength64 = value;
            }
        }

        public String ContentType
        {
            get
            {
                return this._oContext.Response.ContentType;
            }
            set
            {
                this._oContext.Response.ContentType = value;
            }
        }

        public CookieCollection Cookies
        {
            get
            {
                return this._oContext.Response.Cookies;
            }
            set
            {
                this._oContext.Response.Cookies = value;
            }
        }

        /// <summary>
        /// The setter replaces the whole header collection; a collection assigned from another
        /// domain arrives as a serialized copy.
        /// </summary>
        public WebHeaderCollection Headers
        {
            get
            {
                return this._oContext.Response.Headers;
            }
            set
            {
                this._oContext.Response.Headers = value;
            }
        }

        public bool KeepAlive
        {
            get
            {
                return this._oContext.Response.KeepAlive;
            }
            set
            {
                this._oContext.Response.KeepAlive = value;
            }
        }

        /// <summary>
        /// The stream stays in this domain; a caller elsewhere writes through a proxy, so each
        /// write is one cross-domain call.
        /// </summary>
        public Stream OutputStream
        {
            get
            {
                return this._oContext.Response.OutputStream;
            }
        }

        public Version ProtocolVersion
        {
            get
            {
                return this._oContext.Response.ProtocolVersion;
            }
            set
            {
                this._oContext.Response.ProtocolVersion = value;
            }
        }

        /// <summary>
        /// Sets the redirect location and a redirect status on the response; it does not close the
        /// response.
        /// </summary>
        public void Redirect( String url )
        {
            this._oContext.Response.Redirect( url );
        }

        public String RedirectLocation
        {
            get
            {
                return this._oContext.Response.RedirectLocation;
            }
            set
            {
                this._oContext.Response.RedirectLocation = value;
            }
        }

        public bool SendChunked
        {
            get
            {
                return this._oContext.Response.SendChunked;
            }
            set
            {
                this._oContext.Response.SendChunked = value;
            }
        }

        public void SetCookie( Cookie cookie )
        {
            this._oContext.Response.SetCookie( cookie );
        }

        public Int32 StatusCode
        {
            get
            {
                return this._oContext.Response.StatusCode;
            }
            set
            {
                this._oContext.Response.StatusCode = value;
            }
        }

        public String StatusDescription
        {
            get
            {
                return this._oContext.Response.StatusDescription;
            }
            set
            {
                this._oContext.Response.StatusDescription = value;
            }
        }

        /// <summary>
        /// Assigned only in the constructor; every member looks up its Response on each call.
        /// </summary>
        private HttpListenerContext _oContext;
    }
}
