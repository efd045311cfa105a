/*
 * Starts the server program from stubs/SqlServer under dotnet, giving it a loopback port picked by
 * FreePort and a new temp data folder, and blocks until it writes its first output line. Root is
 * found by walking up from the test binary folder until a folder holding Libs.sln appears.
 * NewDatabase creates a numbered database over a connection with no database name, then runs the
 * schema script through a second connection. Dispose stops the process and removes the data
 * folder. The collection definition lets test classes in the "SqlServer" collection share one
 * fixture and one server process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Libs;
using Xunit;

namespace Libs.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) on a free loopback port with a fresh data
    /// folder, and makes databases from database/GCDataV2.sql through the library itself.
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        public readonly string Root;
        public readonly int Port;
        public readonly string DataFolder;
        private readonly Process server;
        private int databases;

        public SqlServerFixture()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "Libs.sln")))
                Root = Path.GetDirectoryName(Root.TrimEnd('/'));
            DataFolder = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
            Port = FreePort();
            server = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} \"{2}\"",
                Path.Combine(Root, "stubs", "SqlServer", "bin", "SqlServer.dll"), Port, DataFolder))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The server prints one line once it listens.
            server.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Binding port 0 makes the OS choose an unused port, and the number is read back from the
        /// bound endpoint. The listener is stopped before returning so the server can bind the same
        /// port.
        /// </summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Host and port are joined with a comma, the SQL Server form for an explicit port.
        /// </summary>
        public string Server { get { return "127.0.0.1," + Port; } }

        public DatabaseConfs Confs(string dbName)
        {
            return new DatabaseConfs { dbServer = Server, dbName = dbName, dbUser = "sa", dbPasswd = "x" };
        }

        /// <summary>A new database holding the schema, made as an installer would.</summary>
        public string NewDatabase()
        {
            // Interlocked.Increment gives GCData1, GCData2 and so on, so parallel calls within one
            // fixture never reuse a name.
            string name = "GCData" + System.Threading.Interlocked.Increment(ref databases);
            DbSqlServer master = (DbSqlServer)DbBase.NewInstance("DBSQLSERVER");
            // An empty database name connects without choosing a database, which is where CREATE
            // DATABASE runs.
            Assert.True(master.Initialize(Server, "", "sa", "x"));
            Assert.Equal(-1, master.Execute("CREATE DATABASE " + name));
            DbBase db = DbBase.NewInstance("DBSQLSERVER");
            Assert.True(db.Initialize(Server, name, "sa", "x"));
            // The whole schema script is sent in one Execute call, and the test requires it to
            // return 3.
            Assert.Equal(3, db.Execute(File.ReadAllText(Path.Combine(Root, "database", "GCDataV2.sql"))));
            db.Close();
            return name;
        }

        public void Dispose()
        {
            // Kill is called only while the process still runs. WaitForExit then makes sure it has
            // ended before its data folder is deleted.
            if (!server.HasExited)
                server.Kill();
            server.WaitForExit();
            if (Directory.Exists(DataFolder))
                Directory.Delete(DataFolder, true);
        }
    }

    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
