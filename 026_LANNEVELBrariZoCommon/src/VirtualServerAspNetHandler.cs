using LANNEVEL.Common.AspNetHandler;

using System.Web;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// This handler makes its virtual server the current virtual server before processing a request.
	/// </summary>
	public class VirtualServerAspNetHandler : AspNetHandler
	{
		#region Variables/Properties
		/// <summary>
		/// This is the IIS virtual server to serve requests on
		/// </summary>
		VirtualServer _oVirtualServer;

		/// <summary>
		/// Default constructor, does nothing
		/// </summary>
		public VirtualServerAspNetHandler()
		{
		}

		/// <summary>
		/// This is the IIS virtual server to serve requests on
		/// </summary>
		public VirtualServer VirtualServer
		{
			get { return _oVirtualServer; }
			set { _oVirtualServer = value; }
		}
		#endregion


		#region Process Request
		protected override void ProcessRequest(System.Web.HttpWorkerRequest request)
		{
			// The virtual server is made current before the base class processes the request, so
			// code run during processing sees this handler's server.
			VirtualServer.Current = VirtualServer;
			base.ProcessRequest (request);
		}
		#endregion
	}
}
