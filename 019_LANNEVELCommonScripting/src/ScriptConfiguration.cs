using System;
using System.Collections.Generic;

namespace LANNEVEL.Common.Scripting
{
    /// <summary>
    /// A plug-in script whose language is given, not taken from the file's extension.
    /// </summary>
    public class ScriptConfiguration : SourceConfiguration
    {
        private Language _eLanguage;

        public Language Language
        {
            get { return _eLanguage; }
            set { _eLanguage = value; }
        }

        /// <summary>
        /// The public classes of the script that derive from or implement baseType.
        /// </summary>
        public Type[] GetExportedTypes( Type baseType )
        {
            List<Type> oTypes = new List<Type>();
            foreach ( Type oType in Assembly.GetExportedTypes() )
            {
                if ( baseType.IsAssignableFrom( oType ) && oType != baseType )
                {
                    oTypes.Add( oType );
                }
            }
            return oTypes.ToArray();
        }

        protected override string GetExtension()
        {
            return Language == Language.JScript ? ".js" : ".vb";
        }
    }
}
