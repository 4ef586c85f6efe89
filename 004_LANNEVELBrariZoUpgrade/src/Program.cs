using System;
using System.Windows.Forms;

namespace LANNEVEL.BrariZo.Upgrade
{
	static class Program
	{
		/// <summary>
		/// Upgrade.exe [/settingsonly [/serverusersonly]]; MainForm reads the switches.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Mono keeps performance counter categories per process, and CoreService counts its
			// clients in this one.
			LANNEVEL.BrariZo.Common.CoreService.CreateCounterCategories();

			Application.Run(new MainForm(args));
		}
	}
}
