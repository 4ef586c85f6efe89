using System;
using Microsoft.Win32;

namespace LANNEVEL.BrariZo.Common
{
	public class Module
	{
		#region Module Settings
		private static RegistryKey GetModuleSettingLocation(Type moduleType, bool write)
		{
			if (moduleType == null)
			{
				// if you don't specify the type then the core service is assumed.
				return Registry.LocalMachine.OpenSubKey (@"Software\BrariZo5", write);
			}
			else
			{
				// otherwise, ensure this type is actually an BrariZo module
				object[] oAttributes = moduleType.GetCustomAttributes (typeof (BrariZoModuleAttribute), false);

				// The attribute must appear exactly once on the type itself; inherited attributes
				// are not counted.
				if (oAttributes.Length != 1)
				{
					throw new ArgumentException (string.Format ("Type {0} does not appear to be an BrariZo module", moduleType.FullName));
				}

				BrariZoModuleAttribute oModuleDef = (BrariZoModuleAttribute)oAttributes [0];

				string strName = oModuleDef.Name;

				RegistryKey oParentKey = Registry.LocalMachine.OpenSubKey (@"Software\BrariZo5", false);
				
				if (oParentKey == null)
				{
					// When the base key is missing, null is returned even for writes, and the
					// callers treat that as no setting.
					return null;
				}

				RegistryKey oSubKey = oParentKey.OpenSubKey (strName, write);

				if (oSubKey == null)
				{
					if (write)
					{
						// The parent was opened read-only, so it is reopened writable before the
						// subkey is created.
						oParentKey.Close ();
						oParentKey = Registry.LocalMachine.OpenSubKey (@"Software\BrariZo5", true);

						oSubKey = oParentKey.CreateSubKey (strName);
					}
				}
				
				oParentKey.Close ();
				
				return oSubKey;
			}
		}

		/// <overloads name="GetModuleSetting">
		/// <summary>Gets an settings value that is specific to a module</summary>
		/// </overloads>
		public static object GetModuleSetting(Type moduleType, string setting, object def)
		{
			return GetModuleSetting (moduleType, null, setting, def);
		}

		/// <summary>Gets an settings value that is specific to a module</summary>
		public static object GetModuleSetting(Type moduleType, string setting)
		{
			return GetModuleSetting (moduleType, null, setting, null);
		}
		
		public static object GetModuleSetting(Type moduleType, string group, string setting, object def)
		{
			RegistryKey oModule = GetModuleSettingLocation (moduleType, false);

			if (oModule == null)
			{
				return def;
			}

			if (group != null)
			{
				// Reassigning here drops the reference to the module key without closing it.
				oModule = oModule.OpenSubKey (group);
			}

			if (oModule == null)
			{
				return def;
			}

			object oValue = oModule.GetValue (setting);

			oModule.Close ();

			// A missing value returns the supplied default, and a stored value is returned
			// unconverted.
			return (oValue == null ? def : oValue);
		}

		public static string[] GetModuleSettings(Type moduleType, string group)
		{
			RegistryKey oModule = GetModuleSettingLocation (moduleType, false);

			if (oModule == null)
			{
				return null;
			}

			if (group != null)
			{
				oModule = oModule.OpenSubKey (group);
			}

			if (oModule == null)
			{
				return null;
			}
			
			string[] strKeys = oModule.GetValueNames ();

			oModule.Close ();

			return strKeys;
		}
		
		/// <overloads name="SetModuleSetting">
		/// <summary>Sets a setting value that is specific to a module.</summary>
		/// <param name="moduleType">The type loaded from a module assembly to set the setting value for.</param>
		/// <param name="group">If the setting value is part of a setting group the name of that group
		/// can be passed under this concept.</param>
		/// <param name="setting">The name of the setting to set the value for.</param>
		/// <param name="value">The new setting value.</param>
		/// </overloads>
		public static void SetModuleSetting(Type moduleType, string setting, object value)
		{
			SetModuleSetting (moduleType, null, setting, value);
		}

		/// <summary>Sets a setting value that is specific to a module.</summary>
		/// <param name="moduleType">The type loaded from a module assembly to set the setting value for.</param>
		/// <param name="group">If the setting value is part of a setting group the name of that group
		/// can be passed under this concept.</param>
		/// <param name="setting">The name of the setting to set the value for.</param>
		/// <param name="value">The new setting value.</param>
		public static void SetModuleSetting(Type moduleType, string group, string setting, object value)
		{
			RegistryKey oModule = GetModuleSettingLocation (moduleType, true);

			if (oModule == null)
			{
				return;
			}

			if (group != null)
			{
				// CreateSubKey opens the group if it already exists and creates it otherwise.
				oModule = oModule.CreateSubKey (group);
			}

			if (oModule != null)
			{
				if (value == null)
				{
					// A null value removes the setting. The false argument means a missing value
					// raises no error.
					oModule.DeleteValue (setting, false);
				}
				else
				{
					oModule.SetValue (setting, value);
				}
			}

			oModule.Close ();
		}

		public static void ClearModuleSettings(Type moduleType, string group)
		{
			string[] strKeys = GetModuleSettings (moduleType, group);

			if (strKeys == null)
			{
				return;
			}

			foreach (string strKey in strKeys)
			{
				// Each value is removed one at a time by passing null; subkeys of the group are
				// left in place.
				SetModuleSetting (moduleType, group, strKey, null);
			}
		}
		
		public static void DeleteModule(Type moduleType)
		{
			// ensure this type is actually an BrariZo module
			object[] oAttributes = moduleType.GetCustomAttributes (typeof (BrariZoModuleAttribute), false);

			if (oAttributes.Length != 1)
			{
				throw new ArgumentException (string.Format ("Type {0} does not appear to be an BrariZo module", moduleType.FullName));
			}

			BrariZoModuleAttribute oModuleDef = (BrariZoModuleAttribute)oAttributes [0];

			string strName = oModuleDef.Name;

			RegistryKey oBaseKey = GetModuleSettingLocation (null, true);

			// The whole module subtree is removed. This throws when the base key is missing,
			// because oBaseKey is then null.
			oBaseKey.DeleteSubKeyTree (strName);
			
			oBaseKey.Close ();
		}

		#endregion
	}
}
