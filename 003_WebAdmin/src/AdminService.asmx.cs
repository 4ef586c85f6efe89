/*
 * Web service that reads and writes the admin listener settings kept in the CoreCommands module
 * settings. Each change fetches the live settings object from CoreService, edits it in place and
 * then asks CoreService to persist that module, so GetSettings and SaveSettings bracket every
 * update. Endpoints cross the wire as IPEndpoint copies of the stored EndPoint entries.
 */
using System;
using System.Collections.Generic;
using System.Web.Security;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.Web.Services3;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;
using LANNEVEL.Common.TcpServer;
using LANNEVEL.Common;

[WebService(Namespace = "http://www.zenbera.co.uk/brarizo/webservices/host")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[Microsoft.Web.Services3.Policy( "ServicePolicy" )]
public class AdminService : System.Web.Services.WebService
{
	public AdminService()
	{
	}

	private CommonSettings GetSettings()
	{
		return (CommonSettings) CoreService.Current.GetModuleSettings( typeof( CoreCommands ) );
	}

	private void SaveSettings()
	{
		CoreService.Current.SaveSettings( typeof( CoreCommands ) );
	}

	#region Administration EndPoints

	/// <summary>
	/// Copies each stored endpoint into an IPEndpoint, and GetEndpoints turns this list into the
	/// array it returns.
	/// </summary>
	public IList<IPEndpoint> GetEndpointList()
	{
		List<IPEndpoint> list = new List<IPEndpoint>();

		foreach(EndPoint item in GetSettings().AdminEndPoints)
		{
			list.Add(new IPEndpoint(item));
		}

		return list ;
	}

	[WebMethod]
	public IPEndpoint[] GetEndpoints()
	{
		IList<IPEndpoint> list = GetEndpointList();
		IPEndpoint[] array = new IPEndpoint[list.Count];
		list.CopyTo(array, 0);
		return array;
	}

	[WebMethod]
	public void UpdateEndpoints(IPEndpoint[] endpoints)
	{
		// Callers outside the role get no error; the call just returns and the settings are left
		// unchanged.
		if(!this.User.IsInRole("Host\0Administrators"))
		{
			return;
		}

		CommonSettings settings = GetSettings();

		// The stored list is replaced, not merged. Entries whose Address fails IPAddress.Parse are
		// dropped, so an input made only of bad addresses saves an empty list.
		settings.AdminEndPoints.Clear();
		foreach(IPEndpoint endpoint in endpoints)
		{
			try
			{
				System.Net.IPAddress address = System.Net.IPAddress.Parse(endpoint.Address);
				settings.AdminEndPoints.Add(endpoint.Address, endpoint.Port, endpoint.Ssl);
			}
			catch(FormatException)
			{
			}
		}
		SaveSettings();}


	#endregion

	#region Administration SSL Certificate

	[WebMethod]
	public string GetSslCertificate()
	{
		return GetSettings().AdminSslCertificate;
	}

	[WebMethod]
	public void UpdateSslCertificate(string certificate)
	{
		GetSettings().AdminSslCertificate = certificate;
		SaveSettings();
	}

	#endregion
}
