using System;
using System.ComponentModel;
using System.IO;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;
using LANNEVEL.BrariZo.Database;
using LANNEVEL.BrariZo.Storage;
using MySql.Data.MySqlClient;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// The newsreader session on the Database storage, on the MariaDB server that .ci/mariadb.sh
    /// starts (database brarizo_test, user brarizo), through the product's MySQL path.
    /// </summary>
    [Collection("Core")]
    public class DatabaseSessionTests
    {
        private const string SERVER = "Server=127.0.0.1;Port=3306;Uid=brarizo;Pwd=brarizo";

        private readonly CoreFixture _oCore;

        public DatabaseSessionTests(CoreFixture core)
        {
            _oCore = core;
        }

        /// <summary>
        /// The start's storage and core steps with both storage types, the Database one selected.
        /// </summary>
        private void StartOnDatabase()
        {
            CoreService.Current.AddModule(typeof(TradIndex));
            CoreService.Current.AddModule(typeof(DatabaseStorage));
            CoreService.Current.StorageModule = typeof(DatabaseStorage).FullName;
            CoreService.Current.AddModule(typeof(CoreCommands));
            foreach (VirtualServer oServer in CoreService.Current.VirtualServerCache)
            {
                _oCore.Server = oServer;
            }
        }

        /// <summary>
        /// Without a Database.xml the module keeps its TurboDB default, whose licence is refused:
        /// the load fails (the start logs it) and the storage in use stays.
        /// </summary>
        [Fact]
        public void TheTurboDBDefaultFailsToLoad()
        {
            Exception oError = Record.Exception(() => CoreService.Current.AddModule(typeof(DatabaseStorage)));
            Assert.IsType<LicenseException>(oError.GetBaseException());
            Assert.IsType<TradIndex>(CoreService.Current.Storage);
        }

        [Fact]
        public void NewsreaderSessionOnDatabaseSurvivesARestart()
        {
            using (MySqlConnection oConnection = new MySqlConnection(SERVER))
            {
                oConnection.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS brarizo_test; CREATE DATABASE brarizo_test", oConnection).ExecuteNonQuery();
            }
            string strSettings = Path.Combine(Modules.InstallPath, "Database.xml");
            File.WriteAllText(strSettings, "<Settings><ConnectionString>" + SERVER + ";Database=brarizo_test</ConnectionString>" +
                "<ConnectionType>MySql.Data.MySqlClient.MySqlConnection, MySql.Data</ConnectionType></Settings>");
            try
            {
                CoreService.Shutdown();
                StartOnDatabase();
                Assert.IsType<DatabaseStorage>(CoreService.Current.Storage);
                VirtualServer oServer = new VirtualServer(0, "test", _oCore.Server.VirtualPath, null, TimeZone.CurrentTimeZone.StandardName);
                CoreService.Current.VirtualServerCache.Add(oServer);
                oServer.Start();
                _oCore.Server = oServer;

                // Its newsgroup, deleted with its articles moved, stays deleted after a restart.
                new TradIndexSessionTests(_oCore).SessionSurvivesARestart(StartOnDatabase);
                Assert.IsType<DatabaseStorage>(CoreService.Current.Storage);
            }
            finally
            {
                File.Delete(strSettings);
                CoreService.Shutdown();
                _oCore.Start();
            }
        }
    }
}
