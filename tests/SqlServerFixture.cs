using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace eRODS.Tests
{
    /// <summary>
    /// Makes a fresh database from the project's script and serves it with the SQL Server stand-in
    /// on the port of the tests' ELD_ConnectionString, for the tests of the "database" collection.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        public static readonly string RepositoryRoot = FindRoot();
        private readonly Process server;

        public SqlServerFixture()
        {
            // Under Mono, System.Web's default encoder reads the web configuration, which in a test
            // AppDomain replaces the tests' own config: set the encoder before HtmlEncode first runs.
            System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
            var builder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["ELD_ConnectionString"].ConnectionString);
            int port = int.Parse(builder.DataSource.Split(',')[1]);
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')).Parent.Name;
            string standIn = Path.Combine(RepositoryRoot, "stubs", "SqlServer", "bin", configuration, "net10.0", "SqlServer.dll");
            DatabaseFile = Path.Combine(Path.GetTempPath(), $"eRODS-tests-{Guid.NewGuid():N}.mdf");
            Run(standIn, $"create \"{Path.Combine(RepositoryRoot, "003_LANMEMEXELDDataLocal", "DB", "ELD.sql")}\" \"{DatabaseFile}\"").WaitForExit();
            server = Run(standIn, $"serve {port} \"{DatabaseFile}\"");
            for (int i = 0; ; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) when (i < 100) { Thread.Sleep(100); }
            }
        }

        public string DatabaseFile { get; }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            File.Delete(DatabaseFile);
        }

        private static Process Run(string dll, string args)
        {
            return Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {args}") { UseShellExecute = false });
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "eRODS.sln"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<SqlServerFixture> { }
}
