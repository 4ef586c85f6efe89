/*
 * Exposes the filtering module's settings as a SOAP web service. It lists rule and action plugins
 * and plugin types, adds, imports, exports and deletes plugins, and reads, creates, updates and
 * deletes stored filters. Each call fetches the settings through GetSettings, and mutating calls
 * change that object and then call SaveSettings, which receives only the module type and not the
 * changed object. Filters cross the wire as the Filter, FilterItem and PluginDetails classes
 * below, which copy values out of the module's own objects. Incoming items are turned back into
 * SerializedRule and SerializedAction objects by UpdateRule and UpdateAction.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using LANNEVEL.Common;
using LANNEVEL.Common.Collections;
using LANNEVEL.Common.Scripting;
using LANNEVEL.BrariZo.Filtering;
using static LANNEVEL.BrariZo.Filtering.FilteringSettings;
using LANNEVEL.BrariZo.Common;

/// <summary>
/// FilteringService provides methods for updating and parsing filter rules / configuration.
/// </summary>
[WebService(Namespace="http://www.newsserver.example/brarizo/webservices/host")]
[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
[Microsoft.Web.Services3.Policy("ServicePolicy")]
public class FilteringService : WebService
{
	public FilteringService()
	{
	}

    #region Plugin Management

    /// <summary>
    /// Fetches the module's GlobalSettings afresh on every call and casts it, so a settings object
    /// of another type throws InvalidCastException; AddActionPlugin, for example, calls this twice
    /// in one statement.
    /// </summary>
    private GlobalFilteringSetting GetSettings()
    {
        return (GlobalFilteringSetting)CoreService.Current.GetModuleSettings(typeof(FilteringModule)).GlobalSettings;
    }

    /// <summary>
    /// Persists the filtering module's settings by type only, so callers must finish changing the
    /// object from GetSettings before calling this.
    /// </summary>
    private void SaveSettings()
    {
        CoreService.Current.SaveSettings(typeof(FilteringModule));
    }

    /// <summary>
    /// Public but not a web method; wraps each rule plugin configuration through Plugin.Create in
    /// collection order, and an empty collection yields an empty list.
    /// </summary>
    public IList<Plugin> GetRulePluginList()
    {
        IList<Plugin> list   = new List<Plugin>();
        foreach (PluginConfiguration config in (RemoteCollection<PluginConfiguration>)GetSettings().RulePlugins)
        {
            list.Add(Plugin.Create(config));
        }
        return list;
    }

    /// <summary>
    /// Gets a list of all the installed rule plugins.
    /// </summary>
    [WebMethod]
    public Plugin[] GetRulePlugins()
    {
        // Copies the list into an array of exactly list.Count elements for the SOAP response; with
        // no plugins the array has length zero.
        IList<Plugin> list = GetRulePluginList();
        Plugin[] array = new Plugin[list.Count];
        list.CopyTo(array, 0);
        return array;
    }

    /// <summary>
    /// Same as GetRulePluginList but reads the ActionPlugins collection.
    /// </summary>
    public IList<Plugin> GetActionPluginList()
    {
        IList<Plugin> list   = new List<Plugin>();
        foreach (PluginConfiguration config in (RemoteCollection<PluginConfiguration>)GetSettings().ActionPlugins)
        {
            list.Add(Plugin.Create(config));
        }
        return list;
    }

    /// <summary>
    /// Gets a list of all the installed action plugins.
    /// </summary>
    [WebMethod]
    public Plugin[] GetActionPlugins()
    {
        IList<Plugin> list   = GetActionPluginList();
        Plugin[] array = new Plugin[list.Count];
        list.CopyTo(array, 0);
        return array;
    }

    /// <summary>
    /// Adds a new plugin to the core system.
    /// </summary>
    /// <param name="plugin">The plugin to add.</param>
    [WebMethod]
    public void AddActionPlugin(Plugin plugin)
    {
        // PluginsService.GetConfiguration is given the existing collection as well as the plugin;
        // the result is added and only then are the settings saved.
        GetSettings().ActionPlugins.Add(PluginsService.GetConfiguration(GetSettings().ActionPlugins, plugin));
        SaveSettings();
    }

    /// <summary>
    /// Creates a new action plugin from an exported plugin.
    /// </summary>
    /// <param name="filename">The filename of the exported plugin.</param>
    [WebMethod]
    public void AddActionPluginFromConfig(string filename)
    {
        // Installs from an exported plugin file into the action collection, then persists.
        GetSettings().ActionPlugins.Install(filename);
        SaveSettings();
    }

    /// <summary>
    /// Exports an action plugin.
    /// </summary>
    /// <param name="type">The class name of the action plugin to export.</param>
    [WebMethod]
    public string ExportActionPluginConfig(string type)
    {
        // Linear search by ClassName using string ==, which is an exact, case-sensitive ordinal
        // match; the first match wins.
        foreach (PluginConfiguration config in (RemoteCollection<PluginConfiguration>)GetSettings().ActionPlugins)
        {
            if (config.ClassName == type)
            {
                return config.Export();
            }
        }
        // Reached only when no configuration matched, e.g. a type differing only in letter case.
        throw new ArgumentOutOfRangeException("type", "No action plugin of type '" + type + "' is installed.");
    }

    /// <summary>
    /// Deletes an action plugin.
    /// </summary>
    /// <param name="type">The class name of the action plugin to delete.</param>
    [WebMethod]
    public void DeleteActionPlugin(string type)
    {
        // Removes the first configuration whose ClassName equals type; an unknown type changes
        // nothing and nothing is saved.
        foreach (PluginConfiguration config in (RemoteCollection<PluginConfiguration>)GetSettings().ActionPlugins)
        {
            if (config.ClassName == type)
            {
                GetSettings().ActionPlugins.Remove(config);
                SaveSettings();
                // Stops enumerating right after Remove, so the loop never continues over the
                // collection it has just changed.
                break;
            }
        }
    }

    /// <summary>
    /// Wraps each library PluginDetails in this file's PluginDetails class, which shares the name,
    /// so the library type is written fully qualified here.
    /// </summary>
    public IList<PluginDetails> GetRuleTypeList()
    {
        IList<PluginDetails> list   = new List<PluginDetails>();
        foreach (LANNEVEL.Common.Scripting.PluginDetails details in GetSettings().RuleTypeDetails)
        {
            list.Add(new PluginDetails(details));
        }
        return list;
    }

    /// <summary>
    /// Gets a list of all the available rule plugin details.
    /// </summary>
    [WebMethod]
    public PluginDetails[] GetRuleTypes()
    {
        // Array copy of GetRuleTypeList for the SOAP response.
        IList<PluginDetails> list = GetRuleTypeList();
        PluginDetails[] array = new PluginDetails[list.Count];
        list.CopyTo(array, 0);
        return array;
    }

    /// <summary>
    /// Adds a new plugin to the core system.
    /// </summary>
    /// <param name="plugin">The plugin to add.</param>
    [WebMethod]
    public void AddRulePlugin(Plugin plugin)
    {
        // Same flow as AddActionPlugin, against the rule plugin collection.
        GetSettings().RulePlugins.Add(PluginsService.GetConfiguration(GetSettings().RulePlugins, plugin));
        SaveSettings();
    }

    /// <summary>
    /// Creates a new rule plugin from an exported plugin.
    /// </summary>
    /// <param name="filename">The filename of the exported plugin.</param>
    [WebMethod]
    public void AddRulePluginFromConfig(string filename)
    {
        // Same flow as AddActionPluginFromConfig, against the rule plugin collection.
        GetSettings().RulePlugins.Install(filename);
        SaveSettings();
    }

    /// <summary>
    /// Exports a rule plugin.
    /// </summary>
    /// <param name="type">The class name of the rule plugin to export.</param>
    [WebMethod]
    public string ExportRulePluginConfig(string type)
    {
        // Exact ClassName match as in ExportActionPluginConfig; the first match is exported.
        foreach (PluginConfiguration config in (RemoteCollection<PluginConfiguration>)GetSettings().RulePlugins)
        {
            if (config.ClassName == type)
            {
                return config.Export();
            }
        }
        throw new ArgumentOutOfRangeException("type", "No rule plugin of type '" + type + "' is installed.");
    }

    /// <summary>
    /// Deletes a rule plugin.
    /// </summary>
    /// <param name="type">The class name of the rule plugin to delete.</param>
    [WebMethod]
    public void DeleteRulePlugin(string type)
    {
        // Same remove-then-save-then-break sequence as DeleteActionPlugin; an unmatched type is
        // silently ignored.
        foreach (PluginConfiguration config in (RemoteCollection<PluginConfiguration>)GetSettings().RulePlugins)
        {
            if (config.ClassName == type)
            {
                GetSettings().RulePlugins.Remove(config);
                SaveSettings();
                break;
            }
        }
    }

    /// <summary>
    /// Same wrapping as GetRuleTypeList, over ActionTypeDetails.
    /// </summary>
    public IList<PluginDetails> GetActionTypeList()
    {
        IList<PluginDetails> list   = new List<PluginDetails>();
        foreach (LANNEVEL.Common.Scripting.PluginDetails details in GetSettings().ActionTypeDetails)
        {
            list.Add(new PluginDetails(details));
        }
        return list;
    }

    /// <summary>
    /// Gets a list of all the available action plugin details.
    /// </summary>
    [WebMethod]
    public PluginDetails[] GetActionTypes()
    {
        IList<PluginDetails> list   = GetActionTypeList();
        PluginDetails[] array = new PluginDetails[list.Count];
        list.CopyTo(array, 0);
        return array;
    }

    #endregion

    #region Filter Management

    /// <summary>
    /// Casts the settings down to ServerFilteringSetting, so this throws InvalidCastException when
    /// the module holds only a GlobalFilteringSetting; every other filter method below casts the
    /// same way.
    /// </summary>
    public IList<Filter> GetFilterList()
    {
        List<Filter> list = new List<Filter>();
        foreach (LANNEVEL.BrariZo.Filtering.Filter filter in ((ServerFilteringSetting)GetSettings()).Filters)
        {
            list.Add(new Filter(filter));
        }
        return list;
    }

    /// <summary>
    /// Gets a list of all the stored filters.
    /// </summary>
    [WebMethod]
    public Filter[] GetFilters()
    {
        IList<Filter> list = GetFilterList();
        Filter[] array = new Filter[list.Count];
        list.CopyTo(array, 0);
        return array;
    }

    /// <summary>
    /// Looks a filter up by ID through the collection's indexer; callers treat a null result as a
    /// missing filter.
    /// </summary>
    private LANNEVEL.BrariZo.Filtering.Filter GetFilter(Guid id)
    {
        return ((ServerFilteringSetting)GetSettings()).Filters[id];
    }

    /// <summary>
    /// Gets the details for a stored filter.
    /// </summary>
    /// <param name="id">The ID of the filter to get details for.</param>
    [WebMethod]
    public Filter GetFilterDetails(Guid id)
    {
        LANNEVEL.BrariZo.Filtering.Filter filter = GetFilter(id);
        // A missing ID is reported as ArgumentOutOfRangeException on the "id" parameter rather
        // than returning null to the client.
        if (filter == null)
        {
            throw new ArgumentOutOfRangeException("id", string.Format("Filter {0} does not exist", id));
        }
        return new Filter(filter);
    }

    /// <summary>
    /// Deletes a stored filter.
    /// </summary>
    /// <param name="id">The ID of the filter to delete.</param>
    [WebMethod]
    public void DeleteFilter(Guid id)
    {
        // The lookup and null check run before Remove, so an unknown ID throws and leaves the
        // settings unsaved.
        LANNEVEL.BrariZo.Filtering.Filter filter = GetFilter(id);
        if (filter == null)
        {
            throw new ArgumentOutOfRangeException("id", string.Format("Filter {0} does not exist", id));
        }
        ((ServerFilteringSetting)GetSettings()).Filters.Remove(filter);
        SaveSettings();
    }

    /// <summary>
    /// Builds a rule from the item only to return its ToString text; nothing is stored or saved,
    /// but an item sent with Guid.Empty gets a new ID as a side effect of UpdateRule.
    /// </summary>
    [WebMethod]
    public string GetRuleDescription(FilterItem rule)
    {
        SerializedRule serializedRule = UpdateRule(rule);
        return ((Rule)serializedRule.Create()).ToString();
    }

    /// <summary>
    /// Action counterpart of GetRuleDescription; likewise stores nothing.
    /// </summary>
    [WebMethod]
    public string GetActionDescription(FilterItem action)
    {
        SerializedAction serializedAction = UpdateAction(action);
        return ((LANNEVEL.BrariZo.Filtering.Action)serializedAction.Create()).ToString();
    }

    /// <summary>
    /// Updates a stored filter, or adds it if it has no ID yet.
    /// </summary>
    /// <param name="filter">The filter to update.</param>
    [WebMethod]
    public Guid UpdateFilter(Filter filter)
    {
        // Holds either the existing module filter, edited in place, or a fresh one that joins the
        // collection only at the end.
        LANNEVEL.BrariZo.Filtering.Filter stored;

        // Guid.Empty marks a new filter; any other ID must already exist, or the call throws
        // before anything is changed.
        if (filter.ID != Guid.Empty)
        {
            stored = GetFilter(filter.ID);
            if (stored == null)
            {
                throw new ArgumentOutOfRangeException("id", string.Format("Filter {0} does not exist", filter.ID));
            }
        }
        else
        {
            // CreateNew gives an object that is not yet in Filters; it is added below, after its
            // rules and actions are loaded.
            stored = ((ServerFilteringSetting)GetSettings()).Filters.CreateNew();
        }

        stored.Enabled  = filter.Enabled;
        stored.Name     = filter.Name;
        stored.Reject   = filter.Reject;
        stored.Message  = filter.Message;

        // Converts each incoming rule in order; a null Rules array would throw
        // NullReferenceException at Length.
        SerializedRule[] rules = new SerializedRule[filter.Rules.Length];
        for (int i = 0; i < filter.Rules.Length; i++)
        {
            rules[i] = UpdateRule(filter.Rules[i]);
        }
        // The whole rule array is handed to the stored filter in one call, in the client's order.
        stored.LoadRuleDetails(rules);

        SerializedAction[] actions = new SerializedAction[filter.Actions.Length];
        for (int i = 0; i < filter.Actions.Length; i++)
        {
            actions[i] = UpdateAction(filter.Actions[i]);
        }
        stored.LoadActionDetails(actions);

        // The incoming DTO's ID is never changed above, so this still tells a new filter from an
        // existing one.
        if (filter.ID == Guid.Empty)
        {
            ((ServerFilteringSetting)GetSettings()).Filters.Add(stored);
        }

        SaveSettings();

        // Returns the stored filter's ID, so a client that sent Guid.Empty learns which ID to use
        // for later edits or deletes.
        return stored.ID;
    }

    /// <summary>
    /// Runs the same conversion as UpdateFilter on a fresh CreateNew object that is never added to
    /// Filters nor saved; the incoming filter's ID is ignored.
    /// </summary>
    public Filter UpdateTempFilter(Filter filter)
    {
        LANNEVEL.BrariZo.Filtering.Filter stored = ((ServerFilteringSetting)GetSettings()).Filters.CreateNew();

        stored.Enabled  = filter.Enabled;
        stored.Name     = filter.Name;
        stored.Reject   = filter.Reject;
        stored.Message  = filter.Message;

        SerializedRule[] rules = new SerializedRule[filter.Rules.Length];
        for (int i = 0; i < filter.Rules.Length; i++)
        {
            rules[i] = UpdateRule(filter.Rules[i]);
        }
        stored.LoadRuleDetails(rules);

        SerializedAction[] actions = new SerializedAction[filter.Actions.Length];
        for (int i = 0; i < filter.Actions.Length; i++)
        {
            actions[i] = UpdateAction(filter.Actions[i]);
        }
        stored.LoadActionDetails(actions);

        // Converting back through the Filter constructor fills each item's Description from the
        // ToString of the rule or action the stored filter holds.
        return new Filter(stored);
    }

    /// <summary>
    /// Writes a new Guid into the caller's FilterItem when its ID is empty, so the caller's object
    /// keeps the same ID as the result. The OptionNames and OptionValues arrays are assigned by
    /// reference, and Descriptions, Refresh and Description are not carried over.
    /// </summary>
    private SerializedRule UpdateRule(FilterItem rule)
    {
        if (rule.ID == Guid.Empty)
        {
            rule.ID = Guid.NewGuid();
        }

        SerializedRule serializedRule   = new SerializedRule();
        serializedRule.ID               = rule.ID;
        serializedRule.Type             = rule.Type;
        serializedRule.Properties       = rule.OptionNames;
        serializedRule.Values           = rule.OptionValues;

        return serializedRule;
    }

    /// <summary>
    /// Action counterpart of UpdateRule, with the same ID side effect and array sharing.
    /// </summary>
    private SerializedAction UpdateAction(FilterItem action)
    {
        if (action.ID == Guid.Empty)
        {
            action.ID = Guid.NewGuid();
        }

        SerializedAction serializedAction   = new SerializedAction();
        serializedAction.ID                 = action.ID;
        serializedAction.Type               = action.Type;
        serializedAction.Properties         = action.OptionNames;
        serializedAction.Values             = action.OptionValues;

        return serializedAction;
    }

    /// <summary>
    /// Creates a new rule ready to be edited by the user.
    /// </summary>
    /// <param name="type">The rule type.</param>
    [WebMethod]
    public FilterItem CreateRule(string type)
    {
        // Asks the settings to instantiate a rule of the given type and returns its serialized
        // form with its ToString text; nothing is stored, so the client must later send it back
        // through UpdateFilter.
        Rule rule = GetSettings().CreateRule(type);
        return new FilterItem(rule.Serialize(), rule.ToString());
    }

    /// <summary>
    /// Creates a new action ready to be edited by the user.
    /// </summary>
    /// <param name="type">The action type.</param>
    [WebMethod]
    public FilterItem CreateAction(string type)
    {
        // Action counterpart of CreateRule; also stores nothing.
        LANNEVEL.BrariZo.Filtering.Action action = GetSettings().CreateAction(type);
        return new FilterItem(action.Serialize(), action.ToString());
    }

    #endregion

}

public enum UserType
{
    Generic,
    WindowsUser,
    WindowsGroup
}

public enum EventLogEntrySeverity
{
    Information,
    Warning,
    Error
}

public enum PluginType
{
    Assembly,
    CSharp,
    JScript,
    VbScript
}

/// <summary>
/// Wire snapshot of a module filter: scalar fields plus its rules and actions as FilterItem arrays.
/// The parameterless constructor and read-write properties let the web-service serializer rebuild
/// it from a request.
/// </summary>
public class Filter
{
    private Guid _oID;
    private bool _bEnabled;
    private string _strName;
    private bool _bReject;
    private string _strMessage;

    private FilterItem[] _oRules;
    private FilterItem[] _oActions;

    /// <summary>
    /// Both loops are bounded by the detail arrays and index Rules and Actions at the same i, so
    /// those must be at least as long; for example, three rule details with two rules would throw
    /// at i = 2.
    /// </summary>
    public Filter(LANNEVEL.BrariZo.Filtering.Filter filter)
    {
        _oID         = filter.ID;
        _bEnabled    = filter.Enabled;
        _strName     = filter.Name;
        _bReject     = filter.Reject;
        _strMessage  = filter.Message;

        List<FilterItem> rules = new List<FilterItem>();
        for (int i = 0; i < filter.RuleDetails.Length; i++)
        {
            rules.Add(new FilterItem(filter.RuleDetails[i], filter.Rules[i].ToString()));
        }
        _oRules = rules.ToArray();

        List<FilterItem> actions = new List<FilterItem>();
        for (int i = 0; i < filter.ActionDetails.Length; i++)
        {
            actions.Add(new FilterItem(filter.ActionDetails[i], filter.Actions[i].ToString()));
        }
        _oActions = actions.ToArray();
    }

    /// <summary>
    /// Starts Rules and Actions as empty arrays rather than null, so a filter built this way passes
    /// through UpdateFilter, which reads their Length.
    /// </summary>
    public Filter()
    {
        _oRules = new FilterItem[0];
        _oActions = new FilterItem[0];
    }

    /// <summary>
	/// Gets the ID of this filter.
	/// </summary>
    public Guid ID
    {
        // UpdateFilter treats Guid.Empty as "add new" and any other value as an existing filter to
        // overwrite.
        get
        {
            return _oID;
        }
        set
        {
            _oID = value;
        }
    }

    /// <summary>
	/// Gets whether this filter is enabled or disabled.
	/// </summary>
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

	/// <summary>
	/// Gets the name of the filter.
	/// </summary>
    public string Name
    {
        get
        {
            return _strName;
        }
        set
        {
            _strName = value;
        }
    }

    /// <summary>
    /// Gets whether this filter rejected the article.
    /// </summary>
    public bool Reject
    {
        get
        {
            return _bReject;
        }
        set
        {
            _bReject = value;
        }
    }

    /// <summary>
    /// Gets the message of this filter.
    /// </summary>
    public string Message
    {
        get
        {
            return _strMessage;
        }
        set
        {
            _strMessage = value;
        }
    }

    /// <summary>
    /// Order is kept when UpdateFilter converts these into SerializedRule objects.
    /// </summary>
    public FilterItem[] Rules
    {
        get
        {
            return _oRules;
        }
        set
        {
            _oRules = value;
        }
    }

    /// <summary>
    /// Order is kept when UpdateFilter converts these into SerializedAction objects.
    /// </summary>
    public FilterItem[] Actions
    {
        get
        {
            return _oActions;
        }
        set
        {
            _oActions = value;
        }
    }
}

/// <summary>
/// One rule or action in wire form: an ID, the type name, option names and values, per-option
/// descriptions and refresh lists, and a display description.
/// </summary>
public class FilterItem
{
    private Guid _oID;
    private string _strType;
    private string[] _oOptionNames;
    private object[] _oOptionValues;
    private string[] _oDescriptions;
    private string[] _oRefresh;
    private string _strDescription;

    /// <summary>
    /// Copies the serialized item's array references as they are; the description comes from the
    /// caller, which passes the created object's ToString text.
    /// </summary>
    public FilterItem(SerializedItem item, string description)
    {
        _oID            = item.ID;
        _strType        = item.Type;
        _oOptionNames   = item.Properties;
        _oOptionValues  = item.Values;
        _oDescriptions  = item.Descriptions;
        _oRefresh       = item.Refresh;
        _strDescription = description;
    }

    /// <summary>
    /// Used by deserialization; the ID starts as Guid.Empty, so UpdateRule or UpdateAction will
    /// assign a new one.
    /// </summary>
    public FilterItem()
    {
    }

    /// <summary>
    /// Gets the ID of this item.
    /// </summary>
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

    /// <summary>
    /// Passed unchanged as the type of the SerializedRule or SerializedAction built from this item.
    /// </summary>
    public string Type
    {
        get
        {
            return _strType;
        }
        set
        {
            _strType = value;
        }
    }

    public string[] OptionNames
    {
        get
        {
            return _oOptionNames;
        }
        set
        {
            _oOptionNames = value;
        }
    }

    /// <summary>
    /// Typed object[] so that options of any type can be carried.
    /// </summary>
    public object[] OptionValues
    {
        get
        {
            return _oOptionValues;
        }
        set
        {
            _oOptionValues = value;
        }
    }

    /// <summary>
    /// Filled only from a SerializedItem; UpdateRule and UpdateAction never read it, so values sent
    /// by a client are dropped.
    /// </summary>
    public string[] Descriptions
    {
        get
        {
            return _oDescriptions;
        }
        set
        {
            _oDescriptions = value;
        }
    }

    /// <summary>
    /// Like Descriptions, only filled on the way out and ignored on update.
    /// </summary>
    public string[] Refresh
    {
        get
        {
            return _oRefresh;
        }
        set
        {
            _oRefresh = value;
        }
    }

    /// <summary>
    /// Display text from the rule or action's ToString; not read back when the item is converted
    /// for storage.
    /// </summary>
    public string Description
    {
        get
        {
            return _strDescription;
        }
        set
        {
            _strDescription = value;
        }
    }
}

/// <summary>
/// Name-and-description copy of the scripting library's PluginDetails, returned by GetRuleTypes and
/// GetActionTypes.
/// </summary>
public class PluginDetails
{
    private string _strName;
    private string _strDescription;

    public PluginDetails(LANNEVEL.Common.Scripting.PluginDetails plugin)
    {
        _strName        = plugin.Name;
        _strDescription = plugin.Description;
    }

    /// <summary>
    /// Leaves both fields null; used when the serializer rebuilds an instance.
    /// </summary>
    public PluginDetails()
    {
    }

	/// <summary>
	/// Gets the name of the plugin.
	/// </summary>
    public string Name
    {
        get
        {
            return _strName;
        }
        set
        {
            _strName = value;
        }
    }

    public string Description
    {
        get
        {
            return _strDescription;
        }
        set
        {
            _strDescription = value;
        }
    }

}
