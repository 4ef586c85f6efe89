/*
 * Exposes the core commands module's common settings as SOAP web methods. These cover a list of
 * per-newsgroup default character encodings keyed by Guid, and single values for the path,
 * AddPostingHost, PGP, MaxArticleSize, weak-header newsgroups and the outbound proxy. Every method
 * fetches the settings object from the core service anew. Each setter changes that object and then
 * calls SaveSettings, which is given only the module type, so the change must be made before the
 * save. Encodings cross the wire as DefaultEncoding copies, and UpdateEncoding writes the two
 * editable fields back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.Web.Services3;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;

[WebService(Namespace = "http://www.newsserver.example/webservices/host")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[Policy("ServicePolicy")]
public class GeneralService : System.Web.Services.WebService
{
    public GeneralService()
    {
    }

    /// <summary>
    /// Fetched on each call, so every web method sees the core service's current settings object.
    /// </summary>
    private CommonSettings GetSettings()
    {
        return (CommonSettings)CoreService.Current.GetModuleSettings(typeof(CoreCommands));
    }

    private void SaveSettings()
    {
        CoreService.Current.SaveSettings(typeof(CoreCommands));
    }

    #region Encodings

    /// <summary>
    /// Not a web method; returns one transfer copy per stored encoding, in the collection's
    /// enumeration order.
    /// </summary>
    public IList<DefaultEncoding> GetDefaultEncodingList()
    {
        List<DefaultEncoding> list = new List<DefaultEncoding>();

        foreach (CommonSettings.DefaultCharacterSet encoding in GetSettings().DefaultEncodings)
        {
            list.Add(new DefaultEncoding(encoding));
        }

        return list;
    }

    [WebMethod]
    public DefaultEncoding[] GetDefaultEncodings()
    {
        IList<DefaultEncoding> list = GetDefaultEncodingList();

        DefaultEncoding[] o = new DefaultEncoding[list.Count];

        list.CopyTo(o, 0);

        return o;
    }

    /// <summary>
    /// Returns the stored object, not a copy; callers treat a null result as an unknown id.
    /// </summary>
    private CommonSettings.DefaultCharacterSet GetEncodingDetails(Guid id)
    {
        return GetSettings().DefaultEncodings[id];
    }

    [WebMethod]
    public DefaultEncoding GetEncoding(Guid id)
    {
        CommonSettings.DefaultCharacterSet encoding = GetEncodingDetails(id);

        if (encoding == null)
        {
            throw new ArgumentOutOfRangeException("Encoding '" + id.ToString() + "' does not exist");
        }

        return new DefaultEncoding(encoding);
    }

    [WebMethod]
    public Guid UpdateEncoding(DefaultEncoding encoding)
    {
        CommonSettings.DefaultCharacterSet o;

        // Guid.Empty marks a new entry: CreateNew makes it, and it is added to DefaultEncodings
        // only after Wildmat and EncodingName are set below.
        if (encoding.ID == Guid.Empty)
        {
            o = GetSettings().DefaultEncodings.CreateNew();
        }
        else
        {
            o = GetEncodingDetails(encoding.ID);

            if (o == null)
            {
                throw new ArgumentOutOfRangeException("Encoding '" + encoding.ID.ToString() + "' does not exist");
            }
        }

        // The transfer field Newsgroups carries the wildmat pattern stored in Wildmat, and
        // Encoding carries the encoding name.
        o.Wildmat = encoding.Newsgroups;
        o.EncodingName = encoding.Encoding;

        if (encoding.ID == Guid.Empty)
        {
            GetSettings().DefaultEncodings.Add(o);
        }

        SaveSettings();

        // For a new entry this is the id given out by CreateNew, so a caller can edit or delete
        // that entry later.
        return o.ID;
    }

    [WebMethod]
    public void DeleteEncoding(Guid id)
    {
        CommonSettings.DefaultCharacterSet o = GetEncodingDetails(id);

        if (o == null)
        {
            throw new ArgumentOutOfRangeException("Encoding '" + id.ToString() + "' does not exist");
        }

        GetSettings().DefaultEncodings.Remove(o);

        SaveSettings();
    }

    #endregion

    #region General settings

    [WebMethod]
    public string GetPath()
    {
        CommonSettings settings = GetSettings();

        return settings.Path;
    }

    /// <summary>
    /// The path is stored as given; no check on it is made here before saving.
    /// </summary>
    [WebMethod]
    public void UpdatePath(string path)
    {
        CommonSettings settings = GetSettings();

        settings.Path = path;

        SaveSettings();
    }

    [WebMethod]
    public bool GetAddPostingHost()
    {
        CommonSettings settings = GetSettings();

        return settings.AddPostingHost;
    }

    [WebMethod]
    public void UpdateAddPostingHost(bool addPostingHost)
    {
        CommonSettings settings = GetSettings();

        settings.AddPostingHost = addPostingHost;

        SaveSettings();
    }

    [WebMethod]
    public string GetPGP()
    {
        CommonSettings settings = GetSettings();

        return settings.PGP;
    }

    [WebMethod]
    public void UpdatePGP(string pgp)
    {
        CommonSettings settings = GetSettings();

        settings.PGP = pgp;

        SaveSettings();
    }

    [WebMethod]
    public int GetMaxArticleSize()
    {
        CommonSettings settings = GetSettings();

        return settings.MaxArticleSize;
    }

    [WebMethod]
    public void UpdateMaxArticleSize(int maxArticleSize)
    {
        CommonSettings settings = GetSettings();

        settings.MaxArticleSize = maxArticleSize;

        SaveSettings();
    }

    [WebMethod]
    public string GetWeakHeaderNewsgroups()
    {
        CommonSettings settings = GetSettings();

        return settings.WeakHeaderNewsgroups;
    }

    [WebMethod]
    public void UpdateWeakHeaderNewsgroups(string weakHeaderNewsgroups)
    {
        CommonSettings settings = GetSettings();

        settings.WeakHeaderNewsgroups = weakHeaderNewsgroups;

        SaveSettings();
    }

    [WebMethod]
    public string GetProxyAddress()
    {
        CommonSettings settings = GetSettings();

        return settings.ProxyAddress;
    }

    [WebMethod]
    public void UpdateProxyAddress(string proxyAddress)
    {
        CommonSettings settings = GetSettings();

        settings.ProxyAddress = proxyAddress;

        SaveSettings();
    }

    [WebMethod]
    public int GetProxyPort()
    {
        CommonSettings settings = GetSettings();

        return settings.ProxyPort;
    }

    /// <summary>
    /// The port is stored as passed; no range check is done here.
    /// </summary>
    [WebMethod]
    public void UpdateProxyPort(int proxyPort)
    {
        CommonSettings settings = GetSettings();

        settings.ProxyPort = proxyPort;

        SaveSettings();
    }

    [WebMethod]
    public string[] GetProxyExcludeList()
    {
        CommonSettings settings = GetSettings();

        return settings.ProxyExcludeList;
    }

    /// <summary>
    /// The exclude list is assigned as one array, so callers send the complete list each time.
    /// </summary>
    [WebMethod]
    public void UpdateProxyExcludeList(string[] proxyExcludeList)
    {
        CommonSettings settings = GetSettings();

        settings.ProxyExcludeList = proxyExcludeList;

        SaveSettings();
    }

    [WebMethod]
    public bool GetBypassProxyOnLocal()
    {
        CommonSettings settings = GetSettings();

        return settings.BypassProxyOnLocal;
    }

    [WebMethod]
    public void UpdateBypassProxyOnLocal(bool bypassProxyOnLocal)
    {
        CommonSettings settings = GetSettings();

        settings.BypassProxyOnLocal = bypassProxyOnLocal;

        SaveSettings();
    }

    [WebMethod]
    public string GetProxyUsername()
    {
        CommonSettings settings = GetSettings();

        return settings.ProxyUsername;
    }

    [WebMethod]
    public void UpdateProxyUsername(string proxyUsername)
    {
        CommonSettings settings = GetSettings();

        settings.ProxyUsername = proxyUsername;

        SaveSettings();
    }

    /// <summary>
    /// Only a setter is exposed for the proxy password, so clients can replace it but cannot read
    /// it back through this service.
    /// </summary>
    [WebMethod]
    public void UpdateProxyPassword(string proxyPassword)
    {
        CommonSettings settings = GetSettings();

        settings.ProxyPassword = proxyPassword;

        SaveSettings();
    }

    [WebMethod]
    public string GetProxyDomain()
    {
        CommonSettings settings = GetSettings();

        return settings.ProxyDomain;
    }

    [WebMethod]
    public void UpdateProxyDomain(string proxyDomain)
    {
        CommonSettings settings = GetSettings();

        settings.ProxyDomain = proxyDomain;

        SaveSettings();
    }

    #endregion
}

/// <summary>
/// Transfer shape for one default encoding entry: the ID, the newsgroup wildmat under the name
/// Newsgroups, and the encoding name.
/// </summary>
public class DefaultEncoding
{
    private Guid _oID;
    private string _strNewsgroups;
    private string _strEncoding;

    /// <summary>
    /// Copies the three values from a stored entry; used when sending encodings to the client.
    /// </summary>
    public DefaultEncoding(CommonSettings.DefaultCharacterSet defaultEncoding)
    {
        _oID = defaultEncoding.ID;
        _strNewsgroups = defaultEncoding.Wildmat;
        _strEncoding = defaultEncoding.EncodingName;
    }

    /// <summary>
    /// The parameterless constructor lets XmlSerializer build instances from incoming SOAP
    /// requests, such as the argument of UpdateEncoding.
    /// </summary>
    public DefaultEncoding()
    {
    }

    /// <summary>
    /// Guid.Empty here tells UpdateEncoding to create a new entry instead of editing an existing
    /// one.
    /// </summary>
    public Guid ID
    {
        get { return _oID; }
        set { _oID = value; }
    }

    public string Newsgroups
    {
        get { return _strNewsgroups; }
        set { _strNewsgroups = value; }
    }

    public string Encoding
    {
        get { return _strEncoding; }
        set { _strEncoding = value; }
    }
}
