/*
 * Command-line installer that walks its arguments in order and runs one action per keyword, with
 * the keywords that need a value taking the next argument as well. The actions register a module
 * assembly in the module settings, add or remove assemblies through FusionUtil, create the
 * performance counter categories and event log, or rewrite third-party assembly versions in each
 * virtual server's web template folder. Module settings are read and written through
 * Module.GetModuleSetting and SetModuleSetting. The upgradeig action also starts CoreService,
 * loads the storage modules and WebModule, reads each site's template path, edits those files,
 * then shuts the service down.
 */
namespace InstallUtil
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using System.Text.RegularExpressions;
	using LANNEVEL.BrariZo.Common;
	using LANNEVEL.BrariZo.Web;
	using GacUtilW;
	using Module = LANNEVEL.BrariZo.Common.Module;
	using System.Windows.Forms;

	/// <summary>
	/// A utility to manage BrariZo.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			// Value-taking keywords advance i with args[++i], so their value is skipped as a
			// keyword; if such a keyword is the last argument, the index runs past the array and
			// throws.
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "debug")
				{
					Debugger.Launch();
				}
				else if (args[i] == "installmodule")
				{
					string arg = args[++i];
					// Called with this executable's folder before any module setting is read or
					// written.
					Modules.CreateBaseKey(Path.GetDirectoryName(typeof(Program).Assembly.Location));
					try
					{
						Assembly assembly = Assembly.LoadFrom(arg);
						Type moduleType = null;
						// The first exported type that implements either interface and carries
						// exactly one BrariZoModuleAttribute is the module; any later match is
						// ignored.
						foreach (Type type in assembly.GetExportedTypes())
						{
							if (typeof(IModuleServer).IsAssignableFrom(type) || typeof(IStorage).IsAssignableFrom(type))
							{
								if (type.GetCustomAttributes(typeof(BrariZoModuleAttribute), false).Length == 1)
								{
									moduleType = type;
									break;
								}
							}
						}
						if (moduleType == null)
						{
							MessageBox.Show("The given filename is not a valid module",
								"Invalid module",
								MessageBoxButtons.OK,
								MessageBoxIcon.Error);
						}
						else
						{
							BrariZoModuleAttribute mma = (BrariZoModuleAttribute)moduleType.GetCustomAttributes(typeof(BrariZoModuleAttribute), false)[0];
							string currentFilename = (string)Module.GetModuleSetting(moduleType, string.Empty);
							object currentEnabled = Module.GetModuleSetting(moduleType, "Enabled");

							if (currentFilename != null && currentFilename != arg)
							{
								DialogResult result = MessageBox.Show(string.Format("The {0} module is already installed at {1}.\n\nDo you want to install it again from {2}?\n\nInstalling the module again will mean it will be loaded from the new location instead of the previous location, but the same configuration information will be used.", mma.Name, currentFilename, arg),
									"Existing module",
									MessageBoxButtons.YesNo,
									MessageBoxIcon.Warning);
								if (result == DialogResult.No)
								{
									// Skips only this module install and goes on to the next
									// argument.
									continue;
								}
							}
							// Enabled is written as 1 here, and a stored 0 is treated as a removed
							// module.
							if (currentEnabled != null && (int)currentEnabled == 0)
							{
								DialogResult result = MessageBox.Show(string.Format("The {0} module has been removed previously - do you want to reinstall it?", mma.Name),
									"Removed module",
									MessageBoxButtons.YesNo,
									MessageBoxIcon.Warning);
								if (result == DialogResult.No)
								{
									continue;
								}
							}

							// Update the module settings as required
							Module.SetModuleSetting(moduleType, string.Empty, arg);
							Module.SetModuleSetting(moduleType, "Enabled", 1);

							// Install the evaluation key as required
							object existingKey = Module.GetModuleSetting(null, mma.Name);
							// An existing key is never replaced, so reinstalling does not restart
							// the 30-day period.
							if (existingKey == null)
							{ 
								DateTime expires = DateTime.Now + TimeSpan.FromDays(30); 
								// The expiry is written in the sortable "s" pattern, turned into
								// ASCII bytes, then Base64-encoded before it is stored under the
								// module's Name.
								string formatted = Convert.ToBase64String(Encoding.ASCII.GetBytes(expires.ToString("s")));
								Module.SetModuleSetting(null, mma.Name, formatted);
							}
						}
					}
					catch (Exception ex)
					{
						// Catches load and reflection failures and also any error while reading or
						// writing the settings above.
						MessageBox.Show(string.Format("Could not load the module - {0}", ex.Message),
							"Invalid module",
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
					}
				}
				else if (args[i] == "installgac")
				{
					string arg = args[++i];
					// A folder installs every *.dll directly inside it, without subfolders; a path
					// that is neither a folder nor a file does nothing.
					if (Directory.Exists(arg))
					{
						FusionUtil util = new FusionUtil();
						foreach (string filename in Directory.GetFiles(arg, "*.dll"))
						{
							try
							{
								// Loading first rejects files that are not assemblies before
								// Install is tried; either failure is printed and the loop goes on
								// to the next file.
								Assembly.LoadFile(filename);
								try
								{
									util.Install(filename);
								}
								catch (Exception e)
								{
									Console.WriteLine(Path.GetFileName(filename) + " - " + e.Message);
								}
							}
							catch (Exception e)
							{
								Console.WriteLine(Path.GetFileName(filename) + " - " + e.Message);
							}
						}
					}
					else if (File.Exists(arg))
					{
						try
						{
							Assembly.LoadFile(arg);
							try
							{
								FusionUtil util = new FusionUtil();
								util.Install(arg);
							}
							catch (Exception e)
							{
								Console.WriteLine(Path.GetFileName(arg) + " - " + e.Message);
							}
						}
						catch (Exception e)
						{
							Console.WriteLine(Path.GetFileName(arg) + " - " + e.Message);
						}
					}
				}
				else if (args[i] == "uninstallgac")
				{
					string arg = args[++i];
					if (Directory.Exists(arg))
					{
						FusionUtil util = new FusionUtil();
						foreach (string filename in Directory.GetFiles(arg, "*.dll"))
						{
							try
							{
								Assembly assembly = Assembly.LoadFile(filename);
								// Removal is by full assembly name, so the file only supplies the
								// identity; every failure is silently ignored.
								util.Uninstall(assembly.FullName);
							}
							catch { }
						}
					}
					else if (File.Exists(arg))
					{
						try
						{
							Assembly assembly = Assembly.LoadFile(arg);
							FusionUtil util = new FusionUtil();
							util.Uninstall(assembly.FullName);
						}
						catch { }
					}
				}
				else if (args[i] == "installperf")
				{
					CounterCreationDataCollection ccdc;

					ccdc = new CounterCreationDataCollection();
					ccdc.Add(new CounterCreationData("Connected clients", "Number of currently connected clients", PerformanceCounterType.NumberOfItems32));
					ccdc.Add(new CounterCreationData("New clients/sec", "Number of clients connecting per second", PerformanceCounterType.RateOfCountsPerSecond32));
					ccdc.Add(new CounterCreationData("Articles read/sec", "Number of articles per second read by clients", PerformanceCounterType.RateOfCountsPerSecond32));
					ccdc.Add(new CounterCreationData("Articles posted/sec", "Number of articles per second posted by clients", PerformanceCounterType.RateOfCountsPerSecond32));
					// PerformanceCounterCategory.Create throws if the category already exists, so
					// running installperf again leaves the existing counters as they are.
					try
					{
						PerformanceCounterCategory.Create("BrariZo Clients", "Provides information about clients connected to the server", PerformanceCounterCategoryType.SingleInstance, ccdc);
					}
					catch (Exception) { }

					ccdc = new CounterCreationDataCollection();
					ccdc.Add(new CounterCreationData("Pull feed bytes/sec", "Number of bytes per second transferred through a pull feed", PerformanceCounterType.RateOfCountsPerSecond32));
					ccdc.Add(new CounterCreationData("Pull feed articles/sec", "Number of articles per second transferred through a pull feed", PerformanceCounterType.RateOfCountsPerSecond32));
					ccdc.Add(new CounterCreationData("Push feed bytes/sec", "Number of bytes per second transferred through a push feed", PerformanceCounterType.RateOfCountsPerSecond32));
					ccdc.Add(new CounterCreationData("Push feed articles/sec", "Number of articles per second transferred through a push feed", PerformanceCounterType.RateOfCountsPerSecond32));
					try
					{
						// Unlike the clients category, this one is multi-instance, so its counters
						// are kept per instance name.
						PerformanceCounterCategory.Create("BrariZo Feeds", "Provides throughput information about news feeds", PerformanceCounterCategoryType.MultiInstance, ccdc);
					}
					catch (Exception) { }

					// The source "BrariZo" is written to its own "BrariZo" log on the local machine.
					EventLog el = new EventLog("BrariZo", ".", "BrariZo");
					el.WriteEntry("BrariZo installed");
					// With OverwriteAsNeeded the retention days must be 0. Mono's local event log
					// keeps no policy and refuses to set one.
					try
					{
						el.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
					}
					catch (NotSupportedException) { }
					el.Close();
				}
				else if (args[i] == "upgradeig")
				{
					string arg = args[++i];
					string currentVersion = (string)Module.GetModuleSetting(null, "InfragisticsVersion");
					// Runs only when the requested version differs from the stored one; the stored
					// value is updated only at the end, so a run that throws part way is retried
					// the next time.
					if (arg != currentVersion)
					{
						// Mono keeps the counter categories per process, and the core needs them.
						CoreService.CreateCounterCategories();
						foreach (string filename in Modules.ModuleList)
						{
							Assembly assembly = null;
							try
							{
								assembly = Assembly.LoadFrom(filename);
							}
							catch { }
							if (assembly != null)
							{
								Type moduleType = null;
								foreach (Type type in assembly.GetExportedTypes())
								{
									// Only storage modules are loaded here, unlike installmodule,
									// which also accepts IModuleServer types.
									if (typeof(IStorage).IsAssignableFrom(type))
									{
										if (type.GetCustomAttributes(typeof(BrariZoModuleAttribute), false).Length == 1)
										{
											moduleType = type;
											break;
										}
									}
								}
								if (moduleType != null)
								{
									CoreService.Current.AddModule(moduleType);
								}
							}
						}

						CoreService.Current.StorageModule = Modules.SelectedStorageType;
						CoreService.Current.AddModule(typeof(WebModule));

						WebSettings ws = (WebSettings)CoreService.Current.GetModuleSettings(typeof(WebModule));
						// Web access refused by the licence check serves no reader site to upgrade.
						if (ws != null)
						foreach (VirtualServer vs in CoreService.Current.VirtualServerCache)
						{
							// Sites with an empty TemplatePath are skipped; the path is resolved
							// against the virtual server before the folder is walked.
							WebServerSettings wss = (WebServerSettings)ws[vs];
							if (!string.IsNullOrEmpty(wss.TemplatePath))
							{
								string webpath = CoreService.Current.VirtualServerCache.ResolveVirtualPath(vs, wss.TemplatePath);
								UpgradeWebsite(webpath, arg);
							}
						}
						CoreService.Shutdown();

						Module.SetModuleSetting(null, "InfragisticsVersion", arg);
					}
				}
			}
		}

		private static void UpgradeWebsite(string path, string version)
		{
			// Depth-first: each folder's own files are rewritten before its subfolders are
			// entered.
			foreach (string filename in Directory.GetFiles(path))
			{
				UpgradeFile(filename, version);
			}
			foreach (string subpath in Directory.GetDirectories(path))
			{
				UpgradeWebsite(subpath, version);
			}
		}

		private static void UpgradeFile(string path, string version)
		{
			// Lower-casing lets names like Default.ASPX match the extension checks.
			string ext = Path.GetExtension(path).ToLowerInvariant();
			if (ext == ".config" || ext == ".aspx" || ext == ".ascx" || ext == ".master" || ext == ".skin")
			{
				string before = File.ReadAllText(path);
				string after = Regex.Replace(before, @"(?<name>Infragistics2\.[a-zA-Z0-9.]*,\s*Version=)[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+(?<culture>,\s*Culture=neutral,\s*PublicKeyToken=7dd5c3163f2cd0cb)", "${name}" + version + "${culture}");
				// Unchanged files are neither backed up nor rewritten.
				if (before != after)
				{
					Backup(path);
					File.WriteAllText(path, after);
				}
			}
			else if (ext == ".licx")
			{
				// Licence files are not version-edited: every line containing the name in any case
				// is dropped, and the rest are kept in order.
				StringBuilder sb = new StringBuilder();
				bool update = false;
				using (StreamReader sr = new StreamReader(path))
				{
					while (true)
					{
						string line = sr.ReadLine();
						if (line == null)
							break;
						if (line.ToLowerInvariant().Contains("infragistics"))
							update = true;
						else
							sb.AppendLine(line);
					}
				}
				if (update)
				{
					Backup(path);
					// AppendLine writes Environment.NewLine after every kept line, so the
					// rewritten file always ends with a newline.
					File.WriteAllText(path, sb.ToString());
				}
			}
		}

		/// <summary>
		/// Only one backup is kept; each later change to the same file replaces it with the content
		/// from just before that change.
		/// </summary>
		private static void Backup(string path)
		{
			string bak = path + ".bak";
			if (File.Exists(bak))
			{
				// File.Delete fails on read-only files, so the flag is cleared first.
				File.SetAttributes(bak, File.GetAttributes(bak) & ~FileAttributes.ReadOnly);
				File.Delete(bak);
			}
			File.Copy(path, bak);
			// Clears read-only on the original so the write after this call can replace it.
			File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
		}
	}
}
