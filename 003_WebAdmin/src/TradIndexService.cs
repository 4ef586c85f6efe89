/*
 * Web service over the storage module's settings: it reads and sets the root directory, and lists,
 * adds, updates and removes storage locations keyed by wildmat. Every method works on the live
 * settings object from GetSettings and, after changing it, calls SaveSettings to persist the
 * module's settings. Locations are exposed as serializable TradIndexStorage items, whose Path maps
 * to a location's RootDirectory.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Web.Services;
using System.Web.Services.Protocols;
using LANNEVEL.BrariZo.Common;
using System.Collections.Generic;
using LANNEVEL.BrariZo.Storage;
using LANNEVEL.BrariZo.CoreCommands;
using Microsoft.Web.Services3;

[WebService(Namespace = "http://www.newsserver.example/brarizo/webservices/host")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[Policy("ServicePolicy")]
public class TradIndexService : System.Web.Services.WebService
{
    public TradIndexService()
    {
    }

    private TradIndexSettings GetSettings()
    {
        // Returns the core service's settings object for the module, cast to its settings type.
        // Callers change this object directly and then call SaveSettings.
        return (TradIndexSettings)(CoreService.Current.GetModuleSettings(typeof(TradIndex)));
    }

    private void SaveSettings()
    {
        CoreService.Current.SaveSettings(typeof(TradIndex));
    }

    /// <summary>
    /// Get root directory
    /// </summary>
    [WebMethod]
    public string GetRootDirectory()
    {
        return GetSettings().Locations.RootDirectory;
    }

    /// <summary>
    /// Update root directory
    /// </summary>
    [WebMethod]
    public void UpdateRootDirectory(string path)
    {
        GetSettings().Locations.RootDirectory = path;
        SaveSettings();
    }

    /// <summary>
    /// Each location becomes a new TradIndexStorage, so callers do not change the settings through
    /// the returned items.
    /// </summary>
    public IList<TradIndexStorage> GetStorageLocationList()
    {
        List<TradIndexStorage> storageLocationList = new List<TradIndexStorage>();

        foreach (LANNEVEL.BrariZo.Storage.TradIndexLocation location in GetSettings().Locations)
        {
            storageLocationList.Add(new TradIndexStorage(location));
        }

        return storageLocationList;
    }

    /// <summary>
    /// List storage locations
    /// </summary>
    [WebMethod]
    public TradIndexStorage[] GetStorageLocations()
    {
        IList<TradIndexStorage> storageLocationList = GetStorageLocationList();

        TradIndexStorage[] storageLocations = new TradIndexStorage[storageLocationList.Count];
        storageLocationList.CopyTo(storageLocations, 0);

        return storageLocations;
    }

    /// <summary>
    /// Update storage locations
    /// </summary>
    [WebMethod]
    public void UpdateStorageLocation(TradIndexStorage location)
    {
        bool found = false;

        // The first location with an equal wildmat is updated. If none matches, the call throws
        // and nothing is saved.
        foreach (LANNEVEL.BrariZo.Storage.TradIndexLocation loc in GetSettings().Locations)
        {
            if (loc.Wildmat == location.Wildmat)
            {
                loc.RootDirectory = location.Path;
                found = true;
                break;
            }
        }

        if (!found)
        {
            throw new ArgumentOutOfRangeException(string.Format("No storage location found for wildmat '{0}'", location.Wildmat));
        }

        SaveSettings();
    }
    /// <summary>
    /// Add a storage location
    /// </summary>
    [WebMethod]
    public void AddStorageLocation(TradIndexStorage location)
    {
        GetSettings().Locations.Add(location.Wildmat, location.Path);
        SaveSettings();
    }

    /// <summary>
    /// Delete a storage location
    /// </summary>
    [WebMethod]
    public void DeleteStorageLocation(string wildmat)
    {
        bool found = false;

        foreach (LANNEVEL.BrariZo.Storage.TradIndexLocation loc in GetSettings().Locations)
        {
            if (loc.Wildmat == wildmat)
            {
                // The loop breaks right after removing, so enumeration does not continue over the
                // changed collection.
                GetSettings().Locations.Remove(loc);
                found = true;
                break;
            }
        }

        // An unmatched wildmat throws before saving, leaving the settings unchanged.
        if (!found)
        {
            throw new ArgumentOutOfRangeException(string.Format("No storage location found for wildmat '{0}'", wildmat));
        }

        SaveSettings();
    }
}

/// <summary>
/// Serializable pair of wildmat and path, used by the web methods and the edit page.
/// </summary>
[Serializable()]
public class TradIndexStorage
{
    private string _strWildmat;
    private string _strPath;

    public TradIndexStorage()
    {
    }

    public TradIndexStorage(TradIndexLocation location)
    {
        _strWildmat = location.Wildmat;
        // The location's RootDirectory is carried as Path.
        _strPath = location.RootDirectory;
    }

    public string Wildmat
    {
        get { return _strWildmat; }
        set { _strWildmat = value; }
    }

    public string Path
    {
        get { return _strPath; }
        set { _strPath = value; }
    }
}
