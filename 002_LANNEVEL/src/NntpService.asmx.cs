/*
 * Lets callers in the checked role read and replace the NNTP listening endpoints of the current
 * virtual server over SOAP. Endpoints are copied into IPEndpoint objects, each a plain address,
 * port and SSL flag, and WebInterfaceService uses the same type. Reads and writes go through the
 * module's per-server settings, and updates are stored with SaveSettings.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.NNTP;
using Microsoft.Web.Services3;
using System.Collections.Generic;
using LANNEVEL.Common.TcpServer;

[WebService(Namespace = "http://www.zenbera.co.uk/brarizo/webservices/server")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[PolicyAttribute("ServicePolicy")]
public class NntpService : System.Web.Services.WebService {

    public NntpService () {
    }

    private ServerEndPoint GetServerSettings()
    {
        NNTPSettings settings = (NNTPSettings)CoreService.Current.GetModuleSettings(typeof(NNTPModule));
        return (ServerEndPoint)settings[VirtualServer.Current];
    }

    private void SaveSettings()
    {
        CoreService.Current.SaveSettings(typeof(NNTPModule), VirtualServer.Current);
    }

    public IList<IPEndpoint> GetEndpointList()
    {
        List<IPEndpoint> endpoints = new List<IPEndpoint>();
        ServerEndPoint details = GetServerSettings();
        foreach (EndPoint endpoint in details.EndPoints)
        {
            endpoints.Add(new IPEndpoint(endpoint));
        }

        return endpoints;
    }

    [WebMethod]
    public IPEndpoint[] GetEndpoints()
    {
        // A caller who fails this role check gets null instead of an error.
        if (Context.User.IsInRole("Host\0Administrators") == false) return null;

        IList<IPEndpoint> endpoints = GetEndpointList();
        IPEndpoint[] array = new IPEndpoint[endpoints.Count];
        endpoints.CopyTo(array, 0);
        return array;
    }

    [WebMethod]
    public void UpdateEndpoints(IPEndpoint[] endpoints)
    {
        // A failed role check returns silently and leaves the settings untouched.
        if (Context.User.IsInRole("Host\0Administrators") == false) return;

        ServerEndPoint details = GetServerSettings();

        // Replaces the whole list: existing endpoints are cleared first and only the submitted
        // ones are added back. A null array throws after the clear and before SaveSettings.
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
}

/// <summary>
/// Transfer form of a listening endpoint. The parameterless constructor is for XML serialization.
/// </summary>
public class IPEndpoint
{
    private string _strAddress;
    private int _iPort;
    private bool _bSsl;

    public IPEndpoint(LANNEVEL.Common.TcpServer.EndPoint endpoint)
    {
        _strAddress = endpoint.IPAddress;
        _iPort = endpoint.Port;
        _bSsl = endpoint.Ssl;
    }

    public IPEndpoint()
    {
    }

    public string Address
    {
        get { return _strAddress; }
        set { _strAddress = value; }
    }

    public int Port
    {
        get { return _iPort; }
        set { _iPort = value; }
    }

    public bool Ssl
    {
        get { return _bSsl; }
        set { _bSsl = value; }
    }
}
