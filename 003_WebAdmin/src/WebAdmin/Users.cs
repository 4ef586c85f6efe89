/*
 * Exposes user, group, permission and plugin administration as SOAP web methods over the access
 * control module's global settings. Every call fetches those settings afresh through GetSettings,
 * and each change is persisted in one of two ways: groups, permissions and plugins are saved with
 * the whole module's settings through SaveSettings, while users are saved one at a time through
 * their own Save. The public non-web methods build lists, and the web methods copy those lists
 * into arrays for transport. User, Group, PermissionDetails and Member are transport types that
 * copy values out of the module's objects, and UpdateUser, UpdateGroup and UpdatePermission copy
 * values back in.
 */
using System;
using System.Collections.Generic;
using System.Web.Services;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.AccessControl;

namespace WebAdmin
{
	/// <summary>
	/// Web service whose methods each look up the access control settings again rather than holding
	/// state, so instances share nothing but the module's settings.
	/// </summary>
	[WebService(Namespace="http://www.zenbera.co.uk/brarizo/webservices/host")]
	[Microsoft.Web.Services3.Policy("ServicePolicy")]
	[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
	public class UsersService : WebService
	{
		public UsersService()
		{
		}

		/// <summary>
		/// Finds the access control module through the core service and casts its global settings
		/// to the concrete type; either cast throws InvalidCastException if the registered objects
		/// are of another type.
		/// </summary>
		private AccessControlSettings.GlobalSetting GetSettings()
		{
			AccessControlModule module = (AccessControlModule) CoreService.Current.GetModule(typeof(AccessControlModule));
			return (AccessControlSettings.GlobalSetting)module.Settings.GlobalSettings;
		}

		/// <summary>
		/// Persists the whole access control module's settings, so any change made to groups,
		/// permissions or plugins in memory is kept only after this runs.
		/// </summary>
		private void SaveSettings()
		{
			CoreService.Current.SaveSettings(typeof(AccessControlModule));
		}

		/// <summary>
		/// Wraps each configured plugin in a Plugin transport object, keeping the settings' order.
		/// </summary>
		public IList<Plugin> GetPluginList()
		{
			IList<Plugin> plugins = new List<Plugin>();

			foreach ( LANNEVEL.Common.Scripting.PluginConfiguration plugin in GetSettings().Plugins )
			{
				plugins.Add(Plugin.Create(plugin));
			}

			return plugins;
		}

		/// <summary>
		/// Web methods return arrays rather than IList because the XML serializer used by ASMX
		/// services cannot serialize interface types.
		/// </summary>
		[WebMethod]
		public Plugin[] GetPlugins()
		{
			IList<Plugin> plugins = GetPluginList();
			Plugin[] results = new Plugin[plugins.Count];
			plugins.CopyTo(results, 0);
			return results;
		}

		/// <summary>
		/// Builds the configuration from the incoming plugin together with the current list, adds
		/// it and saves, so a failure in GetConfiguration leaves the settings untouched.
		/// </summary>
		[WebMethod]
		public void AddPlugin(Plugin plugin)
		{
			GetSettings().Plugins.Add(PluginsService.GetConfiguration(GetSettings().Plugins, plugin));
			SaveSettings();
		}

		/// <summary>
		/// Removes the first plugin whose class name matches exactly and saves. If none matches,
		/// nothing changes and no error is raised.
		/// </summary>
		[WebMethod]
		public void DeletePlugin(string type)
		{
			foreach ( LANNEVEL.Common.Scripting.PluginConfiguration plugin in GetSettings().Plugins )
			{
				if ( plugin.ClassName == type )
				{
					// Returning straight after Remove matters: continuing the foreach over a
					// collection just modified would make the enumerator fail.
					GetSettings().Plugins.Remove(plugin);
					SaveSettings();
					return;
				}
			}
		}

		/// <summary>
		/// Count for the same username and email arguments that GetUserList passes on, so a caller
		/// can page through results.
		/// </summary>
		[WebMethod]
		public int GetUserCount(string username, string email)
		{
			return GetSettings().UserDatabase.GetCount(username, email);
		}

		/// <summary>
		/// Passes start, count and both filters to the user database's Select and wraps each
		/// principal in a User; the fifth argument is always null here.
		/// </summary>
		public IList<User> GetUserList(int start, int count, string username, string email)
		{
			List<User> users = new List<User>();

			foreach ( DefaultPrincipal principal in GetSettings().UserDatabase.Select(start, count, username, email, null) )
			{
				users.Add(new User(principal));
			}

			return users;
		}

		public IList<Group> GetGroupList()
		{
			List<Group> groups = new List<Group>();

			foreach ( DefaultGroup group in GetSettings().Groups )
			{
				groups.Add(new Group(group));
			}

			return groups;
		}

		public IList<PermissionDetails> GetPermissionList()
		{
			List<PermissionDetails> permissions = new List<PermissionDetails>();

			foreach ( DefaultPermission permission in GetSettings().Permissions )
			{
				permissions.Add(new PermissionDetails(permission));
			}

			return permissions;
		}

		[WebMethod]
		public User[] GetUsers()
		{
			// Asks for every user from the first one by passing the largest possible count and
			// null for both filters.
			IList<User> users = GetUserList(0, Int32.MaxValue, null, null);
			User[] results = new User[users.Count];
			users.CopyTo(results, 0);
			return results;
		}

		[WebMethod]
		public Group[] GetGroups()
		{
			IList<Group> groups = GetGroupList();
			Group[] results = new Group[groups.Count];
			groups.CopyTo(results, 0);
			return results;
		}

		[WebMethod]
		public PermissionDetails[] GetPermissions()
		{
			IList<PermissionDetails> permissions = GetPermissionList();
			PermissionDetails[] results = new PermissionDetails[permissions.Count];
			permissions.CopyTo(results, 0);
			return results;
		}
		
		/// <summary>
		/// Linear scan of the whole user database comparing IDs, returning null when nothing
		/// matches; callers treat that null as "does not exist".
		/// </summary>
		public DefaultPrincipal GetPrincipal(Guid id)
		{
			foreach ( DefaultPrincipal principal in GetSettings().UserDatabase )
			{
				if ( principal.ID == id )
					return principal;
			}

			return null;
		}

		/// <summary>
		/// Groups and permissions are looked up with the settings' indexer instead of a scan; the
		/// callers' null checks expect a missing ID to come back as null.
		/// </summary>
		public DefaultGroup GetGroup(Guid id)
		{
			return GetSettings().Groups[id];
		}

		public DefaultPermission GetPermission(Guid id)
		{
			return GetSettings().Permissions[id];
		}

		/// <summary>
		/// Unknown IDs are reported as ArgumentOutOfRangeException naming the "id" argument, the
		/// same pattern used by every lookup in this service.
		/// </summary>
		[WebMethod]
		public User GetUserDetails(Guid id)
		{
			DefaultPrincipal principal = GetPrincipal(id);

			if ( principal != null )
			{
				return new User(principal);
			}

			throw new ArgumentOutOfRangeException("id", String.Format("User {0} does not exist", id));
		}

		[WebMethod]
		public Group GetGroupDetails(Guid id)
		{
			DefaultGroup group = GetGroup(id);

			if ( group != null )
			{
				return new Group(group);
			}

			throw new ArgumentOutOfRangeException("id", String.Format("Group {0} does not exist", id));
		}

		[WebMethod]
		public PermissionDetails GetPermissionDetails(Guid id)
		{
			DefaultPermission permission = GetPermission(id);

			if ( permission != null )
			{
				return new PermissionDetails(permission);
			}

			throw new ArgumentOutOfRangeException("id", String.Format("Permission {0} does not exist", id));
		}

		/// <summary>
		/// An empty ID means create: the principal's kind follows user.Type and it is set up in the
		/// user database with an empty password string, so a generic user needs ChangePassword
		/// afterwards to set one. A non-empty ID must match an existing user. Either way the
		/// profile fields are then copied across and the principal saved, and its ID is returned so
		/// a caller learns the ID assigned to a new user.
		/// </summary>
		[WebMethod]
		public Guid UpdateUser(User user)
		{
			DefaultPrincipal principal = null;

			if ( user.ID == Guid.Empty )
			{
				switch ( user.Type )
				{
					case UserType.Generic:
						principal = GetSettings().CreateGenericPrincipal();
						break;

					case UserType.WindowsUser:
						principal = GetSettings().CreateWindowsUserPrincipal();
						break;
	
					case UserType.WindowsGroup:
						principal = GetSettings().CreateWindowsGroupPrincipal();
						break;
	
					default:
						// The reported argument name is "type" although the method's parameter is
						// user.
						throw new ArgumentOutOfRangeException("type", String.Format("Unrecognised user type {0}", user.Type));
				}

				GetSettings().UserDatabase.SetupPrincipal
					(
					principal, 
					user.Username, 
					"", 
					user.NetAddress, 
					user.SubnetMask, 
					user.HostName, 
					true
					);
			}
			else
			{
				principal = GetPrincipal(user.ID);

				if ( principal == null )
				{
					throw new ArgumentOutOfRangeException("id", String.Format("User {0} does not exist", user.ID));
				}
			}

			// These assignments run for new users too, so they overwrite the username and address
			// values passed to SetupPrincipal above with the same values. The Roles summary
			// carried by User is not copied back.
			principal.Enabled = user.Enabled;
			principal.Username = user.Username;
			principal.NetAddress = user.NetAddress;
			principal.SubnetMask = user.SubnetMask;
			principal.HostName = user.HostName;
			principal.EnableMetaData = user.ProfileEnabled;
			principal.RegisteredDate = user.RegisteredDate;
			principal.NumberOfPosts = user.NumberOfPosts;
			principal.Role = user.Role;
			principal.RealName = user.RealName;
			principal.EMailAddress = user.EmailAddress;
			principal.DisplayName = user.DisplayName;
			principal.PublicEMailAddress = user.PublicEmailAddress;
			principal.HomePage = user.HomePage;
			principal.Comments = user.Comments;
			principal.Signature = user.Signature;
			principal.UseGravatar = user.UseGravatar;
			principal.AvatarUrl = user.AvatarUrl;

			// Users are saved individually rather than through SaveSettings.
			principal.Save();

			return principal.ID;
		}

		/// <summary>
		/// Same create-or-update shape as UpdateUser, but a new group joins the settings'
		/// collection only after its fields are set, and everything is persisted with SaveSettings.
		/// </summary>
		[WebMethod]
		public Guid UpdateGroup(Group group)
		{
			DefaultGroup grp = null;

			if ( group.ID == Guid.Empty )
			{
				grp = GetSettings().CreateGroup();
			}
			else
			{
				grp = GetGroup(group.ID);

				if ( grp == null )
				{
					throw new ArgumentOutOfRangeException("id", String.Format("Group {0} does not exist", group.ID));
				}
			}

			// A group already named exactly "Administrators" may keep its name but not take a new
			// one; the comparison is case-sensitive, so renaming it to "administrators" is also
			// refused.
			if ( grp.Name == "Administrators" && group.Name != "Administrators" )
			{
				throw new ArgumentOutOfRangeException("id", "The Administrators role cannot be renamed.");
			}

			grp.Name = group.Name;
			grp.Default = group.Default;

			// Tested against the incoming ID rather than grp.ID, because the group created above
			// may already carry its own ID.
			if ( group.ID == Guid.Empty )
			{
				GetSettings().Groups.Add(grp);
			}

			SaveSettings();

			return grp.ID;
		}

		/// <summary>
		/// Creates or updates a permission, replacing its newsgroup list wholesale. Callers must
		/// send NewsgroupPermissions as an array, even an empty one, since the foreach below throws
		/// on null.
		/// </summary>
		[WebMethod]
		public Guid UpdatePermission(PermissionDetails permission)
		{
			DefaultPermission perm = null;

			if ( permission.ID == Guid.Empty )
			{
				perm = GetSettings().CreatePermission();
			}
			else
			{
				perm = GetPermission(permission.ID);

				if ( perm == null )
				{
					throw new ArgumentOutOfRangeException("id", String.Format("Permission {0} does not exist", permission.ID));
				}
			}

			perm.Name = permission.Name;
			perm.Wildmat = permission.Wildmat;
			perm.Read = permission.Read;
			perm.Post = permission.Post;
			perm.Feed = permission.Feed;
			perm.Reply = permission.Reply;

			// Clearing before re-adding makes the incoming array the complete new list; entries
			// left out by the caller are dropped.
			perm.GroupPermissions.Clear();

			foreach ( string newsgroup in permission.NewsgroupPermissions )
			{
				perm.GroupPermissions.Add(newsgroup);
			}

			if ( permission.ID == Guid.Empty )
			{
				GetSettings().Permissions.Add(perm);
			}

			SaveSettings();

			return perm.ID;
		}

		/// <summary>
		/// Only principals that are GenericPrincipal accept a password; Windows user or group
		/// principals are refused with an exception.
		/// </summary>
		[WebMethod]
		public void ChangePassword(Guid id, string password)
		{
			DefaultPrincipal principal = GetPrincipal(id);

			if ( principal == null )
			{
				throw new ArgumentOutOfRangeException("id", String.Format("User {0} does not exist", id));
			}

			GenericPrincipal generic = principal as GenericPrincipal;

			if ( generic == null )
			{
				throw new ArgumentOutOfRangeException("id", String.Format("Cannot set the password for user {0}", id));
			}

			generic.SetPassword(password);
			generic.Save();
		}

		[WebMethod]
		public void DeleteUser(Guid id)
		{
			DefaultPrincipal principal = GetPrincipal(id);

			if ( principal == null )
			{
				throw new ArgumentOutOfRangeException("id", String.Format("User {0} does not exist", id));
			}

			// The user database's Delete handles removal, so no SaveSettings call follows here.
			GetSettings().UserDatabase.Delete(principal);
		}

		[WebMethod]
		public void DeleteGroup(Guid id)
		{
			DefaultGroup group = GetGroup(id);

			if ( group == null )
			{
				throw new ArgumentOutOfRangeException("id", String.Format("Group {0} does not exist", id));
			}

			// Same case-sensitive name guard as in UpdateGroup.
			if ( group.Name == "Administrators" )
			{
				throw new ArgumentOutOfRangeException("id", "The Administrators role cannot be deleted.");
			}

			GetSettings().Groups.Remove(group);
			SaveSettings();
		}

		[WebMethod]
		public void DeletePermission(Guid id)
		{
			DefaultPermission permission = GetPermission(id);

			if ( permission == null )
			{
				throw new ArgumentOutOfRangeException("id", String.Format("Permission {0} does not exist", id));
			}

			GetSettings().Permissions.Remove(permission);
			SaveSettings();
		}
		
		/// <summary>
		/// Copies the custom newsgroup names into a new array, keeping the settings' order.
		/// </summary>
		[WebMethod]
		public string[] GetAvailableNewsgroupPermissions()
		{
			List<string> newsgroups = new List<string>();

			foreach ( string newsgroup in GetSettings().CustomNewsgroupPermissions )
			{
				newsgroups.Add(newsgroup);
			}

			return newsgroups.ToArray();
		}

		/// <summary>
		/// Lists groups with a Selected flag for one user. With the empty ID no user is found, so a
		/// group is selected when it is marked Default, which gives the roles a new user would
		/// start with. Otherwise a group is selected when its ID appears in the user's MemberOf
		/// array; selectedOnly drops the unselected entries.
		/// </summary>
		public IList<Member> GetUserRoleList(Guid id, bool selectedOnly)
		{
			DefaultPrincipal principal = GetPrincipal(id);

			if ( principal == null && id != Guid.Empty )
			{
				throw new ArgumentOutOfRangeException("id", String.Format("User {0} does not exist", id));
			}

			IList<Member> members = new List<Member>();

			foreach ( DefaultGroup group in GetSettings().Groups )
			{
				// Example: for groups A (Default) and B, an empty ID selects only A; a user whose
				// MemberOf holds B's ID selects only B, whatever the Default flags say.
				bool selected = ( principal == null && group.Default ) || 
							  ( principal != null && ( Array.IndexOf(principal.MemberOf, group.ID) != -1 ));

				if ( selected || !selectedOnly )
				{
					members.Add(new Member(group, true, selected));
				}
			}

			return members;
		}

		/// <summary>
		/// Lists candidate members of a group, groups first and then every user. A member is
		/// selected when the target group's ID is in its MemberOf array; with the empty ID nothing
		/// is selected and all groups are listed.
		/// </summary>
		public IList<Member> GetGroupMemberList(Guid id, bool selectedOnly)
		{
			DefaultGroup group = GetGroup(id);

			if ( group == null && id != Guid.Empty )
			{
				throw new ArgumentOutOfRangeException("id", String.Format("Group {0} does not exist", id));
			}

			IList<Member> members = new List<Member>();

			foreach ( DefaultGroup grp in GetSettings().Groups )
			{
				// Leaves out the target group itself and every group for which IsMemberOf(grp) is
				// true on the target, so those are never offered as members of it.
				if ( ( group == null || ( ( group != grp ) && !group.IsMemberOf(grp) ) ) )
				{
					bool selected = group != null && ( Array.IndexOf(grp.MemberOf, id) != -1 );

					if ( selected || !selectedOnly )
					{
						members.Add(new Member(grp, true, selected));
					}
				}
			}

			foreach ( DefaultPrincipal principal in GetSettings().UserDatabase )
			{
				// Scans the whole user database on every call, so the cost grows with the number
				// of users.
				bool selected = ( id != Guid.Empty ) && ( Array.IndexOf(principal.MemberOf, id) != - 1 );

				if ( selected || !selectedOnly )
				{
					members.Add(new Member(principal, false, selected));
				}
			}

			return members;
		}

		/// <summary>
		/// Permission roles are held as group names, so a group is selected by matching its Name,
		/// not its ID; renaming a group therefore no longer matches the old name stored in a
		/// permission.
		/// </summary>
		public IList<Member> GetPermissionMemberList(Guid id, bool selectedOnly)
		{
			DefaultPermission permission = GetPermission(id);

			if ( permission == null && id != Guid.Empty )
			{
				throw new ArgumentOutOfRangeException("id", String.Format("Permission {0} does not exist", id));
			}

			IList<Member> members = new List<Member>();

			foreach ( DefaultGroup group in GetSettings().Groups )
			{
				bool selected = ( permission != null && permission.Roles.Contains(group.Name) );

				if ( selected || !selectedOnly )
				{
					members.Add(new Member(group, true, selected));
				}
			}

			return members;
		}

		[WebMethod]
		public Member[] GetUserRoles(Guid id, bool selectedOnly)
		{
			IList<Member> members = GetUserRoleList(id, selectedOnly);
			Member[] results = new Member[members.Count];
			members.CopyTo(results, 0);
			return results;
		}

		[WebMethod]
		public Member[] GetGroupMembers(Guid id, bool selectedOnly)
		{
			IList<Member> members = GetGroupMemberList(id, selectedOnly);
			Member[] results = new Member[members.Count];
			members.CopyTo(results, 0);
			return results;
		}

		[WebMethod]
		public Member[] GetPermissionMembers(Guid id, bool selectedOnly)
		{
			IList<Member> members = GetPermissionMemberList(id, selectedOnly);
			Member[] results = new Member[members.Count];
			members.CopyTo(results, 0);
			return results;
		}

		/// <summary>
		/// Resolves the group and the member first, throwing before anything changes if either ID
		/// is unknown. isGroup decides whether member is looked up among groups or users.
		/// </summary>
		[WebMethod]
		public void AddGroupMember(Guid group, Guid member, bool isGroup)
		{
			DefaultGroup grp = GetGroup(group);

			if ( grp == null )
			{
				throw new ArgumentOutOfRangeException("group", String.Format("Group {0} does not exist", group));
			}

			IMember mbr;

			if ( isGroup )
			{
				mbr = GetGroup(member);

				if ( mbr == null )
				{
					throw new ArgumentOutOfRangeException("member", String.Format("Group {0} does not exist", member));
				}
			}
			else
			{
				mbr = GetPrincipal(member);

				if ( mbr == null )
				{
					throw new ArgumentOutOfRangeException("member", String.Format("User {0} does not exist", member));
				}
			}

			// The save that follows depends on the member's kind: a user is saved on its own,
			// while a group member goes through SaveSettings. This matches membership being read
			// from each member's MemberOf elsewhere in this service.
			grp.AddMember(mbr);

			DefaultPrincipal principal = mbr as DefaultPrincipal;

			if ( principal != null )
			{
				principal.Save();
			}
			else
			{
				SaveSettings();
			}
		}

		/// <summary>
		/// Mirror of AddGroupMember, with the same lookups, exceptions and choice of save.
		/// </summary>
		[WebMethod]
		public void RemoveGroupMember(Guid group, Guid member, bool isGroup)
		{
			DefaultGroup grp = GetGroup(group);

			if ( grp == null )
			{
				throw new ArgumentOutOfRangeException("group", String.Format("Group {0} does not exist", group));
			}

			IMember mbr;

			if ( isGroup )
			{
				mbr = GetGroup(member);

				if ( mbr == null )
				{
					throw new ArgumentOutOfRangeException("member", String.Format("Group {0} does not exist", member));
				}
			}
			else
			{
				mbr = GetPrincipal(member);

				if ( mbr == null )
				{
					throw new ArgumentOutOfRangeException("member", String.Format("User {0} does not exist", member));
				}
			}

			grp.RemoveMember(mbr);

			DefaultPrincipal principal = mbr as DefaultPrincipal;

			if ( principal != null )
			{
				principal.Save();
			}
			else
			{
				SaveSettings();
			}
		}

		/// <summary>
		/// Adds the role name only if it is not already present, and saves only when something
		/// changed, so repeated calls leave no duplicates.
		/// </summary>
		[WebMethod]
		public void AddPermissionMember(Guid permission, string role)
		{
			DefaultPermission perm = GetPermission(permission);

			if ( perm == null )
			{
				throw new ArgumentOutOfRangeException("permission", String.Format("Permission {0} does not exist", permission));
			}

			if ( !perm.Roles.Contains(role) )
			{
				perm.Roles.Add(role);
				SaveSettings();
			}
		}

		/// <summary>
		/// Removes the role name only if present; an absent name is silently ignored, with no save.
		/// </summary>
		[WebMethod]
		public void RemovePermissionMember(Guid permission, string role)
		{
			DefaultPermission perm = GetPermission(permission);

			if ( perm == null )
			{
				throw new ArgumentOutOfRangeException("permission", String.Format("Permission {0} does not exist", permission));
			}

			if ( perm.Roles.Contains(role) )
			{
				perm.Roles.Remove(role);
				SaveSettings();
			}
		}
	}

	/// <summary>
	/// Transport copy of a principal. Its values are snapshots, and changes made to it reach the
	/// stored user only through UpdateUser.
	/// </summary>
	public class User
	{
		private Guid _oID;
		private bool _bEnabled;
		private UserType _eType;
		private string _strUsername;
		private string _strNetAddress;
		private string _strSubnetMask;
		private string _strHostName;
		private bool _bProfileEnabled;
		private DateTime _dtRegistered;
		private int _iNumberOfPosts;
		private string _strRole;
		private string _strRealName;
		private string _strEmailAddress;
		private string _strDisplayName;
		private string _strPublicEmailAddress;
		private string _strHomePage;
		private string _strComments;
		private string _strSignature;
		private string _strAvatarUrl;
		private bool _bUseGravatar;
		private string _strRoles;

		/// <summary>
		/// Defaults for a user built by a client before sending it with an empty ID: enabled,
		/// profile on, registered now in UTC.
		/// </summary>
		public User()
		{	
			_bEnabled = true;
			_bProfileEnabled = true;
			_dtRegistered = DateTime.UtcNow;
		}

		/// <summary>
		/// Reads every value from the principal's Serialize dictionary by key; a missing key throws
		/// KeyNotFoundException and a value of the wrong type throws InvalidCastException.
		/// </summary>
		public User(DefaultPrincipal principal)
		{
			IDictionary<string, object> values = principal.Serialize();

			_oID = (Guid) values["ID"];
			_bEnabled = (bool) values["Enabled"];
			_strUsername = (string) values["Username"];
			_strNetAddress = (string) values["NetAddress"];
			_strSubnetMask = (string) values["SubnetMask"];
			_strHostName = (string) values["HostName"];
			_bProfileEnabled = (bool) values["EnableMetaData"];
			_dtRegistered = (DateTime) values["RegisteredDate"];
			_iNumberOfPosts = (int) values["NumberOfPosts"];
			_strRole = (string) values["Role"];
			_strRealName = (string) values["RealName"];
			_strEmailAddress = (string) values["EMailAddress"];
			_strDisplayName = (string) values["DisplayName"];
			_strPublicEmailAddress = (string) values["PublicEMailAddress"];
			_strHomePage = (string) values["HomePage"];
			_strComments = (string) values["Comments"];
			_strSignature = (string) values["Signature"];
			_strAvatarUrl = (string) values["AvatarUrl"];
			_bUseGravatar = (bool) values["UseGravatar"];
			// Roles holds the principal's group summary text for display only; UpdateUser never
			// writes it back.
			_strRoles = (string) values["GroupSummary"];

			// The kind is read from the principal's runtime type, so any principal that is neither
			// Windows class is reported as Generic.
			if ( principal is WindowsUserPrincipal )
			{
				_eType = UserType.WindowsUser;
			}
			else if ( principal is WindowsGroupPrincipal )
			{
				_eType = UserType.WindowsGroup;
			}
			else
			{
				_eType = UserType.Generic;
			}
		}

		public Guid ID
		{
			get { return _oID; }
			set { _oID = value; }
		}

		public bool Enabled
		{
			get { return _bEnabled; }
			set { _bEnabled = value; }
		}

		public UserType Type
		{
			get { return _eType; }
			set { _eType = value; }
		}

		public string Username
		{
			get { return _strUsername; }
			set { _strUsername = value; }
		}

		public string NetAddress
		{
			get { return _strNetAddress; }
			set { _strNetAddress = value; }
		}

		public string SubnetMask
		{
			get { return _strSubnetMask; }
			set { _strSubnetMask = value; }
		}

		public string HostName
		{
			get { return _strHostName; }
			set { _strHostName = value; }
		}

		public bool ProfileEnabled
		{
			get { return _bProfileEnabled; }
			set { _bProfileEnabled = value; }
		}

		public DateTime RegisteredDate
		{
			get { return _dtRegistered; }
			set { _dtRegistered = value; }
		}

		public int NumberOfPosts
		{
			get { return _iNumberOfPosts; }
			set { _iNumberOfPosts = value; }
		}

		public string Role
		{
			get { return _strRole; }
			set { _strRole = value; }
		}

		public string RealName
		{
			get { return _strRealName; }
			set { _strRealName = value; }
		}

		public string EmailAddress
		{
			get { return _strEmailAddress; }
			set { _strEmailAddress = value; }
		}

		public string DisplayName
		{
			get { return _strDisplayName; }
			set { _strDisplayName = value; }
		}

		public string PublicEmailAddress
		{
			get { return _strPublicEmailAddress; }
			set { _strPublicEmailAddress = value; }
		}

		public string HomePage
		{
			get { return _strHomePage; }
			set { _strHomePage = value; }
		}

		public string Comments
		{
			get { return _strComments; }
			set { _strComments = value; }
		}

		public string Signature
		{
			get { return _strSignature; }
			set { _strSignature = value; }
		}

		public string AvatarUrl
		{
			get { return _strAvatarUrl; }
			set { _strAvatarUrl = value; }
		}

		public bool UseGravatar
		{
			get { return _bUseGravatar; }
			set { _bUseGravatar = value; }
		}

		public string Roles
		{
			get { return _strRoles; }
			set { _strRoles = value; }
		}
	}

	/// <summary>
	/// Transport copy of a group's ID, name and Default flag.
	/// </summary>
	public class Group
	{
		private Guid _oID;
		private string _strName;
		private bool _bDefault;

		public Group()
		{	
		}

		public Group(DefaultGroup group)
		{
			_oID = group.ID;
			_strName = group.Name;
			_bDefault = group.Default;
		}

		public Guid ID
		{
			get { return _oID; }
			set { _oID = value; }
		}

		public string Name
		{
			get { return _strName; }
			set { _strName = value; }
		}

		public bool Default
		{
			get { return _bDefault; }
			set { _bDefault = value; }
		}
	}

	/// <summary>
	/// Transport copy of a permission; the newsgroup list is copied into a new array, so editing it
	/// does not change the stored permission.
	/// </summary>
	public class PermissionDetails
	{
		private Guid _oID;
		private string _strName;
		private bool _bRead;
		private bool _bPost;
		private bool _bFeed;
		private bool _bReply;
		private string _strWildmat;
		private string[] _oNewsgroupPermissions;

		public PermissionDetails()
		{	
		}

		public PermissionDetails(DefaultPermission permission)
		{
			_oID = permission.ID;
			_strName = permission.Name;
			_bRead = permission.Read;
			_bPost = permission.Post;
			_bFeed = permission.Feed;
			_bReply = permission.Reply;
			_strWildmat = permission.Wildmat;
			_oNewsgroupPermissions = permission.GroupPermissions.ToArray();
		}

		public Guid ID
		{
			get { return _oID; }
			set { _oID = value; }
		}

		public string Name
		{
			get { return _strName; }
			set { _strName = value; }
		}

		public bool Read
		{
			get { return _bRead; }
			set { _bRead = value; }
		}

		public bool Post
		{
			get { return _bPost; }
			set { _bPost = value; }
		}

		public bool Feed
		{
			get { return _bFeed; }
			set { _bFeed = value; }
		}

		public bool Reply
		{
			get { return _bReply; }
			set { _bReply = value; }
		}

		public string Wildmat
		{
			get { return _strWildmat; }
			set { _strWildmat = value; }
		}

		public string[] NewsgroupPermissions
		{
			get { return _oNewsgroupPermissions; }
			set { _oNewsgroupPermissions = value; }
		}
	}

	/// <summary>
	/// One row of a membership listing: an ID, a display description, whether the row is a group,
	/// whether it is selected, and the full details of either the user or the group.
	/// </summary>
	public class Member
	{
		private Guid _oID;
		private bool _bGroup;
		private string _strDescription;
		private bool _bSelected;
		private User _oUser;
		private Group _oGroup;

		public Member()
		{	
		}

		/// <summary>
		/// The group flag comes from the caller and is not derived from member. Description is
		/// member.ToString(), and only one of UserDetails or GroupDetails is filled, by runtime
		/// type; both stay null for any other IMember.
		/// </summary>
		public Member(IMember member, bool group, bool selected)
		{
			_oID = member.ID;
			_bGroup = group;
			_strDescription = member.ToString();
			_bSelected = selected;

			if ( member is DefaultPrincipal )
			{
				_oUser = new User(member as DefaultPrincipal);
			}
			else if ( member is DefaultGroup )
			{
				_oGroup = new Group(member as DefaultGroup);
			}
		}

		public Guid ID
		{
			get { return _oID; }
			set { _oID = value; }
		}

		public bool Group
		{
			get { return _bGroup; }
			set { _bGroup = value; }
		}

		public string Description
		{
			get { return _strDescription; }
			set { _strDescription = value; }
		}

		public bool Selected
		{
			get { return _bSelected; }
			set { _bSelected = value; }
		}

		public User UserDetails
		{
			get { return _oUser; }
			set { _oUser = value; }
		}

		public Group GroupDetails
		{
			get { return _oGroup; }
			set { _oGroup = value; }
		}
	}
}
