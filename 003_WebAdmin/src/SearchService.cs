/*
 * Exposes the core commands module's search settings as SOAP web methods: the enable flag, the
 * common words list, the automatic compaction interval and the result limit. Each method fetches
 * the shared common settings object. Setters change it and then persist it through SaveSettings
 * with the module type.
 */
using System.Web;
using System.Collections.Generic;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.Web.Services3;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;

[WebService(Namespace = "http://www.newsserver.example/webservices/host")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[Policy("ServicePolicy")]
public class SearchService : System.Web.Services.WebService
{
    public SearchService()
    {
    }

    private CommonSettings GetSettings()
    {
        return (CommonSettings)CoreService.Current.GetModuleSettings(typeof(CoreCommands));
    }

    private void SaveSettings()
    {
        CoreService.Current.SaveSettings(typeof(CoreCommands));
    }

    #region General Settings

    [WebMethod]
    public bool GetSearchEnabled()
    {
        CommonSettings settings = GetSettings();

        return settings.EnableSearch;
    }

    [WebMethod]
    public void UpdateSearchEnabled(bool enabled)
    {
        CommonSettings settings = GetSettings();

        settings.EnableSearch = enabled;

        SaveSettings();
    }

    /// <summary>
    /// Not a web method; copies the stored array into a new list, so edits to the list do not touch
    /// the settings. The List constructor throws ArgumentNullException if the array is null.
    /// </summary>
    public IList<string> GetCommonWordsList()
    {
        List<string> words = new List<string>(GetCommonWords());

        return words;
    }

    [WebMethod]
    public string[] GetCommonWords()
    {
        CommonSettings settings = GetSettings();

        return settings.CommonWords;
    }

    [WebMethod]
    public void UpdateCommonWords(string[] words)
    {
        CommonSettings settings = GetSettings();

        // The array replaces the whole common words list in one assignment.
        settings.CommonWords = words;

        SaveSettings();
    }

    [WebMethod]
    public int GetAutoCompactInterval()
    {
        CommonSettings settings = GetSettings();

        return settings.AutoCompactSearchInterval;
    }

    [WebMethod]
    public void UpdateAutoCompactInterval(int interval)
    {
        CommonSettings settings = GetSettings();

        // The interval is stored as passed; no range check is made here.
        settings.AutoCompactSearchInterval = interval;

        SaveSettings();
    }

    [WebMethod]
    public int GetMaxResults()
    {
        CommonSettings settings = GetSettings();

        return settings.MaxSearchResults;
    }

    [WebMethod]
    public void UpdateMaxResults(int max)
    {
        CommonSettings settings = GetSettings();

        settings.MaxSearchResults = max;

        SaveSettings();
    }

    #endregion
}
