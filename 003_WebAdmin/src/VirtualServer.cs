/*
 * Transfer shape for one virtual server in the admin web services. It is filled either by
 * XmlSerializer through the parameterless constructor or from a live server object.
 */
using System;
using Microsoft.Web.Services3;
using System.Web.Services;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;

public class VirtualServer
{
    private int _iID;
    private bool _bRunning;
    private string _strName;
    private string _strTimeZone;
    private string _strAllowedNewsgroups;
    private string _strRootDirectory;
    private string _strSslCertificate;

    public VirtualServer()
    {
        // A new server defaults to running.
        _bRunning = true;
    }

    /// <summary>
    /// Id, state, name and time zone come from the server. Allowed newsgroups and the root
    /// directory are looked up in the core service's virtual server cache, and the certificate
    /// comes from the core commands settings entry for this server.
    /// </summary>
    public VirtualServer(LANNEVEL.BrariZo.Common.VirtualServer server)
    {
        _iID = server.ID;
        _bRunning = server.Running;
        _strName = server.Name;
        _strTimeZone = server.TimeZoneName;
        _strAllowedNewsgroups = CoreService.Current.VirtualServerCache.GetAllowedNewsgroups(server);
        _strRootDirectory = CoreService.Current.VirtualServerCache.GetVirtualPath(server);

        // The module settings are indexed by server, and the entry is cast to CertificateSetting,
        // which throws InvalidCastException if it is another type.
        CertificateSetting settings = (CertificateSetting)CoreService.Current.GetModuleSettings(typeof(CoreCommands))[server];

        _strSslCertificate = settings.Certificate;
    }

    public int ID
    {
        get { return _iID; }
        set { _iID = value; }
    }

    public bool Running
    {
        get { return _bRunning; }
        set { _bRunning = value; }
    }

    public string Name
    {
        get { return _strName; }
        set { _strName = value; }
    }

    public string TimeZone
    {
        get
        {
            return _strTimeZone;
        }
        set
        {
            _strTimeZone = value;
        }
    }

    public string AllowedNewsgroups
    {
        get { return _strAllowedNewsgroups; }
        set { _strAllowedNewsgroups = value; }
    }

    public string RootDirectory
    {
        get { return _strRootDirectory; }
        set { _strRootDirectory = value; }
    }

    public string SslCertificate
    {
        get { return _strSslCertificate; }
        set { _strSslCertificate = value; }
    }
}
