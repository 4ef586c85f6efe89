/*
 * Models newsgroup access rules. A DefaultPermission holds flag rights, a list of named rights and
 * a compiled newsgroup pattern, and it grants a request only when the requested right is held and
 * the newsgroup name matches that pattern. ServerPermission pairs a server number with a list of
 * permission strings, and ServerPermissions is a typed collection of them. All these types derive
 * from MarshalByRefObject, so remoting clients reach instances by reference rather than by copy.
 */
using System;
using System.Xml.Serialization;
using System.Collections;

using LANNEVEL.Common.Collections;
using LANNEVEL.Common.Storage;
using LANNEVEL.Common.Storage.Serializer;
using LANNEVEL.Common.Scripting;
using LANNEVEL.BrariZo.Common;
using Wildmat=LANNEVEL.BrariZo.Common.Wildmat;
using ArrayList=System.Collections.ArrayList;


namespace LANNEVEL.BrariZo.AccessControl {
	#region Class ServerPermission
	public class ServerPermission:MarshalByRefObject {
		public ServerPermission() {
			_oPermissions=new RemoteStringCollection();
		}

		private int _iServer;
		private RemoteStringCollection _oPermissions;

		public int Server {
			get {
				return _iServer;
			}
			set {
				_iServer=value;
			}
		}
		public RemoteStringCollection Permissions {
			get {
				return _oPermissions;
			}
			set {
				_oPermissions=value;
			}
		}
	}
	#endregion
	#region Class ServerPermissions
	public class ServerPermissions:RemoteCollection {
		public ServerPermissions() {
		}

		public new ServerPermission this[int index] {
			get {
				return (ServerPermission)base[index];
			}
			set {
				base[index]=value;
			}
		}

		/// <summary>
		/// Only builds an empty ServerPermission; the caller still has to add it to the collection.
		/// </summary>
		public ServerPermission CreateNew() {
			return new ServerPermission();
		}
	}
	#endregion
	#region Class Permission
	public abstract class Permission:MarshalByRefObject {
		public Permission() {
		}
		/// <summary>
		/// Both overloads answer whether this rule allows a right on the named newsgroup: one takes
		/// a flag value, the other a named permission string.
		/// </summary>
		public abstract bool IsGranted(string newsgroup, NewsgroupPermission permission);
		public abstract bool IsGranted(string newsgroup, string permission);
	}
	#endregion
	#region Class DefaultPermission
	public class DefaultPermission:Permission, IObjectWithIdentity {
		public DefaultPermission() {
			// Every new rule gets a fresh identifier, so two rules created with identical settings
			// still stay distinct.
			_oID=Guid.NewGuid();
			_strName="New permissions";
			_oRoles=new RemoteStringCollection();
			_oGroupPermissions=new RemoteStringCollection();
		}

		private Guid _oID;
		private string _strName;

		
		private RemoteStringCollection _oRoles;

		private string _strWildmat;
		/// <summary>
		/// Compiled form of _strWildmat, refreshed by the Wildmat setter; IsGranted matches against
		/// it, so a pattern must be assigned before any check.
		/// </summary>
		private Wildmat _oWildmat;
		private NewsgroupPermission _eNewsgroupPermissions;
		private RemoteStringCollection _oGroupPermissions;

		private AccessControlSettings.ServerSetting _oSettings;

		#region Settings
		internal AccessControlSettings.ServerSetting Settings {
			get {
				return _oSettings;
			}
			set {
				_oSettings=value;
			}
		}
		#endregion
		#region ID
		public Guid ID {
			get {
				return _oID;
			}
			set {
				_oID=value;
			}
		}
		#endregion
		#region Name
		public string Name {
			get {
				return _strName;
			}
			set {
				_strName=value;
			}
		}
		#endregion
		#region Roles, Wildmat
		public RemoteStringCollection Roles {
			get {
				return _oRoles;
			}
			set {
				_oRoles=value;
			}
		}

		public string Wildmat {
			get {
				return _strWildmat;
			}
			set {
				_strWildmat=value;
				_oWildmat=Common.Wildmat.Compile(value);
			}
		}
		#endregion
		#region NewsgroupPermissions
		/// <summary>
		/// The combined flag value is not written to XML; it round-trips through the Read, Post,
		/// Feed and Reply booleans, which are public read/write properties and so are serialized
		/// one by one.
		/// </summary>
		[XmlIgnore]
		public NewsgroupPermission NewsgroupPermissions {
			get {
				return _eNewsgroupPermissions;
			}
			set {
				_eNewsgroupPermissions=value;
			}
		}
		
		/// <summary>
		/// True when any bit of the argument is stored; e.g. with Read|Post stored, asking for Post
		/// gives a nonzero AND and returns true.
		/// </summary>
		private bool GetPermission(NewsgroupPermission permission) {
			return (_eNewsgroupPermissions & permission) != 0;
		}
		
		private void SetPermission(NewsgroupPermission permission, bool value) {
			if(value) {
				_eNewsgroupPermissions|=permission;
			}
			else {
				// Clears by ANDing with the complement, so only the given bits are removed and
				// every other flag is kept.
				_eNewsgroupPermissions=(NewsgroupPermission)
					(_eNewsgroupPermissions & ~permission);
			}
		}

		public bool Read {
			get {
				return GetPermission(NewsgroupPermission.Read);
			}
			set {
				SetPermission(NewsgroupPermission.Read, value);
			}
		}
		public bool Post {
			get {
				return GetPermission(NewsgroupPermission.Post);
			}
			set {
				SetPermission(NewsgroupPermission.Post, value);
			}
		}
		public bool Feed {
			get {
				return GetPermission(NewsgroupPermission.Feed);
			}
			set {
				SetPermission(NewsgroupPermission.Feed, value);
			}
		}
		public bool Reply {
			get {
				return GetPermission(NewsgroupPermission.Reply);
			}
			set {
				SetPermission(NewsgroupPermission.Reply, value);
			}
		}
		#endregion
		#region GroupPermissions
		public RemoteStringCollection GroupPermissions {
			get {
				return _oGroupPermissions;
			}
			set {
				_oGroupPermissions=value;
			}
		}
		#endregion

		#region IsGranted
		public override bool IsGranted(string newsgroup, NewsgroupPermission permission) {
			// The flag test passes if any requested bit is held, and the newsgroup must also match
			// the compiled pattern.
			return ((this.NewsgroupPermissions & permission) != 0 && _oWildmat.Match(newsgroup)); 
		}
		public override bool IsGranted(string newsgroup, string permission) {
			// Named rights are looked up in GroupPermissions with Contains, independently of the
			// flag bits.
			return this.GroupPermissions.Contains(permission) && this._oWildmat.Match(newsgroup);
		}
		#endregion
	}
	#endregion
}
