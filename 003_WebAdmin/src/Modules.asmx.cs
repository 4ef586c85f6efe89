/*
 * Exposes module management as SOAP web methods under the "ServicePolicy" WSE policy. GetModules
 * builds one Module per licence status reported by CoreService.Current and returns them as an
 * array. InstallModule and UninstallModule pass a path or a name straight to CoreService.Current.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Services;
using System.Collections.Generic;
using Microsoft.Web.Services3;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Logging;

/// <summary>
/// Summary description for Modules.
/// </summary>
[PolicyAttribute("ServicePolicy")]
[WebService(Namespace="http://www.zenbera.co.uk/brarizo/webservices/host")]
[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
public class ModulesService: System.Web.Services.WebService
{
	public ModulesService()
	{
	}

	public IList<Module> GetModuleList()
	{
		IList<Module> modules = new List<Module>();
		foreach(LicenceStatus licenceStatus in CoreService.Current.LicenceStatus)
		{
			modules.Add(new Module(licenceStatus));
		}

		return modules;
	}

	#region Web Methods

	[WebMethod]
	public Module[] GetModules()
	{
		IList<Module> moduleList = GetModuleList();
		// GetModuleList has no WebMethod attribute, so GetModules copies its list into an array of
		// exactly Count elements for the SOAP response.
		Module[] modules = new Module[moduleList.Count];
		moduleList.CopyTo(modules, 0);

		return modules;
	}

	[WebMethod]
	public void InstallModule(string path)
	{
		CoreService.Current.InstallModule(path);
	}

	[WebMethod]
	public void UninstallModule(string name)
	{
		CoreService.Current.UninstallModule(name);
	}

	#endregion
}
