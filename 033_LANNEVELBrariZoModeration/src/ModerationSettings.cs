/*
 * Persisted configuration of the moderation module. It keeps one ServerModerationSetting per
 * virtual server, holding that server's ordered rules. The settings live both in a serializable
 * list and in a hashtable keyed by server ID. Load drops list entries for servers that no longer
 * exist and for duplicates. The server indexer creates a default setting on first request,
 * containing a single local rule that matches every group. The main server never gets a setting,
 * so GetRules returns null for it.
 */
using System.Collections;
using System.Collections.Generic;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Storage;

namespace LANNEVEL.BrariZo.Moderation
{
    public class ServerModerationSetting : ModuleSetting
    {
        /// <summary>
        /// ID of the virtual server, resolved through the virtual server cache.
        /// </summary>
        private int _iServer;

        private ModerationRuleCollection _oRules;

        public ServerModerationSetting() : base()
        {
            _oRules = new ModerationRuleCollection();
        }

        public int Server
        {
            get
            {
                return _iServer;
            }
            set
            {
                _iServer = value;
            }
        }

        public ModerationRuleCollection Rules
        {
            get
            {
                return _oRules;
            }
            set
            {
                _oRules = value;
            }
        }

        /// <summary>
        /// Looked up on every read; null when that server's queue has not been started or has been
        /// stopped.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ModerationQueue Queue
        {
            get
            {
                return ModerationModule.Current.GetQueue(CoreService.Current.VirtualServerCache[Server]);
            }
        }

        /// <summary>
        /// Sets each rule's back reference after loading, since Setting is not serialized.
        /// </summary>
        public override void Load()
        {
            base.Load();
            foreach (ModerationRule oRule in Rules)
            {
                oRule.Setting = this;
            }
        }
    }
    
    /// <summary>
    /// Typed list of per-server settings; the indexer casts stored items.
    /// </summary>
    public class ServerModerationSettings : RemoteCollection
    {
        public ServerModerationSettings() : base()
        {
        }
        
        public new ServerModerationSetting this [int index]
        {
            get { return (ServerModerationSetting)(base[index]); }
            set { base[index] = value; }
        }
    }
    
    public class ModerationSettings : ModuleSettings
    {
        #region Fields

        /// <summary>
        /// Serialized list of every per-server setting.
        /// </summary>
        private ServerModerationSettings _oServerSettings;

        /// <summary>
        /// Lookup by server ID, rebuilt in Load; being private, it is not written by XML
        /// serialization.
        /// </summary>
        private Hashtable _oServerSettingsByServer;

        #endregion
        #region Constructors

        public ModerationSettings()
            : base()
        {
            _oServerSettings = new ServerModerationSettings();
            _oServerSettingsByServer = new Hashtable();
        }

        #endregion
        #region Accessors

        public override string[] ServerAdminSiteMapRoots
        {
            get { return new string[] { Properties.Resources.ServerAdminRoot }; }
        }

        public ServerModerationSettings ServerSettings
        {
            get
            {
                return _oServerSettings;
            }
            set
            {
                _oServerSettings = value;
            }
        }

        /// <summary>
        /// For each listed setting, a different object already cached for the same ID is dropped.
        /// The listed setting itself is dropped if its server is gone, or otherwise cached. With A
        /// then B both for server 3, A is cached first, then B replaces it and A is removed.
        /// </summary>
        public override void Load()
        {
            ArrayList oOldSettings = new ArrayList();

            foreach (ServerModerationSetting oSetting in ServerSettings)
            {
                ServerModerationSetting oCacheSetting = (ServerModerationSetting)_oServerSettingsByServer[oSetting.Server];
                if ((oCacheSetting != null) && (oCacheSetting != oSetting))
                {
                    oOldSettings.Add(_oServerSettingsByServer[oSetting.Server]);
                }
                if (CoreService.Current.VirtualServerCache[oSetting.Server] == null)
                {
                    oOldSettings.Add(oSetting);
                }
                else
                {
                    _oServerSettingsByServer[oSetting.Server] = oSetting;
                }
            }

            // Removal happens after the loop because changing the list while enumerating it would
            // throw.
            foreach (ServerModerationSetting oSetting in oOldSettings)
            {
                ServerSettings.Remove(oSetting);
            }

            // Runs on the pruned list.
            base.Load();
        }

        /// <summary>
        /// No global setting exists: the getter returns null and the setter discards its value.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public override ModuleSetting GlobalSettings
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public override ModuleSetting this[VirtualServer server]
        {
            get
            {
                // The main server gets no setting, which disables moderation there.
                if (server == CoreService.Current.VirtualServerCache.MainServer)
                {
                    return null;
                }

                // Locking on SyncRoot keeps two callers from each creating a default setting for
                // the same server.
                lock (_oServerSettingsByServer.SyncRoot)
                {
                    ServerModerationSetting oSetting = (ServerModerationSetting)_oServerSettingsByServer[server.ID];

                    if (oSetting != null)
                    {
                        return oSetting;
                    }

                    oSetting = new ServerModerationSetting();
                    oSetting.Server = server.ID;
                    // With Notify left null, the default rule queues every post to a moderated
                    // group without sending mail.
                    LocalModerationRule oRule = new LocalModerationRule();
                    oRule.Newsgroups = "*";
                    oSetting.Rules.Add(oRule);
                    _oServerSettingsByServer[server.ID] = oSetting;
                    _oServerSettings.Add(oSetting);

                    // Wires the new rule's back reference to this setting.
                    oSetting.Load();

                    return oSetting;
                }
            }
            // Replaces any existing setting for the server in both stores. A value that is not a
            // ServerModerationSetting throws on the cast, and assignments for the main server are
            // ignored.
            set
            {
                if (server == CoreService.Current.VirtualServerCache.MainServer)
                {
                    return;
                }

                lock (_oServerSettingsByServer.SyncRoot)
                {
                    ServerModerationSetting oSetting = (ServerModerationSetting)_oServerSettingsByServer[server.ID];
                    if (oSetting != null)
                    {
                        _oServerSettings.Remove(oSetting);
                    }

                    _oServerSettingsByServer[server.ID] = (ServerModerationSetting)value;
                    _oServerSettings.Add(value);
                }
            }
        }

        /// <summary>
        /// Returns true even for the main server, although the indexer gives null for it.
        /// </summary>
        public override bool DefinesServer(VirtualServer server)
        {
            return true;
        }

        #endregion

        #region Operations
        #region Internal
        /// <summary>
        /// For any server other than the main one this returns a collection, creating the default
        /// one-rule setting on first use.
        /// </summary>
        internal ModerationRuleCollection GetRules(VirtualServer server)
        {
            ServerModerationSetting oSetting = (ServerModerationSetting)(this[server]);
            if (oSetting == null)
            {
                return null;
            }

            return oSetting.Rules;
        }

        /// <summary>
        /// Only internal connections can be reposts, so ordinary connections skip the shared lock
        /// in ModerationQueue.
        /// </summary>
        internal bool IsRepostConnection(ConnectionData connection)
        {
            if (!connection.IsInternal)
            {
                return false;
            }

            return ModerationQueue.IsRepostConnection(connection);
        }
        #endregion
        #endregion
    }
}
