// Stand-in for GacUtilW.FusionUtil (the Windows global assembly cache API): installs, removes and
// lists assemblies through Mono's gacutil.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace GacUtilW
{
	public class FusionUtil : IEnumerable
	{
		public class AssemblyName
		{
			private string _strDisplayName;

			public AssemblyName(string displayName)
			{
				_strDisplayName = displayName;
			}

			public string Name
			{
				get { return _strDisplayName.Split(',')[0].Trim(); }
			}

			public string DisplayName
			{
				get { return _strDisplayName; }
			}
		}

		private List<AssemblyName> _oAssemblies = new List<AssemblyName>();

		public void Install(string path)
		{
			GacUtil("-i \"" + path + "\"");
		}

		public void Uninstall(string fullName)
		{
			GacUtil("-u \"" + fullName + "\"");
		}

		/// <summary>
		/// Reads the list of assemblies in the cache again.
		/// </summary>
		public void Refresh()
		{
			_oAssemblies.Clear();

			foreach (string strLine in GacUtil("-l").Split('\n'))
			{
				if (strLine.Contains(", Version="))
				{
					_oAssemblies.Add(new AssemblyName(strLine.Trim()));
				}
			}
		}

		public IEnumerator GetEnumerator()
		{
			return _oAssemblies.GetEnumerator();
		}

		/// <summary>
		/// Runs gacutil and returns what it printed; throws with its message when it fails.
		/// </summary>
		private static string GacUtil(string arguments)
		{
			ProcessStartInfo oStart = new ProcessStartInfo("gacutil", arguments);
			oStart.UseShellExecute = false;
			oStart.RedirectStandardOutput = true;

			using (Process oProcess = Process.Start(oStart))
			{
				string strOutput = oProcess.StandardOutput.ReadToEnd();
				oProcess.WaitForExit();

				if (oProcess.ExitCode != 0)
				{
					throw new InvalidOperationException(strOutput.Trim());
				}

				return strOutput;
			}
		}
	}
}
