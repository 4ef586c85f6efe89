using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// This class can be used to get and set certain information regarding BrariZo modules. 
	/// </summary>
	public class Modules
	{
		internal const string BASE_REGISTRY_KEY = @"Software\BrariZo5";

		/// <summary>
		/// Get a list of modules registered on the system.
		/// </summary>
		public static IEnumerable<string> ModuleList
		{
			get
			{
				IList<string> oList = new List<string> ();

				using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey (BASE_REGISTRY_KEY))
				{
					foreach (string strSubKeyName in oKey.GetSubKeyNames ())
					{
						using (RegistryKey oSubKey = oKey.OpenSubKey (strSubKeyName))
						{
							// The key's default value holds the module name.
							string strName = (string)oSubKey.GetValue ("");

							object oEnabled = oSubKey.GetValue ("Enabled");

							// A module is listed when Enabled is absent or equals 1. A value that
							// is not an integer makes the cast throw.
							if (oEnabled == null || (int)oEnabled == 1)
							{
								oList.Add (strName);
							}
						}
					}
				}

				return oList;
			}
		}

		/// <summary>
		/// The currently selected storage type for reading and writing articles.
		/// </summary>
		public static string SelectedStorageType
		{
			get
			{
				using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey (BASE_REGISTRY_KEY))
				{
					return (string)oKey.GetValue ("Selected Storage Type");
				}
			}

			set
			{
				using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey (BASE_REGISTRY_KEY, true))
				{
					oKey.SetValue ("Selected Storage Type", value);
				}
			}
		}

		/// <summary>
		/// Creates the base key with the install path when it is missing, as the Windows installer
		/// did; the module lists and settings are kept under it.
		/// </summary>
		public static void CreateBaseKey(string installPath)
		{
			if (Registry.LocalMachine.OpenSubKey (BASE_REGISTRY_KEY) == null)
			{
				Registry.LocalMachine.CreateSubKey (BASE_REGISTRY_KEY).Close ();
				InstallPath = installPath;
			}
		}

		/// <summary>
		/// The installation path where the BrariZo is installed.
		/// </summary>
		public static string InstallPath
		{
			get
			{
				using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey (BASE_REGISTRY_KEY))
				{
					// This is null if the value is missing. The search engine combines this path
					// to locate its index folders.
					return (string)oKey.GetValue ("Install Path");
				}

			}
			set
			{
				using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey (BASE_REGISTRY_KEY, true))
				{
					oKey.SetValue ("Install Path", value);
				}
			}
		}
	}

}
