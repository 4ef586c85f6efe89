/*
 * Attribute that carries a module's descriptive data: a name, a description, a version and
 * revision pair, two priority numbers and a basic flag. All values are set once by a constructor
 * and exposed only through read-only properties, so the attribute cannot be changed after it is
 * applied.
 */
using System;

using LANNEVEL.Common;

namespace LANNEVEL.BrariZo.Common
{
    /// <summary>
    /// Summary description for BrariZoModuleAttribute.
    /// </summary>
    public class BrariZoModuleAttribute : System.Attribute
    {
        private string _strName;
        private string _strDescription;
        private int _iVersion;
        private int _iRevision;
        private int _iBeforePriority;
        /// <summary>
        /// The two priority values are stored as given, and this class applies no ordering or range
        /// check to either of them.
        /// </summary>
        private int _iAfterPriority;
        private bool _bBasic;

        /// <summary>
        /// The six-argument form chains to the full constructor with basic set to false, so a
        /// module that omits the flag is not marked basic.
        /// </summary>
        public BrariZoModuleAttribute(string name, string description, int version, int revision, int beforePriority, int afterPriority)
            : this(name, description, version, revision, beforePriority, afterPriority, false)
        {
        }

        public BrariZoModuleAttribute(string name, string description, int version, int revision, int beforePriority, int afterPriority, bool basic)
        {
            _strName = name;
            _strDescription = description;
            _iVersion = version;
            _iRevision = revision;
            _iBeforePriority = beforePriority;
            _iAfterPriority = afterPriority;
            _bBasic = basic;
        }

        public string Name
        {
            get
            {
                return _strName;
            }
        }

        public string Description
        {
            get
            {
                return _strDescription;
            }
        }

        public int Version
        {
            get
            {
                return _iVersion;
            }
        }

        public int Revision
        {
            get
            {
                return _iRevision;
            }
        }

        public int BeforePriority
        {
            get
            {
                return _iBeforePriority;
            }
        }

        public int AfterPriority
        {
            get
            {
                return _iAfterPriority;
            }
        }

        /// <summary>
        /// Reads false unless the seven-argument constructor was given true.
        /// </summary>
        public bool Basic
        {
            get
            {
                return _bBasic;
            }
        }
    }
}
