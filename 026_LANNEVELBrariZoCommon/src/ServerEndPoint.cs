/*
 * Stores a module's settings for one virtual server: the server number and its endpoint list. On
 * Load it tells the module that a running server has started, and on Save that it has stopped. A
 * typed remote collection holds these settings.
 */
using System.Xml.Serialization;

using LANNEVEL.Common.TcpServer;

namespace LANNEVEL.BrariZo.Common
{
	public class ServerEndPoint : ModuleSetting
	{
		private IModuleServer _oModule;
		private int _iServer;
		private EndPoints _oEndPoints;

		public ServerEndPoint()
		{
			_oEndPoints = new EndPoints();
		}

		/// <summary>
		/// Excluded from XML serialization, so after deserialization Module stays null until it is
		/// assigned, and Load and Save then do nothing beyond the base.
		/// </summary>
		[XmlIgnore]
		public IModuleServer Module
		{
			get
			{
				return _oModule;
			}
			set
			{
				_oModule = value;
			}
		}

		public int Server
		{
			get
			{
				return _iServer;
			}
			set
			{
				_iServer = value;
			}
		}

		public EndPoints EndPoints
		{
			get
			{
				return _oEndPoints;
			}
			set
			{
				_oEndPoints = value;
			}
		}

		#region ModuleSetting Members

		public override void Load()
		{
			base.Load ();
			if(this.Module != null)
			{
				// Looks up the virtual server by the stored number; a missing or stopped server
				// gets no notification.
				VirtualServer server = CoreService.Current.VirtualServerCache[this.Server];
				if(server != null && server.Running)
				{
					this.Module.ServerStarted(server);
				}
			}
		}

		public override void  Save()
		{
			base.Save ();
			if(this.Module != null)
			{
				VirtualServer server = CoreService.Current.VirtualServerCache[this.Server];
				if(server != null && server.Running)
				{
					this.Module.ServerStopped(server);
				}
			}
		}

		#endregion
	}

	public class ServerEndPoints : LANNEVEL.Common.Collections.RemoteCollection
	{
		public ServerEndPoints() : base()
		{}

		public new ServerEndPoint this[int index]
		{
			get
			{
				return (ServerEndPoint)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
	}
}
