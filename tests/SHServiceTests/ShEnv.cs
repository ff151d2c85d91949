using System;
using System.Configuration;
using System.IO;
using System.Threading;
using CSock;
using HeadOfficeSocket;
using HttpStandIn;
using JALVINO.SH.Service;
using JALVINO.SH.Service.Infrastructure;
using StandIns;
using Xunit;
using Shared;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SHServiceTests
{
    /// <summary>
    /// The branch service started once, as Program.Main starts it (Config boot), against the SQL
    /// Server, head-office web and head-office socket stand-ins. The console the Config boot waits on
    /// is held open until the tests end.
    /// </summary>
    public static class ShEnv
    {
        public const string BranchNo = "0001";
        public static readonly SqlStandIn Sql;
        public static readonly StandInServer Web;
        public static readonly SockServerStandIn Socket;
        public static readonly string ConnectionString;

        static ShEnv()
        {
            Sql = new SqlStandIn();
            ConnectionString = Sql.ConnectionString("branch");
            SqlStandIn.RunScript(ConnectionString, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "schema.sql"));
            Web = StandInServer.Start(Ports.Free(), Path.Combine(Sql.DataDir, "web"));
            SockClient.Serialization = new JsonSerialization();
            Socket = new SockServerStandIn();

            var config = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile },
                ConfigurationUserLevel.None);
            config.ConnectionStrings.ConnectionStrings["BranchDb"].ConnectionString = ConnectionString;
            config.AppSettings.Settings["server_address"].Value = Web.BaseUrl.TrimEnd('/');
            config.AppSettings.Settings["socket_address"].Value = "127.0.0.1:" + Socket.Port;
            config.AppSettings.Settings["branch_no"].Value = BranchNo;
            config.AppSettings.Settings["system_initilized"].Value = "true";
            config.AppSettings.Settings.Remove("heartbeating_interval");
            config.AppSettings.Settings.Add("heartbeating_interval", "1");
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("connectionStrings");
            ConfigurationManager.RefreshSection("appSettings");

            Console.SetIn(new HeldConsole());
            new Thread(() => EVMETOREngine.Initialize(false)) { IsBackground = true }.Start();
            if (!Socket.WaitForClient(BranchNo, TimeSpan.FromSeconds(60)))
                throw new InvalidOperationException("the service did not connect to the socket stand-in");
            AppDomain.CurrentDomain.DomainUnload += (s, e) => { HeldConsole.Quit.Set(); Socket.Dispose(); Web.Dispose(); Sql.Dispose(); };
        }

        public static void Init() { }

        public static int Run(string sql) => SqlStandIn.Exec(ConnectionString, sql);

        public static object Scalar(string sql) => SqlStandIn.Scalar(ConnectionString, sql);

        /// <summary>Rows head office holds for a download kind, and the rows it deleted (none when null).</summary>
        public static void HeadOffice(int downloadType, string jsonRows, string jsonDeletedRows = null)
        {
            var dir = Path.Combine(Web.DataDir, "hq", "download");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, downloadType + ".json"), jsonRows);
            File.Delete(Path.Combine(dir, downloadType + ".deleted.json"));
            if (jsonDeletedRows != null)
                File.WriteAllText(Path.Combine(dir, downloadType + ".deleted.json"), jsonDeletedRows);
        }

        /// <summary>Console input that gives a line only when the tests end.</summary>
        private class HeldConsole : TextReader
        {
            public static readonly ManualResetEvent Quit = new ManualResetEvent(false);

            public override string ReadLine()
            {
                Quit.WaitOne();
                return null;
            }
        }
    }
}
