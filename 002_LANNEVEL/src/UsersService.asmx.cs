/*
 * A SOAP web service for administering access control on the current virtual server. It covers the
 * authentication flags, the user database, the signup moderation queue, groups, permissions, the
 * address blacklist and the signup mail settings. Each method fetches the live settings object
 * through GetSettings, reads or changes it, and then persists the change. Changes held in the
 * settings are saved with SaveSettings, while user principals save themselves with Save. Private
 * list helpers convert domain objects into the User, Group, PermissionDetails, Blacklist and
 * Member transfer types, and the matching web methods copy those lists into arrays for SOAP
 * callers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

using Microsoft.Web.Services3;

using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Web;

	[WebService(Namespace = "http://www.zenbera.co.uk/brarizo/webservices/server")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[Policy("ServicePolicy")]
    public partial class UsersService : WebService
    {
        /// <summary>
        /// The service keeps no instance state; everything is reached through CoreService.Current
        /// and VirtualServer.Current on each call.
        /// </summary>
        public UsersService() { }
        
        /// <summary>
        /// Persists the access control module's settings for the current virtual server. Changes to
        /// the object returned by GetSettings are in memory only until this runs, so each setter
        /// below calls it after mutating.
        /// </summary>
        private void SaveSettings()
        {
            CoreService.Current.SaveSettings(typeof(AccessControlModule), VirtualServer.Current);
        }

        /// <summary>
        /// Looks up the module settings, indexes them by the current virtual server, and casts the
        /// entry to ServerSetting. The result is not cached. The setters change one call's result
        /// and then save in a separate call, so they rely on every call within a request reaching
        /// the same object.
        /// </summary>
        private AccessControlSettings.ServerSetting GetSettings()
        {
            return (AccessControlSettings.ServerSetting)CoreService.Current.GetModuleSettings(typeof(AccessControlModule))[VirtualServer.Current];
        }
        
        /// <summary>
        /// Reads the live flag without saving anything; SetAllowNTLMAuth is the writing
        /// counterpart.
        /// </summary>
        [WebMethod]
        public bool GetAllowNTLMAuth()
        {
            return GetSettings().AllowNTLMAuth;
        }
        
        [WebMethod]
        public bool GetAllowPlaintextAuth()
        {
            return GetSettings().AllowPlaintextAuth;
        }
        
        [WebMethod]
        public void SetAllowNTLMAuth(bool allow)
        {
            // Mutate first, then persist; without SaveSettings the new value would be lost with
            // the in-memory settings.
            GetSettings().AllowNTLMAuth = allow;
            SaveSettings();
        }
        
        [WebMethod]
        public void SetAllowPlaintextAuth(bool allow)
        {
            GetSettings().AllowPlaintextAuth = allow;
            SaveSettings();
        }
        
        /// <summary>
        /// Both filter strings go straight to the user database's GetCount; GetUsers passes null
        /// for both when it wants every user.
        /// </summary>
        [WebMethod]
        public int GetUserCount(string username, string email)
        {
            return GetSettings().UserDatabase.GetCount(username, email);
        }
        
        /// <summary>
        /// Not exposed as a web method; the array-returning GetUsers wraps it for SOAP callers. The
        /// final null argument is passed through to Select unchanged.
        /// </summary>
        public IList<User> GetUserList(int start, int count, string username, string email)
        {
            List<User> list = new List<User>();
            // Each principal is flattened into a User transfer object through its Serialize
            // dictionary.
            foreach(DefaultPrincipal principal in GetSettings().UserDatabase.Select(start, count, username, email, null))
            {
                list.Add(new User(principal));
            }
            return list;
        }
        
        /// <summary>
        /// Counts principals still waiting for approval; ApproveModeratedUser and
        /// RejectModeratedUser both take entries out of this queue.
        /// </summary>
        [WebMethod]
        public int GetModeratedUserCount()
        {
            return GetSettings().PrincipalModerationQueue.Count;
        }
        
        /// <summary>
        /// start is the offset into the moderation queue and count is the page size;
        /// GetModeratedUsers asks for 0 and int.MaxValue to get everything.
        /// </summary>
        public IList<User> GetModeratedUserList(int start, int count)
        {
            List<User> list = new List<User>();
            foreach(DefaultPrincipal principal in GetSettings().PrincipalModerationQueue.Select(start, count))
            {
                list.Add(new User(principal));
            }
            return list;
        }
        
        /// <summary>
        /// Wraps every configured group in a Group transfer object, in the collection's own order.
        /// </summary>
        public IList<Group> GetGroupList()
        {
            List<Group> list = new List<Group>();
            foreach(DefaultGroup group in GetSettings().Groups)
            {
                list.Add(new Group(group));
            }
            return list;
        }
        
        /// <summary>
        /// Wraps every configured permission in a PermissionDetails transfer object for the array
        /// method GetPermissions.
        /// </summary>
        public IList<PermissionDetails> GetPermissionList()
        {
            List<PermissionDetails> list = new List<PermissionDetails>();
            foreach(DefaultPermission permission in GetSettings().Permissions)
            {
                list.Add(new PermissionDetails(permission));
            }
            return list;
        }
        
        /// <summary>
        /// Wraps every blacklisted address range in a Blacklist transfer object for the array
        /// method GetBlacklist.
        /// </summary>
        public IList<Blacklist> GetBlacklistList()
        {
            List<Blacklist> list = new List<Blacklist>();
            foreach(NetworkAddressRange blacklist in GetSettings().BlacklistAddresses)
            {
                list.Add(new Blacklist(blacklist));
            }
            return list;
        }
        
        [WebMethod]
        public User[] GetUsers()
        {
            // Offset 0, count int.MaxValue and no filters request the whole user database in one
            // call.
            IList<User> list = GetUserList(0, int.MaxValue, null, null);
            // The list is copied into a plain array because the web methods return arrays; the
            // same pattern repeats in each array-returning method below.
            User[] array = new User[list.Count];
            list.CopyTo(array, 0);
            return array;
        }
        
        [WebMethod]
        public User[] GetModeratedUsers()
        {
            IList<User> list = GetModeratedUserList(0, int.MaxValue);
            User[] array = new User[list.Count];
            list.CopyTo(array, 0);
            return array;
        }
        
        [WebMethod]
        public Group[] GetGroups()
        {
            IList<Group> list = GetGroupList();
            Group[] array = new Group[list.Count];
            list.CopyTo(array, 0);
            return array;
        }
        
        [WebMethod]
        public PermissionDetails[] GetPermissions()
        {
            IList<PermissionDetails> list = GetPermissionList();
            PermissionDetails[] array = new PermissionDetails[list.Count];
            list.CopyTo(array, 0);
            return array;
        }
        
        [WebMethod]
        public Blacklist[] GetBlacklist()
        {
            IList<Blacklist> list = GetBlacklistList();
            Blacklist[] array = new Blacklist[list.Count];
            list.CopyTo(array, 0);
            return array;
        }
        
        /// <summary>
        /// Linear scan of the user database comparing IDs, so the cost grows with the number of
        /// users. It returns null when no principal matches. Most callers turn that into
        /// ArgumentOutOfRangeException, but GetUserRoleList accepts null for Guid.Empty.
        /// </summary>
        public DefaultPrincipal GetPrincipal(Guid id)
        {
            foreach(DefaultPrincipal principal in GetSettings().UserDatabase)
            {
                if(principal.ID == id)
                    return principal;
            }
            return null;
        }
        
        /// <summary>
        /// Same scan over the moderation queue instead. A pending principal is invisible to
        /// GetPrincipal until ApproveModeratedUser moves it into the user database.
        /// </summary>
        public DefaultPrincipal GetModeratedPrincipal(Guid id)
        {
            foreach(DefaultPrincipal principal in GetSettings().PrincipalModerationQueue)
            {
                if(principal.ID == id)
                    return principal;
            }
            return null;
        }
        
        /// <summary>
        /// Uses the Groups collection's ID indexer directly; callers treat a null result as a
        /// missing group.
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
        /// Only the parameterless GetBlacklist is a web method; this Guid overload serves the
        /// lookups in GetBlacklistDetails, UpdateBlacklist and DeleteBlacklist.
        /// </summary>
        public NetworkAddressRange GetBlacklist(Guid id)
        {
            return GetSettings().BlacklistAddresses[id];
        }
        
        [WebMethod]
        public User GetUserDetails(Guid id)
        {
            DefaultPrincipal principal = GetPrincipal(id);
            // A missing user surfaces as ArgumentOutOfRangeException, which ASMX returns to the
            // client as a SOAP fault; the other detail methods follow the same rule.
            if(principal != null)
                return new User(principal);
            else
                throw new ArgumentOutOfRangeException("id", string.Format("User {0} does not exist", id));
        }
        
        [WebMethod]
        public Group GetGroupDetails(Guid id)
        {
            DefaultGroup group = GetGroup(id);
            if(group != null)
                return new Group(group);
            else
                throw new ArgumentOutOfRangeException("id", string.Format("Group {0} does not exist", id));
        }
        
        [WebMethod]
        public PermissionDetails GetPermissionDetails(Guid id)
        {
            DefaultPermission permission = GetPermission(id);
            if(permission != null)
                return new PermissionDetails(permission);
            else
                throw new ArgumentOutOfRangeException("id", string.Format("Permission {0} does not exist", id));
        }
        
        [WebMethod]
        public Blacklist GetBlacklistDetails(Guid id)
        {
            NetworkAddressRange blacklist = GetBlacklist(id);
            if(blacklist != null)
                return new Blacklist(blacklist);
            else
                throw new ArgumentOutOfRangeException("id", string.Format("Blacklist {0} does not exist", id));
        }
        
        /// <summary>
        /// Guid.Empty in user.ID means create: the principal class is chosen from user.Type, and
        /// any other value throws. Otherwise the existing principal is looked up and must exist. In
        /// both cases the common field copy below runs, the principal persists itself, and its ID
        /// is returned so that a creating caller learns the new ID. On update, user.Type is never
        /// consulted, so a principal's kind cannot change.
        /// </summary>
        [WebMethod]
        public Guid UpdateUser(User user)
        {
            DefaultPrincipal principal = null;
            if(user.ID == Guid.Empty)
            {
                switch(user.Type)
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
                        // The exception names the parameter "type", although the value comes from
                        // user.Type.
                        throw new ArgumentOutOfRangeException("type", string.Format("Unrecognised user type {0}", user.Type));
                }
                // A new principal is passed to the user database's SetupPrincipal with the
                // username and address fields. Those same fields are assigned again in the common
                // copy below.
                GetSettings().UserDatabase.SetupPrincipal(principal, user.Username, string.Empty, user.NetAddress, user.SubnetMask, user.HostName, true);
                
            }
            else
            {
                principal = GetPrincipal(user.ID);
                if(principal == null)
                    throw new ArgumentOutOfRangeException("id", string.Format("User {0} does not exist", user.ID));
            }
            
            // Every editable field is overwritten from the transfer object, for new and existing
            // users alike. A client must therefore send back the full record: sending
            // NumberOfPosts 0 for a user with 40 posts stores 0. Roles is not copied, because it
            // only carries a summary for display.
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
            
            // Principals persist through their own Save rather than SaveSettings; the group
            // membership methods below make the same split.
            principal.Save();
            
            return principal.ID;
        }
        
        /// <summary>
        /// An unknown ID is silently ignored here, unlike DeleteUser, which throws.
        /// </summary>
        [WebMethod]
        public void RejectModeratedUser(Guid id)
        {
            DefaultPrincipal principal = GetModeratedPrincipal(id);
            if(principal != null)
            {
                GetSettings().PrincipalModerationQueue.Delete(principal);
            }
        }

        [WebMethod]
        public void ApproveModeratedUser(Guid id)
        {
            DefaultPrincipal principal = GetModeratedPrincipal(id);
            if(principal != null)
            {
                // The principal is added to the user database before it is deleted from the queue,
                // so a failure in Add leaves it still queued rather than lost.
                GetSettings().UserDatabase.Add(principal);
                GetSettings().PrincipalModerationQueue.Delete(principal);
            }
        }

        
        [WebMethod]
        public bool GetSignupRequiresModeration()
        {
            // Returns the stored ModerateSignups flag; UpdateSignupRequiresModeration writes it
            // and saves.
            return GetSettings().ModerateSignups;
        }
        
        [WebMethod]
        public void UpdateSignupRequiresModeration(bool moderate)
        {
            GetSettings().ModerateSignups = moderate;
            SaveSettings();
        }
        
        [WebMethod]
        public string GetSignupModeratorAddress()
        {
            // The moderator address is stored as given; no format check happens in this service.
            return GetSettings().SignupModeratorAddress;
        }
        
        [WebMethod]
        public void UpdateSignupModeratorAddress(string address)
        {
            GetSettings().SignupModeratorAddress = address;
            SaveSettings();
        }
        
        
        [WebMethod]
        public bool GetSignupsEnabled()
        {
            // Signup settings follow the same read-live, write-then-SaveSettings pattern as the
            // authentication flags.
            return GetSettings().EnableSignups;
        }
        
        [WebMethod]
        public void SetSignupsEnabled(bool enabled)
        {
            GetSettings().EnableSignups = enabled;
            SaveSettings();
        }
        
        [WebMethod]
        public string GetSignupFromAddress()
        {
            // The signup from address and from name below are plain stored strings, set and saved
            // without validation.
            return GetSettings().SignupFromAddress;
        }
        
        [WebMethod]
        public void UpdateSignupFromAddress(string address)
        {
            GetSettings().SignupFromAddress = address;
            SaveSettings();
        }
        
        [WebMethod]
        public string GetSignupFromName()
        {
            return GetSettings().SignupFromName;
        }
        
        [WebMethod]
        public void UpdateSignupFromName(string name)
        {
            GetSettings().SignupFromName = name;
            SaveSettings();
        }
        
        /// <summary>
        /// Guid.Empty in group.ID creates a new group; any other ID must name an existing one. Name
        /// and Default are copied, and only new groups are added to the collection, because
        /// existing ones are edited in place. A single SaveSettings persists either case.
        /// </summary>
        [WebMethod]
        public Guid UpdateGroup(Group group)
        {
            DefaultGroup groupObject = null;
            if(group.ID == Guid.Empty)
            {
                groupObject = GetSettings().CreateGroup();
            }
            else
            {
                groupObject = GetGroup(group.ID);
                if(groupObject == null)
                    throw new ArgumentOutOfRangeException("id", string.Format("Group {0} does not exist", group.ID));
            }
            // The string comparison is exact and case-sensitive, so only a stored group named
            // exactly Administrators is protected from renaming. Keeping the same name still
            // passes.
            if(groupObject.Name == "Administrators" && group.Name != "Administrators")
                throw new ArgumentOutOfRangeException("id", "The Administrators user group cannot be renamed.");
            groupObject.Name = group.Name;
            groupObject.Default = group.Default;
            // The same Guid.Empty test decides on the add, so an existing group is never added
            // twice.
            if(group.ID == Guid.Empty)
                GetSettings().Groups.Add(groupObject);
            SaveSettings();
            return groupObject.ID;
        }
        
        /// <summary>
        /// Permissions use the same create-or-edit pattern as groups. The Roles list is left
        /// untouched here; AddPermissionMember and RemovePermissionMember manage it.
        /// </summary>
        [WebMethod]
        public Guid UpdatePermission(PermissionDetails permission)
        {
            DefaultPermission permissionObject = null;
            if(permission.ID == Guid.Empty)
            {
                permissionObject = GetSettings().CreatePermission();
            }
            else
            {
                permissionObject = GetPermission(permission.ID);
                if(permissionObject == null)
                    throw new ArgumentOutOfRangeException("id", string.Format("Permission {0} does not exist", permission.ID));
            }
            permissionObject.Name = permission.Name;
            permissionObject.Wildmat = permission.Wildmat;
            permissionObject.Read = permission.Read;
            permissionObject.Post = permission.Post;
            permissionObject.Feed = permission.Feed;
            permissionObject.Reply = permission.Reply;
            // The newsgroup permission list is replaced wholesale, so the array sent becomes the
            // complete set. For example, sending an empty array leaves none.
            permissionObject.GroupPermissions.Clear();
            foreach(string roleType in permission.NewsgroupPermissions)
                permissionObject.GroupPermissions.Add(roleType);
            if(permission.ID == Guid.Empty)
                GetSettings().Permissions.Add(permissionObject);
            SaveSettings();
            return permissionObject.ID;
        }
        
        /// <summary>
        /// Same create-or-edit pattern. The address and mask travel as strings and are handed to
        /// NetworkAddressRange's string setters.
        /// </summary>
        [WebMethod]
        public Guid UpdateBlacklist(Blacklist blacklist)
        {
            NetworkAddressRange blacklistObject = null;
            if(blacklist.ID == Guid.Empty)
            {
                blacklistObject = GetSettings().BlacklistAddresses.CreateNew();
            }
            else
            {
                blacklistObject = GetBlacklist(blacklist.ID);
                if(blacklistObject == null)
                    throw new ArgumentOutOfRangeException("id", string.Format("Blacklist {0} does not exist", blacklist.ID));
            }
            blacklistObject.NetAddressString = blacklist.NetAddress;
            blacklistObject.SubnetMaskString = blacklist.SubnetMask;
            if(blacklist.ID == Guid.Empty)
                GetSettings().BlacklistAddresses.Add(blacklistObject);
            SaveSettings();
            return blacklistObject.ID;
        }
        
        /// <summary>
        /// Clears every entry and rebuilds the blacklist from the array, saving once at the end.
        /// Each rebuilt entry comes from CreateNew, so IDs sent in the array are ignored and
        /// previous IDs are discarded. An empty array leaves the blacklist empty.
        /// </summary>
        [WebMethod]
        public void ReplaceBlacklist(Blacklist[] blacklist)
        {
            GetSettings().BlacklistAddresses.Clear();
            NetworkAddressRange blacklistObject;
            foreach(Blacklist entry in blacklist)
            {
                blacklistObject = GetSettings().BlacklistAddresses.CreateNew();
                blacklistObject.NetAddressString = entry.NetAddress;
                blacklistObject.SubnetMaskString = entry.SubnetMask;
                
                GetSettings().BlacklistAddresses.Add(blacklistObject);
            }
            SaveSettings();
        }
        
        /// <summary>
        /// Only a GenericPrincipal carries a password here. Windows user and group principals are
        /// rejected with ArgumentOutOfRangeException, and the principal saves itself after the
        /// change.
        /// </summary>
        [WebMethod]
        public void ChangePassword(Guid id, string password)
        {
            DefaultPrincipal principal = GetPrincipal(id);
            if(principal == null)
                throw new ArgumentOutOfRangeException("id", string.Format("User {0} does not exist", id));
            GenericPrincipal genericPrincipal = principal as GenericPrincipal;
            if(genericPrincipal == null)
                throw new ArgumentOutOfRangeException("id", string.Format("Cannot set the password for user {0}", id));
            genericPrincipal.SetPassword(password);
            genericPrincipal.Save();
        }
        
        [WebMethod]
        public void DeleteUser(Guid id)
        {
            DefaultPrincipal principal = GetPrincipal(id);
            if(principal == null)
                throw new ArgumentOutOfRangeException("id", string.Format("User {0} does not exist", id));
            // Removal goes through the user database's Delete alone; no SaveSettings call follows.
            GetSettings().UserDatabase.Delete(principal);
        }
        
        [WebMethod]
        public void DeleteGroup(Guid id)
        {
            DefaultGroup group = GetGroup(id);
            if(group == null)
                throw new ArgumentOutOfRangeException("id", string.Format("Group {0} does not exist", id));
            // Uses the same exact, case-sensitive name test as UpdateGroup to keep Administrators
            // from being deleted.
            if(group.Name == "Administrators")
                throw new ArgumentOutOfRangeException("id", "The Administrators user group cannot be deleted.");
            GetSettings().Groups.Remove(group);
            SaveSettings();
            
        }

        [WebMethod]
        public void DeletePermission(Guid id)
        {
            DefaultPermission permission = GetPermission(id);
            if(permission == null)
                throw new ArgumentOutOfRangeException("id", string.Format("Permission {0} does not exist", id));
            // Removes the permission from the settings collection and saves; unknown IDs throw
            // before anything changes.
            GetSettings().Permissions.Remove(permission);
            SaveSettings();
            
        }
        
        [WebMethod]
        public void DeleteBlacklist(Guid id)
        {
            NetworkAddressRange blacklist = GetBlacklist(id);
            if(blacklist == null)
                throw new ArgumentOutOfRangeException("id", string.Format("Blacklist {0} does not exist", id));
            GetSettings().BlacklistAddresses.Remove(blacklist);
            SaveSettings();
        }
        
        [WebMethod]
        public string[] GetAvailableNewsgroupPermissions()
        {
            List<string> list = new List<string>();
            // Copies the configured custom newsgroup permission strings into a new array for the
            // client.
            foreach(string str in GetSettings().CustomNewsgroupPermissions)
                list.Add(str);
            return list.ToArray();
        }

        /// <summary>
        /// Lists groups as Member entries for a user's group picker. With Guid.Empty no user exists
        /// yet, so groups flagged Default are preselected. Otherwise a group is selected when its
        /// ID appears in the user's MemberOf. For example, with group A marked Default and group B
        /// not, Guid.Empty gives A selected and B unselected, and selectedOnly true returns only A.
        /// </summary>
        public IList<Member> GetUserRoleList(Guid id, bool selectedOnly)
        {
            DefaultPrincipal user = GetPrincipal(id);
            if(user == null && id != Guid.Empty)
                throw new ArgumentOutOfRangeException("id", string.Format("User {0} does not exist", id));
            IList<Member> list = new List<Member>();
            foreach(DefaultGroup group in GetSettings().Groups)
            {
                // && binds tighter than ||, so this reads as (no user and Default group) or (user
                // exists and lists the group ID in MemberOf).
                bool selected = user == null && group.Default || (user != null && Array.IndexOf(user.MemberOf, group.ID) != -1);
                if(selected || !selectedOnly)
                    list.Add(new Member(group, true, selected));
            }
            return list;
        }
        
        
        /// <summary>
        /// Lists the candidates for a group's membership: first groups, then users. The group
        /// itself and every group for which IsMemberOf returns true are left out of the group part.
        /// With Guid.Empty every group and user is listed and none is selected, so selectedOnly
        /// true yields an empty list.
        /// </summary>
        public IList<Member> GetGroupMemberList(Guid id, bool selectedOnly)
        {
            DefaultGroup parentGroup = GetGroup(id);
            if(parentGroup == null && id != Guid.Empty)
                throw new ArgumentOutOfRangeException("id", string.Format("Group {0} does not exist", id));
            IList<Member> list = new List<Member>();
            foreach(DefaultGroup group in GetSettings().Groups)
            {
                // Parsed as parentGroup == null || (parentGroup != group &&
                // !parentGroup.IsMemberOf(group)).
                if(parentGroup == null || parentGroup != group && !parentGroup.IsMemberOf(group))
                {
                    // A candidate is selected when the parent group's ID appears in the
                    // candidate's own MemberOf array.
                    bool selected = (parentGroup != null && Array.IndexOf(group.MemberOf, id) != -1);
                    if(selected || !selectedOnly)
                        list.Add(new Member(group, true, selected));
                }
            }
            foreach(DefaultPrincipal user in GetSettings().UserDatabase)
            {
                bool selected = (id != Guid.Empty && Array.IndexOf(user.MemberOf, id) != -1);
                if(selected || !selectedOnly)
                    list.Add(new Member(user, false, selected));
            }
            return list;
        }

        /// <summary>
        /// Permission membership is kept by group name in permission.Roles, not by ID. A renamed
        /// group therefore no longer shows as selected under its old name.
        /// </summary>
        public IList<Member> GetPermissionMemberList(Guid id, bool selectedOnly)
        {
            DefaultPermission permission = GetPermission(id);
            if(permission == null && id != Guid.Empty)
                throw new ArgumentOutOfRangeException("id", string.Format("Permission {0} does not exist", id));
            IList<Member> list = new List<Member>();
            foreach(DefaultGroup group in GetSettings().Groups)
            {
                bool selected = (permission != null && permission.Roles.Contains(group.Name));
                if(selected || !selectedOnly)
                    list.Add(new Member(group, true, selected));
            }
            return list;
        }
        
        [WebMethod]
        public Member[] GetUserRoles(Guid id, bool selectedOnly)
        {
            IList<Member> list = GetUserRoleList(id, selectedOnly);
            Member[] array = new Member[list.Count];
            list.CopyTo(array, 0);
            return array;
        }
        
        [WebMethod]
        public Member[] GetGroupMembers(Guid id, bool selectedOnly)
        {
            IList<Member> list = GetGroupMemberList(id, selectedOnly);
            Member[] array = new Member[list.Count];
            list.CopyTo(array, 0);
            return array;
        }

        [WebMethod]
        public Member[] GetPermissionMembers(Guid id, bool selectedOnly)
        {
            IList<Member> list = GetPermissionMemberList(id, selectedOnly);
            Member[] array = new Member[list.Count];
            list.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// The parent group must exist, and the member is resolved as a group or a user according
        /// to isGroup. After AddMember, the member's type decides what is saved: a user principal
        /// saves itself, while a nested group is persisted with the module settings.
        /// </summary>
        [WebMethod]
        public void AddGroupMember(Guid group, Guid member, bool isGroup)
        {
            DefaultGroup parentGroup = GetGroup(group);
            if(parentGroup == null)
                throw new ArgumentOutOfRangeException("group", string.Format("Group {0} does not exist", group));
            IMember memberObject = null;
            if(isGroup)
            {
                memberObject = GetGroup(member);
                if(memberObject == null)
                    throw new ArgumentOutOfRangeException("member", string.Format("Group {0} does not exist", member));
            }
            else
            {
                memberObject = GetPrincipal(member);
                if(memberObject == null)
                    throw new ArgumentOutOfRangeException("member", string.Format("User {0} does not exist", member));
            }
            // Both DefaultGroup and DefaultPrincipal are assigned to IMember above, so AddMember
            // takes either kind.
            parentGroup.AddMember(memberObject);
            if(memberObject is DefaultPrincipal)
                ((DefaultPrincipal)memberObject).Save();
            else
                SaveSettings();
        }
        
        /// <summary>
        /// Mirrors AddGroupMember: it uses the same lookups and the same save split after
        /// RemoveMember.
        /// </summary>
        [WebMethod]
        public void RemoveGroupMember(Guid group, Guid member, bool isGroup)
        {
            DefaultGroup parentGroup = GetGroup(group);
            if(parentGroup == null)
                throw new ArgumentOutOfRangeException("group", string.Format("Group {0} does not exist", group));
            IMember memberObject = null;
            if(isGroup)
            {
                memberObject = GetGroup(member);
                if(memberObject == null)
                    throw new ArgumentOutOfRangeException("member", string.Format("Group {0} does not exist", member));
            }
            else
            {
                memberObject = GetPrincipal(member);
                if(memberObject == null)
                    throw new ArgumentOutOfRangeException("member", string.Format("User {0} does not exist", member));
            }
            parentGroup.RemoveMember(memberObject);
            if(memberObject is DefaultPrincipal)
                ((DefaultPrincipal)memberObject).Save();
            else
                SaveSettings();
        }

        /// <summary>
        /// role is a name string matched against Roles. The Contains check keeps duplicates out and
        /// saves only when the list actually changes. Nothing here checks that the name belongs to
        /// an existing group.
        /// </summary>
        [WebMethod]
        public void AddPermissionMember(Guid permission, string role)
        {
            DefaultPermission permissionObject = GetPermission(permission);
            if(permissionObject == null)
                throw new ArgumentOutOfRangeException("permission", string.Format("Permission {0} does not exist", permission));
            if(!permissionObject.Roles.Contains(role))
            {
                permissionObject.Roles.Add(role);
                SaveSettings();
            }
        }

        /// <summary>
        /// An absent role is a no-op with no save, so repeated removals are harmless.
        /// </summary>
        [WebMethod]
        public void RemovePermissionMember(Guid permission, string role)
        {
            DefaultPermission permissionObject = GetPermission(permission);
            if(permissionObject == null)
                throw new ArgumentOutOfRangeException("permission", string.Format("Permission {0} does not exist", permission));
            if(permissionObject.Roles.Contains(role))
            {
                permissionObject.Roles.Remove(role);
                SaveSettings();
            }
        }
	}
    
    /// <summary>
    /// A transfer object for a user record exchanged with SOAP clients. The parameterless
    /// constructor is used when clients send a record. It defaults Enabled and ProfileEnabled to
    /// true and RegisteredDate to the current UTC time, and fields missing from the incoming
    /// message keep those values.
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
    	/// <summary>
    	/// Filled from the principal's GroupSummary entry; UpdateUser never reads it back.
    	/// </summary>
    	private string _strRoles;

        public User()
        {
            _bEnabled = true;
            _bProfileEnabled = true;
            _dtRegistered = DateTime.UtcNow;
        }
        
        /// <summary>
        /// Reads the principal's Serialize dictionary by key. Some keys differ from the property
        /// names: EnableMetaData becomes ProfileEnabled, EMailAddress becomes EmailAddress and
        /// GroupSummary becomes Roles. The Guid, bool, int and DateTime slots are unboxed, so a
        /// null value in any of them throws.
        /// </summary>
        public User(DefaultPrincipal principal)
        {
            IDictionary<string, object> data = principal.Serialize();
            _oID = (Guid)data["ID"];
            _bEnabled = (bool)data["Enabled"];
            _strUsername = (string)data["Username"];
    	    _strNetAddress = (string)data["NetAddress"];
    	    _strSubnetMask = (string)data["SubnetMask"];
    	    _strHostName = (string)data["HostName"];
    	    _bProfileEnabled = (bool)data["EnableMetaData"];
    	    _dtRegistered = (DateTime)data["RegisteredDate"];
    	    _iNumberOfPosts = (int)data["NumberOfPosts"];
    	    _strRole = (string)data["Role"];
    	    _strRealName = (string)data["RealName"];
    	    _strEmailAddress = (string)data["EMailAddress"];
    	    _strDisplayName = (string)data["DisplayName"];
    	    _strPublicEmailAddress = (string)data["PublicEMailAddress"];
    	    _strHomePage = (string)data["HomePage"];
    	    _strComments = (string)data["Comments"];
    	    _strSignature = (string)data["Signature"];
    	    _strAvatarUrl = (string)data["AvatarUrl"];
    	    _strRoles = (string)data["GroupSummary"];
            _bUseGravatar = (bool)data["UseGravatar"];
    	    // The type comes from the runtime class of the principal. WindowsUserPrincipal is
    	    // tested first, then WindowsGroupPrincipal, and anything else counts as Generic.
    	    if(principal is WindowsUserPrincipal)
    	        _eType = UserType.WindowsUser;
    	    else if(principal is WindowsGroupPrincipal)
    	        _eType = UserType.WindowsGroup;
    	    else
    	        _eType = UserType.Generic;
        }
    
        /// <summary>
        /// Guid.Empty here tells UpdateUser to create a new principal instead of editing one.
        /// </summary>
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

        /// <summary>
        /// Read by UpdateUser only when creating, to pick the principal class; ignored on update.
        /// </summary>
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
    
    	/// <summary>
    	/// The default constructor sets this to the current UTC time, and UpdateUser copies it onto
    	/// the principal as sent.
    	/// </summary>
    	public DateTime RegisteredDate
    	{
    	    get { return _dtRegistered; }
    	    set { _dtRegistered = value; }
    	}
    
    	/// <summary>
    	/// UpdateUser copies this count onto the principal as sent, so an unchanged value must be
    	/// echoed back.
    	/// </summary>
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
    	
    	/// <summary>
    	/// Display-only summary of group membership; changing it has no effect through UpdateUser.
    	/// </summary>
    	public string Roles
    	{
    	    get { return _strRoles; }
    	    set { _strRoles = value; }
    	}
    }
    
    /// <summary>
    /// A transfer object for a group carrying its ID, Name and Default flag. UpdateGroup treats ID
    /// Guid.Empty as create, and GetUserRoleList uses Default to preselect groups for a user that
    /// does not yet exist.
    /// </summary>
    public class Group
    {
    	private Guid _oID;
    	private string _strName;
    	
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
    	
    	/// <summary>
    	/// Declared after the properties that precede it; field order has no effect on behaviour.
    	/// </summary>
    	private bool _bDefault;
    	
    	public bool Default
    	{
    	    get { return _bDefault; }
    	    set { _bDefault = value; }
    	}
    }
