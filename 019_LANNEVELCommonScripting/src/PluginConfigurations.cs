using System.IO;
using System.Xml.Serialization;
using LANNEVEL.Common.Collections;

namespace LANNEVEL.Common.Scripting
{
    /// <summary>
    /// The plug-ins of one setting; it also creates new configurations for remote callers.
    /// </summary>
    public class PluginConfigurations : RemoteCollection<PluginConfiguration>, IPluginCreator
    {
        public AssemblyConfiguration AddAssembly()
        {
            return new AssemblyConfiguration();
        }

        public SourceConfiguration AddSource()
        {
            return new SourceConfiguration();
        }

        /// <summary>
        /// Adds the configuration saved by PluginConfiguration.Export in a ".plugin" file, which
        /// the admin site writes as UTF-16.
        /// </summary>
        public void Install( string filename )
        {
            string strConfig = File.ReadAllText( filename, System.Text.Encoding.Unicode );
            XmlSerializer oSerializer = new XmlSerializer( typeof( PluginConfiguration ) );
            Add( (PluginConfiguration)oSerializer.Deserialize( new StringReader( strConfig ) ) );
        }
    }
}
