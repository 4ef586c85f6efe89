using System;
using System.Security.Principal;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.AccessControl {
	/// <summary>
	/// Finds the principals a connection is entitled to. DefaultProvider reads the user database;
	/// plug-ins listed in the global settings add their own.
	/// </summary>
	public interface IAccessControlProvider {
		AccessResult Authenticate(AccessRequest request);
	}

	/// <summary>
	/// What a provider is asked about: the connection with its address, user name, password and
	/// e-mail address.
	/// </summary>
	[Serializable]
	public class AccessRequest {
		private ConnectionData _oConnection;

		public AccessRequest(ConnectionData connection) {
			_oConnection=connection;
		}

		public ConnectionData Connection {
			get {
				return _oConnection;
			}
		}
	}

	/// <summary>
	/// The principals a provider matched; none when it knows nothing of the connection.
	/// </summary>
	[Serializable]
	public class AccessResult {
		private IPrincipal[] _oPrincipals;

		public AccessResult(IPrincipal[] principals) {
			_oPrincipals=principals;
		}

		public IPrincipal[] Principals {
			get {
				return _oPrincipals;
			}
		}
	}

	/// <summary>
	/// The principals of the connection's virtual server (the global settings for the main server)
	/// that are enabled and authenticate the connection: its named user with the right password,
	/// the users without a name (anonymous, address and host rules) and e-mail matches.
	/// </summary>
	public class DefaultProvider:IAccessControlProvider {
		private AccessControlSettings _oSettings;

		public DefaultProvider(AccessControlSettings settings) {
			_oSettings=settings;
		}

		public AccessResult Authenticate(AccessRequest request) {
			ConnectionData oConnection=request.Connection;
			VirtualServer oServer=oConnection.VirtualServer == null ? CoreService.Current.VirtualServerCache.MainServer : oConnection.VirtualServer;
			AccessControlSettings.ServerSetting oSetting=(AccessControlSettings.ServerSetting)_oSettings[oServer];

			// An empty name still selects the rows without a user name, instead of every row.
			// The list is read in full first, so no reader is open while a principal works.
			System.Collections.Generic.List<DefaultPrincipal> oCandidates=new System.Collections.Generic.List<DefaultPrincipal>(
				oSetting.UserDatabase.GetCandidatePrincipals(oConnection.UserName == null ? string.Empty : oConnection.UserName, oConnection.EmailAddress));
			System.Collections.Generic.List<IPrincipal> oMatched=new System.Collections.Generic.List<IPrincipal>();
			foreach(DefaultPrincipal oPrincipal in oCandidates) {
				if(oPrincipal.Enabled && oPrincipal.Authenticate(oConnection)) {
					oMatched.Add(oPrincipal);
				}
			}
			return new AccessResult(oMatched.ToArray());
		}
	}
}
