/*
 * Web methods that help the admin site pick plugins. One lists the types in a plugin's assembly
 * that implement a given interface; another lists the global assembly cache. GetConfiguration
 * turns a transferred Plugin back into a host configuration, a standalone one when no host is
 * given, and GetAvailablePluginList loads the assembly through it. Results are built as lists and
 * copied into arrays for the SOAP replies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using GacUtilW;
using Microsoft.Web.Services3;
using LANNEVEL.Common.Scripting;

[WebService(Namespace = "http://www.newsserver.example/webservices/host")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[Policy("ServicePolicy")]
public class PluginsService : WebService
{
    /// <summary>
    /// Assembly cache enumerator, created and refreshed on first use by this service instance and
    /// reused after that.
    /// </summary>
    private FusionUtil _oFusion;

    public static PluginConfiguration GetConfiguration(IPluginCreator host, Plugin plugin)
    {
        PluginConfiguration config = null;

        switch (plugin.Type)
        {
            case PluginType.Assembly:
            {
                // With no host, a bare configuration is built; otherwise the host's AddAssembly or
                // AddSource supplies it.
                config = host == null ? new AssemblyConfiguration() : host.AddAssembly();
            }
            break;
            case PluginType.CSharp:
            case PluginType.JScript:
            // All three source kinds map to a SourceConfiguration; only the file and class names
            // are passed on below.
            case PluginType.VbScript:
            {
                config = host == null ? new SourceConfiguration() : host.AddSource();
            }
            break;
        }

        // Type values not listed above leave config null, and the method then returns null.
        if (config == null)
        {
            return null;
        }

        config.FileName = plugin.FileName;
        config.ClassName = plugin.TypeName;

        // References are copied only when the configuration is a ScriptConfiguration; for other
        // kinds they are dropped.
        if (plugin.References != null && plugin.References.Length > 0)
        {
            ScriptConfiguration script = config as ScriptConfiguration;

            if (script != null)
            {
                foreach (PluginReference reference in plugin.References)
                {
                    script.AddReference(reference.FileName, reference.Name);
                }
            }
        }

        return config;
    }

    public IList<PluginDetails> GetAvailablePluginList(Plugin plugin, Type interfaceType)
    {
        PluginConfiguration config = GetConfiguration(null, plugin);
        IList<PluginDetails> details = new List<PluginDetails>();

        foreach (Type type in config.Assembly.GetTypes())
        {
            // The interface itself is excluded, but derived interfaces and abstract types
            // assignable to it are still listed.
            if (interfaceType.IsAssignableFrom(type) && (type != interfaceType))
            {
                PluginDetails detail = new PluginDetails();

                detail.Name = type.FullName;

                DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(type, typeof(DescriptionAttribute));

                if (attribute != null)
                {
                    detail.Description = attribute.Description;
                }
                else
                {
                    // An empty string, not null, is used when the type has no
                    // DescriptionAttribute.
                    detail.Description = "";
                }

                details.Add(detail);
            }
        }

        return details;
    }

    [WebMethod]
    public PluginDetails[] GetAvailablePlugins(Plugin plugin, string interfaceType)
    {
        // interfaceType must be a name that Type.GetType can resolve: assembly-qualified unless
        // the type is in mscorlib or the calling assembly.
        IList<PluginDetails> list = GetAvailablePluginList(plugin, Type.GetType(interfaceType));

        PluginDetails[] details = new PluginDetails[list.Count];

        list.CopyTo(details, 0);

        return details;
    }

    public IList<GACAssembly> GetGACAssemblyList()
    {
        List<GACAssembly> gacAssemblies = new List<GACAssembly>();

        if (_oFusion == null)
        {
            _oFusion = new FusionUtil();
            _oFusion.Refresh();
        }

        foreach (FusionUtil.AssemblyName assemblyName in _oFusion)
        {
            GACAssembly gacAssembly = new GACAssembly();

            gacAssembly.ShortName = assemblyName.Name;
            gacAssembly.FullName = assemblyName.DisplayName;

            gacAssemblies.Add(gacAssembly);
        }

        // Sorted by display name with string.CompareTo, which compares by culture.
        gacAssemblies.Sort(delegate(GACAssembly x, GACAssembly y)
        {
            return x.FullName.CompareTo(y.FullName);
        });

        return gacAssemblies;
    }

    [WebMethod]
    public GACAssembly[] GetGACAssemblies()
    {
        IList<GACAssembly> gacAssemblies = GetGACAssemblyList();

        GACAssembly[] details = new GACAssembly[gacAssemblies.Count];

        gacAssemblies.CopyTo(details, 0);

        return details;
    }
}
