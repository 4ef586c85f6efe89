/*
 * Exposes the current virtual server's message filters, and the available rule and action plugin
 * types, as SOAP web methods. Each call reads settings afresh through CoreService, changes the
 * returned settings objects and then writes them with SaveSettings. Filter, FilterItem and
 * PluginDetails are flat copies that carry data across the service boundary. UpdateRule and
 * UpdateAction turn each submitted FilterItem back into a serialized rule or action before it is
 * loaded into a filter. Rule and action descriptions are the ToString text of instances built from
 * these serialized forms.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Web.Services;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Filtering;
using Microsoft.Web.Services3;

[WebService(Namespace="http://www.zenbera.co.uk/brarizo/webservices/server")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[PolicyAttribute("ServicePolicy")]
public class FilteringService : System.Web.Services.WebService {
    #region Vars
    public FilteringService () {
    }

    /// <summary>
    /// Plugin type lists come from the module's global settings. GetSettings below instead indexes
    /// the module settings by VirtualServer.Current, so filters are kept per virtual server.
    /// </summary>
    private FilteringSettings.GlobalFilteringSetting GetGlobalSettings()
    {
        return (FilteringSettings.GlobalFilteringSetting)CoreService.Current.GetModuleSettings(typeof(FilteringModule)).GlobalSettings;
    }

    private FilteringSettings.ServerFilteringSetting GetSettings()
    {
        return (FilteringSettings.ServerFilteringSetting)CoreService.Current.GetModuleSettings(typeof(FilteringModule))[VirtualServer.Current];
    }

    /// <summary>
    /// Takes no filter argument. DeleteFilter and UpdateFilter change the objects obtained from
    /// GetSettings and then call this to store the current virtual server's module settings.
    /// </summary>
    private void SaveSettings()
    {
        CoreService.Current.SaveSettings(typeof(FilteringModule), VirtualServer.Current);
    }
    #endregion

    public IList<PluginDetails> GetRuleTypeList()
    {
        IList<PluginDetails> plugins = new List<PluginDetails>();
        FilteringSettings.GlobalFilteringSetting settings = GetGlobalSettings();
        foreach (LANNEVEL.Common.Scripting.PluginDetails details in settings.RuleTypeDetails)
        {
            plugins.Add(new PluginDetails(details));
        }

        return plugins;
    }

    [WebMethod]
    public PluginDetails[] GetRuleTypes()
    {
        // Copies the list into an array sized to its count for the web method's return value.
        // GetActionTypes and GetFilters use the same pattern.
        IList<PluginDetails> engines = GetRuleTypeList();
        PluginDetails[] array = new PluginDetails[engines.Count];
        engines.CopyTo(array, 0);
        return array;
    }
    public IList<PluginDetails> GetActionTypeList()
    {
        IList<PluginDetails> plugins = new List<PluginDetails>();
        FilteringSettings.GlobalFilteringSetting settings = GetGlobalSettings();
        foreach (LANNEVEL.Common.Scripting.PluginDetails details in settings.ActionTypeDetails)
        {
            plugins.Add(new PluginDetails(details));
        }

        return plugins;
    }

    [WebMethod]
    public PluginDetails[] GetActionTypes()
    {
        IList<PluginDetails> engines = GetActionTypeList();
        PluginDetails[] array = new PluginDetails[engines.Count];
        engines.CopyTo(array, 0);
        return array;
    }

    public IList<Filter> GetFilterList()
    {
        List<Filter> filters = new List<Filter>();
        FilteringSettings.ServerFilteringSetting settings = GetSettings();
        foreach (LANNEVEL.BrariZo.Filtering.Filter filter in settings.Filters)
        {
            filters.Add(new Filter(filter));
        }

        return filters;
    }

    [WebMethod]
    public Filter[] GetFilters()
    {
        IList<Filter> filters = GetFilterList();
        Filter[] array = new Filter[filters.Count];
        filters.CopyTo(array, 0);
        return array;
    }

    private LANNEVEL.BrariZo.Filtering.Filter GetFilter(Guid id)
    {
        // Returns whatever the Filters indexer gives for the id. The callers below treat null as
        // an unknown id.
        return GetSettings().Filters[id];
    }

    [WebMethod]
    public Filter GetFilterDetails(Guid id)
    {
        LANNEVEL.BrariZo.Filtering.Filter filter = GetFilter(id);
        // An unknown id reaches the client as ArgumentOutOfRangeException naming the parameter
        // "id".
        if (filter == null)
            throw new ArgumentOutOfRangeException("id", string.Format("Filter {0} does not exist", id));

        return new Filter(filter);
    }

    [WebMethod]
    public void DeleteFilter(Guid id)
    {
        LANNEVEL.BrariZo.Filtering.Filter filter = GetFilter(id);
        if (filter == null)
            throw new ArgumentOutOfRangeException("id", string.Format("Filter {0} does not exist", id));

        // Removes the looked-up instance, not the id, and then saves.
        GetSettings().Filters.Remove(filter);
        SaveSettings();
    }

    [WebMethod]
    public string GetRuleDescription(FilterItem rule)
    {
        // Builds a rule instance from the submitted values only to describe it, and nothing is
        // stored. If rule.ID is Guid.Empty, UpdateRule first gives the submitted item a new Guid,
        // so repeated calls with an empty ID describe rules with different IDs.
        SerializedRule newRule = UpdateRule(rule);
        LANNEVEL.BrariZo.Filtering.Rule testRule = (LANNEVEL.BrariZo.Filtering.Rule)newRule.Create();
        return testRule.ToString();
    }

    public string GetActionDescription(FilterItem action)
    {
        SerializedAction newAction = UpdateAction(action);
        LANNEVEL.BrariZo.Filtering.Action testAction = (LANNEVEL.BrariZo.Filtering.Action)newAction.Create();
        return testAction.ToString();
    }

    [WebMethod]
    public Guid UpdateFilter(Filter filter)
    {
        // are we creating new or updating existing
        LANNEVEL.BrariZo.Filtering.Filter realFilter;
        // Guid.Empty marks a new filter; any other ID must name an existing filter.
        if (filter.ID == Guid.Empty)
            realFilter = GetSettings().Filters.CreateNew();
        else
        {
            realFilter = GetFilter(filter.ID);

            if (realFilter == null)
                throw new ArgumentOutOfRangeException("id", string.Format("Filter {0} does not exist", filter.ID));
        }

        realFilter.Enabled = filter.Enabled;
        realFilter.Name = filter.Name;
        realFilter.Reject = filter.Reject;
        realFilter.Message = filter.Message;

        // load the rules
        SerializedRule[] newRules = new SerializedRule[filter.Rules.Length];
        // The rules are rebuilt from the submitted list in order and passed whole to
        // LoadRuleDetails, and the actions follow the same way. A null Rules or Actions array
        // throws NullReferenceException before SaveSettings runs. Example: ID Guid.Empty with two
        // rules whose IDs are empty creates a filter, gives each rule a new Guid, adds the filter,
        // saves and returns the new filter's ID.
        for (int i = 0; i < filter.Rules.Length; i++)
        {
            newRules[i] = UpdateRule(filter.Rules[i]);
        }
        realFilter.LoadRuleDetails(newRules);

        // now the actions
        SerializedAction[] newActions = new SerializedAction[filter.Actions.Length];
        for (int i = 0; i < filter.Actions.Length; i++)
        {
            newActions[i] = UpdateAction(filter.Actions[i]);
        }
        realFilter.LoadActionDetails(newActions);

        // save the filter
        if (filter.ID == Guid.Empty)
            GetSettings().Filters.Add(realFilter);

        // Only a new filter was passed to Filters.Add just above. An existing one was changed in
        // place. Either way the settings are saved and the filter's ID is returned.
        SaveSettings();
        return realFilter.ID;
    }

    /// <summary>
    /// Fills a filter from the submitted values the way UpdateFilter does. The CreateNew result is
    /// never passed to Filters.Add, and SaveSettings is not called. The returned copy is built by
    /// the Filter constructor, so it includes each rule's and action's ToString text.
    /// </summary>
    public Filter UpdateTempFilter(Filter filter)
    {
        //create temporary filter
        LANNEVEL.BrariZo.Filtering.Filter realFilter;;

        realFilter = GetSettings().Filters.CreateNew();

        realFilter.Enabled = filter.Enabled;
        realFilter.Name = filter.Name;
        realFilter.Reject = filter.Reject;
        realFilter.Message = filter.Message;

        // load the rules
        SerializedRule[] newRules = new SerializedRule[filter.Rules.Length];
        for (int i = 0; i < filter.Rules.Length; i++)
        {
            newRules[i] = UpdateRule(filter.Rules[i]);
        }
        realFilter.LoadRuleDetails(newRules);

        // now the actions
        SerializedAction[] newActions = new SerializedAction[filter.Actions.Length];
        for (int i = 0; i < filter.Actions.Length; i++)
        {
            newActions[i] = UpdateAction(filter.Actions[i]);
        }
        realFilter.LoadActionDetails(newActions);

        return new Filter(realFilter);
    }

    private SerializedRule UpdateRule(FilterItem rule)
    {
        // Writes a new Guid back into the caller's FilterItem when its ID is empty, so that same
        // item object then carries the ID stored with the rule.
        if (rule.ID == Guid.Empty)
            rule.ID = Guid.NewGuid();

        SerializedRule newRule = new SerializedRule();
        newRule.ID = rule.ID;
        newRule.Type = rule.Type;
        // Option names and values are paired by index into Properties and Values. Descriptions,
        // Refresh and Description are not carried over.
        newRule.Properties = rule.OptionNames;
        newRule.Values = rule.OptionValues;

        return newRule;
    }

    /// <summary>
    /// Mirrors UpdateRule for actions, including writing a new Guid back into an item whose ID is
    /// empty.
    /// </summary>
    private SerializedAction UpdateAction(FilterItem action)
    {
        if (action.ID == Guid.Empty)
            action.ID = Guid.NewGuid();

        SerializedAction newAction = new SerializedAction();
        newAction.ID = action.ID;
        newAction.Type = action.Type;
        newAction.Properties = action.OptionNames;
        newAction.Values = action.OptionValues;

        return newAction;
    }

    [WebMethod]
    public FilterItem CreateRule(string type)
    {
        // Creates a fresh rule of the named plugin type from the global settings. It is returned
        // in serialized form with its ToString text, so a client can fill in the options and send
        // it back through UpdateFilter.
        LANNEVEL.BrariZo.Filtering.Rule rule = GetGlobalSettings().CreateRule(type);
        return new FilterItem(rule.Serialize(), rule.ToString());
    }

    [WebMethod]
    public FilterItem CreateAction(string type)
    {
        LANNEVEL.BrariZo.Filtering.Action action = GetGlobalSettings().CreateAction(type);
        return new FilterItem(action.Serialize(), action.ToString());
    }
}

/// <summary>
/// Serializable copy of a filter: its scalar settings plus its rules and actions as FilterItem
/// arrays.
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

    public Filter(LANNEVEL.BrariZo.Filtering.Filter filter)
    {
        _oID = filter.ID;
        _bEnabled = filter.Enabled;
        _strName = filter.Name;
        _bReject = filter.Reject;
        _strMessage = filter.Message;

        // create the rules
        List<FilterItem> rules = new List<FilterItem>();
        // The description text is read from filter.Rules[i] alongside filter.RuleDetails[i], and
        // likewise for actions. Each pair must therefore have the same length and order.
        for (int i = 0; i < filter.RuleDetails.Length; i++)
        {
            rules.Add(new FilterItem(filter.RuleDetails[i], filter.Rules[i].ToString()));
        }

        _oRules = rules.ToArray();

        // now the actions
        List<FilterItem> actions = new List<FilterItem>();
        for (int i = 0; i < filter.ActionDetails.Length; i++)
        {
            actions.Add(new FilterItem(filter.ActionDetails[i], filter.Actions[i].ToString()));
        }

        _oActions = actions.ToArray();
    }

    /// <summary>
    /// Parameterless constructor for XML serialization. Rules and Actions start as empty arrays
    /// rather than null, so the Length loops in UpdateFilter run zero times when a client sends
    /// none.
    /// </summary>
    public Filter()
    {
        _oRules = new FilterItem[0];
        _oActions = new FilterItem[0];
    }

    public Guid ID
    {
        get { return _oID; }
        set { _oID = value; }
    }

    public bool Enabled
    {
        get { return _bEnabled; }
        set { _bEnabled = value; }
    }

    public string Name
    {
        get { return _strName; }
        set { _strName = value; }
    }

    public bool Reject
    {
        get { return _bReject; }
        set { _bReject = value; }
    }

    public string Message
    {
        get { return _strMessage; }
        set { _strMessage = value; }
    }

    public FilterItem[] Rules
    {
        get { return _oRules; }
        set { _oRules = value; }
    }

    public FilterItem[] Actions
    {
        get { return _oActions; }
        set { _oActions = value; }
    }
}

/// <summary>
/// One rule or action as sent over the service: its plugin type name, option names with their
/// values by index, per-option Descriptions and Refresh entries, and a description text.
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
    /// The description is supplied by the caller, which passes the ToString text of the built rule
    /// or action.
    /// </summary>
    public FilterItem(SerializedItem item, string description)
    {
        _oID = item.ID;
        _strType = item.Type;
        _oOptionNames = item.Properties;
        _oOptionValues = item.Values;
        _oDescriptions = item.Descriptions;
        _oRefresh = item.Refresh;
        _strDescription = description;
    }

    /// <summary>
    /// Leaves every field at its default, so the arrays stay null until they are set.
    /// </summary>
    public FilterItem()
    {
    }

    public Guid ID
    {
        get { return _oID; }
        set { _oID = value; }
    }

    public string Type
    {
        get { return _strType; }
        set { _strType = value; }
    }

    public string[] OptionNames
    {
        get { return _oOptionNames; }
        set { _oOptionNames = value; }
    }

    public object[] OptionValues
    {
        get { return _oOptionValues; }
        set { _oOptionValues = value; }
    }

    public string[] Descriptions
    {
        get { return _oDescriptions; }
        set { _oDescriptions = value; }
    }

    public string[] Refresh
    {
        get { return _oRefresh; }
        set { _oRefresh = value; }
    }

    public string Description
    {
        get { return _strDescription; }
        set { _strDescription = value; }
    }
}

/// <summary>
/// Name and description of one rule or action plugin type, copied from the scripting PluginDetails
/// so it can be returned by the service.
/// </summary>
public class PluginDetails
{
    private string _strName;
    private string _strDescription;

    public PluginDetails(LANNEVEL.Common.Scripting.PluginDetails plugin)
    {
        _strName = plugin.Name;
        _strDescription = plugin.Description;
    }

    public PluginDetails()
    {
    }

    public string Name
    {
        get { return _strName; }
        set { _strName = value; }
    }

    public string Description
    {
        get { return _strDescription; }
        set { _strDescription = value; }
    }
}
