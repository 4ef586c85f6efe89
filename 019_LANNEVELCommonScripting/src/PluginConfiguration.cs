using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace LANNEVEL.Common.Scripting
{
    /// <summary>
    /// One plug-in: the file that holds it and the class to create from it. Saved with the
    /// settings by XmlSerializer and used across app domains.
    /// </summary>
    [XmlInclude( typeof( AssemblyConfiguration ) )]
    [XmlInclude( typeof( SourceConfiguration ) )]
    [XmlInclude( typeof( ScriptConfiguration ) )]
    public abstract class PluginConfiguration : MarshalByRefObject
    {
        private string _strFileName;
        private string _strClassName;
        private Assembly _oAssembly;

        public string FileName
        {
            get { return _strFileName; }
            set
            {
                _strFileName = value;
                _oAssembly = null;
            }
        }

        public string ClassName
        {
            get { return _strClassName; }
            set { _strClassName = value; }
        }

        /// <summary>
        /// The plug-in's assembly, loaded or compiled on first use.
        /// </summary>
        public Assembly Assembly
        {
            get
            {
                lock ( this )
                {
                    if ( _oAssembly == null )
                    {
                        _oAssembly = Load();
                    }
                    return _oAssembly;
                }
            }
        }

        /// <summary>
        /// The class named by ClassName, by full name or else by name; null when there is none.
        /// </summary>
        public Type Type
        {
            get
            {
                Type oType = Assembly.GetType( ClassName );
                if ( oType != null )
                {
                    return oType;
                }
                foreach ( Type oExported in Assembly.GetTypes() )
                {
                    if ( oExported.Name == ClassName )
                    {
                        return oExported;
                    }
                }
                return null;
            }
        }

        public object CreateInstance()
        {
            return Activator.CreateInstance( Type );
        }

        /// <summary>
        /// Starts the plug-in: an instance of its class.
        /// </summary>
        public object Run()
        {
            return CreateInstance();
        }

        /// <summary>
        /// The configuration as the content of a ".plugin" file, which PluginConfigurations.Install
        /// reads back.
        /// </summary>
        public string Export()
        {
            StringWriter oWriter = new StringWriter();
            new XmlSerializer( typeof( PluginConfiguration ) ).Serialize( oWriter, this );
            return oWriter.ToString();
        }

        protected abstract Assembly Load();
    }
}
