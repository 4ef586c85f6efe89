using System.Reflection;

namespace LANNEVEL.Common.Scripting
{
    /// <summary>
    /// A plug-in in a compiled assembly file.
    /// </summary>
    public class AssemblyConfiguration : PluginConfiguration
    {
        protected override Assembly Load()
        {
            return Assembly.LoadFrom( FileName );
        }
    }
}
