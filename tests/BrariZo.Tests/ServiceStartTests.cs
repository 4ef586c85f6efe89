/*
 * Copies the build's out folder into a fresh temp install folder and runs its programs under mono,
 * with Mono's registry and event log redirected into that folder, so that what they write can be
 * read back as files. InstallFolder copies the files, runs the processes and parses the registry
 * files. ServiceStartTests forwards to it and deletes the folder in Dispose. The tests check
 * module registration with its trial entry, the exit codes of installperf and upgradeig and the
 * version they record, and a full service run. In that run the admin end point answers HTTP, the
 * storage type and the startup log entries are recorded, showconfig hands the URL to a stub
 * opener, and stop closes the port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// A copy of the build output as the install folder, with Mono's registry and event log of its
    /// own, where the programs run as the README runs them.
    /// </summary>
    public class InstallFolder : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps concurrent or leftover install folders apart.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "brarizo-install-" + Guid.NewGuid().ToString("N"));

        public string App { get { return Path.Combine(Root, "app"); } }

        public InstallFolder()
        {
            // The out folder lies four levels above the test binaries. Substring(strOut.Length)
            // keeps the relative part with its leading separator, so out/x/a.dll is copied to
            // app/x/a.dll.
            string strOut = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "out"));
            foreach (string strFile in Directory.GetFiles(strOut, "*", SearchOption.AllDirectories))
            {
                string strCopy = App + strFile.Substring(strOut.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(strCopy));
                File.Copy(strFile, strCopy);
            }
        }

        public void Dispose()
        {
            // The recursive delete also removes the registry and event log written under Root.
            Directory.Delete(Root, true);
        }

        /// <summary>Runs a program of the install folder and gives its exit code; path goes before the PATH.</summary>
        public int Run(string program, string arguments, string path = null)
        {
            // The program path is quoted so that a space in the temp path survives; the arguments
            // are passed on as given.
            ProcessStartInfo oStart = new ProcessStartInfo("mono", "\"" + Path.Combine(App, program) + "\" " + arguments);
            oStart.UseShellExecute = false;
            if (path != null)
                oStart.EnvironmentVariables["PATH"] = path + ":" + oStart.EnvironmentVariables["PATH"];
            oStart.WorkingDirectory = App;
            // MONO_IOMAP=all makes Mono match file names without regard to case and to backslash
            // separators.
            oStart.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Registry and event log go under Root, where RegistryKey and the service test read
            // them.
            oStart.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            oStart.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Root, "eventlog");
            using (Process oProcess = Process.Start(oStart))
            {
                // A program that runs longer than 60 seconds fails the test; ExitCode is read only
                // after the program has exited.
                Assert.True(oProcess.WaitForExit(60000));
                return oProcess.ExitCode;
            }
        }

        /// <summary>installmodule for each of the named assemblies of the install folder.</summary>
        public void InstallModules(params string[] assemblies)
        {
            string strArguments = "";
            foreach (string strAssembly in assemblies)
            {
                // Each assembly adds its own "installmodule" pair, so one InstallUtil run
                // registers all of them.
                strArguments += " installmodule \"" + Path.Combine(App, strAssembly) + "\"";
            }
            Run("InstallUtil.exe", strArguments);
        }

        public XElement RegistryKey(string path)
        {
            // Mono keeps each key as a folder, in lower case, with a values.xml file; an empty
            // path gives the brarizo5 key itself.
            return XElement.Load(Path.Combine(Root, "registry", "LocalMachine", "software", "brarizo5", path, "values.xml"));
        }

        /// <summary>
        /// Returns the text of the first value element whose name attribute matches, or null if
        /// there is none; the name "" selects the key's default value.
        /// </summary>
        public static string Value(XElement key, string name)
        {
            foreach (XElement oValue in key.Elements("value"))
            {
                if ((string)oValue.Attribute("name") == name)
                    return oValue.Value;
            }
            return null;
        }
    }

    /// <summary>
    /// The programs as the README runs them. The tests that start the service share its admin end
    /// point and lock file, so they run one at a time.
    /// </summary>
    [Collection("Service")]
    public class ServiceStartTests : IDisposable
    {
        /// <summary>
        /// xUnit creates the test class anew for each test, so every test gets its own install
        /// copy.
        /// </summary>
        private readonly InstallFolder _oInstall = new InstallFolder();

        private string App { get { return _oInstall.App; } }

        public void Dispose()
        {
            _oInstall.Dispose();
        }

        private void Run(string program, string arguments, string path = null)
        {
            _oInstall.Run(program, arguments, path);
        }

        private XElement RegistryKey(string path)
        {
            return _oInstall.RegistryKey(path);
        }

        private static string Value(XElement key, string name)
        {
            return InstallFolder.Value(key, name);
        }

        [Fact]
        public void InstallModuleRegistersTheModuleEnabledWithItsTrialEntry()
        {
            string strModule = Path.Combine(App, "LANNEVEL.BrariZo.Storage.dll");
            Run("InstallUtil.exe", "installmodule \"" + strModule + "\"");

            XElement oBase = RegistryKey("");
            Assert.Equal(App, Value(oBase, "Install Path"));
            // The TradIndex value is Base64 of ASCII date text. The date must lie 29 to 31 days
            // ahead, which allows for the time between the install and this check.
            DateTime dtTrial = DateTime.Parse(System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(Value(oBase, "TradIndex"))));
            Assert.InRange(dtTrial, DateTime.Now.AddDays(29), DateTime.Now.AddDays(31));
            XElement oModule = RegistryKey("tradindex");
            // The module key's default value holds the full path of the assembly; Enabled is the
            // string "1".
            Assert.Equal(strModule, Value(oModule, ""));
            Assert.Equal("1", Value(oModule, "Enabled"));
        }

        [Fact]
        public void InstallPerfEndsNormallyAndUpgradeIgRecordsTheVersion()
        {
            Run("InstallUtil.exe", "installmodule \"" + Path.Combine(App, "LANNEVEL.BrariZo.Storage.dll") + "\"");
            // Both commands must end with exit code 0, and upgradeig stores its argument unchanged
            // as the version value read next.
            Assert.Equal(0, _oInstall.Run("InstallUtil.exe", "installperf"));
            Assert.Equal(0, _oInstall.Run("InstallUtil.exe", "upgradeig 9.1.20091.2000"));
            Assert.Equal("9.1.20091.2000", Value(RegistryKey(""), "InfragisticsVersion"));
        }

        [Fact]
        public void ServiceStartsWithTradIndexAndServesTheAdminEndPoint()
        {
            // The admin end point comes from "BrariZo Core.xml" in the install folder.
            int iPort = Loopback.FreePort();
            // The settings file is written before the service starts, so the service listens on
            // this free port.
            File.WriteAllText(Path.Combine(App, "BrariZo Core.xml"), "<Settings><EndPoints><EndPoint><IPAddress>127.0.0.1</IPAddress><Port>" + iPort + "</Port><Ssl>false</Ssl></EndPoint></EndPoints></Settings>");
            Run("InstallUtil.exe", "installmodule \"" + Path.Combine(App, "LANNEVEL.BrariZo.Storage.dll") + "\" installmodule \"" + Path.Combine(App, "LANNEVEL.BrariZo.CoreCommands.dll") + "\"");
            Run("BrariZoControl.exe", "start");
            try
            {
                string strAnswer = null;
                // Polls up to 120 times. It sleeps 500 ms only after a refused connection, so
                // waiting for the port is bounded to about a minute. A connection whose read
                // returns null is retried at once.
                for (int i = 0; i < 120 && strAnswer == null; i++)
                {
                    try
                    {
                        using (TcpClient oClient = Loopback.Connect(iPort))
                        {
                            StreamWriter oWriter = new StreamWriter(oClient.GetStream());
                            // A minimal HTTP/1.0 request; only the status line of the answer is
                            // read.
                            oWriter.Write("GET / HTTP/1.0\r\nHost: 127.0.0.1\r\n\r\n");
                            oWriter.Flush();
                            strAnswer = new StreamReader(oClient.GetStream()).ReadLine();
                        }
                    }
                    catch (SocketException)
                    {
                        Thread.Sleep(500);
                    }
                }

                Assert.StartsWith("HTTP/1.", strAnswer);
                Assert.Equal("LANNEVEL.BrariZo.Storage.TradIndex", Value(RegistryKey(""), "Selected Storage Type"));
                string strLog = "";
                // Each event log entry is a file under eventlog/BrariZo; all of them are joined
                // before the search.
                foreach (string strEntry in Directory.GetFiles(Path.Combine(_oInstall.Root, "eventlog", "BrariZo")))
                {
                    strLog += File.ReadAllText(strEntry);
                }
                Assert.Contains("Started virtual server cache", strLog);
                Assert.Contains("Started newsgroup cache", strLog);

                // showconfig opens the admin end point with the desktop's URL opener.
                string strOpener = Path.Combine(_oInstall.Root, "xdg-open");
                // The stub writes its arguments to a .tmp file and then renames it to .url, so the
                // wait never sees a half-written file.
                File.WriteAllText(strOpener, "#!/bin/sh\necho \"$@\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.url\"\n");
                Process.Start("chmod", "+x " + strOpener).WaitForExit();
                // Root is passed as the PATH prefix, so this stub is the opener that gets found.
                Run("BrariZoControl.exe", "showconfig", _oInstall.Root);
                NewsFeedTests.WaitFor(() => File.Exists(strOpener + ".url"));
                Assert.Equal("http://127.0.0.1:" + iPort + "/", File.ReadAllText(strOpener + ".url").Trim());
            }
            finally
            {
                // Stopping runs in the finally block, so the service and its port do not outlive a
                // failed assertion.
                Run("BrariZoControl.exe", "stop waitforstop");
            }
            // After the stop, connecting throws, so the port is closed.
            Assert.Throws<SocketException>(() => Loopback.Connect(iPort));
        }
    }
}
