/*
 * Runs administrative commands against the Windows service named BrariZo5Svc from the command
 * line: it starts, stops or waits for the service, registers module assemblies, lists or checks
 * the current user's Windows groups, checks a username and password, and opens the service's admin
 * web page. Main walks the arguments once, left to right, in a single loop. Keywords either act at
 * once or set a flag that changes how the following arguments are read. Each argument runs inside
 * its own exception handler, so a failing argument prints an error and the loop moves on to the
 * next one.
 */
using System;
using System.Text;
using System.ServiceProcess;
using System.Net.Sockets;
using LANNEVEL.Common.Net;
using LANNEVEL.Common.TcpServer;
using LANNEVEL.BrariZo.Common;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Security.Principal;
using static LANNEVEL.BrariZo.Common.CommonSettings;
using System.Xml.Serialization;
using BrariZoControl.Properties;
using System.Threading;
using LANNEVEL.Common.Collections;
using Module = LANNEVEL.BrariZo.Common.Module;

namespace BrariZoControl
{
	/// <summary>
	/// Command-line front end for the BrariZo5Svc service. Arguments are handled strictly left to
	/// right, and some keywords change how the arguments after them are read.
	/// </summary>
	class Controller
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Parse parameters
			if (args.Length == 0)
			{
				// With no arguments only this usage text is printed, and the method returns before
				// any service handle is created.
				Console.WriteLine("Usage:");
				Console.WriteLine("\tshowconfig\t\tDisplays the configuration web page");
                Console.WriteLine("\twaitforstop\t\tWaits for the BrariZo service to stop");
                Console.WriteLine("\tstart\t\t\tStarts the BrariZo service");
                Console.WriteLine("\tstop\t\t\tStops the BrariZo service");
                Console.WriteLine("\tinstall <filename>\tInstall the specified module");
                Console.WriteLine("\tgetgroups\t\tLists the Windows user groups that can be used to identify the current user");
                Console.WriteLine("\tcheckgroup <group>\tChecks if the current user is a member of the specified user group");
                Console.WriteLine("\tchecklogon <username> <password>\tChecks if the username and password is valid");
                return;
			}

