/*
 * Manages the current virtual server's web interface settings over SOAP: listening endpoints, the
 * template folder path and whether Windows authentication is required. Endpoint handling matches
 * NntpService and reuses its IPEndpoint type. Default templates are folders under "Web Templates"
 * in the install path, and CopyDefaultTemplate copies one of them into the folder that the current
 * template path resolves to. Each setter changes the settings object and then calls SaveSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.IO;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Web;
using Microsoft.Web.Services3;
using LANNEVEL.Common.TcpServer;

[WebService(Namespace = "http://www.zenbera.co.uk/brarizo/webservices/server")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[PolicyAttribute("ServicePolicy")]
public class WebInterfaceService : System.Web.Services.WebService
{
    #region Vars
    public WebInterfaceService () {
    }

    private WebServerSettings GetServerSettings()
    {
        WebSettings settings = (WebSettings)CoreService.Current.GetModuleSettings(typeof(WebModule));
        return (WebServerSettings)settings[VirtualServer.Current];
    }

    private void SaveSettings()
    {
        CoreService.Current.SaveSettings(typeof(WebModule), VirtualServer.Current);
    }
    #endregion

    public IList<IPEndpoint> GetEndpointList()
    {
        List<IPEndpoint> endpoints = new List<IPEndpoint>();
        WebServerSettings details = GetServerSettings();
        foreach (EndPoint endpoint in details.EndPoints)
        {
            endpoints.Add(new IPEndpoint(endpoint));
        }

        return endpoints;
    }

    [WebMethod]
    public IPEndpoint[] GetEndpoints()
    {
        if (Context.User.IsInRole("Host\0Administrators") == false) return null;

        IList<IPEndpoint> endpoints = GetEndpointList();
        IPEndpoint[] array = new IPEndpoint[endpoints.Count];
        endpoints.CopyTo(array, 0);
        return array;
    }

    [WebMethod]
    public void UpdateEndpoints(IPEndpoint[] endpoints)
    {
        if (Context.User.IsInRole("Host\0Administrators") == false) return;

        WebServerSettings details = GetServerSettings();

        // As in NntpService, the list is replaced. It is cleared first, then refilled with the
        // entries whose address parses as an IP address, and bad addresses are skipped silently.
        details.EndPoints.Clear();

        foreach (IPEndpoint endpoint in endpoints)
        {
            try
            {
                System.Net.IPAddress.Parse(endpoint.Address);

                details.EndPoints.Add(endpoint.Address, endpoint.Port, endpoint.Ssl);
            }
            catch (FormatException) { }
        }

        SaveSettings();
    }

    [WebMethod]
    public string GetTemplate()
    {
        return GetServerSettings().TemplatePath;
    }

    [WebMethod]
    public void UpdateTemplate(string path)
    {
        GetServerSettings().TemplatePath = path;
        SaveSettings();
    }

    [WebMethod]
    public string[] GetDefaultTemplates()
    {
        List<string> array = new List<string>();
        // Returns only the last path segment of each template folder, which is the name
        // CopyDefaultTemplate expects. A missing "Web Templates" folder makes GetDirectories
        // throw.
        foreach (string dir in Directory.GetDirectories(Path.Combine(Modules.InstallPath, "Web Templates")))
        {
            array.Add(Path.GetFileName(dir));
        }

        return array.ToArray();
    }

    [WebMethod]
    public void CopyDefaultTemplate(string name)
    {
        // Names containing a path separator or a dot are refused, so the name can only select a
        // direct subfolder of "Web Templates". For example, "Blue" passes, while "..\Blue" and
        // "a/b" throw ArgumentOutOfRangeException.
        if (name.Contains(@"\") || name.Contains("/") || name.Contains("."))
            throw new ArgumentOutOfRangeException();

        string filepath = Path.Combine(Path.Combine(Modules.InstallPath, "Web Templates"), name);
        // The destination is the stored template path resolved for the current virtual server.
        string template = CoreService.Current.VirtualServerCache.ResolveVirtualPath(VirtualServer.Current, GetTemplate());
        CopyDirectory(filepath, template);
    }

    /// <summary>
    /// Copies recursively, creating destination folders as needed and overwriting existing files.
    /// The ReadOnly attribute is cleared on each copied file so the copies stay writable.
    /// </summary>
    private void CopyDirectory(string source, string dest)
    {
        if (!Directory.Exists(dest)) Directory.CreateDirectory(dest);
        foreach (string file in Directory.GetFiles(source))
        {
            string copyTo = Path.Combine(dest, Path.GetFileName(file));
            File.Copy(file, copyTo, true);
            File.SetAttributes(copyTo, File.GetAttributes(copyTo) & ~FileAttributes.ReadOnly);
        }

        foreach(string dir in Directory.GetDirectories(source)) {
            string copyTo = Path.Combine(dest, Path.GetFileName(dir));
            CopyDirectory(dir, copyTo);
        }

    }

    [WebMethod]
    public bool GetRequireWindowsAuth()
    {
        return GetServerSettings().RequireWindowsAuth;
    }

    [WebMethod]
    public void UpdateRequireWindowsAuth(bool require)
    {
        GetServerSettings().RequireWindowsAuth = require;
        SaveSettings();
    }
}
