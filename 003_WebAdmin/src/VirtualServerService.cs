using System;
using System.Collections.Generic;
using LANNEVEL.Common.Cryptography;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;

[Microsoft.Web.Services3.Policy("ServicePolicy")]
[System.Web.Services.WebService(Namespace = "http://www.newsserver.example/brarizo/webservices/host")]
[System.Web.Services.WebServiceBinding(ConformsTo = System.Web.Services.WsiProfiles.BasicProfile1_1)]
public class VirtualServerService : System.Web.Services.WebService
{
	public VirtualServerService()
	{
	}

	/// <summary>
	/// Gets the SSL certificates.
	/// </summary>
	public IList<SslCertificate> GetSslCertificateList()
	{
		List<SslCertificate> certs = new List<SslCertificate>();

		// Lists the certificates in the "MY" store.
		foreach (Certificate item in new Certificates("MY"))
		{
			SslCertificate cert = new SslCertificate(item);
			certs.Add(cert);
		}
		return certs;
	}

	/// <summary>
	/// Gets the SSL certificates.
	/// </summary>
	[System.Web.Services.WebMethod]
	public SslCertificate[] GetSslCertificates()
	{
		IList<SslCertificate> coll = GetSslCertificateList();

		SslCertificate[] certs = new SslCertificate[coll.Count];
		coll.CopyTo(certs, 0);

		return certs;
	}

	/// <summary>
	/// Returns the collection of virtual servers.
	/// </summary>
	public IList<VirtualServer> GetVirtualServerList()
	{
		List<VirtualServer> coll = new List<VirtualServer>();

		// Wraps every server in the cache; the wrappers are copies, so later changes do not reach
		// the page.
		foreach (LANNEVEL.BrariZo.Common.VirtualServer item in CoreService.Current.VirtualServerCache)
		{
			// Create the wrapper server
			VirtualServer server = new VirtualServer(item);
			coll.Add(server);
		}

		return coll;
	}

	/// <summary>
	/// Returns the collection of virtual servers.
	/// </summary>
	[System.Web.Services.WebMethod]
	public VirtualServer[] GetVirtualServers()
	{
		IList<VirtualServer> coll = GetVirtualServerList();

		VirtualServer[] servers = new VirtualServer[coll.Count];
		coll.CopyTo(servers, 0);

		return servers;
	}

	/// <summary>
	/// Gets the server's details.
	/// </summary>
	/// <param name="id">The virtual server id.</param>
	/// <returns>Returns a <see cref="VirtualServer"/> object corresponding to the virtual server with the specified <paramref name="id"/>.</returns>
	[System.Web.Services.WebMethod]
	public VirtualServer GetVirtualServerDetails(int id)
	{
		// Find the existing virtual server with the specified id
		LANNEVEL.BrariZo.Common.VirtualServer virtualServer = CoreService.Current.VirtualServerCache[id];
		if (virtualServer != null)
		{
			return new VirtualServer(virtualServer);
		}
		else
		{
			throw new ArgumentOutOfRangeException("id", string.Format("Virtual server {0} does not exist", id));
		}
	}

	/// <summary>
	/// Creates or Updates the server.
	/// </summary>
	/// <param name="server">The virtual server.</param>
	[System.Web.Services.WebMethod]
	public int UpdateServer(VirtualServer server)
	{
		// Get an existing virtual server or create a new one
		LANNEVEL.BrariZo.Common.VirtualServer virtualServer = null;
		// An id of zero means create; any other id must already be in the cache.
		if (server.ID == 0)
		{
			virtualServer = CoreService.Current.VirtualServerCache.CreateNew();
		}
		else
		{
			virtualServer = CoreService.Current.VirtualServerCache[server.ID];
			if (virtualServer == null)
			{
				throw new ArgumentOutOfRangeException("id", string.Format("Virtual server {0} does not exist", server.ID));
			}
		}

		// Update the server values
		if (!string.IsNullOrEmpty(server.Name))
		{
			virtualServer.Name = server.Name;
		}
		if (!string.IsNullOrEmpty(server.TimeZone))
		{
			virtualServer.TimeZoneName = server.TimeZone;
		}

		// Newsgroups and the virtual path are set through the cache even for a new server that is
		// not in it yet.
		CoreService.Current.VirtualServerCache.SetAllowedNewsgroups(virtualServer, server.AllowedNewsgroups);

		CoreService.Current.VirtualServerCache.SetVirtualPath(virtualServer, server.RootDirectory);

		// A new server is added to the cache only after its values are set; an existing one saves
		// through Update.
		if (server.ID == 0)
		{
			CoreService.Current.VirtualServerCache.Add(virtualServer);
		}
		else
		{
			virtualServer.Update();
		}

        // Update the SSL certitifcate
        ModuleSettings moduleSettings = CoreService.Current.GetModuleSettings(typeof(CoreCommands));

        // The module settings are indexed by server, and the result must be a CertificateSetting
        // or the cast throws.
        CertificateSetting certificateSetting = (CertificateSetting)moduleSettings[virtualServer];

        certificateSetting.Certificate = server.SslCertificate;

		// The certificate is saved after the server itself, so if this save fails the server
		// changes are kept without the certificate.
		CoreService.Current.SaveSettings(typeof(CoreCommands));

		// For a new server this is the id made when it was created, returned so the caller can
		// find it again.
		return virtualServer.ID;
	}

	/// <summary>
	/// Starts the server with the specified id.
	/// </summary>
	/// <param name="id">The id.</param>
	[System.Web.Services.WebMethod]
	public void StartServer(int id)
	{
		LANNEVEL.BrariZo.Common.VirtualServer virtualServer = CoreService.Current.VirtualServerCache[id];
		if (virtualServer != null)
		{
			virtualServer.Start();
		}
		else
		{
			throw new ArgumentOutOfRangeException("id", string.Format("Virtual server {0} does not exist", id));
		}
	}

	/// <summary>
	/// Stops the server with the specified id.
	/// </summary>
	/// <param name="id">The id.</param>
	[System.Web.Services.WebMethod]
	public void StopServer(int id)
	{
		LANNEVEL.BrariZo.Common.VirtualServer virtualServer = CoreService.Current.VirtualServerCache[id];
		if (virtualServer != null)
		{
			virtualServer.Stop();
		}
		else
		{
			throw new ArgumentOutOfRangeException("id", string.Format("Virtual server {0} does not exist", id));
		}
	}

	/// <summary>
	/// Deletes the server with the specified id.
	/// </summary>
	/// <param name="id">The id.</param>
	[System.Web.Services.WebMethod]
	public void DeleteServer(int id)
	{
		LANNEVEL.BrariZo.Common.VirtualServer virtualServer = CoreService.Current.VirtualServerCache[id];
		if (virtualServer != null)
		{
			// Removal goes through the cache; nothing here stops the server first.
			CoreService.Current.VirtualServerCache.Delete(virtualServer);
		}
		else
		{
			throw new ArgumentOutOfRangeException("id", string.Format("Virtual server {0} does not exist", id));
		}
	}
}
