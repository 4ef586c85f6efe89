/*
 * Hosts an ASP.NET handler and, each time the base sets one up, hands it the virtual server
 * assigned to this host.
 */
using LANNEVEL.Common.AspNetHandler;

namespace LANNEVEL.BrariZo.Common
{
	public class VirtualServerAspNetServer : LANNEVEL.Common.AspNetHandler.AspNetServer<VirtualServerAspNetHandler>
	{
		private VirtualServer _oServer;

		public VirtualServer VirtualServer
		{
			get
			{
				return _oServer;
			}
			set
			{
				_oServer = value;
			}
		}

		protected override void SetupHandler()
		{
			base.SetupHandler ();
			Handler.VirtualServer = _oServer;
		}
	}
}
