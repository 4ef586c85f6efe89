// Stand-in for ByteSizeComponents.Services.Service, the Windows service configuration class of the
// vendor assembly ByteSizeComponents. Mono has no service control manager, so the start type and
// the dependencies are kept where Windows keeps them, under
// HKLM\SYSTEM\CurrentControlSet\Services\<name> ("Start", "DependOnService"), in Mono's registry.
// A service without an entry reads as Manual with no dependencies; the getters never throw,
// because XmlSerializer reads them whenever "BrariZo Core.xml" is saved.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32;

namespace ByteSizeComponents.Services
{
	public class Service
	{
		const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";

		string _strName;
		StartType _eStartType = StartType.Manual;
		List<Service> _oDependencies = new List<Service>();

		/// <summary>
		/// Reads the configuration of the named service. A name that Windows refuses (empty or
		/// holding a slash) throws <see cref="Win32Exception"/> (ERROR_INVALID_NAME).
		/// </summary>
		public Service(string name) : this(name, true)
		{
		}

		Service(string name, bool load)
		{
			if (string.IsNullOrEmpty(name) || name.IndexOfAny(new char[] { '/', '\\' }) >= 0)
			{
				throw new Win32Exception(123);
			}

			_strName = name;

			if (!load)
			{
				return;
			}

			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + name))
				{
					if (key != null)
					{
						_eStartType = (StartType)Convert.ToInt32(key.GetValue("Start", (int)StartType.Manual));
						string[] dependencies = key.GetValue("DependOnService") as string[];
						if (dependencies != null)
						{
							foreach (string dependency in dependencies)
							{
								_oDependencies.Add(new Service(dependency, false));
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// An unreadable entry reads as the defaults.
			}
		}

		public string Name
		{
			get { return _strName; }
		}

		public StartType StartType
		{
			get { return _eStartType; }
			set { _eStartType = value; }
		}

		public List<Service> Dependencies
		{
			get { return _oDependencies; }
		}

		/// <summary>
		/// Writes the start type and the dependencies to the service's entry.
		/// </summary>
		public void Save()
		{
			string[] dependencies = new string[_oDependencies.Count];
			for (int i = 0; i < dependencies.Length; i++)
			{
				dependencies[i] = _oDependencies[i].Name;
			}

			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServicesKey + _strName))
			{
				key.SetValue("Start", (int)_eStartType, RegistryValueKind.DWord);
				key.SetValue("DependOnService", dependencies, RegistryValueKind.MultiString);
			}
		}
	}
}
