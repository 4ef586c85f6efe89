using System;
using System.Diagnostics;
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
			// clients in this one, so the category is made here as InstallUtil installperf makes it.
			if (!PerformanceCounterCategory.Exists("BrariZo Clients"))
			{
				CounterCreationDataCollection ccdc = new CounterCreationDataCollection();
				ccdc.Add(new CounterCreationData("Connected clients", "Number of currently connected clients", PerformanceCounterType.NumberOfItems32));
				ccdc.Add(new CounterCreationData("New clients/sec", "Number of clients connecting per second", PerformanceCounterType.RateOfCountsPerSecond32));
				ccdc.Add(new CounterCreationData("Articles read/sec", "Number of articles per second read by clients", PerformanceCounterType.RateOfCountsPerSecond32));
				ccdc.Add(new CounterCreationData("Articles posted/sec", "Number of articles per second posted by clients", PerformanceCounterType.RateOfCountsPerSecond32));
				PerformanceCounterCategory.Create("BrariZo Clients", "Provides information about clients connected to the server", PerformanceCounterCategoryType.SingleInstance, ccdc);
			}

			Application.Run(new MainForm(args));
		}
	}
}
