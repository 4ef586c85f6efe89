/*
 * Holds the NNTP endpoint settings for each virtual server, keyed by server ID, and gives their
 * endpoint lists to the module when it starts a listener. There are no global settings, and the
 * main server is left out: reading its entry returns null and writing it is ignored. Every access
 * to the table locks it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using LANNEVEL.BrariZo.Common;
using LANNEVEL.Common.Collections;
using LANNEVEL.Common.TcpServer;

namespace LANNEVEL.BrariZo.NNTP
{
	public class NNTPSettings : ModuleSettings
	{
		private NNTPModule 							_oModule;
		private IDictionary<int, ServerEndPoint>	_oEndPointsByServer;

		public NNTPSettings()
		{
			_oEndPointsByServer = new Dictionary<int, ServerEndPoint>();
		}

        public override string[] ServerAdminSiteMapRoots
        {
			get { return new string[] { Properties.Resources.ServerAdminBindingsRoot }; }
		}
		
		[XmlIgnore]
		internal NNTPModule Module
		{
			get { return _oModule; }
			set { _oModule = value; }
		}
		
		public override void Load()
		{
			base.Load();
		}
		
		[XmlIgnore]
		public override ModuleSetting GlobalSettings
		{
			// The module has no global settings, so reads give null and writes are discarded.
			get { return null; }
			set { return; }
		}
		
		[XmlIgnore]
        public override ModuleSetting this[VirtualServer server]
		{
			get
			{
                // The main virtual server never gets NNTP endpoints.
                if (server == (VirtualServer)LANNEVEL.BrariZo.Common.CoreService.Current.VirtualServerCache.MainServer)
					return null;

				lock (_oEndPointsByServer)
				{
					ServerEndPoint	oEndPoint;

                    // A missing entry is created, added and then loaded under the lock, so
                    // concurrent readers all get the same instance.
                    if (!_oEndPointsByServer.TryGetValue(server.ID, out oEndPoint))
                    {
						oEndPoint = new ServerEndPoint();
                        oEndPoint.Server = server.ID;

                        _oEndPointsByServer.Add(server.ID, oEndPoint);
                        oEndPoint.Load();
					}

                    // Module is set on every read so entries created before the module was linked
                    // still get it.
                    oEndPoint.Module = Module;

					return oEndPoint;
				}
			}

			set
			{
                if (server == (VirtualServer)LANNEVEL.BrariZo.Common.CoreService.Current.VirtualServerCache.MainServer)
				{
					return; 
				}

				lock (_oEndPointsByServer)
				{
					// Adds a new entry or replaces an existing one; a value that is not a
					// ServerEndPoint throws InvalidCastException.
					_oEndPointsByServer[server.ID] = (ServerEndPoint) value;
				}
			}
		}

		public override bool DefinesServer(VirtualServer server)
		{
			lock (_oEndPointsByServer)
			{
                // True only once the indexer has created or stored an entry for this server ID.
                return _oEndPointsByServer.ContainsKey(server.ID);
			}
		}

        internal EndPoints GetEndPoints(VirtualServer server)
        {
			lock (_oEndPointsByServer)
			{
				ServerEndPoint	oEndPoint;

                // Unlike the indexer, this lookup never creates an entry; an unknown server yields
                // null, so no listener is started.
                if (_oEndPointsByServer.TryGetValue(server.ID, out oEndPoint))
                {
                    return oEndPoint.EndPoints;
                }
			}

            return null;
        }
	}
}
