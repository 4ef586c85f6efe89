/*
 * Describes a plugin for the admin web services: its file, class name, kind and referenced files,
 * copied from a host plugin configuration. Create picks the constructor from the configuration's
 * runtime type, and each constructor works out the PluginType in its own way.
 */
using System;
using System.IO;
using LANNEVEL.Common.Collections;
using LANNEVEL.Common.Scripting;

/// <summary>
/// Holds one referenced file name and name pair, copied from a script reference.
/// </summary>
public class PluginReference
{
    private string _strFileName;
    private string _strName;

    public PluginReference(ScriptReference reference)
    {
        _strFileName = reference.FileName;
        _strName = reference.Name;
    }

    /// <summary>
    /// The parameterless constructors here let XmlSerializer rebuild these objects from SOAP
    /// requests.
    /// </summary>
    public PluginReference()
    {
    }

    public string FileName
    {
        get { return _strFileName; }
        set { _strFileName = value; }
    }

    public string Name
    {
        get { return _strName; }
        set { _strName = value; }
    }
}

public class Plugin
{
    private string _strFileName;
    private string _strType;
    private PluginType _eType;
    private PluginReference[] _oReferences;

    private Plugin(PluginConfiguration configuration)
    {
        _strFileName = configuration.FileName;
        _strType = configuration.ClassName;
    }

    /// <summary>
    /// Assembly plugins never carry references; an empty array rather than null is stored.
    /// </summary>
    public Plugin(AssemblyConfiguration assembly) : this((PluginConfiguration)assembly)
    {
        _eType = PluginType.Assembly;
        _oReferences = new PluginReference[0];
    }

    public Plugin(ScriptConfiguration script) : this((PluginConfiguration)script)
    {
        // Any language other than JScript is reported as VbScript.
        if (script.Language == Language.JScript)
        {
            _eType = PluginType.JScript;
        }
        else
        {
            _eType = PluginType.VbScript;
        }

        _oReferences = new PluginReference[script.References.Count];

        for (int i = 0; i < _oReferences.Length; i++)
        {
            _oReferences[i] = new PluginReference(script.References[i]);
        }
    }

    public Plugin(SourceConfiguration source) : this((PluginConfiguration)source)
    {
        // The kind comes from the file extension, ignoring case: .cs gives CSharp, .js gives
        // JScript, and anything else, including no extension, gives VbScript.
        if (Path.GetExtension(_strFileName).ToLower() == ".cs")
        {
            _eType = PluginType.CSharp;
        }
        else if (Path.GetExtension(_strFileName).ToLower() == ".js")
        {
            _eType = PluginType.JScript;
        }
        else
        {
            _eType = PluginType.VbScript;
        }

        _oReferences = new PluginReference[source.References.Count];

        for (int i = 0; i < _oReferences.Length; i++)
        {
            _oReferences[i] = new PluginReference(source.References[i]);
        }
    }

    public static Plugin Create(PluginConfiguration plugin)
    {
        // The checks run in this order, so a configuration that passes an earlier type test never
        // reaches a later branch. Anything that is neither assembly nor script is cast to
        // SourceConfiguration, which throws InvalidCastException if it does not fit.
        AssemblyConfiguration assembly = plugin as AssemblyConfiguration;

        if (assembly != null)
        {
            return new Plugin(assembly);
        }

        ScriptConfiguration script = plugin as ScriptConfiguration;

        if (script != null)
        {
            return new Plugin(script);
        }

        return new Plugin((SourceConfiguration)plugin);
    }

    public Plugin()
    {
    }

    public string FileName
    {
        get { return _strFileName; }
        set { _strFileName = value; }
    }

    public string TypeName
    {
        get { return _strType; }
        set { _strType = value; }
    }

    public PluginType Type
    {
        get { return _eType; }
        set { _eType = value; }
    }

    public PluginReference[] References
    {
        get { return _oReferences; }
        set { _oReferences = value; }
    }
}
