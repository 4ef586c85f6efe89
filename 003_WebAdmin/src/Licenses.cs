/*
 * Wraps licence data from the core service in serializable transfer classes and offers methods to
 * list, install and uninstall licences. LicensesService reads
 * CoreService.Current.InstalledLicenses on each call and copies each licence into a License
 * object, while Module copies one licence status. The service methods carry no WebMethod
 * attribute, so ASP.NET web service dispatch does not expose them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using LANNEVEL.BrariZo.Common;

/// <summary>
/// Copy of one module's licence status: its name, whether it is licensed, its expiry and its client
/// limit.
/// </summary>
public class Module
{

	public Module( LANNEVEL.BrariZo.Common.LicenceStatus module )
	{
		_strName = module.Module;
		_bLicensed = module.Licenced;
		_dtExpires = module.Expires;
		_lMaxClients = module.MaxClients;
	}

	/// <summary>
	/// Needed for the XmlSerializer for the WebServices use for these classes
	/// </summary>
	public Module()
	{
	}

	private string _strName;

	public string Name
	{
		get { return _strName; }
		set { _strName = value; }
	}

	private bool _bLicensed;

	public bool Licensed
	{
		get { return _bLicensed; }
		set { _bLicensed = value; }
	}

	private DateTime _dtExpires;

	public DateTime Expires
	{
		get { return _dtExpires; }
		set { _dtExpires = value; }
	}

	private Int64 _lMaxClients;

	public Int64 MaxClients
	{
		get { return _lMaxClients; }
		set { _lMaxClients = value; }
	}
}

[
WebService(Namespace = "http://www.zenbera.co.uk/brarizo/webservices/host"),
WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1),
Microsoft.Web.Services3.Policy("ServicePolicy")
]
public class LicensesService : WebService
{
	public LicensesService()
	{
	}

	/// <summary>
	/// Returns the installed licences as copies, in the collection's enumeration order; the list is
	/// empty when none are installed.
	/// </summary>
	public IList<License> GetLicenseList()
	{
		IList<License> list = new List<License>();

		foreach( LANNEVEL.BrariZo.Common.License license in CoreService.Current.InstalledLicenses )
		{
			list.Add(new License( license ));
		}

		return list;
	}

	/// <summary>
	/// Copies the list into an array of the same length.
	/// </summary>
	public License[] GetLicenses()
	{
		IList<License> list = GetLicenseList();
		License[] licenses = new License[ list.Count ];
		list.CopyTo( licenses, 0 );

		return licenses;
	}

	/// <summary>
	/// The licence text is passed on unchanged; any parsing or rejection happens in InstallLicense.
	/// </summary>
	public void InstallLicense( string license )
	{
		CoreService.Current.InstalledLicenses.InstallLicense( license );
	}

	/// <summary>
	/// The id is matched with string ==, which is ordinal and case-sensitive; the loop stops after
	/// the first match, so at most one licence goes per call, and an unknown id does nothing.
	/// </summary>
	public void UninstallLicense( string id )
	{
		foreach( LANNEVEL.BrariZo.Common.License license in CoreService.Current.InstalledLicenses )
		{
			if( license.LicenseID == id )
			{
				CoreService.Current.InstalledLicenses.UninstallLicense( license );
				break;
			}
		}
	}

}

/// <summary>
/// Shares its name with the core licence type, which is why that type is written fully qualified in
/// this file.
/// </summary>
public class License
{
	public License( LANNEVEL.BrariZo.Common.License license )
	{
		_strID = license.LicenseID;
		_strName = license.Licensee;
		_oModules = license.Modules;
		_dMaxVersion = license.MaxVersion;
		_dtExpires = license.Expires;
		_lMaxClients = license.MaxClients;
	}

	/// <summary>
	/// Needed for the XmlSerializer for the WebServices use for these classes
	/// </summary>
	public License()
	{
	}

	private string _strID;

	public string ID
	{
		get { return _strID;  }
		set { _strID = value; }
	}
	
	private string _strName;
	
	public string Name
	{
		get { return _strName; }
		set { _strName = value; }
	}
	
	private string[] _oModules;
	
	public string[] Modules
	{
		get { return _oModules; }
		set { _oModules = value; }
	}
	
	private decimal _dMaxVersion;
	
	public decimal MaxVersion
	{
		get { return _dMaxVersion; }
		set { _dMaxVersion = value; }
	}
	
	private DateTime _dtExpires;
	
	public DateTime Expires
	{
		get { return _dtExpires; }
		set { _dtExpires = value; }
	}
	
	private Int64 _lMaxClients;
	
	public Int64 MaxClients
	{
		get { return _lMaxClients; }
		set { _lMaxClients = value; }
	}
}
