using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Database;
using LANNEVEL.BrariZo.MailGateway;
using Mono.Data.Sqlite;
using MySql.Data.MySqlClient;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// The upgrade wizard as a user runs it, on an X server of its own (Xvfb), against the
    /// plainest stand-in of a BrariZo 4 install: a folder with its settings files, the registry key
    /// that points at it, and one tiny assembly holding the version 4 types the wizard reflects
    /// on (two virtual servers numbered 3 and 7, no newsgroups). A driver clicks the wizard's own buttons.
    /// In the Core collection: the database test shares brarizo_test with DatabaseSessionTests.
    /// </summary>
    [Collection("Core")]
    public class UpgradeWizardTests : IDisposable
    {
        private readonly string _strRoot = Path.Combine(Path.GetTempPath(), "brarizo-upgrade-" + Guid.NewGuid().ToString("N"));

        private string App { get { return Path.Combine(_strRoot, "app"); } }
        private string Old { get { return Path.Combine(_strRoot, "v4"); } }
        private string OneRoot { get { return Path.Combine(_strRoot, "one"); } }

        /// <summary>
        /// The version 4 types the wizard looks up by name, in one assembly that stands in for
        /// both LANNEVEL.BrariZo.Database.dll and LANNEVEL.BrariZo.Common.dll.
        /// </summary>
        private const string V4 = @"
using System;
using System.Collections;
[assembly: System.Reflection.AssemblyVersion(""4.0.0.0"")]
namespace LANNEVEL.BrariZo.Database {
  public class DatabaseSettings {
    public string ConnectionType { get; set; }
    public string ConnectionString { get; set; }
    public void Load() {}
    public void Save() {}
  }
  public class DatabaseModule { public DatabaseSettings Settings { get; set; } }
}
namespace LANNEVEL.BrariZo.Common {
  public class DatabaseFunctions { public static object Current { get; set; } }
  public class VirtualServer {
    public VirtualServer(int id, string name, string root) { ID = id; Name = name; RootFilePath = root; }
    string RootFilePath { get; set; }
    string ConnectionString { get; set; }
    public int ID { get; private set; }
    public string Name { get; private set; }
    public string TimeZoneName { get { return TimeZone.CurrentTimeZone.StandardName; } }
    public ArrayList Newsgroups { get { return new ArrayList(); } }
    public void Update() {}
  }
  public class VirtualServerCache : ArrayList {
    public static VirtualServerCache Current { get; private set; }
    public static void Startup() {
      Current = new VirtualServerCache();
      Current.Add(new VirtualServer(3, ""news.one"", @""ONEROOT""));
      Current.Add(new VirtualServer(7, ""news.two"", """"));
    }
    public static void Shutdown() {}
  }
  public class NewsgroupCache : ArrayList {
    public static NewsgroupCache Current { get; private set; }
    public static void Startup() { Current = new NewsgroupCache(); }
    public static void Shutdown() {}
  }
  public class Newsgroup {}
  public class NewsArticleCache { public object this[int index] { get { return null; } } }
  public class NewsArticle { public string Newsgroups { get; set; } }
}";

        /// <summary>
        /// Runs the wizard's own Main with a timer that clicks Next whenever it is enabled (not
        /// starting the service at Finish) and OK in the mailing-list dialog, with the first server
        /// chosen for the first list, the second for the next; with a second
        /// argument it keeps the database instead of copying to TradIndex.
        /// </summary>
        private const string DRIVER = @"
using System;
using System.Reflection;
using System.Windows.Forms;
static class Driver {
  static int lists;
  static object Field(object form, string name) {
    return form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
  }
  [STAThread]
  static void Main(string[] args) {
    Assembly wizard = Assembly.LoadFrom(args[0]);
    Timer timer = new Timer();
    timer.Interval = 250;
    timer.Tick += delegate {
      foreach (Form form in Application.OpenForms) {
        if (form.GetType().Name != ""SelectMailFeedServerForm"") continue;
        ListBox servers = (ListBox)Field(form, ""serverListBox"");
        servers.SelectedIndex = lists++ % servers.Items.Count;
        ((Button)form.AcceptButton).PerformClick();
        return;
      }
      foreach (Form form in Application.OpenForms) {
        if (form.GetType().Name != ""MainForm"") continue;
        Button next = (Button)Field(form, ""nextButton"");
        if (!next.Enabled) return;
        if (args.Length > 1) ((CheckBox)Field(form, ""tradIndexCheckBox"")).Checked = false;
        if (next.Text == ""Finish"") ((CheckBox)Field(form, ""startBrariZo5CheckBox"")).Checked = false;
        next.PerformClick();
        return;
      }
    };
    timer.Start();
    wizard.EntryPoint.Invoke(null, new object[] { new string[0] });
  }
}";

        public UpgradeWizardTests()
        {
            string strOut = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "out"));
            foreach (string strFile in Directory.GetFiles(strOut, "*", SearchOption.AllDirectories))
            {
                string strCopy = App + strFile.Substring(strOut.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(strCopy));
                File.Copy(strFile, strCopy);
            }
            Directory.CreateDirectory(Old);
            Directory.CreateDirectory(OneRoot);
        }

        public void Dispose()
        {
            Directory.Delete(_strRoot, true);
        }

        private static void Compile(string source, string output, params string[] references)
        {
            CompilerParameters oParameters = new CompilerParameters(references, output);
            oParameters.GenerateExecutable = output.EndsWith(".exe");
            CompilerResults oResults = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(oParameters, source);
            Assert.False(oResults.Errors.HasErrors, string.Join("\n", oResults.Output.Cast<string>()));
        }

        /// <summary>
        /// A key of Mono's registry (under MONO_REGISTRY_PATH) as Mono writes it.
        /// </summary>
        private void WriteRegistryValue(string key, string name, string value)
        {
            string strKey = Path.Combine(_strRoot, "registry", "LocalMachine", key.ToLowerInvariant());
            Directory.CreateDirectory(strKey);
            new XElement("values", new XElement("value", new XAttribute("name", name), new XAttribute("type", "string"), value)).Save(Path.Combine(strKey, "values.xml"));
        }

        private static List<string> Users(string root)
        {
            List<string> oUsers = new List<string>();
            using (SqliteConnection oConnection = new SqliteConnection("Data Source=" + Path.Combine(root, "Users.idx")))
            {
                oConnection.Open();
                using (SqliteCommand oCommand = new SqliteCommand("SELECT Username FROM Users", oConnection))
                using (SqliteDataReader oReader = oCommand.ExecuteReader())
                {
                    while (oReader.Read())
                        oUsers.Add(oReader.GetString(0));
                }
            }
            return oUsers;
        }

        private string RunWizard(string driverArguments)
        {
            int iDisplay = 100 + new Random().Next(800);
            while (File.Exists("/tmp/.X" + iDisplay + "-lock"))
                iDisplay++;
            using (Process oXvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + iDisplay + " -nolisten tcp") { UseShellExecute = false }))
            {
                try
                {
                    for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + iDisplay); i++)
                        Thread.Sleep(100);

                    ProcessStartInfo oStart = new ProcessStartInfo("mono", "\"" + Path.Combine(App, "Driver.exe") + "\" \"" + Path.Combine(App, "LANNEVEL.BrariZo.Upgrade.exe") + "\" " + driverArguments);
                    oStart.UseShellExecute = false;
                    oStart.WorkingDirectory = _strRoot;
                    oStart.EnvironmentVariables["DISPLAY"] = ":" + iDisplay;
                    oStart.EnvironmentVariables["MONO_IOMAP"] = "all";
                    oStart.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_strRoot, "registry");
                    oStart.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(_strRoot, "eventlog");
                    using (Process oWizard = Process.Start(oStart))
                    {
                        if (!oWizard.WaitForExit(120000))
                            oWizard.Kill();
                    }
                }
                finally
                {
                    // SIGTERM, so that Xvfb removes its lock file.
                    Process.Start("kill", oXvfb.Id.ToString()).WaitForExit();
                    oXvfb.WaitForExit(5000);
                }
            }
            string strLog = Path.Combine(_strRoot, "Upgrade.log");
            return File.Exists(strLog) ? File.ReadAllText(strLog) : "";
        }

        /// <summary>
        /// The stand-in BrariZo 4 install: its assembly, settings files (users ann on news.one
        /// and bob on news.two, two global mailing lists and one of news.two) and registry keys,
        /// and the driver.
        /// </summary>
        private void InstallV4(string connectionType, string connectionString)
        {
            Compile(V4.Replace("ONEROOT", OneRoot), Path.Combine(Old, "LANNEVEL.BrariZo.Common.dll"));
            File.Copy(Path.Combine(Old, "LANNEVEL.BrariZo.Common.dll"), Path.Combine(Old, "LANNEVEL.BrariZo.Database.dll"));
            Compile(DRIVER, Path.Combine(App, "Driver.exe"), "System.dll", "System.Windows.Forms.dll");
            File.Copy(Path.Combine(App, "LANNEVEL.BrariZo.Upgrade.exe.config"), Path.Combine(App, "Driver.exe.config"));

            File.WriteAllText(Path.Combine(Old, "Database Access.xml"),
                "<DatabaseSettings><ConnectionType>" + connectionType + "</ConnectionType><ConnectionString>" + connectionString + "</ConnectionString></DatabaseSettings>");
            string strXsi = "xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'";
            File.WriteAllText(Path.Combine(Old, "Access Control.xml"),
                "<AccessControlSettings " + strXsi + "><GeneralSettings><Groups /><Permissions /></GeneralSettings><ServerSettings>" +
                "<ServerSetting><Server>3</Server><Principals><DefaultPrincipal xsi:type='GenericPrincipal'><ID>11111111-1111-1111-1111-111111111111</ID><MemberOf />" +
                "<Username>ann</Username></DefaultPrincipal></Principals><Groups /><Permissions><DefaultPermission><Name>Readers</Name>" +
                "<MemberIDs><guid>11111111-1111-1111-1111-111111111111</guid></MemberIDs></DefaultPermission></Permissions></ServerSetting>" +
                "<ServerSetting><Server>7</Server><Principals><DefaultPrincipal xsi:type='GenericPrincipal'><ID>22222222-2222-2222-2222-222222222222</ID><MemberOf />" +
                "<Username>bob</Username></DefaultPrincipal></Principals><Groups /><Permissions /></ServerSetting>" +
                "</ServerSettings></AccessControlSettings>");
            File.WriteAllText(Path.Combine(Old, "Mail Gateway.xml"),
                "<MailGatewaySettings><GlobalLists><Feeds><MailFeed><Name>list</Name></MailFeed><MailFeed><Name>list2</Name></MailFeed></Feeds></GlobalLists>" +
                "<Settings><ServerSetting><Server>7</Server><Feeds><MailFeed><Name>local</Name></MailFeed></Feeds></ServerSetting></Settings></MailGatewaySettings>");
            WriteRegistryValue(@"software\brarizo4\database access", "", Path.Combine(Old, "LANNEVEL.BrariZo.Database.dll"));
            WriteRegistryValue(@"software\brarizo5", "Install Path", App);
        }

        [Fact]
        public void WizardMovesSettingsAndUsersPerVirtualServerAndDisablesTheOldService()
        {
            InstallV4("none", "none");
            string strLog = RunWizard("");

            Assert.Contains("Disabled BrariZo 4 Service", strLog);
            // Each server keeps its own users, in its own root (news.two's given by the wizard).
            string strTwoRoot = Path.Combine(App, "Settings", "news.two");
            Assert.Equal(new[] { "ann" }, Users(OneRoot));
            Assert.Equal(new[] { "bob" }, Users(strTwoRoot));
            // ann's permission became a group she is a member of.
            XElement oOne = XElement.Load(Path.Combine(OneRoot, "Access Control.xml"));
            Assert.Contains("Readers", oOne.Element("Groups").Value);
            // Each global mailing list went to the server chosen in the dialog, in the file the
            // core reads the Mail gateway module's settings from (it checks that the file exists,
            // which MONO_IOMAP does not map).
            string strMail = ((BrariZoModuleAttribute)typeof(MailGatewayModule).GetCustomAttributes(typeof(BrariZoModuleAttribute), false)[0]).Name + ".xml";
            Assert.All(new[] { App, OneRoot, strTwoRoot }, f => Assert.True(File.Exists(Path.Combine(f, strMail)), f));
            string strOne = File.ReadAllText(Path.Combine(OneRoot, strMail));
            string strTwo = File.ReadAllText(Path.Combine(strTwoRoot, strMail));
            Assert.Contains("<Name>list</Name>", strOne);
            Assert.DoesNotContain("<Name>list2</Name>", strOne);
            Assert.Contains("<Name>list2</Name>", strTwo);
            Assert.Contains("<Name>local</Name>", strTwo);
            XElement oService = XElement.Load(Path.Combine(_strRoot, "registry", "LocalMachine", "system", "currentcontrolset", "services", "brarizo4svc", "values.xml"));
            Assert.Contains(oService.Elements("value"), v => (string)v.Attribute("name") == "Start" && v.Value == "4");
        }
    
        /// <summary>
        /// Keeping the database: the servers in it keep their IDs, so the settings split by
        /// BrariZo 4 ID and the users reach them, and the service is given the same connection.
        /// </summary>
        [Fact]
        public void KeepingTheDatabaseKeepsItsServersAndGivesTheServiceItsConnection()
        {
            const string MYSQL = "MySql.Data.MySqlClient.MySqlConnection, MySql.Data";
            const string DATABASE = "Server=127.0.0.1;Port=3306;Uid=brarizo;Pwd=brarizo;Database=brarizo_test";
            using (MySqlConnection oConnection = new MySqlConnection("Server=127.0.0.1;Port=3306;Uid=brarizo;Pwd=brarizo"))
            {
                oConnection.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS brarizo_test; CREATE DATABASE brarizo_test", oConnection).ExecuteNonQuery();
            }
            // The database the old install used, with its two servers.
            DatabaseStorage oStorage = new DatabaseStorage();
            DatabaseSettings oSettings = (DatabaseSettings)oStorage.Settings;
            oSettings.ConnectionType = MYSQL;
            oSettings.ConnectionString = DATABASE;
            ((DatabaseSettings.Settings)oSettings.GlobalSettings).Load(false);
            oSettings.GlobalSettings.Save();
            using (MySqlConnection oConnection = new MySqlConnection(DATABASE))
            {
                oConnection.Open();
                MySqlCommand oCommand = new MySqlCommand("INSERT INTO Servers (ID, Name, VirtualPath, Newsgroups, TimeZoneName) VALUES (3, 'news.one', @one, '*', @zone), (7, 'news.two', @two, '*', @zone)", oConnection);
                oCommand.Parameters.AddWithValue("@one", OneRoot);
                oCommand.Parameters.AddWithValue("@two", Path.Combine(App, "Settings", "news.two"));
                oCommand.Parameters.AddWithValue("@zone", TimeZone.CurrentTimeZone.StandardName);
                oCommand.ExecuteNonQuery();
            }
            InstallV4(MYSQL, DATABASE);

            string strLog = RunWizard("keepdatabase");

            Assert.Contains("Finished upgrading database", strLog);
            Assert.Equal(new[] { "ann" }, Users(OneRoot));
            Assert.Contains(DATABASE, File.ReadAllText(Path.Combine(App, "Database.xml")));
        }
    }
}