            // One handle serves the waitforstop, start and stop keywords and is disposed after the
            // last argument. Only the status check in showconfig opens a separate handle.
            using (ServiceController controller = new ServiceController("BrariZo5Svc"))
            {
                // These flags hold the parsing state. Install and checkLogon are never cleared
                // once set, while checkGroup is cleared after one group name has been checked.
                bool checkGroup = false;
                bool install = false;
                bool checkLogon = false;
                string username = null;
                foreach (string param in args)
                {
                    try
                    {
                        // The order of this else-if chain matters. Keywords tested above a mode
                        // branch still work while that mode is active; keywords tested below it
                        // are swallowed as that mode's data.
                        if (param == "waitforstop")
                        {
                            // Blocks with no timeout until the service reports Stopped, so later
                            // arguments wait for it.
                            controller.WaitForStatus(ServiceControllerStatus.Stopped);
                        }
                        else if (param == "start")
                        {
                            // Start and Stop send the request and return without waiting for the
                            // new state; put waitforstop after stop to block until the service has
                            // stopped.
                            controller.Start();
                        }
                        else if (param == "stop")
                        {
                            controller.Stop();
                        }
                        else if (param == "install")
                        {
                            // From here on, every argument that is not waitforstop, start, stop or
                            // install is loaded as a module file. This includes words such as
                            // getgroups or showconfig.
                            install = true;
                            Modules.CreateBaseKey(Path.GetDirectoryName(typeof(Controller).Assembly.Location));
                        }
                        else if (install == true)
                        {
                            try
                            {
                                // Loads the file into this process. The path it was loaded from is
                                // the value stored as the module's location.
                                Assembly assembly = Assembly.LoadFrom(param);
                                string assemblyLocation = assembly.Location;
                                Type type = null;
                                // The first exported type that implements either module interface
                                // and carries exactly one BrariZoModuleAttribute wins. Any other
                                // qualifying types in the same assembly are ignored.
                                foreach (Type t in assembly.GetExportedTypes())
                                {
                                    if (typeof(IModuleServer).IsAssignableFrom(t) ||
                                        typeof(IStorage).IsAssignableFrom(t))
                                    {
                                        if (t.GetCustomAttributes(typeof(BrariZoModuleAttribute), false).Length == 1)
                                        {
                                            type = t;
                                            break;
                                        }
                                    }
                                }

                                // A file with no qualifying type shows an error box and moves on
                                // to the next argument without writing any settings.
                                if (type == null)
                                {
                                    MessageBox.Show("The given filename is not a valid module", "Invalid module", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    continue;
                                }

                                // Indexing [0] is sound here because the loop only accepted a type
                                // with exactly one such attribute.
                                BrariZoModuleAttribute moduleInfo = (BrariZoModuleAttribute)type.GetCustomAttributes(typeof(BrariZoModuleAttribute), false)[0];

                                string previousFilename = (string)Module.GetModuleSetting(type, string.Empty);
                                object enabled = Module.GetModuleSetting(type, "Enabled");
                                // Reinstalling from the same path asks nothing here. Both prompts
                                // can appear in turn, and answering No to either skips the module
                                // with no settings changed.
                                if (previousFilename != null && previousFilename != assemblyLocation)
                                {
                                    // Module already installed and it's a different file - do you want to replace it?
                                    DialogResult answer = MessageBox.Show(string.Format("The {0} module is already installed at {1}.\n\nDo you want to install it again from {2}?\n\nInstalling the module again will mean it will be loaded from the new location instead of the previous location, but the same configuration information will be used.", moduleInfo.Name, previousFilename, assemblyLocation), "Existing module", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                    if (answer == DialogResult.No)
                                    {
                                        continue;
                                    }
                                }
                                if (enabled != null && (int)enabled == 0)
                                {
                                    // Reinstall module?
                                    DialogResult answer = MessageBox.Show(string.Format("The {0} module has been removed previously - do you want to reinstall it?", moduleInfo.Name), "Removed module", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                    if (answer == DialogResult.No)
                                    {
                                        continue;
                                    }
                                }

                                // Only after every prompt is accepted are the location written and
                                // Enabled set to 1, so a declined prompt leaves the earlier
                                // registration in place.
                                Module.SetModuleSetting(type, string.Empty, assemblyLocation);
                                Module.SetModuleSetting(type, "Enabled", 1);

                                // Generate access code
                                if (Module.GetModuleSetting(null, moduleInfo.Name) == null)
                                {
                                    // This runs only when no value is stored under the module's
                                    // name with a null type, so reinstalling keeps an existing
                                    // code. The value is the local time 30 days ahead, formatted
                                    // with the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss),
                                    // ASCII-encoded and then Base64-encoded.
                                    DateTime date = DateTime.Now + TimeSpan.FromDays(30);
                                    string accessCode = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(date.ToString("s")));

                                    Module.SetModuleSetting(null, moduleInfo.Name, accessCode);
                                }
                            }
                            catch (Exception exc)
                            {
                                // Load failures, for example a file that is not an assembly, end
                                // up here. They are reported in a message box rather than on the
                                // console.
                                MessageBox.Show(string.Format("Could not load the module - {0}", exc.Message), "Invalid module", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        else if (param == "getgroups")
                        {
                            // Lists every group in the current process token, translated to
                            // "DOMAIN\name" form. If any group cannot be translated, the outer
                            // handler reports the error.
                            WindowsIdentity wi = WindowsIdentity.GetCurrent();
                            if (wi != null)
                            {
                                IdentityReferenceCollection groups = wi.Groups.Translate(typeof(NTAccount));

                                foreach (NTAccount group in groups)
                                {
                                    Console.WriteLine(group.Value);
                                }
                            }
                        }
                        else if (param == "checkgroup")
                        {
                            // The next argument is taken as a group name and compared to each
                            // group of the current user.
                            checkGroup = true;
                        }
                        else if (checkGroup == true)
                        {
                            bool found = false;
                            foreach (IdentityReference group in WindowsIdentity.GetCurrent().Groups)
                            {
                                NTAccount account = (NTAccount)group.Translate(typeof(NTAccount));
                                // The comparison ignores case and needs the full account form. For
                                // example, "builtin\administrators" matches
                                // "BUILTIN\Administrators", but "administrators" on its own does
                                // not.
                                if (account.Value.ToUpperInvariant() == param.ToUpperInvariant())
                                {
                                    // Prints True or False on its own line. The flag is cleared
                                    // either way, so only the one argument right after checkgroup
                                    // is checked.
                                    Console.WriteLine(true);
                                    found = true;
                                    checkGroup = false;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                Console.WriteLine(false);
                                checkGroup = false;
                            }
                        }
                        else if (param == "checklogon")
                        {
                            // The first argument after checklogon is taken as the username.
                            // Because the flags are never reset, every later argument that reaches
                            // this point is checked as a password for that same username,
                            // including "showconfig".
                            checkLogon = true;
                        }
                        else if (checkLogon == true && username == null)
                        {
                            username = param;
                        }
                        else if (checkLogon == true)
                        {
                            string password = param;
                            // A null result means the credentials were rejected. Otherwise the
                            // returned identity's text form is printed.
                            IIdentity user = UserValidation.ValidateUser(username, password);
                            if (user == null)
                            {
                                Console.WriteLine("Username/password invalid");
                            }
                            else
                            {
                                Console.WriteLine("Validated user {0}", user);
                            }
                        }
                        else if (param == "showconfig")
                        {
                            // Finds the admin site's address, waits until something accepts a TCP
                            // connection there, then opens it in a browser. The defaults
                            // localhost, 1234 and plain http are used when the settings file is
                            // missing or unreadable.
                            Console.WriteLine("Waiting for server to start...");

                            string ipAddress = "localhost";
                            int port = 1234;
                            
                            bool ssl = false;

                            // The settings file is read from the directory of this executable, not
                            // from the current directory.
                            string filename = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "BrariZo Core.xml");
                            if (File.Exists(filename))
                            {
                                try
                                {
                                    XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                                    using (Stream stream = File.OpenRead(filename))
                                    {
                                        Settings settings = (Settings)serializer.Deserialize(stream);
                                        bool foundEndpoint = false;
                                        // Only the first endpoint is used; the loop always breaks
                                        // after one pass. An empty list keeps the defaults and
                                        // prints the warning below.
                                        foreach (EndPoint endpoint in settings.EndPoints)
                                        {
                                            ipAddress = endpoint.IPAddress;
                                            port = endpoint.Port;
                                            ssl = endpoint.Ssl;

                                            if (ipAddress == "0.0.0.0")
                                            {
                                                // Remap 0.0.0.0 to localhost, but don't bother with checking the other addresses.
                                                ipAddress = "localhost";
                                            }

                                            foundEndpoint = true;
                                            break;
                                        }

                                        if (!foundEndpoint)
                                        {
                                            Console.WriteLine("No IP addresses are defined for the admin site. You may not be able to connect to the admin site.");
                                            Console.WriteLine("If the admin site does not appear shortly, please try renaming or deleting the file:");
                                            Console.WriteLine(filename);
                                            Console.WriteLine("and restarting the BrariZo service to return to the default settings for the admin site.");
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    // Auto detection of ip address/port failed, the user will have to guess the address/port manually
                                    Console.WriteLine("Error loading configuration file - may not be able to determine correct IP address/port for admin site.");
                                    Console.WriteLine("If the admin site does not appear shortly, please try manually browsing to a known address for the admin site.");
                                }
                            }

                            // This loop has no upper bound. It retries once a second until a
                            // connection succeeds, so showconfig never returns while nothing is
                            // listening.
                            for (int i = 1; ; i++)
                            {
                                try
                                {
                                    // The connection only proves the server is listening. It is
                                    // closed at once, before the browser is opened below.
                                    TcpClient client = new TcpClient(ipAddress, port);
                                    client.Close();
                                    break;
                                }
                                catch
                                {
                                    // A failed attempt waits one second. A successful one breaks
                                    // out above, so it never reaches the status check below.
                                    Thread.Sleep(1000);
                                }

                                // Every tenth failed attempt, about every ten seconds, checks the
                                // service status. If the service is stopped, the help text is
                                // printed and the loop keeps waiting, so the text repeats every
                                // ten attempts.
                                if (i % 10 == 0)
                                {
                                    using (ServiceController serviceCheck = new ServiceController("BrariZo5Svc"))
                                    {
                                        if (serviceCheck.Status == ServiceControllerStatus.Stopped)
                                        {
                                            Console.WriteLine();
                                            Console.WriteLine("The BrariZo service does not appear to be running. Please start the BrariZo");
                                            Console.WriteLine("service. If you have started the BrariZo service, the admin site should appear");
                                            Console.WriteLine("shortly. If it does not, there may be a problem with your BrariZo installation.");
                                            Console.WriteLine("Please review the Application and BrariZo event logs via");
                                            Console.WriteLine("Start > Control Panel > Administrative Tools > Event Viewer");
                                            Console.WriteLine("and review any error messages that may indicate the source of the problem.");
                                        }
                                    }
                                }
                            }
                            // Windows opens a URL itself; elsewhere the desktop's opener (freedesktop's
                            // xdg-open) does. A failure to open it ends the command with its error.
                            string url = string.Format("http{2}://{0}:{1}/", ipAddress, port, ssl ? "s" : "");
                            if (Environment.OSVersion.Platform == PlatformID.Unix)
                                System.Diagnostics.Process.Start("xdg-open", url);
                            else
                                System.Diagnostics.Process.Start(url);
                        }
                    }
                    catch (Exception exc)
                    {
                        // Reports the failing argument and its message, then carries on with the
                        // remaining arguments; flags set earlier keep their values.
                        Console.WriteLine("Error performing {0} - {1}", param, exc.Message);
                    }
                }
            }
		}
    }
}
