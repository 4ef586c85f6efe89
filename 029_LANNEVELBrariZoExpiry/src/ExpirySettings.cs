/*
 * Stores the expiry module's settings, which exist only globally: per-server lookups return null
 * and no server is defined. Every public property passes through to a nested GlobalExpirySettings
 * object, which owns the Expiry runner. The module calls Running when the first server starts or
 * the last stops, and Load re-applies that state. GlobalExpirySettings.Load builds a fresh runner
 * from the current rules and period, while Save stops and discards it, so nothing runs again until
 * the next Load.
 */
using System;
using System.Xml.Serialization;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Expiry.Properties;

namespace LANNEVEL.BrariZo.Expiry
{
    /// <summary>
    /// Settings for the expiry module.
    /// </summary>
    public class ExpirySettings : ModuleSettings
    {
        private GlobalExpirySettings _oGlobalSettings;

        public ExpirySettings()
            : base()
        {
            _oGlobalSettings = new GlobalExpirySettings();
        }

        public override string[] HostAdminSiteMapRoots
        {
            get
            {
                return new string[] { Resources.HostAdminRoot };
            }
        }

        public ExpiryRuleCollection Rules
        {
            get { return _oGlobalSettings.Rules; }
            set { _oGlobalSettings.Rules = value; }
        }

        public bool Automatic
        {
            get { return _oGlobalSettings.Automatic; }
            set { _oGlobalSettings.Automatic = value; }
        }

        public int Period
        {
            get { return _oGlobalSettings.Period; }
            set { _oGlobalSettings.Period = value; }
        }

        /// <summary>
        /// Last value passed to Running, kept so Load can restore it.
        /// </summary>
        bool _bServersRunning;

        internal void Running(bool serversRunning)
        {
            // The lock keeps concurrent Running calls from interleaving the flag update with the
            // start or stop.
            lock (this)
            {
                _bServersRunning = serversRunning;

                if (_bServersRunning)
                {
                    _oGlobalSettings.StartExpire();
                }
                else
                {
                    _oGlobalSettings.StopExpire();
                }
            }
        }

        public void ExpireNow()
        {
            _oGlobalSettings.ExpireNow();
        }

        #region "IModuleSettings helpers"

        [XmlIgnore]
        public override ModuleSetting GlobalSettings
        {
            get { return _oGlobalSettings; }
            set { _oGlobalSettings = (GlobalExpirySettings)value; }
        }

        [XmlIgnore]
        public override ModuleSetting this[VirtualServer server]
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public override bool DefinesServer(VirtualServer server)
        {
            return false;
        }

        public override void Load()
        {
            base.Load();
            // Re-applies the running state after loading, so the runner starts or stops to match
            // whether servers are running.
            Running(_bServersRunning);
        }
        #endregion

        #region "Global Expiry Settings"

        public class GlobalExpirySettings : ModuleSetting
        {
            private ExpiryRuleCollection _oRules;
            private bool _bAutomatic;
            private int _iPeriod;
            private Expiry _oExpiry;

            public GlobalExpirySettings()
            {
                _oRules = new ExpiryRuleCollection();
                _bAutomatic = true;
                // Period is in hours: the default 24 gives a one-day schedule in Load.
                _iPeriod = 24;
            }

            public ExpiryRuleCollection Rules
            {
                get { return _oRules; }
                set { _oRules = value; }
            }

            public bool Automatic
            {
                get { return _bAutomatic; }
                set { _bAutomatic = value; }
            }

            public int Period
            {
                get { return _iPeriod; }
                set { _iPeriod = value; }
            }

            internal void StartExpire()
            {
                // Starts only after Load has built a runner and only when Automatic is set;
                // otherwise ExpireNow is the only way to run.
                if (Automatic && _oExpiry != null)
                    _oExpiry.Start();
            }

            internal void StopExpire()
            {
                // note can be null for if modules stop while they are initializing 
                if (_oExpiry != null)
                    _oExpiry.Shutdown();
            }

            public void ExpireNow()
            {
                // note can be null for if modules stop while they are initializing 
                if (_oExpiry != null)
                    _oExpiry.ExpireNow();
            }

            public override void Load()
            {
                base.Load();
                // The runner keeps the Rules collection given here; replacing Rules later reaches
                // it only after the next Load.
                _oExpiry = new Expiry(Rules, TimeSpan.FromHours(Period));
            }

            public override void Save()
            {
                base.Save();
                // After Save the runner is stopped and dropped, and StartExpire and ExpireNow do
                // nothing until Load runs again.
                StopExpire();
                _oExpiry = null;
            }
        }
        #endregion
    }
}
