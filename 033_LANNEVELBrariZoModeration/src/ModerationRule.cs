/*
 * Abstract base for moderation rules. It holds an identity, an enabled flag and a wildmat
 * newsgroup pattern. Subclasses supply Target, IsModerated and PerformModeration. The XmlInclude
 * attributes let XML serialization of rule collections write and read both concrete rule types.
 */
using System;
using System.Xml.Serialization;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Moderation
{
    [XmlInclude(typeof(LocalModerationRule))]
    [XmlInclude(typeof(EMailModerationRule))]
    public abstract class ModerationRule : MarshalByRefObject, IObjectWithIdentity
    {
        private Guid _oID;
        private bool _bEnabled;
        private string _strNewsgroups;
        /// <summary>
        /// Compiled form of _strNewsgroups, kept in step by the Newsgroups setter.
        /// </summary>
        private Wildmat _oNewsgroups;
        /// <summary>
        /// Back reference set by ServerModerationSetting.Load. XmlIgnore keeps it out of the
        /// serialized form.
        /// </summary>
        private ServerModerationSetting _oSetting;

        public abstract string Target { get; }

        internal abstract bool IsModerated(ConnectionData connection,
                                           Newsgroup newsgroup);

        internal abstract bool PerformModeration(ConnectionData connection,
                                                 Newsgroup newsgroup);

        #region Persistent Properties

        /// <summary>
        /// Each new rule gets a fresh Guid and starts enabled. XML deserialization then overwrites
        /// these through the public setters.
        /// </summary>
        public ModerationRule()
        {
            ID = Guid.NewGuid();
            Enabled = true;
        }

        [XmlIgnore]
        internal ServerModerationSetting Setting
        {
            get { return _oSetting; }
            set { _oSetting = value; }
        }

        public Guid ID
        {
            get
            {
                return _oID;
            }
            set
            {
                _oID = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return _bEnabled;
            }
            set
            {
                _bEnabled = value;
            }
        }

        public string Newsgroups
        {
            get
            {
                return _strNewsgroups;
            }
            set
            {
                _strNewsgroups = value;
                // The pattern is recompiled on every assignment, so AppliesTo always matches
                // against the current text.
                _oNewsgroups = Wildmat.Compile(value);
            }
        }

        /// <summary>
        /// Needs Newsgroups to have been set; before that the compiled pattern is null and this
        /// call throws.
        /// </summary>
        internal bool AppliesTo(Newsgroup newsgroup)
        {
            return _oNewsgroups.Match(newsgroup.Name);
        }

        #endregion
    }
}
