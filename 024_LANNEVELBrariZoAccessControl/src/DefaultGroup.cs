/*
 * Holds a group's ID, name, default flag and the groups it belongs to, which permissions name as
 * roles. Parent groups are kept in one of two forms: saved IDs set through MemberOf, or group
 * objects in Groups. Groups turns the IDs into objects on first read after Settings is assigned,
 * so Settings must be set before membership is checked.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.AccessControl {
	#region Class DefaultGroup
	/// <summary>
	/// A named group of users and groups. Permissions name groups as their roles.
	/// </summary>
	public class DefaultGroup:MarshalByRefObject, IMember, IObjectWithIdentity {
		public DefaultGroup() {
			_oID=Guid.NewGuid();
			_strName="New group";
			_oGroups=new RemoteCollection();
		}

		private Guid _oID;
		private string _strName;
		/// <summary>
		/// Parent IDs still waiting to be resolved; null once Groups has resolved them.
		/// </summary>
		private Guid[] _oGroupIDs;
		private RemoteCollection _oGroups;
		private bool _bDefault;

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
		#region ID, Name, Default
		public Guid ID {
			get {
				return _oID;
			}
			set {
				_oID=value;
			}
		}

		public string Name {
			get {
				return _strName;
			}
			set {
				_strName=value;
			}
		}

		/// <summary>
		/// New users join every default group.
		/// </summary>
		public bool Default {
			get {
				return _bDefault;
			}
			set {
				_bDefault=value;
			}
		}
		#endregion
		#region Groups & IsMemberOf
		public Guid[] MemberOf {
			get {
				// While IDs are pending they are returned unchanged, so membership survives even
				// if Settings was never set.
				if(_oGroupIDs != null) {
					return _oGroupIDs;
				}
				List<Guid> oIDs=new List<Guid>();
				foreach(DefaultGroup oGroup in _oGroups) {
					oIDs.Add(oGroup.ID);
				}
				return oIDs.ToArray();
			}
			set {
				_oGroupIDs=value;
			}
		}

		[XmlIgnore]
		public RemoteCollection Groups {
			get {
				// Without Settings the pending IDs are kept, and the collection is returned as it
				// stands, empty for a new group.
				if(_oGroupIDs != null && _oSettings != null) {
					// The saved IDs become the groups they name, once the settings are known;
					// IDs of groups that no longer exist are dropped.
					_oGroups.Clear();
					foreach(Guid oID in _oGroupIDs) {
						DefaultGroup oGroup=_oSettings.GetGroup(oID);
						if(oGroup != null && !_oGroups.Contains(oGroup)) {
							_oGroups.Add(oGroup);
						}
					}
					_oGroupIDs=null;
				}
				return _oGroups;
			}
		}

		/// <summary>
		/// Checks ancestors too: if A is in B and B is in C, A.IsMemberOf(C) is true through B.
		/// </summary>
		public bool IsMemberOf(DefaultGroup group) {
			if(Groups.Contains(group)) {
				return true;
			}
			foreach(DefaultGroup oItem in Groups) {
				if(oItem.IsMemberOf(group)) {
					return true;
				}
			}
			return false;
		}
		#endregion
		#region AddMember, RemoveMember
		/// <summary>
		/// Membership is stored on the member, in its Groups; adding an existing member changes
		/// nothing.
		/// </summary>
		public void AddMember(IMember member) {
			if(!member.Groups.Contains(this)) {
				member.Groups.Add(this);
			}
		}

		public void RemoveMember(IMember member) {
			member.Groups.Remove(this);
		}
		#endregion

		public override string ToString() {
			return _strName;
		}
	}
	#endregion
}
