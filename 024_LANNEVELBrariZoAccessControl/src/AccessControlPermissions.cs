/*
 * Holds the access-control module's configuration: one global setting for the main server, plus a
 * list of per-server settings that each carry groups, permissions, signup and authentication
 * options and two user databases. AccessControlSettings.Load must run after deserialization. It
 * drops entries whose virtual server no longer exists, indexes the rest by server ID, and builds
 * the provider array with the default provider first and then the plugins. Each ServerSetting.Load
 * links groups and permissions back to their setting, opens the user index files and moves
 * serialized principals into the user database. Principal and PersistentPrincipal give users an
 * IPrincipal/IIdentity shape and base64 MD5 password hashing.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;

using LANNEVEL.Common.Collections;
using LANNEVEL.Common.Reflection;
using LANNEVEL.Common.Scripting;
using LANNEVEL.BrariZo.AccessControl.Properties;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.AccessControl
{
    public class AccessControlSettings : ModuleSettings
    {
        #region Constructors

        /// <summary>
        /// Creates empty containers so every property is non-null before deserialization or Load
        /// fills them; no default group is added on this path.
        /// </summary>
        public AccessControlSettings()
        {
            _oGlobalSettings = new GlobalSetting();
            _oServerSettings = new ServerSettings();
            _oServerToServerSetting = new Dictionary<int, ServerSetting>();
        }

        /// <summary>
        /// With useDefaults true, seeds the global setting with one group named Administrators;
        /// with false it matches the parameterless constructor.
        /// </summary>
        internal AccessControlSettings(bool useDefaults) : this()
        {
            if (useDefaults)
            {
                DefaultGroup administrators = new DefaultGroup();
                administrators.Name = "Administrators";
                _oGlobalSettings.Groups.Add(administrators);
            }
        }

        #endregion Constructors

        #region Fields

        /// <summary>
        /// Settings for the main server, exposed through both GlobalSettings and GeneralSettings;
        /// only GeneralSettings is serialized, because the other is XmlIgnore.
        /// </summary>
        private GlobalSetting _oGlobalSettings;
        private ServerSettings _oServerSettings;

        /// <summary>
        /// Non-generic collection of per-server settings whose indexer casts to ServerSetting, so
        /// an element of any other type makes the getter throw InvalidCastException.
        /// </summary>
        public class ServerSettings : RemoteCollection
        {
            public ServerSettings()
            {
            }

            public new ServerSetting this[int index]
            {
                get { return (ServerSetting) base[index]; }
                set { base[index] = value; }
            }
        }

        /// <summary>
        /// Lookup from virtual server ID to its setting, rebuilt only in Load, so it reflects the
        /// list as it stood at the last Load.
        /// </summary>
        private IDictionary<int, ServerSetting> _oServerToServerSetting;

        /// <summary>
        /// Providers in query order, filled by Load; null until Load has run.
        /// </summary>
        private IAccessControlProvider[] _oProviders;

        #endregion Fields

        #region ModuleSettings Implementation

        #region Sync/Async Core

        public override void Load()
        {
            // Runs the base load first so that _oServerSettings and the global setting hold the
            // deserialized data before they are scanned.
            base.Load();

            // Rebuilt from scratch so entries from an earlier Load do not linger; two settings
            // with the same Server ID would make Add throw ArgumentException.
            _oServerToServerSetting = new Dictionary<int,ServerSetting>();
            // Stale entries are collected here and removed after the loop, because removing during
            // the foreach would change the collection being enumerated.
            List<ServerSetting> toRemove = new List<ServerSetting>();

            foreach (ServerSetting setting in _oServerSettings)
            {
                // A null from the virtual server cache means the server ID no longer resolves, so
                // that setting is dropped instead of indexed.
                if (CoreService.Current.VirtualServerCache[setting.Server] == null)
                {
                    toRemove.Add(setting);
                }
                else
                {
                    _oServerToServerSetting.Add(setting.Server, setting);
                }
            }

            // Clean up servers which no longer exist
            foreach (ServerSetting setting in toRemove)
            {
                _oServerSettings.Remove(setting);
            }

            List<IAccessControlProvider> providers = new List<IAccessControlProvider>();
            // The built-in provider always comes first, so plugins are added after it and a plugin
            // that fails to load never removes it.
            providers.Add(new DefaultProvider(this));

            foreach (PluginConfiguration config in Plugins)
            {
                try
                {
                    // A plugin whose Run result is not an IAccessControlProvider throws
                    // InvalidCastException here; the general catch logs it and that plugin is
                    // skipped.
                    IAccessControlProvider provider = (IAccessControlProvider)config.Run();
                    providers.Add(provider);
                }
                catch (System.Reflection.TargetInvocationException tiEx)
                {
                    // A reflection-invoked plugin wraps its own failure, so the inner exception is
                    // logged because it carries the real cause.
                    CoreService.Current.LogUnexpectedError(tiEx.InnerException);
                }
                catch (Exception ex)
                {
                    CoreService.Current.LogUnexpectedError(ex);
                }
            }

            _oProviders = providers.ToArray();
        }

        #endregion Sync/Async Core

        #region Global ModuleSettings Methods

        /// <summary>
        /// XmlIgnore keeps the global setting from being written twice, because it is already
        /// serialized through GeneralSettings.
        /// </summary>
        [XmlIgnore]
        public override ModuleSetting GlobalSettings
        {
            get { return _oGlobalSettings; }
            // The cast throws InvalidCastException unless the value is a GlobalSetting.
            set { _oGlobalSettings = (GlobalSetting) value; }
        }

        /// <summary>
        /// Getting the setting for a server that has none creates it, adds it to the list and loads
        /// it, so even a read changes the settings; DefinesServer checks without that side effect.
        /// </summary>
        [XmlIgnore]
        public override ModuleSetting this[VirtualServer server]
        {
            get
            {
                // The main server maps to the global setting, never to an entry in the server
                // list.
                if (server == CoreService.Current.VirtualServerCache.MainServer)
                    return _oGlobalSettings;

                foreach (ServerSetting setting in _oServerSettings)
                {
                    if (setting.Server == server.ID)
                        return setting;
                }

                ServerSetting newSetting = new ServerSetting();

                newSetting.Server = server.ID;

                _oServerSettings.Add(newSetting);

                // Load must run before the new setting is used, because it creates the user
                // databases that GetPrincipal and RemoveGroup enumerate.
                newSetting.Load();

                return newSetting;
            }

            set
            {
                // Assigning for the main server replaces the global setting, and the cast throws
                // unless the value is a GlobalSetting.
                if (server == CoreService.Current.VirtualServerCache.MainServer)
                {
                    _oGlobalSettings = (GlobalSetting) value;
                }
                else
                {
                    // An entry is matched by the server argument's ID rather than by value.Server;
                    // the break stops enumeration right after Remove changes the collection.
                    foreach (ServerSetting setting in _oServerSettings)
                    {
                        if (setting.Server == server.ID)
                        {
                            _oServerSettings.Remove(setting);
                            break;
                        }
                    }

                    // The value is added whether or not an old entry was found, so this also
                    // creates a first setting for a server.
                    _oServerSettings.Add(value);
                }
            }
        }

        /// <summary>
        /// Linear scan of the server list; returns false for the main server unless some entry
        /// carries its ID.
        /// </summary>
        public override bool DefinesServer(VirtualServer server)
        {
            foreach (ServerSetting setting in _oServerSettings)
            {
                if (setting.Server == server.ID)
                    return true;
            }

            return false;
        }

        #endregion Global ModuleSettings Methods

        #endregion ModuleSettings Implementation

        #region Properties

        /// <summary>
        /// Plugin configuration lives on the global setting; this property is a shortcut to it and
        /// is ignored for XML so it is not serialized twice.
        /// </summary>
        [XmlIgnore]
        public PluginConfigurations Plugins
        {
            get { return _oGlobalSettings.Plugins; }
            set { _oGlobalSettings.Plugins = value; }
        }

        public GlobalSetting GeneralSettings
        {
            get { return _oGlobalSettings; }
            set { _oGlobalSettings = value; }
        }

        public ServerSettings Settings
        {
            get { return _oServerSettings; }
            set { _oServerSettings = value; }
        }

        /// <summary>
        /// Also stored on the global setting and serialized through it.
        /// </summary>
        [XmlIgnore]
        public bool RequireReverseDNS
        {
            get { return _oGlobalSettings.RequireReverseDNS; }
            set { _oGlobalSettings.RequireReverseDNS = value; }
        }

        [XmlIgnore]
        internal IAccessControlProvider[] Providers
        {
            get { return _oProviders; }
        }

        [XmlIgnore]
        internal IDictionary<int, ServerSetting> SettingsByServer
        {
            get { return _oServerToServerSetting; }
        }

        #endregion Properties

        #region Administrative

        /// <summary>
        /// Each admin site-map root comes from a resource string, returned as a one-element array.
        /// </summary>
        public override string[] HostAdminSiteMapRoots
        {
            get { return new string[] { Resources.HostSiteMapNodes }; }
        }

        public override string[] ServerAdminSiteMapRoots
        {
            get { return new string[] { Resources.ServerSiteMapNodes }; }
        }

        #endregion Administrative

        #region Collection classes

        public class Principals : RemoteCollection<DefaultPrincipal>
        {
            public Principals()
            {
            }

            public new DefaultPrincipal this[int index]
            {
                get { return (DefaultPrincipal) base[index]; }
                set { base[index] = value; }
            }
        }

        public class Groups : RemoteCollection<DefaultGroup>
        {
            public Groups()
            {
            }

            public new DefaultGroup this[int index]
            {
                get { return (DefaultGroup) base[index]; }
                set { base[index] = value; }
            }
        }

        public class Permissions : RemoteCollection<DefaultPermission>
        {
            public Permissions()
            {
            }

            public new DefaultPermission this[int index]
            {
                get { return (DefaultPermission) base[index]; }
                set { base[index] = value; }
            }
        }

        #endregion Collection classes

        /// <summary>
        /// Per-server access-control data. Principals is only a serialized holding list; after
        /// Load, users live in UserDatabase and pending signups in PrincipalModerationQueue.
        /// </summary>
        public class ServerSetting : ModuleSetting
        {
            #region Constructor

            /// <summary>
            /// Defaults for a new setting: role Member, no avatar restriction, plaintext and NTLM
            /// authentication allowed, signups on; the from-address is copied from the common SMTP
            /// setting when the object is constructed.
            /// </summary>
            public ServerSetting()
            {
                _oPrincipals = new Principals();
                _oGroups = new Groups();
                _oPermissions = new Permissions();
                _oIDsToGroups = new Dictionary<Guid, DefaultGroup>();
                _strDefaultRole = "Member";
                _bRestrictAvatarDomains = false;
                _strAvatarDomains = new string[0];
                _bAllowPlaintextAuth = true;
                _bAllowNTLMAuth = true;
                _strSignupFromAddress = CommonSettings.Current.SMTPFromAddress;
                _oBlacklistAddresses = new NetworkAddressRanges();
                _bEnableSignups = true;
            }

            #endregion Constructor

            #region Settings Implementation

            public override void Load()
            {
                // Rebuilt on every Load so GetGroup sees the deserialized groups; a duplicate
                // group ID makes Add throw ArgumentException.
                _oIDsToGroups = new Dictionary<Guid, DefaultGroup>();

                foreach (DefaultGroup group in _oGroups)
                {
                    _oIDsToGroups.Add(group.ID, group);
                    // Groups and permissions are deserialized without a link to their owner, so
                    // the back-reference is set here.
                    group.Settings = this;
                }

                foreach (DefaultPermission perm in _oPermissions)
                {
                    perm.Settings = this;
                }

                // Handle legacy loads
                string dir = Server == 0 ? Modules.InstallPath : CoreService.Current.VirtualServerCache.ResolveVirtualPath(CoreService.Current.VirtualServerCache[Server], "(root)");
                string index = System.IO.Path.Combine(dir, "Users.idx");
                string pendingIndex = System.IO.Path.Combine(dir, "PendingUsers.idx");

                _oUserDatabase = new UserDatabase(this, index);
                _oPrincipalModerationQueue = new UserDatabase(this, pendingIndex);

                // Moves each serialized principal into the user database; a principal whose Add
                // throws is skipped and is not kept.
                foreach (DefaultPrincipal user in Principals)
                {
                    try
                    {
                        _oUserDatabase.Add(user);
                    }
                    catch
                    { }
                }
                // Clearing the list keeps those principals out of the next save, now that the user
                // database holds them.
                Principals.Clear();
            }

            public override void Save()
            {
                base.Save();
            }

            #endregion Settings Implementation

            #region Settings Data

            /// <summary>
            /// Virtual server ID this setting belongs to; 0 for the global setting.
            /// </summary>
            private int _iServer;
            private Principals _oPrincipals;
            private UserDatabase _oUserDatabase;
            private UserDatabase _oPrincipalModerationQueue;
            private Groups _oGroups;
            private Permissions _oPermissions;
            private string _strDefaultRole;
            private bool _bRestrictAvatarDomains;
            private string[] _strAvatarDomains;
            private bool _bAllowPlaintextAuth;
            private bool _bAllowNTLMAuth;
            private string _strSignupFromName;
            private string _strSignupFromAddress;
            private bool _bModerateSignups;
            private string _strSignupModeratorAddress;
            private NetworkAddressRanges _oBlacklistAddresses;
            private bool _bEnableSignups;
            /// <summary>
            /// Group lookup by ID, built in Load; groups added to Groups after Load are not in it.
            /// </summary>
            private IDictionary<Guid, DefaultGroup> _oIDsToGroups;

            #endregion Settings Data

            #region Access methods

            public int Server
            {
                get { return _iServer; }
                set { _iServer = value; }
            }

            public Principals Principals
            {
                get { return _oPrincipals; }
                set { _oPrincipals = value; }
            }

            /// <summary>
            /// Created by Load and ignored for XML, so it is null until Load runs.
            /// </summary>
            [XmlIgnore]
            public UserDatabase UserDatabase
            {
                get { return _oUserDatabase; }
            }

            [XmlIgnore]
            public UserDatabase PrincipalModerationQueue
            {
                get { return _oPrincipalModerationQueue; }
                set { _oPrincipalModerationQueue = value; }
            }

            public Groups Groups
            {
                get { return _oGroups; }
                set { _oGroups = value; }
            }

            public Permissions Permissions
            {
                get { return _oPermissions; }
                set { _oPermissions = value; }
            }

            public string DefaultRole
            {
                get { return _strDefaultRole; }
                set { _strDefaultRole = value; }
            }

            public bool RestrictAvatarDomains
            {
                get { return _bRestrictAvatarDomains; }
                set { _bRestrictAvatarDomains = value; }
            }

            public string[] AvatarDomains
            {
                get { return _strAvatarDomains; }
                set { _strAvatarDomains = value; }
            }

            public bool AllowPlaintextAuth
            {
                get { return _bAllowPlaintextAuth; }
                set { _bAllowPlaintextAuth = value; }
            }

            public bool AllowNTLMAuth
            {
                get { return _bAllowNTLMAuth; }
                set { _bAllowNTLMAuth = value; }
            }

            public string SignupFromName
            {
                get { return _strSignupFromName; }
                set { _strSignupFromName = value; }
            }

            public string SignupFromAddress
            {
                get { return _strSignupFromAddress; }
                set { _strSignupFromAddress = value; }
            }

            public bool EnableSignups
            {
                get { return _bEnableSignups; }
                set { _bEnableSignups = value; }
            }

            public bool ModerateSignups
            {
                get { return _bModerateSignups; }
                set { _bModerateSignups = value; }
            }

            public string SignupModeratorAddress
            {
                get { return _strSignupModeratorAddress; }
                set { _strSignupModeratorAddress = value; }
            }

            public NetworkAddressRanges BlacklistAddresses
            {
                get { return _oBlacklistAddresses; }
                set { _oBlacklistAddresses = value; }
            }

            #endregion Access methods

            #region Convenience methods

            /// <summary>
            /// The three Create methods build a principal of one kind and pass it through
            /// SetupNewPrincipal; none of them adds it to the user database.
            /// </summary>
            public GenericPrincipal CreateGenericPrincipal()
            {
                GenericPrincipal principal = new GenericPrincipal();

                SetupNewPrincipal(principal);

                return principal;
            }

            public WindowsUserPrincipal CreateWindowsUserPrincipal()
            {
                WindowsUserPrincipal principal = new WindowsUserPrincipal();

                SetupNewPrincipal(principal);

                return principal;
            }

            public WindowsGroupPrincipal CreateWindowsGroupPrincipal()
            {
                WindowsGroupPrincipal principal = new WindowsGroupPrincipal();

                SetupNewPrincipal(principal);

                return principal;
            }

            /// <summary>
            /// The back-reference is set first, then the principal joins every group flagged
            /// Default and takes DefaultRole; with no default groups it joins none.
            /// </summary>
            private void SetupNewPrincipal(DefaultPrincipal principal)
            {
                principal.Settings = this;

                foreach (DefaultGroup group in Groups)
                {
                    if (group.Default)
                        group.AddMember(principal);
                }

                principal.Role = DefaultRole;
            }

            /// <summary>
            /// The group gets its back-reference but is not added to Groups or to the ID lookup;
            /// the caller must do both.
            /// </summary>
            public DefaultGroup CreateGroup()
            {
                DefaultGroup group = new DefaultGroup();

                group.Settings = this;

                return group;
            }

            /// <summary>
            /// Unlike CreateGroup, no back-reference is set here; Load sets it for permissions held
            /// in Permissions.
            /// </summary>
            public DefaultPermission CreatePermission()
            {
                return new DefaultPermission();
            }

            /// <summary>
            /// Linear search of active users first, then pending users; the first ID match wins,
            /// null means no match, and Load must have run or the foreach throws
            /// NullReferenceException.
            /// </summary>
            internal DefaultPrincipal GetPrincipal(Guid id)
            {
                foreach (DefaultPrincipal pp in UserDatabase)
                {
                    if (pp.ID == id)
                        return pp;
                }

                foreach (DefaultPrincipal pp in PrincipalModerationQueue)
                {
                    if (pp.ID == id)
                        return pp;
                }

                return null;
            }

            internal DefaultGroup GetGroup(Guid id)
            {
                DefaultGroup group = null;

                // TryGetValue sets the out value to null on a miss, so an unknown ID returns null.
                _oIDsToGroups.TryGetValue(id, out group);
                
                return group;
            }

            /// <summary>
            /// Removes the group from the ID lookup and from Groups, then from every user's group
            /// list, then removes its name from every permission's roles.
            /// </summary>
            public void RemoveGroup(DefaultGroup group)
            {
                _oIDsToGroups.Remove(group.ID);
                Groups.Remove(group);

                foreach (DefaultPrincipal pp in UserDatabase)
                {
                    pp.Groups.Remove(group);
                }

                foreach (DefaultPermission perm in Permissions)
                {
                    // Permissions refer to groups by name, so a different group with the same name
                    // loses its entries too.
                    perm.Roles.Remove(group.Name);
                }
            }

            [XmlIgnore]
            public IList<string> CustomNewsgroupPermissions
            {
                get { return AccessControlModule.CustomNewsgroupPermissions; }
            }

            #endregion Convenience methods

            #region Helpers

            public bool IsAvatarValid(string avatarUrl)
            {
                if (!RestrictAvatarDomains)
                    return true;

                if (avatarUrl == null || avatarUrl == string.Empty)
                    return true;

                try
                {
                    Uri avatarUri = new Uri(avatarUrl);

                    string requestedHost = avatarUri.Host;

                    foreach (string host in this.AvatarDomains)
                    {
                        if (host == requestedHost)
                            return true;
                    }

                    return false;
                }
                catch (UriFormatException)
                {
                    //This is an invalid format, not an invalid host...so return true.
                    return true;
                }
            }

            #endregion Helpers
        }

        /// <summary>
        /// Settings for the main server: everything in ServerSetting plus plugin configurations and
        /// the reverse-DNS flag; Server stays 0 unless set.
        /// </summary>
        public class GlobalSetting : ServerSetting
        {
            #region Constructor

            public GlobalSetting()
            {
                _oPlugins = new PluginConfigurations();
            }

            #endregion Constructor

            #region Custom Settings

            private PluginConfigurations _oPlugins;
            private bool _bRequireReverseDNS;

            public PluginConfigurations Plugins
            {
                get { return _oPlugins; }
                set { _oPlugins = value; }
            }

            public bool RequireReverseDNS
            {
                get { return _bRequireReverseDNS; }
                set { _bRequireReverseDNS = value; }
            }

            #endregion Custom Settings
        }
    }

    /// <summary>
    /// Principal that is its own identity; IsAuthenticated is always true, so only authenticated
    /// users are meant to be represented.
    /// </summary>
    public abstract class Principal : SerializableObject, IPrincipal, IIdentity
    {
        public Principal()
        {
        }

        #region IPrincipal

        public IIdentity Identity
        {
            get { return this; }
        }

        /// <summary>
        /// Uses Array.IndexOf, so matching is exact and case-sensitive; a null Roles array makes it
        /// throw ArgumentNullException.
        /// </summary>
        public bool IsInRole(string role)
        {
            return Array.IndexOf(Roles, role) != -1;
        }

        public abstract string[] Roles
        {
            get;
        }

        #endregion IPrincipal

        #region IIdentity

        public bool IsAuthenticated
        {
            get { return true; }
        }

        public abstract string AuthenticationType
        {
            get;
        }

        public abstract string Name
        {
            get;
        }

        #endregion IIdentity
    }

    public abstract class PersistentPrincipal : Principal
    {
        public PersistentPrincipal()
        {
        }

        #region Authentication

        /// <summary>
        /// Each concrete principal decides from the connection data whether it accepts the login.
        /// </summary>
        public abstract bool Authenticate(ConnectionData connection);

        #endregion Authentication

        #region Hashing

        /// <summary>
        /// MD5 over the UTF-16 bytes of the password, returned as base64; 16 hash bytes always give
        /// a 24-character string, and a null password makes GetBytes throw ArgumentNullException.
        /// </summary>
        public static string EncryptPassword(string password)
        {
            MD5 h1 = new MD5CryptoServiceProvider();
            byte[] source = Encoding.Unicode.GetBytes(password);
            byte[] hash = h1.ComputeHash(source);

            password = Convert.ToBase64String(hash);
            return password;
        }

        /// <summary>
        /// Same MD5 and base64 steps over ASCII bytes, where each non-ASCII character becomes '?',
        /// so its result differs from EncryptPassword and a stored hash matches only the method
        /// that made it.
        /// </summary>
        [Obsolete]
        public static string EncryptPasswordv3(string password)
        {
            MD5 h1 = new MD5CryptoServiceProvider();
            byte[] source = Encoding.ASCII.GetBytes(password);
            byte[] hash = h1.ComputeHash(source);

            password = Convert.ToBase64String(hash);
            return password;
        }

        #endregion Hashing
    }
}
