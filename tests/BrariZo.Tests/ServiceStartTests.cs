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
    /// The programs as the README runs them: a copy of the build output as the install folder,
    /// with Mono's registry and event log of its own.
    /// </summary>
    public class ServiceStartTests : IDisposable
    {
        private readonly string _strRoot = Path.Combine(Path.GetTempPath(), "brarizo-install-" + Guid.NewGuid().ToString("N"));

        private string App { get { return Path.Combine(_strRoot, "app"); } }

        public ServiceStartTests()
        {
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
            Directory.Delete(_strRoot, true);
        }

        private void Run(string program, string arguments)
        {
            ProcessStartInfo oStart = new ProcessStartInfo("mono", "\"" + Path.Combine(App, program) + "\" " + arguments);
            oStart.UseShellExecute = false;
            oStart.WorkingDirectory = App;
            oStart.EnvironmentVariables["MONO_IOMAP"] = "all";
            oStart.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_strRoot, "registry");
            oStart.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(_strRoot, "eventlog");
            using (Process oProcess = Process.Start(oStart))
            {
                Assert.True(oProcess.WaitForExit(60000));
            }
        }

        private XElement RegistryKey(string path)
        {
            return XElement.Load(Path.Combine(_strRoot, "registry", "LocalMachine", "software", "brarizo5", path, "values.xml"));
        }

        private static string Value(XElement key, string name)
        {
            foreach (XElement oValue in key.Elements("value"))
            {
                if ((string)oValue.Attribute("name") == name)
                    return oValue.Value;
            }
            return null;
        }

        [Fact]
        public void InstallModuleRegistersTheModuleEnabledWithItsTrialEntry()
        {
            string strModule = Path.Combine(App, "LANNEVEL.BrariZo.Storage.dll");
            Run("InstallUtil.exe", "installmodule \"" + strModule + "\"");

            XElement oBase = RegistryKey("");
            Assert.Equal(App, Value(oBase, "Install Path"));
            DateTime dtTrial = DateTime.Parse(System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(Value(oBase, "TradIndex"))));
            Assert.InRange(dtTrial, DateTime.Now.AddDays(29), DateTime.Now.AddDays(31));
            XElement oModule = RegistryKey("tradindex");
            Assert.Equal(strModule, Value(oModule, ""));
            Assert.Equal("1", Value(oModule, "Enabled"));
        }

        [Fact]
        public void ServiceStartsWithTradIndexAndServesTheAdminEndPoint()
        {
            // The admin end point comes from "BrariZo Core.xml" in the install folder.
            int iPort = Loopback.FreePort();
            File.WriteAllText(Path.Combine(App, "BrariZo Core.xml"), "<Settings><EndPoints><EndPoint><IPAddress>127.0.0.1</IPAddress><Port>" + iPort + "</Port><Ssl>false</Ssl></EndPoint></EndPoints></Settings>");
            Run("InstallUtil.exe", "installmodule \"" + Path.Combine(App, "LANNEVEL.BrariZo.Storage.dll") + "\" installmodule \"" + Path.Combine(App, "LANNEVEL.BrariZo.CoreCommands.dll") + "\"");
            Run("BrariZoControl.exe", "start");
            try
            {
                string strAnswer = null;
                for (int i = 0; i < 120 && strAnswer == null; i++)
                {
                    try
                    {
                        using (TcpClient oClient = Loopback.Connect(iPort))
                        {
                            StreamWriter oWriter = new StreamWriter(oClient.GetStream());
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
                foreach (string strEntry in Directory.GetFiles(Path.Combine(_strRoot, "eventlog", "BrariZo")))
                {
                    strLog += File.ReadAllText(strEntry);
                }
                Assert.Contains("Started virtual server cache", strLog);
                Assert.Contains("Started newsgroup cache", strLog);
            }
            finally
            {
                Run("BrariZoControl.exe", "stop waitforstop");
            }
            Assert.Throws<SocketException>(() => Loopback.Connect(iPort));
        }
    }
}
