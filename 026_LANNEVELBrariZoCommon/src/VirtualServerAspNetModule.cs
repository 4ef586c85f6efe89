using LANNEVEL.Common.AspNetHandler;


namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// This class extends the base <see cref="LANNEVEL.Common.AspNetHandler.IpAspNetModule{T}"/> class. It
	/// processes requests with <see cref="VirtualServerAspNetHandler"/> instances that are given the
	/// VirtualServer property of this class.
	/// </summary>
	public class VirtualServerAspNetModule : IpAspNetModule<VirtualServerAspNetHandler>
	{
		#region Variables/Properties
		/// <summary>
		/// The virtual server to serve requests on
		/// </summary>
		VirtualServer _oServer;

		/// <summary>
		/// The virtual server to serve requests on
		/// </summary>
		public VirtualServer VirtualServer
		{
			get { return _oServer; }
			set { _oServer = value; }
		}

		/// <summary>
		/// This method sets the <see cref="VirtualServerAspNetHandler.VirtualServer"/> to be used by
		/// the handler created by this instance of the module.
		/// </summary>
		protected override void SetupHandler()
		{
			base.SetupHandler();
			// The handler is created by the base setup, so the virtual server can only be assigned
			// after that call returns.
			Handler.VirtualServer = VirtualServer;
		}
		#endregion
	}
}
