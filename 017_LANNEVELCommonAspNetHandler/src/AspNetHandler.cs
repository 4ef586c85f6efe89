/*
 * Hosts the ASP.NET runtime for an embedded HTTP server, holding one application's settings and
 * turning each incoming request into an HttpWorkerRequest. A Request object is wrapped in a
 * WorkerRequest, and a remote listener request and response pair in an HttpListenerWorkerRequest.
 * Both routes meet in the protected ProcessRequest, which redirects a directory to its default
 * document or else hands the request to HttpRuntime. Virtual directories stay sorted longest-first
 * for MapPath, and construction hooks the current AppDomain's assembly resolution and unload
 * events.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Reflection;
using LANNEVEL.Common.Reflection;
using LANNEVEL.Common.HttpServer;
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Reflection.Emit;

namespace LANNEVEL.Common.AspNetHandler
{
    public class AspNetHandler : SerializableObject
    {
        public AspNetHandler()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler( CurrentDomain_AssemblyResolve );
            AppDomain.CurrentDomain.DomainUnload += new EventHandler( CurrentDomain_DomainUnload );
        }

        /// <summary>
        /// A null lease keeps a remoting reference to this object alive for the life of its domain
        /// rather than letting it expire.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Occurs when reload is required because of virtual directory removal or physical
        /// location/structure changed.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler ReloadRequired;

        public string AssemblyPath
        {
            get
            {
                return _strAssemblyPath;
            }
            set
            {
                _strAssemblyPath = value;
            }
        }

        public string AppPath
        {
            get
            {
                return _strAppPath;
            }
            set
            {
                _strAppPath = value;
            }
        }

        public string PhysicalPath
        {
            get
            {
                return _strPhysicalPath;
            }
            set
            {
                _strPhysicalPath = value;
            }
        }

        public string ServerHeader
        {
            get
            {
                return _strServerHeader;
            }
            set
            {
                _strServerHeader = value;
            }
        }

        /// <summary>
        /// Re-sorts all mappings by descending virtual path length, e.g. "/app/img" (8 chars) ahead
        /// of "/app" (4), so the first prefix match in MapPath is the longest one; List.Sort is
        /// unstable, so mappings of equal length keep no set order.
        /// </summary>
        public void AddVirtualDirectory( string virtualPath, string physicalPath )
        {
            VirtualDirectory dir = new VirtualDirectory();
            dir.VirtualPath = virtualPath;
            dir.PhysicalPath = physicalPath;

            _oVirtualDirectories.Add( dir );
            _oVirtualDirectories.Sort( delegate( VirtualDirectory dir1, VirtualDirectory dir2 )
            {
                // reverse -1
                return -1 * dir1.VirtualPath.Length.CompareTo( dir2.VirtualPath.Length );
            } );
        }

        /// <summary>
        /// The null target selects the static member, and the null index means the property takes
        /// no index.
        /// </summary>
        public void SetStatic( PropertyInfo property, object value )
        {
            property.SetValue( null, value, null );
        }

        /// <summary>
        /// Stores physicalPath in the logical call context under "MapPath_" plus the invariant hash
        /// of the lower-cased virtual path, then recurses through every subdirectory and file, so
        /// every path below a registered directory gets its own entry.
        /// </summary>
        private void RegisterVirtualPath( string virtualPath, string physicalPath )
        {
            CallContext.SetData( "MapPath_" + virtualPath.ToLowerInvariant().GetHashCode().ToString( CultureInfo.InvariantCulture ), physicalPath );

            // The slash is added only after the key is stored, so a directory's key has no
            // trailing slash, while its children are built as "/app" + "/" + "bin".
            if ( !virtualPath.EndsWith( "/" ) )
            {
                virtualPath += "/";
            }

            // A failure while listing ends this level without being reported; each recursive call
            // has its own try, so a failure deeper down leaves its siblings registered.
            try
            {
                if ( Directory.Exists( physicalPath ) )
                {
                    foreach ( string directory in Directory.GetDirectories( physicalPath ) )
                    {
                        string subVirtualPath = virtualPath + Path.GetFileName( directory );
                        RegisterVirtualPath( subVirtualPath, directory );
                    }

                    foreach ( string file in Directory.GetFiles( physicalPath ) )
                    {
                        string subVirtualPath = virtualPath + Path.GetFileName( file );
                        RegisterVirtualPath( subVirtualPath, file );
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Process a request sent as Request object
        /// </summary>
        internal void ProcessRequest( Request request )
        {
            // On each request, registration walks every file under each virtual directory again,
            // writing into this request thread's call context.
            foreach ( VirtualDirectory dir in _oVirtualDirectories )
            {
                this.RegisterVirtualPath( dir.VirtualPath, dir.PhysicalPath );
            }

            {
                HttpWorkerRequest wr = new WorkerRequest( this, request, this._strServerHeader );

                this.ProcessRequest( wr );
                // The runtime may end the request on another thread; the server must not read the
                // connection's next request before this response is out.
                ( (WorkerRequest)wr ).WaitForEnd();
            }
        }

        /// <summary>
        /// Process a request sent as two MarshalByRef objects
        /// </summary>
        internal virtual void ProcessRequest( RemoteHttpListenerRequest request, RemoteHttpListenerResponse response )
        {
            // This route registers no call-context paths and does not wait for the request to end.
            HttpListenerWorkerRequest wr = new HttpListenerWorkerRequest( this, request, response, this._strServerHeader );

            this.ProcessRequest( wr );
        }

        /// <summary>
        /// Uses the first, and therefore longest, matching prefix, compared case-sensitively, and
        /// returns null when none matches. Example: with "/app" mapped to C:\site, "/app/img/a.png"
        /// leaves "/img/a.png", which is trimmed to "img/a.png" and combined to C:\site\img\a.png.
        /// </summary>
        internal string MapPath( string virtualPath )
        {
            foreach ( VirtualDirectory dir in this._oVirtualDirectories )
            {
                if ( virtualPath.StartsWith( dir.VirtualPath ) )
                {
                    string physicalPath = dir.PhysicalPath;
                    string remainingPath = virtualPath.Substring( dir.VirtualPath.Length );

                    return Path.GetFullPath( Path.Combine( physicalPath, remainingPath.TrimStart( '/' ) ) );
                }
            }

            return null;
        }

        /// <summary>
        /// A directory holding a default document gets a 301 and no runtime call, e.g. "/app" with
        /// Default.aspx on disk is sent to "/app/Default.aspx"; everything else goes to
        /// HttpRuntime.
        /// </summary>
        protected virtual void ProcessRequest( HttpWorkerRequest request )
        {
            // try default documents if they exist
            string path = request.GetFilePathTranslated();
            if ( Directory.Exists( path ) )
            {
                foreach ( string defaultFile in this._oDefaultFiles )
                {
                    if ( File.Exists( Path.Combine( path, defaultFile ) ) )
                    {
                        string uriPath = request.GetUriPath();
                        if ( !uriPath.EndsWith( "/" ) )
                        {
                            uriPath += "/";
                        }
                        uriPath += defaultFile;

                        request.SendStatus( 301, "Moved Permanently" );
                        request.SendUnknownResponseHeader( "Location", uriPath );
                        request.EndOfRequest();

                        return;
                    }
                }
            }

            HttpRuntime.ProcessRequest( request );
        }

        private Assembly CurrentDomain_AssemblyResolve( Object sender, ResolveEventArgs args )
        {
            // With no folder set, the domain's other handlers decide.
            if ( string.IsNullOrEmpty( this.AssemblyPath ) )
            {
                return null;
            }

            AssemblyName assemblyName = new AssemblyName( args.Name );

            // A missing file gives null too, so the domain's later handlers (039's dynamic
            // ObjectDataSource assembly) still get their turn. An assembly the domain holds is
            // handed back, and one from the folder is loaded from its bytes: Mono shares a file's
            // image with the domain that loaded it before, and with it that domain's copies of the
            // assemblies it references (a second LANNEVEL.BrariZo.Common beside bin/'s).
            string strFile = Path.Combine( this.AssemblyPath, assemblyName.Name + ".dll" );
            // Only simple names are compared, so a loaded assembly of that name is returned
            // whatever its version or culture.
            foreach ( Assembly oLoaded in AppDomain.CurrentDomain.GetAssemblies() )
            {
                if ( oLoaded.GetName().Name == assemblyName.Name )
                {
                    return oLoaded;
                }
            }
            return File.Exists( strFile ) ? Assembly.Load( File.ReadAllBytes( strFile ) ) : null;
        }

        private void CurrentDomain_DomainUnload( object sender, EventArgs e )
        {
            // Clearing the event after raising it means a repeated unload notification does not
            // reach the same subscribers again.
            if ( this.ReloadRequired != null )
            {
                this.ReloadRequired( this, e );

                this.ReloadRequired = null;
            }
        }

        private string _strAssemblyPath;
        private string _strAppPath;
        private string _strPhysicalPath;
        private string[] _oDefaultFiles = { "Default.aspx" };
        private string _strServerHeader;
        private List<VirtualDirectory> _oVirtualDirectories = new List<VirtualDirectory>();
    }
}
