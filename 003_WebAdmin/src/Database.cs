/*
 * Exposes web methods that read and change the database settings held by the core service:
 * connection details, a maintenance interval and a set of regions. Each call fetches the module's
 * settings object from CoreService.Current and copies values between it and plain transfer classes
 * (ConnectionDetails, LafsRegion) that the XML serializer can build and fill. After a change it
 * asks the core service to persist that module's settings, so a save writes whatever the settings
 * object holds at that moment. Only UpdateConnectionDetails puts earlier values back when the save
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Microsoft.Web.Services3;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Database;
using LANNEVEL.BrariZo.Database.LAFS;

/// <summary>
/// Database Settings Webservice
/// </summary>
[WebService(Namespace = "http://www.zenbera.co.uk/brarizo/webservices/host")]
[Microsoft.Web.Services3.Policy("ServicePolicy")]
[WebServiceBinding( ConformsTo = WsiProfiles.BasicProfile1_1)]
public class DatabaseService : WebService
{
	public DatabaseService()
	{
	}

	/// <summary>
	/// The cast assumes the core service keeps a DatabaseSettings object for DatabaseStorage; any
	/// other type makes every method below throw InvalidCastException.
	/// </summary>
	private DatabaseSettings GetSettings()
	{
		return (DatabaseSettings)CoreService.Current.GetModuleSettings( typeof( DatabaseStorage ) );
	}

	private void SaveSettings()
	{
		CoreService.Current.SaveSettings( typeof( DatabaseStorage ) );
	}

	[WebMethod] public ConnectionDetails GetConnectionDetails()
	{
		ConnectionDetails details = new ConnectionDetails( GetSettings() );
		return details;
	}

	[WebMethod] public void UpdateConnectionDetails( ConnectionDetails details )
	{
		// Taken before any field changes, because ConnectionDetails copies the three strings when
		// it is built; this snapshot is what the catch block restores.
		ConnectionDetails oldDetails	= GetConnectionDetails();
		DatabaseSettings settings		= GetSettings();

		settings.PreUpdate();

		settings.ConnectionType			= details.ConnectionType;
		settings.ConnectionString		= details.ConnectionString;
		settings.NamedParameterPrefix	= details.NamedParameterPrefix;

		try
		{
			SaveSettings();
		}
		catch( Exception e )
		{
			// Put back the old values if the save failed; they are saved once, and a failure of
			// that save is not retried
			settings.PreUpdate();
			settings.ConnectionType			= oldDetails.ConnectionType;
			settings.ConnectionString		= oldDetails.ConnectionString;
			settings.NamedParameterPrefix	= oldDetails.NamedParameterPrefix;
			// A failure of the restoring save is swallowed so that the caller gets the first
			// failure, not this one.
			try
			{
				SaveSettings();
			}
			catch( Exception )
			{
			}

			// Get to the inner most exception, if any
			while( e.InnerException != null ) { e = e.InnerException; }

			// throw e starts a new stack trace at this line, so the caller sees the root cause's
			// type and message but not where it was first thrown.
			throw e;
		}
	}

	[WebMethod] public int GetMaintenanceInterval()
	{
		return GetSettings().MaintenanceInterval;
	}

	/// <summary>
	/// The interval is stored as given, with no range check, so zero or negative values are saved
	/// too.
	/// </summary>
	[WebMethod] public void UpdateMaintenanceInterval( int interval )
	{
		GetSettings().MaintenanceInterval = interval;
		SaveSettings();
	}
	
	/// <summary>
	/// Not a web method; it wraps each Region in a LafsRegion copy, in the order the Regions
	/// collection enumerates them, and returns an empty list when there are none.
	/// </summary>
	public IList<LafsRegion> GetRegionList()
	{
		IList<LafsRegion> list = new List<LafsRegion>();

		foreach( Region region in GetSettings().Regions )
		{
			list.Add(new LafsRegion( region ) );
		}

		return list;
	}

	/// <summary>
	/// Copies the list into an array of the same length for the web method's return type.
	/// </summary>
	[WebMethod] public LafsRegion[] GetRegions()
	{
		IList<LafsRegion> list = GetRegionList();
		LafsRegion[] regions = new LafsRegion[ list.Count ];
		list.CopyTo( regions, 0 );

		return regions;
	}

	/// <summary>
	/// Callers check the result for null and treat that as an unknown id.
	/// </summary>
	private Region GetRegion( Guid id )
	{
		return GetSettings().Regions[ id ];
	}

	[WebMethod] public LafsRegion GetRegionDetails( Guid id )
	{
		Region region = GetRegion( id );

		if( region == null )
		{
			throw new ArgumentOutOfRangeException("id", string.Format("Region {0} does not exist", id));
		}

		return new LafsRegion( region );
	}

	/// <summary>
	/// A Guid.Empty ID means create: CreateNew builds the region, the four fields are set, then it
	/// is added and saved and its new ID returned. Any other ID must match an existing region,
	/// which is edited in place; an unknown ID throws before anything changes.
	/// </summary>
	[WebMethod] public Guid UpdateRegion( LafsRegion region )
	{
		Region theRegion;

		if( region.ID == Guid.Empty )
		{
			theRegion		= GetSettings().Regions.CreateNew();
		}
		else
		{
			theRegion		= GetRegion( region.ID );

			if( theRegion == null )
			{
				throw new ArgumentOutOfRangeException("id", string.Format("Region {0} does not exist", region.ID));
			}
		}

		theRegion.Path				= region.Path;
		theRegion.Newsgroups		= region.Wildmat;
		theRegion.Size				= region.Size;
		theRegion.MinArticleSize	= region.MinArticleSize;

		// New regions are added only after their fields are set; existing ones are already in the
		// collection.
		if( region.ID == Guid.Empty )
		{
			GetSettings().Regions.Add( theRegion );
		}

		SaveSettings();

		// Lets a client learn the ID given to a region it just created.
		return theRegion.ID;

	}

}

/// <summary>
/// Serializable copy of the three connection fields, used both to return them and to receive
/// updates.
/// </summary>
public class ConnectionDetails
{
	public ConnectionDetails( DatabaseSettings settings )
	{
		_strConnectionType			= settings.ConnectionType;
		_strConnectionString		= settings.ConnectionString;
		_strNamedParameterPrefix	=  settings.NamedParameterPrefix;
	}
	
	/// <summary>
	/// Default constructor needed so that XmlSerializer works for WebServices usage.
	/// </summary>
	public ConnectionDetails()
	{
	}
	
	private string _strConnectionType;
	
	public string ConnectionType
	{
		get { return _strConnectionType; }
		set { _strConnectionType = value; }
	}
	
	private string _strConnectionString;
	
	public string ConnectionString
	{
		get { return _strConnectionString; }
		set { _strConnectionString = value; }
	}
	
	private string _strNamedParameterPrefix;
	
	public string NamedParameterPrefix
	{
		get { return _strNamedParameterPrefix; }
		set { _strNamedParameterPrefix = value; }
	}

}

/// <summary>
/// Serializable copy of a Region; the region's Newsgroups value travels as Wildmat.
/// </summary>
public class LafsRegion
{
	public LafsRegion( Region region )
	{
		_oID					= region.ID;
		_strPath				= region.Path;
		_strWildmat				= region.Newsgroups;
		_iMinArticleSize		= region.MinArticleSize;
		_iSize					= region.Size;
	}

	/// <summary>
	/// Needed for the XmlSerializer
	/// </summary>
	public LafsRegion()
	{
	}
	
	private Guid _oID;
	
	public Guid ID
	{
		get { return _oID; }
		set { _oID = value; }
	}
	
	private string _strPath;
	
	public string Path
	{
		get { return _strPath; }
		set { _strPath = value; }
	}
	
	private string _strWildmat;
	
	public string Wildmat
	{
		get { return _strWildmat; }
		set { _strWildmat = value; }
	}
	
	private int _iMinArticleSize;
	
	public int MinArticleSize
	{
		get { return _iMinArticleSize; }
		set { _iMinArticleSize = value; }
	}
	
	private int _iSize;
	
	public int Size
	{
		get { return _iSize; }
		set { _iSize = value; }
	}
}
