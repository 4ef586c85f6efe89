/*
 * Lets a web client read and set the chosen storage provider, and list every storage module that
 * CoreService.Current reports. The choice is held as a string in
 * CoreService.Current.StorageModule, and GetAvailableProviderList compares it with each type's
 * FullName to flag the selected one. StorageProvider copies the type name, plus the name and
 * description from its BrariZoModuleAttribute, into settable properties the XML serializer can
 * round-trip.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Collections.Generic;
using Microsoft.Web.Services3;
using LANNEVEL.BrariZo.Common;

/// <summary>
/// Summary description for Providers.
/// </summary>
[PolicyAttribute("ServicePolicy")]
[WebService(Namespace="http://www.zenbera.co.uk/brarizo/webservices/host")]
[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
public class StorageService: WebService
{
	public StorageService()
	{
	}

	#region Web Methods

	[WebMethod]
	public string GetSelectedProvider()
	{
		return CoreService.Current.StorageModule;
	}

	[WebMethod]
	public void UpdateSelectedProvider(string type)
	{
		// The value is stored as given, so a provider is only marked selected later when this
		// string equals its type's FullName exactly.
		CoreService.Current.StorageModule = type;
	}

	public IList<StorageProvider> GetAvailableProviderList()
	{
		IList<StorageProvider> availableProviders = new List<StorageProvider>();
		// This is read once before the loop, so every type is compared with the same value; if it
		// matches no type's FullName, no provider is flagged.
		string selectedProvider = GetSelectedProvider();
		foreach(Type storageProviderType in CoreService.Current.StorageModules)
		{
			availableProviders.Add(new StorageProvider(storageProviderType, storageProviderType.FullName == selectedProvider));
		}

		return availableProviders;
	}

	[WebMethod]
	public StorageProvider[] GetAvailableProviders()
	{
		IList<StorageProvider> providers = GetAvailableProviderList();
		StorageProvider[] providerList = new StorageProvider[providers.Count];
		providers.CopyTo(providerList, 0);

		return providerList;
	}
	#endregion
}

public class StorageProvider
{
	/// <summary>
	/// The web service's XML serializer needs a parameterless constructor.
	/// </summary>
	public StorageProvider()
	{
	}

	public StorageProvider(Type type, bool selected)
	{
		// Each type must carry BrariZoModuleAttribute; without it the cast yields null and reading
		// Name throws.
		BrariZoModuleAttribute moduleAttribute = (BrariZoModuleAttribute)Attribute.GetCustomAttribute(type, typeof(BrariZoModuleAttribute));
		_strType = type.FullName;
		_strName = moduleAttribute.Name;
		_strDescription = moduleAttribute.Description;
		_bSelected = selected;
	}
	#region Fields

	private string _strType;
	private string _strName;
	private string _strDescription;
	private bool _bSelected;

	#endregion

	#region Properties

	public string Type
	{
		get { return _strType; }
		set { _strType = value; }
	}

	public string Name
	{
		get { return _strName; }
		set { _strName = value; }
	}

	public string Description
	{
		get { return _strDescription; }
		set { _strDescription = value; }
	}

	public bool Selected
	{
		get { return _bSelected; }
		set { _bSelected = value; }
	}
	#endregion
}
