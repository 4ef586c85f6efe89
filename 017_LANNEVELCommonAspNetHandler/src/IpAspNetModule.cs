using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Web.Hosting;
using LANNEVEL.Common.HttpServer;

namespace LANNEVEL.Common.AspNetHandler
{
    /// <summary>
    /// Serves one web application folder under a virtual folder. Its handler of type T lives in
    /// an application domain of its own, created on the first request and again after that domain
    /// has unloaded.
    /// </summary>
    public class IpAspNetModule<T> : MarshalByRefObject, IAspNetModule where T : AspNetHandler
    {
        private string _strVirtualDir;
        private string _strPath;
        private string _strServerHeader;
        private UnhandledExceptionEventHandler _oUnhandledException;
        private T _oHandler;
        private List<KeyValuePair<PropertyInfo, object>> _oStatics = new List<KeyValuePair<PropertyInfo, object>>();
        private List<VirtualDirectory> _oVirtualDirectories = new List<VirtualDirectory>();

        public override object InitializeLifetimeService()
        {
            // The handler's domain calls back when it unloads, however long the module has lived.
            return null;
        }

        public string VirtualDir
        {
            get { return _strVirtualDir; }
            set { _strVirtualDir = value; }
        }

        /// <summary>
        /// The application's folder on disk; its bin/ folder holds the application's assemblies.
        /// </summary>
        public string Path
        {
            get { return _strPath; }
            set { _strPath = value; }
        }

        public string ServerHeader
        {
            get { return _strServerHeader; }
            set
            {
                if ( _strServerHeader != value )
                {
                    _strServerHeader = value;
                    if ( _oHandler != null )
                    {
                        _oHandler.ServerHeader = value;
                    }
                }
            }
        }

        public UnhandledExceptionEventHandler UnhandledException
        {
            get { return _oUnhandledException; }
            set { _oUnhandledException = value; }
        }

        protected T Handler
        {
            get { return _oHandler; }
        }

        /// <summary>
        /// Creates the handler in a new application domain and gives it what was set here.
        /// </summary>
        protected virtual void SetupHandler()
        {
            // The domain's application path has no trailing slash ("/~name"), as GetAppPath gives it.
            T oHandler = (T)ApplicationHost.CreateApplicationHost( typeof( T ), _strVirtualDir.Length > 1 ? _strVirtualDir.TrimEnd( '/' ) : _strVirtualDir, _strPath );
            oHandler.AppPath = _strVirtualDir;
            oHandler.PhysicalPath = _strPath;
            // Assemblies the site's bin/ lacks are loaded from the program's own folder.
            oHandler.AssemblyPath = AppDomain.CurrentDomain.BaseDirectory;
            oHandler.ServerHeader = _strServerHeader;
            foreach ( KeyValuePair<PropertyInfo, object> oStatic in _oStatics )
            {
                oHandler.SetStatic( oStatic.Key, oStatic.Value );
            }
            foreach ( VirtualDirectory oDirectory in _oVirtualDirectories )
            {
                oHandler.AddVirtualDirectory( oDirectory.VirtualPath, oDirectory.PhysicalPath );
            }
            oHandler.ReloadRequired += new EventHandler( Handler_ReloadRequired );
            _oHandler = oHandler;
        }

        /// <summary>
        /// Sets a static property in the handler's domain, now and in every domain created later.
        /// </summary>
        public void SetStatic( PropertyInfo property, object value )
        {
            _oStatics.Add( new KeyValuePair<PropertyInfo, object>( property, value ) );
            if ( _oHandler != null )
            {
                _oHandler.SetStatic( property, value );
            }
        }

        public void AddVirtualDirectory( string virtualPath, string physicalPath )
        {
            VirtualDirectory oDirectory = new VirtualDirectory();
            oDirectory.VirtualPath = virtualPath;
            oDirectory.PhysicalPath = physicalPath;
            _oVirtualDirectories.Add( oDirectory );
            if ( _oHandler != null )
            {
                _oHandler.AddVirtualDirectory( virtualPath, physicalPath );
            }
        }

        public void ProcessRequest( Request request )
        {
            try
            {
                T oHandler = GetHandler();
                try
                {
                    oHandler.ProcessRequest( request );
                }
                catch ( Exception e )
                {
                    // The runtime answers a page's own errors inside the domain, so what reaches
                    // here is the domain failing: unloaded, or shutting down before its
                    // ReloadRequired reached this module (Mono may pass on the thread abort or
                    // fail a type load then). A new domain serves the request.
                    if ( e is ThreadAbortException )
                    {
                        Thread.ResetAbort();
                    }
                    Handler_ReloadRequired( oHandler, EventArgs.Empty );
                    GetHandler().ProcessRequest( request );
                }
            }
            catch ( Exception e )
            {
                if ( _oUnhandledException == null )
                {
                    throw;
                }
                _oUnhandledException( this, new UnhandledExceptionEventArgs( e, false ) );
            }
        }

        internal T GetHandler()
        {
            lock ( _oStatics )
            {
                if ( _oHandler == null )
                {
                    SetupHandler();
                }
                return _oHandler;
            }
        }

        private void Handler_ReloadRequired( object sender, EventArgs e )
        {
            // A domain that was already replaced leaves its successor in place.
            if ( sender == (object)_oHandler )
            {
                _oHandler = null;
            }
        }
    }
}
