/*
 * Wraps an HttpListenerRequest in a MarshalByRefObject so another AppDomain, such as the one
 * running the ASP.NET handler, can read it through a remoting proxy. Every member is a read-only
 * pass-through to the wrapped request, evaluated at call time, so each access from another domain
 * is a separate cross-domain call. Serializable values such as header collections, cookies and
 * URIs reach that caller as copies. The input stream, itself a MarshalByRefObject, stays in this
 * domain and is read through a proxy.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Reflection.Emit;
using LANNEVEL.Common.Reflection;
using LANNEVEL.Common.HttpServer;
using System.Runtime.Remoting.Messaging;
using System.Collections.Specialized;
using System.Text;
using System.Net;

namespace LANNEVEL.Common.AspNetHandler
{
    internal class RemoteHttpListenerRequest : MarshalByRefObject
    {
        public RemoteHttpListenerRequest( HttpListenerRequest request )
        {
            this._oRequest = request;
        }

        public string[] AcceptTypes
        {
            get
            {
                return this._oRequest.AcceptTypes;
            }
        }

        public int ClientCertificateError
        {
            get
            {
                return this._oRequest.ClientCertificateError;
            }
        }

        public System.Text.Encoding ContentEncoding
        {
            get
            {
                return this._oRequest.ContentEncoding;
            }
        }

        public Int64 ContentLength64
        {
            get
            {
                return this._oRequest.ContentLength64;
            }
        }

        public String ContentType
        {
            get
            {
                return this._oRequest.ContentType;
            }
        }

        public CookieCollection Cookies
        {
            get
            {
                return this._oRequest.Cookies;
            }
        }

        public bool HasEntityBody
        {
            get
            {
                return this._oRequest.HasEntityBody;
            }
        }

        /// <summary>
        /// When read from another domain, edits to the returned collection change only that
        /// domain's copy, not the listener's request.
        /// </summary>
        public NameValueCollection Headers
        {
            get
            {
                return this._oRequest.Headers;
            }
        }

        public String HttpMethod
        {
            get
            {
                return this._oRequest.HttpMethod;
            }
        }

        /// <summary>
        /// The request body is pulled from this stream; because it is not copied, reads from
        /// another domain cross back into this one chunk by chunk.
        /// </summary>
        public Stream InputStream
        {
            get
            {
                return this._oRequest.InputStream;
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                return this._oRequest.IsAuthenticated;
            }
        }

        public bool IsLocal
        {
            get
            {
                return this._oRequest.IsLocal;
            }
        }

        public bool IsSecureConnection
        {
            get
            {
                return this._oRequest.IsSecureConnection;
            }
        }

        public bool KeepAlive
        {
            get
            {
                return this._oRequest.KeepAlive;
            }
        }

        /// <summary>
        /// IPEndPoint is serializable, so a caller in another domain receives a snapshot of the
        /// address and port.
        /// </summary>
        public System.Net.IPEndPoint LocalEndPoint
        {
            get
            {
                return this._oRequest.LocalEndPoint;
            }
        }

        public Version ProtocolVersion
        {
            get
            {
                return this._oRequest.ProtocolVersion;
            }
        }

        public NameValueCollection QueryString
        {
            get
            {
                return this._oRequest.QueryString;
            }
        }

        public String RawUrl
        {
            get
            {
                return this._oRequest.RawUrl;
            }
        }

        public System.Net.IPEndPoint RemoteEndPoint
        {
            get
            {
                return this._oRequest.RemoteEndPoint;
            }
        }

        /// <summary>
        /// Guid is a value type, so it crosses domains by value.
        /// </summary>
        public Guid RequestTraceIdentifier
        {
            get
            {
                return this._oRequest.RequestTraceIdentifier;
            }
        }

        public Uri Url
        {
            get
            {
                return this._oRequest.Url;
            }
        }

        public Uri UrlReferrer
        {
            get
            {
                return this._oRequest.UrlReferrer;
            }
        }

        public String UserAgent
        {
            get
            {
                return this._oRequest.UserAgent;
            }
        }

        public String UserHostAddress
        {
            get
            {
                return this._oRequest.UserHostAddress;
            }
        }

        public String UserHostName
        {
            get
            {
                return this._oRequest.UserHostName;
            }
        }

        public String[] UserLanguages
        {
            get
            {
                return this._oRequest.UserLanguages;
            }
        }
        /// <summary>
        /// Set once by the constructor; every property reads through it and nothing replaces it.
        /// </summary>
        private HttpListenerRequest _oRequest;
    }
}
