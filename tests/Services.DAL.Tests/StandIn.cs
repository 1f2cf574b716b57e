using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DBUtility;
using Xunit;

namespace Services.DAL.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) once for the test run, on a free port of 127.0.0.1 and
    /// with a fresh data folder, and stops it afterwards. Each test class takes a catalog of its own through Use.
    /// </summary>
    public class StandIn : IDisposable
    {
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        readonly Process server;
        readonly int port;

        public StandIn()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // the stand-in is built in the configuration of the tests: tests/Services.DAL.Tests/bin/<Config>/net48
            string config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            string dll = Path.Combine(Root, "stubs", "SqlServer", "bin", config, "net10.0", "SqlServer.dll");
            ProcessStartInfo psi = new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} \"{2}\" \"{3}\"",
                dll, port, Path.Combine(Root, "db", "schema.sql"), dataDir));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            ManualResetEvent ready = new ManualResetEvent(false);
            server = new Process { StartInfo = psi };
            server.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("listening")) ready.Set(); };
            server.Start();
            server.BeginOutputReadLine();
            if (!ready.WaitOne(60000)) throw new Exception("the SQL Server stand-in did not start: " + dll);
        }

        /// <summary>
        /// Points DbHelper at the catalog, which the stand-in creates from db/schema.sql on first use.
        /// </summary>
        public void Use(string catalog)
        {
            DbHelper.connectionString = string.Format(
                "Data Source=127.0.0.1,{0};Initial Catalog={1};User ID=sa;Password=standin;", port, catalog);
        }

        public void Dispose()
        {
            if (!server.HasExited) server.Kill();
            server.WaitForExit();
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }

        public static object One(string sql)
        {
            return DbHelper.GetSingle(sql);
        }

        /// <summary>
        /// Adds the values, row by row over the columns, to table name of ds (created if missing); a missing column
        /// takes the type of its first value (string if none). Returns ds.
        /// </summary>
        public static DataSet Table(DataSet ds, string name, string columns, params object[] values)
        {
            DataTable t = ds.Tables.Contains(name) ? ds.Tables[name] : ds.Tables.Add(name);
            string[] c = columns.Split(',');
            for (int i = 0; i < c.Length; i++)
                if (!t.Columns.Contains(c[i])) t.Columns.Add(c[i], i < values.Length && values[i] != null ? values[i].GetType() : typeof(string));
            for (int i = 0; i < values.Length; i += c.Length)
            {
                DataRow r = t.NewRow();
                for (int j = 0; j < c.Length; j++) r[c[j]] = values[i + j] ?? DBNull.Value;
                t.Rows.Add(r);
            }
            return ds;
        }

        static string FindRoot(string dir)
        {
            while (!File.Exists(Path.Combine(dir, "Services.DAL.sln"))) dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }
    }

    [CollectionDefinition("db")]
    public class DbCollection : ICollectionFixture<StandIn>
    {
    }
}
