namespace LANNEVEL.Common.Scripting
{
    /// <summary>
    /// Creates plug-in configurations in the domain that owns them; the caller adds them itself.
    /// </summary>
    public interface IPluginCreator
    {
        AssemblyConfiguration AddAssembly();
        SourceConfiguration AddSource();
    }
}
