/*
 * Accepts HTTP requests through an HttpListener and passes each to the handler from GetHandler,
 * wrapped as remote request and response objects. Start begins listening and queues one
 * asynchronous wait; each finished wait queues the next before handling its request, so requests
 * can overlap. A failing request aborts its response and raises UnhandledException when anything
 * is subscribed.
 */
using System;
using System.Net;

namespace LANNEVEL.Common.AspNetHandler
{
    /// <summary>
    /// Serves one web application folder through an HttpListener on the given prefixes.
    /// </summary>
    public class AspNetServer<T> : IpAspNetModule<T> where T : AspNetHandler
    {
        private HttpListener _oListener = new HttpListener();

        public HttpListenerPrefixCollection Prefixes
        {
            get { return _oListener.Prefixes; }
        }

        public void Start()
        {
            _oListener.Start();
            _oListener.BeginGetContext( new AsyncCallback( GotContext ), null );
        }

        public void Stop()
        {
            _oListener.Stop();
        }

        private void GotContext( IAsyncResult result )
        {
            HttpListenerContext oContext;
            try
            {
                oContext = _oListener.EndGetContext( result );
            }
            catch ( ObjectDisposedException )
            {
                // Once the listener is stopped, ending the wait fails; returning without queuing
                // another wait ends the accept loop.
                return;
            }
            catch ( HttpListenerException )
            {
                return;
            }
            // Queued before handling, so the next request is accepted while this one runs.
            _oListener.BeginGetContext( new AsyncCallback( GotContext ), null );

            try
            {
                GetHandler().ProcessRequest( new RemoteHttpListenerRequest( oContext.Request ), new RemoteHttpListenerResponse( oContext ) );
            }
            catch ( Exception e )
            {
                // Abort drops the connection rather than sending what may be a partial response.
                oContext.Response.Abort();
                if ( UnhandledException != null )
                {
                    UnhandledException( this, new UnhandledExceptionEventArgs( e, false ) );
                }
            }
        }
    }
}
