/*
 * Implements the parts of HttpWorkerRequest that do not depend on where a request came from, and
 * leaves the URL, connection details and response writing to the subclasses. Paths resolve against
 * the handler's application path and physical folder, after a call-context entry and the handler's
 * own mapping are tried. Each subclass fills one header collection in its constructor, and both
 * known and unknown headers are read from it. File responses are streamed in 64 KB chunks through
 * the subclass's SendResponseFromMemory.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Web;
using Microsoft.Win32.SafeHandles;

namespace LANNEVEL.Common.AspNetHandler
{
    /// <summary>
    /// What both worker requests share: the mapping of virtual paths onto the handler's folders,
    /// the request headers, and responses sent from files.
    /// </summary>
    internal abstract class HostedWorkerRequest : HttpWorkerRequest
    {
        protected readonly AspNetHandler _oHandler;
        protected readonly string _strServerHeader;
        /// <summary>
        /// Case-insensitive, so a header sent as "content-type" is found under "Content-Type"; a
        /// name added twice reads back as its values joined by commas.
        /// </summary>
        protected readonly NameValueCollection _oHeaders = new NameValueCollection( StringComparer.OrdinalIgnoreCase );

        protected HostedWorkerRequest( AspNetHandler handler, string serverHeader )
        {
            _oHandler = handler;
            _strServerHeader = serverHeader;
        }

        public override string GetAppPath()
        {
            string strAppPath = _oHandler.AppPath;
            // Drops the trailing slash except at the root: "/~site/" gives "/~site", and "/" stays
            // "/".
            return strAppPath.Length > 1 ? strAppPath.TrimEnd( '/' ) : strAppPath;
        }

        public override string GetAppPathTranslated()
        {
            return _oHandler.PhysicalPath;
        }

        public override string GetFilePath()
        {
            return GetUriPath();
        }

        public override string GetFilePathTranslated()
        {
            return MapPath( GetFilePath() );
        }

        /// <summary>
        /// A path registered by AspNetHandler for this thread, else one under its virtual folders,
        /// else the path below the application's folder.
        /// </summary>
        public override string MapPath( string virtualPath )
        {
            // The key is built from the hash of the lower-cased path, so the lookup ignores case.
            string strPath = (string)CallContext.GetData( "MapPath_" + virtualPath.ToLowerInvariant().GetHashCode().ToString( CultureInfo.InvariantCulture ) );
            if ( strPath == null )
            {
                strPath = _oHandler.MapPath( virtualPath );
            }
            if ( strPath == null )
            {
                string strAppPath = GetAppPath();
                // Cuts by the app path's length alone: with app path "/~site", "/~site/img/a.png"
                // leaves "/img/a.png", which is combined as "img/a.png" under the physical folder;
                // a path no longer than the app path maps to the folder itself.
                string strRest = virtualPath.Length > strAppPath.Length ? virtualPath.Substring( strAppPath.Length ) : string.Empty;
                strPath = Path.Combine( _oHandler.PhysicalPath, strRest.TrimStart( '/' ) );
            }
            return strPath;
        }

        public override string GetKnownRequestHeader( int index )
        {
            return _oHeaders[GetKnownRequestHeaderName( index )];
        }

        public override string GetUnknownRequestHeader( string name )
        {
            return _oHeaders[name];
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> oHeaders = new List<string[]>();
            foreach ( string strName in _oHeaders.AllKeys )
            {
                // Known headers are left out because the runtime reads those through
                // GetKnownRequestHeader.
                if ( GetKnownRequestHeaderIndex( strName ) < 0 )
                {
                    oHeaders.Add( new string[] { strName, _oHeaders[strName] } );
                }
            }
            return oHeaders.ToArray();
        }

        public override void SendResponseFromFile( string filename, long offset, long length )
        {
            using ( FileStream oFile = new FileStream( filename, FileMode.Open, FileAccess.Read, FileShare.Read ) )
            {
                SendResponseFromStream( oFile, offset, length );
            }
        }

        public override void SendResponseFromFile( IntPtr handle, long offset, long length )
        {
            // The handle is wrapped without ownership, so disposing the stream leaves the caller's
            // handle open.
            using ( FileStream oFile = new FileStream( new SafeFileHandle( handle, false ), FileAccess.Read ) )
            {
                SendResponseFromStream( oFile, offset, length );
            }
        }

        private void SendResponseFromStream( Stream stream, long offset, long length )
        {
            if ( length < 0 )
            {
                // A negative length means up to the end: a 100000-byte file read from offset 1000
                // sends 99000 bytes, as 65536 and then 33464.
                length = stream.Length - offset;
            }
            stream.Seek( offset, SeekOrigin.Begin );
            byte[] aBuffer = new byte[65536];
            while ( length > 0 )
            {
                int iRead = stream.Read( aBuffer, 0, (int)Math.Min( aBuffer.Length, length ) );
                // Stops when the stream ends, even if fewer bytes than asked for have been sent.
                if ( iRead <= 0 )
                {
                    break;
                }
                SendResponseFromMemory( aBuffer, iRead );
                length -= iRead;
            }
        }
    }
}
