using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;

using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.AccessControl {
	/// <summary>
	/// Users, groups and per-newsgroup permissions: answers AUTHINFO, refuses commands on
	/// newsgroups the connection may not use, hides invisible groups from lists, stamps posts
	/// with the poster's profile and refuses blacklisted clients.
	/// </summary>
	/// <remarks>
	/// Declared basic: the membership providers, the web UI, the admin sites and the upgrade tool
	/// use it without checking that it loaded. It runs before the core commands, and after them
	/// to check retrieved articles and count posts.
	/// </remarks>
	[BrariZoModule("Access Control", "Controls who may read, post to and see your newsgroups", 5, 0, 2, 1, true)]
	public class AccessControlModule:MarshalByRefObject, IModuleServer {
		private const string USER_METADATA_HEADER="X-BrariZo-UserMetaData";

		private static AccessControlModule _oCurrent;
		private static List<string> _oCustomPermissions=new List<string>();

		private AccessControlSettings _oSettings;
		private Dictionary<string, AvatarToXFace> _oXFaces;

		public AccessControlModule() {
			_oXFaces=new Dictionary<string, AvatarToXFace>();
			_oCurrent=this;
		}

		public override object InitializeLifetimeService() {
			return null;
		}

		#region Static members
		public static AccessControlModule Current {
			get {
				return _oCurrent;
			}
		}

		/// <summary>
		/// Other modules name their own newsgroup permissions here, often before this module
		/// exists; permissions then grant them by name (DefaultPermission.GroupPermissions).
		/// </summary>
		public static void RegisterCustomNewsgroupPermission(string permission) {
			lock(_oCustomPermissions) {
				if(!_oCustomPermissions.Contains(permission)) {
					_oCustomPermissions.Add(permission);
				}
			}
		}

		public static IList<string> CustomNewsgroupPermissions {
			get {
				lock(_oCustomPermissions) {
					return new List<string>(_oCustomPermissions);
				}
			}
		}

		/// <summary>
		/// Makes the web request's Windows account the thread's principal. Windows accounts exist
		/// only on Windows: elsewhere this does nothing, so no Windows identity is ever given.
		/// </summary>
		public static void LogonWindowsUser(ConnectionData connection) {
			if(Environment.OSVersion.Platform != PlatformID.Win32NT || HttpContext.Current == null) {
				return;
			}
			WindowsIdentity oIdentity=HttpContext.Current.Request.LogonUserIdentity;
			if(oIdentity != null && oIdentity.IsAuthenticated) {
				Thread.CurrentPrincipal=new WindowsPrincipal(oIdentity);
			}
		}
		#endregion

		#region Settings
		public ModuleSettings Settings {
			get {
				if(_oSettings == null) {
					_oSettings=new AccessControlSettings(true);
				}
				return _oSettings;
			}
			set {
				_oSettings=(AccessControlSettings)value;
			}
		}

		private AccessControlSettings.ServerSetting GetServerSetting(VirtualServer server) {
			if(server == null) {
				server=CoreService.Current.VirtualServerCache.MainServer;
			}
			return (AccessControlSettings.ServerSetting)Settings[server];
		}
		#endregion

		#region Principals and permissions
		/// <summary>
		/// The principals every provider finds for the connection, the user database's first.
		/// </summary>
		public IPrincipal[] GetPrincipalsFromConnection(ConnectionData connection) {
			List<IPrincipal> oPrincipals=new List<IPrincipal>();
			AccessRequest oRequest=new AccessRequest(connection);
			foreach(IAccessControlProvider oProvider in _oSettings.Providers) {
				AccessResult oResult=oProvider.Authenticate(oRequest);
				if(oResult == null || oResult.Principals == null) {
					continue;
				}
				foreach(IPrincipal oPrincipal in oResult.Principals) {
					if(!oPrincipals.Contains(oPrincipal)) {
						oPrincipals.Add(oPrincipal);
					}
				}
			}
			return oPrincipals.ToArray();
		}

		public IPrincipal[] GetPrincipalsFromUsername(VirtualServer server, string username) {
			List<IPrincipal> oPrincipals=new List<IPrincipal>();
			foreach(DefaultPrincipal oPrincipal in GetServerSetting(server).UserDatabase.GetCandidatePrincipals(username, null)) {
				// The candidates include the principals without a user name.
				if(oPrincipal.Username != null && oPrincipal.Username == username) {
					oPrincipals.Add(oPrincipal);
				}
			}
			return oPrincipals.ToArray();
		}

		public IPrincipal[] GetPrincipalsFromEmail(VirtualServer server, string email) {
			List<IPrincipal> oPrincipals=new List<IPrincipal>();
			foreach(DefaultPrincipal oPrincipal in GetServerSetting(server).UserDatabase.GetCandidatePrincipals(null, email)) {
				if(oPrincipal.EMailAddress != null && StringComparer.InvariantCultureIgnoreCase.Compare(oPrincipal.EMailAddress, email) == 0) {
					oPrincipals.Add(oPrincipal);
				}
			}
			return oPrincipals.ToArray();
		}

		/// <summary>
		/// The connection's first principal with a profile, or null.
		/// </summary>
		public IPrincipalMetaData GetUserMetaData(ConnectionData connection) {
			foreach(IPrincipal oPrincipal in GetPrincipalsFromConnection(connection)) {
				IPrincipalMetaData oMetaData=oPrincipal as IPrincipalMetaData;
				if(oMetaData != null && oMetaData.EnableMetaData) {
					return oMetaData;
				}
			}
			return null;
		}

		/// <summary>
		/// The user of the server whose profile ID (the X-BrariZo-UserMetaData value) is given;
		/// null for an unknown or malformed ID.
		/// </summary>
		public IPrincipalMetaData GetUserMetaData(string metaDataId, VirtualServer server) {
			Guid oID;
			try {
				oID=new Guid(metaDataId);
			}
			catch(FormatException) {
				return null;
			}
			catch(ArgumentNullException) {
				return null;
			}
			return GetServerSetting(server).UserDatabase[oID];
		}

		/// <summary>
		/// The permissions of the connection's server that name a role of one of its principals.
		/// </summary>
		private List<DefaultPermission> GetPermissions(ConnectionData connection) {
			IPrincipal[] oPrincipals=GetPrincipalsFromConnection(connection);
			List<DefaultPermission> oPermissions=new List<DefaultPermission>();
			foreach(DefaultPermission oPermission in GetServerSetting(connection.VirtualServer).Permissions) {
				foreach(string strRole in oPermission.Roles) {
					bool bInRole=false;
					foreach(IPrincipal oPrincipal in oPrincipals) {
						if(oPrincipal.IsInRole(strRole)) {
							bInRole=true;
							break;
						}
					}
					if(bInRole) {
						oPermissions.Add(oPermission);
						break;
					}
				}
			}
			return oPermissions;
		}

		private static bool IsGranted(List<DefaultPermission> permissions, string newsgroup, NewsgroupPermission permission) {
			foreach(DefaultPermission oPermission in permissions) {
				if(oPermission.IsGranted(newsgroup, permission)) {
					return true;
				}
			}
			return false;
		}

		public bool HasGenericNewsgroupPermission(ConnectionData connection, NewsgroupPermission permission, Newsgroup newsgroup) {
			return IsGranted(GetPermissions(connection), newsgroup.Name, permission);
		}

		public bool HasCustomNewsgroupPermission(ConnectionData connection, Newsgroup newsgroup, string permission) {
			foreach(DefaultPermission oPermission in GetPermissions(connection)) {
				if(oPermission.IsGranted(newsgroup.Name, permission)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The newsgroups of the connection's server that match the wildmat (a comma list is
		/// allowed) and on which the permission is granted.
		/// </summary>
		public RemoteCollection<Newsgroup> GetAllowedNewsgroups(ConnectionData connection, NewsgroupPermission permission, string wildmat) {
			List<DefaultPermission> oPermissions=GetPermissions(connection);
			Wildmat oWildmat=Wildmat.Compile(wildmat);
			RemoteCollection<Newsgroup> oAllowed=new RemoteCollection<Newsgroup>();
			foreach(Newsgroup oNewsgroup in connection.VirtualServer.Newsgroups) {
				if(oWildmat.Match(oNewsgroup.Name) && IsGranted(oPermissions, oNewsgroup.Name, permission)) {
					oAllowed.Add(oNewsgroup);
				}
			}
			return oAllowed;
		}
		#endregion

		#region User management
		/// <summary>
		/// Signs up a user: refused when signups are off or the name is taken; the user waits in
		/// the pending queue until activated. Returns the activation tokens.
		/// </summary>
		public string[] CreatePrincipal(string username, string password, string email, VirtualServer server) {
			AccessControlSettings.ServerSetting oSetting=GetServerSetting(server);
			if(!oSetting.EnableSignups) {
				throw new InvalidOperationException("Signups are not enabled on this server");
			}
			GenericPrincipal oPrincipal=oSetting.CreateGenericPrincipal();
			oPrincipal.EMailAddress=email;
			oPrincipal.EnableMetaData=true;
			// Checked against the users first, then against the pending queue, which keeps it.
			oSetting.UserDatabase.SetupPrincipal(oPrincipal, username, password, oPrincipal.NetAddress, oPrincipal.SubnetMask, null, false);
			oSetting.PrincipalModerationQueue.SetupPrincipal(oPrincipal, username, password, oPrincipal.NetAddress, oPrincipal.SubnetMask, null, true);
			return new string[] { oPrincipal.ID.ToString() };
		}

		public void DeletePrincipal(string token, VirtualServer server) {
			UserDatabase oQueue=GetServerSetting(server).PrincipalModerationQueue;
			DefaultPrincipal oPrincipal=oQueue[new Guid(token)];
			if(oPrincipal != null) {
				oQueue.Delete(oPrincipal);
			}
		}

		public bool ChangePassword(string username, string oldPassword, string newPassword, VirtualServer server) {
			foreach(IPrincipal oPrincipal in GetPrincipalsFromUsername(server, username)) {
				GenericPrincipal oUser=oPrincipal as GenericPrincipal;
				if(oUser != null && oUser.GetType() == typeof(GenericPrincipal) && oldPassword != null &&
					(oUser.Password == PersistentPrincipal.EncryptPassword(oldPassword) || oUser.Password == PersistentPrincipal.EncryptPasswordv3(oldPassword))) {
					oUser.SetPassword(newPassword);
					oUser.Save();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gives the users with this e-mail address the new password; the caller mails it.
		/// </summary>
		public bool ResetPassword(string email, string newPassword, VirtualServer server) {
			bool bReset=false;
			foreach(IPrincipal oPrincipal in GetPrincipalsFromEmail(server, email)) {
				GenericPrincipal oUser=oPrincipal as GenericPrincipal;
				if(oUser != null && oUser.GetType() == typeof(GenericPrincipal)) {
					oUser.SetPassword(newPassword);
					oUser.Save();
					bReset=true;
				}
			}
			return bReset;
		}
		#endregion

		#region IModuleServer
		public void ServerStarted(VirtualServer server) {
		}

		public void ServerStopped(VirtualServer server) {
		}

		/// <summary>
		/// Refuses clients on the server's blacklist, and clients without a reverse DNS name when
		/// the global settings ask for one.
		/// </summary>
		public void UserConnected(ConnectionData connection, ResponseData response) {
			if(connection.IsInternal) {
				return;
			}
			AccessControlSettings.ServerSetting oSetting=GetServerSetting(connection.VirtualServer);
			if(oSetting.BlacklistAddresses.IsInRange(connection.ClientAddress)) {
				response.ResponseCode=ResponseCode.ServerNotReady;
				response.ResponseLine="Access denied - your address is blacklisted";
			}
			else if(_oSettings.RequireReverseDNS && connection.ClientHost == null) {
				response.ResponseCode=ResponseCode.ServerNotReady;
				response.ResponseLine="Access denied - your address has no reverse DNS name";
			}
		}

		public void UserDisconnected(ConnectionData connection) {
		}

		public void BeforeExecuteCommand(ConnectionData connection) {
			if(connection.CurrentResponse.ResponseCode != ResponseCode.BadCommand) {
				return;
			}
			CommandData oCommand=connection.CurrentCommand;
			string strCommand=oCommand.Command.ToUpper(CultureInfo.InvariantCulture);
			if(strCommand == "AUTHINFO") {
				ProcessAuthInfo(connection);
				return;
			}
			if(connection.IsInternal) {
				return;
			}
			switch(strCommand) {
				case "GROUP":
				case "LISTGROUP":
					// A group that does not exist is left to the core's answer.
					Newsgroup oGroup=oCommand.Parameters.Count == 1 ? connection.VirtualServer.Newsgroups[oCommand.Parameters[0]] : connection.CurrentGroup;
					if(oGroup != null && !HasGenericNewsgroupPermission(connection, NewsgroupPermission.Select, oGroup)) {
						Refuse(connection);
					}
					break;

				case "XOVER":
				case "XHDR":
					if(strCommand == "XHDR" && oCommand.Parameters.Count == 2 && oCommand.Parameters[1].StartsWith("<")) {
						// By message-id the article's own groups count, not the current one.
						NewsArticle oArticle=connection.VirtualServer.Articles[oCommand.Parameters[1]];
						if(oArticle != null && !IsGrantedOnAny(connection, oArticle, NewsgroupPermission.Read)) {
							Refuse(connection);
						}
					}
					else if(connection.CurrentGroup != null && !HasGenericNewsgroupPermission(connection, NewsgroupPermission.Read, connection.CurrentGroup)) {
						Refuse(connection);
					}
					break;

				case "NEWNEWS":
					// Only the groups the connection may read are searched.
					if(oCommand.Parameters.Count > 0) {
						StringBuilder oNames=new StringBuilder();
						foreach(Newsgroup oNewsgroup in GetAllowedNewsgroups(connection, NewsgroupPermission.Read, oCommand.Parameters[0])) {
							if(oNames.Length > 0) {
								oNames.Append(',');
							}
							oNames.Append(oNewsgroup.Name);
						}
						if(oNames.Length == 0) {
							Refuse(connection);
						}
						else {
							oCommand.Parameters[0]=oNames.ToString();
						}
					}
					break;

				case "LIST":
				case "NEWGROUPS":
					connection.CurrentResponse.AddMultilineResponseFilter(new VisibleGroupFilter(GetPermissions(connection)));
					break;

				case "POST":
					if(oCommand.PostedArticle != null) {
						// A follow-up needs Reply, a new thread Post, on every group it is sent to.
						NewsgroupPermission ePermission=string.IsNullOrEmpty(oCommand.PostedArticle.GetSingleHeaderString(Headers.References)) ? NewsgroupPermission.Post : NewsgroupPermission.Reply;
						if(!IsGrantedOnAll(connection, oCommand.PostedArticle, ePermission)) {
							Refuse(connection);
						}
						else {
							StampArticle(connection, oCommand.PostedArticle);
						}
					}
					break;

				case "IHAVE":
				case "TAKETHIS":
					if(oCommand.PostedArticle != null && !IsGrantedOnAll(connection, oCommand.PostedArticle, NewsgroupPermission.Feed)) {
						Refuse(connection);
					}
					break;
			}
		}

		/// <summary>
		/// Withdraws an article the connection may not read, and counts a post for its poster.
		/// </summary>
		public void AfterExecuteCommand(ConnectionData connection) {
			if(connection.IsInternal) {
				return;
			}
			ResponseData oResponse=connection.CurrentResponse;
			if(oResponse.RetrievedArticle != null && !IsGrantedOnAny(connection, oResponse.RetrievedArticle, NewsgroupPermission.Read)) {
				oResponse.ResponseBytes=null;
				oResponse.RetrievedArticle=null;
				Refuse(connection);
			}
			else if(oResponse.ResponseCode == ResponseCode.ArticlePosted && connection.CurrentCommand.PostedArticle != null &&
				connection.CurrentCommand.Command.ToUpper(CultureInfo.InvariantCulture) == "POST") {
				DefaultPrincipal oPrincipal=GetUserMetaData(connection) as DefaultPrincipal;
				if(oPrincipal != null) {
					oPrincipal.PostedArticle(connection.CurrentCommand.PostedArticle);
				}
			}
		}
		#endregion

		#region Command helpers
		/// <summary>
		/// 480 asks a client that has not logged in to do so; a logged-in one gets 502.
		/// </summary>
		private static void Refuse(ConnectionData connection) {
			connection.CurrentResponse.ResponseCode=connection.UserNameValid ? ResponseCode.PermissionDenied : ResponseCode.AuthRequired;
		}

		private void ProcessAuthInfo(ConnectionData connection) {
			CommandData oCommand=connection.CurrentCommand;
			AccessControlSettings.ServerSetting oSetting=GetServerSetting(connection.VirtualServer);
			string strType=oCommand.Parameters.Count > 0 ? oCommand.Parameters[0].ToUpper(CultureInfo.InvariantCulture) : null;

			if(strType == "GENERIC") {
				// NTLM needs Windows accounts, which this build does not provide: it fails closed.
				connection.CurrentResponse.ResponseCode=oSetting.AllowNTLMAuth ? ResponseCode.InternalError : ResponseCode.PermissionDenied;
				connection.CurrentResponse.ResponseLine="NTLM authentication is not available";
				return;
			}
			if(strType != "USER" && strType != "PASS" || oCommand.Parameters.Count < 2) {
				if(strType == "PASS") {
					// A PASS without a password leaves the connection anonymous, as a refused one does.
					connection.UserName=null;
					connection.Password=null;
					connection.UserNameValid=false;
				}
				connection.CurrentResponse.ResponseCode=ResponseCode.SyntaxError;
				return;
			}
			// The command line was split on spaces; a name or password may hold some.
			string[] oWords=new string[oCommand.Parameters.Count - 1];
			for(int i=1; i < oCommand.Parameters.Count; i++) {
				oWords[i - 1]=oCommand.Parameters[i];
			}
			string strValue=string.Join(" ", oWords);
			if(!oSetting.AllowPlaintextAuth) {
				connection.CurrentResponse.ResponseCode=ResponseCode.PermissionDenied;
				connection.CurrentResponse.ResponseLine="Plain text authentication is not allowed";
				return;
			}
			connection.UserNameValid=false;
			if(strType == "USER") {
				// The password stays empty until AUTHINFO PASS brings it.
				connection.UserName=strValue;
				connection.Password=string.Empty;
				connection.CurrentResponse.ResponseCode=ResponseCode.AuthIncomplete;
				return;
			}
			if(connection.UserName == null) {
				connection.CurrentResponse.ResponseCode=ResponseCode.AuthRejected;
				return;
			}
			connection.Password=strValue;
			foreach(IPrincipal oPrincipal in GetPrincipalsFromConnection(connection)) {
				DefaultPrincipal oDefault=oPrincipal as DefaultPrincipal;
				string strName=oDefault != null ? oDefault.Username : oPrincipal.Identity.Name;
				if(strName != null && StringComparer.InvariantCultureIgnoreCase.Compare(strName, connection.UserName) == 0) {
					connection.UserNameValid=true;
					break;
				}
			}
			if(connection.UserNameValid) {
				connection.CurrentResponse.ResponseCode=ResponseCode.AuthAccepted;
			}
			else {
				// A refused log-in leaves the connection anonymous.
				connection.UserName=null;
				connection.Password=null;
				connection.CurrentResponse.ResponseCode=ResponseCode.AuthRejected;
			}
		}

		private bool IsGrantedOnAll(ConnectionData connection, NewsArticle article, NewsgroupPermission permission) {
			List<DefaultPermission> oPermissions=GetPermissions(connection);
			foreach(string strName in GetNewsgroupNames(article)) {
				// Groups this server does not carry are left to the core.
				if(connection.VirtualServer.Newsgroups[strName] != null && !IsGranted(oPermissions, strName, permission)) {
					return false;
				}
			}
			return true;
		}

		private bool IsGrantedOnAny(ConnectionData connection, NewsArticle article, NewsgroupPermission permission) {
			List<DefaultPermission> oPermissions=GetPermissions(connection);
			foreach(string strName in GetNewsgroupNames(article)) {
				if(IsGranted(oPermissions, strName, permission)) {
					return true;
				}
			}
			return false;
		}

		private static string[] GetNewsgroupNames(NewsArticle article) {
			string strNewsgroups=article.Newsgroups;
			if(strNewsgroups == null) {
				return new string[0];
			}
			string[] oNames=strNewsgroups.Split(',');
			for(int i=0; i < oNames.Length; i++) {
				oNames[i]=oNames[i].Trim();
			}
			return oNames;
		}

		/// <summary>
		/// Puts the poster's profile ID, and the X-Face of the avatar, on the article; a profile ID
		/// the client wrote itself is removed.
		/// </summary>
		private void StampArticle(ConnectionData connection, NewsArticle article) {
			article.DeleteHeaderValue(USER_METADATA_HEADER);
			IPrincipalMetaData oMetaData=GetUserMetaData(connection);
			if(oMetaData == null) {
				return;
			}
			article.SetHeaderValue(USER_METADATA_HEADER, oMetaData.MetaDataID);
			if(!string.IsNullOrEmpty(oMetaData.AvatarUrl)) {
				AvatarToXFace oXFace;
				lock(_oXFaces) {
					if(!_oXFaces.TryGetValue(oMetaData.AvatarUrl, out oXFace)) {
						oXFace=new AvatarToXFace(oMetaData.AvatarUrl);
						_oXFaces.Add(oMetaData.AvatarUrl, oXFace);
					}
				}
				string strXFace=oXFace.XFace;
				if(strXFace != null) {
					article.SetHeaderValue("X-Face", strXFace);
				}
			}
		}
		#endregion

		#region VisibleGroupFilter
		/// <summary>
		/// Drops the lines of a group list (LIST, LIST ACTIVE, LIST NEWSGROUPS, NEWGROUPS) whose
		/// group, the first word, is not visible to the connection.
		/// </summary>
		private class VisibleGroupFilter:IMultilineResponseFilter {
			private List<DefaultPermission> _oPermissions;

			public VisibleGroupFilter(List<DefaultPermission> permissions) {
				_oPermissions=permissions;
			}

			public byte[] FilterLine(byte[] line) {
				string strLine=Encoding.UTF8.GetString(line);
				int iEnd=strLine.IndexOfAny(new char[] { ' ', '\t' });
				string strName=iEnd < 0 ? strLine : strLine.Substring(0, iEnd);
				return IsGranted(_oPermissions, strName, NewsgroupPermission.Visible) ? line : null;
			}
		}
		#endregion
	}
}
