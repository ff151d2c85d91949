// Test helper for the SQL Server stand-in (stubs/SqlServerStandIn): starts
// `dotnet SqlServerStandIn.dll <port> <dataDir>` on a free port, waits until it answers, gives
// connection strings, and stops it on Dispose. It does not build the stand-in.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace StandIns
{
    public sealed class SqlStandIn : IDisposable
    {
        readonly Process _process;
        public int Port { get; }
        public string DataDir { get; }

        readonly bool _ownsDataDir;

        /// <summary>Starts the stand-in; without dataDir it keeps its files in a new temp folder removed on Dispose.</summary>
        public SqlStandIn(string dataDir = null)
        {
            _ownsDataDir = dataDir == null;
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Port = Shared.Ports.Free();
            var dll = Path.Combine(RepoRoot(), "stubs", "SqlServerStandIn", "bin", "Debug", "SqlServerStandIn.dll");
            if (!File.Exists(dll)) throw new FileNotFoundException("Build the stand-in first: dotnet build stubs/SqlServerStandIn/SqlServerStandIn.csproj", dll);
            _process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + Port + " \"" + DataDir + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            var until = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, Port); break; } }
                catch (SocketException)
                {
                    if (_process.HasExited || DateTime.Now > until) throw new InvalidOperationException("SQL Server stand-in did not start on port " + Port);
                    Thread.Sleep(100);
                }
            }
        }

        public string ConnectionString(string db) =>
            "Data Source=127.0.0.1," + Port + ";Initial Catalog=" + db + ";User ID=sa;Password=sa";

        /// <summary>The folder holding EnterpriseApps.sln, found from the test's base directory upwards.</summary>
        public static string RepoRoot()
        {
            var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (d != null && !File.Exists(Path.Combine(d.FullName, "EnterpriseApps.sln"))) d = d.Parent;
            if (d == null) throw new DirectoryNotFoundException("EnterpriseApps.sln not found above " + AppDomain.CurrentDomain.BaseDirectory);
            return d.FullName;
        }

        /// <summary>Runs each .sql file (path from the repo root, or a full path) batch by batch, split on its GO lines.</summary>
        public static void RunScript(string connectionString, params string[] paths)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(connectionString))
            {
                conn.Open();
                foreach (string path in paths)
                    foreach (string batch in Regex.Split(File.ReadAllText(Path.Combine(RepoRoot(), path)), @"^\s*GO\s*$", RegexOptions.Multiline))
                        if (batch.Trim().Length > 0)
                            using (var cmd = new System.Data.SqlClient.SqlCommand(batch, conn))
                                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Runs the statement on a connection of its own, the args as @p0, @p1, ...; gives the rows it touched.</summary>
        public static int Exec(string connectionString, string sql, params object[] args) =>
            Command(connectionString, sql, args, cmd => cmd.ExecuteNonQuery());

        /// <summary>The first column of the first row the query gives, on a connection of its own, the args as @p0, @p1, ...</summary>
        public static object Scalar(string connectionString, string sql, params object[] args) =>
            Command(connectionString, sql, args, cmd => cmd.ExecuteScalar());

        static T Command<T>(string connectionString, string sql, object[] args, Func<System.Data.SqlClient.SqlCommand, T> run)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(connectionString))
            using (var cmd = new System.Data.SqlClient.SqlCommand(sql, conn))
            {
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                conn.Open();
                return run(cmd);
            }
        }

        public void Dispose()
        {
            // pooled connections would outlive this server and fail on a later one that gets the same port
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            try { if (!_process.HasExited) { _process.Kill(); _process.WaitForExit(5000); } } catch (InvalidOperationException) { }
            _process.Dispose();
            if (_ownsDataDir) try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
