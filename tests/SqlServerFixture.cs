using System;
using System.CodeDom.Compiler;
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
        public static readonly string Configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')).Parent.Name;
        private readonly IDisposable server;

        public SqlServerFixture()
        {
            // Under Mono, System.Web's default encoder reads the web configuration, which in a test
            // AppDomain replaces the tests' own config: set the encoder before HtmlEncode first runs.
            System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
            server = Serve(ConfigurationManager.ConnectionStrings["ELD_ConnectionString"].ConnectionString);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Serves a new database made from the script on the port of a connection string.
        /// </summary>
        public static IDisposable Serve(string connectionString)
        {
            int port = int.Parse(new SqlConnectionStringBuilder(connectionString).DataSource.Split(',')[1]);
            string standIn = Path.Combine(RepositoryRoot, "stubs", "SqlServer", "bin", Configuration, "net10.0", "SqlServer.dll");
            string database = Path.Combine(Path.GetTempPath(), $"eRODS-tests-{Guid.NewGuid():N}.mdf");
            Start("dotnet", $"\"{standIn}\" create \"{Path.Combine(RepositoryRoot, "LANMEMEX.ELD.Data.Local", "DB", "ELD.sql")}\" \"{database}\"").WaitForExit();
            return new Server(Start("dotnet", $"\"{standIn}\" serve {port} \"{database}\""), port, database);
        }

        public static Process Start(string program, string args)
        {
            return Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false });
        }

        /// <summary>
        /// Waits until a server accepts connections on the port, trying every 100 ms.
        /// </summary>
        public static void WaitForPort(string host, int port, int tries)
        {
            for (int i = 0; ; i++)
            {
                try { using (new TcpClient(host, port)) break; }
                catch (SocketException) when (i < tries) { Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// Builds an executable of the given assembly version, such as an eRODS.exe of a newer build.
        /// </summary>
        public static void BuildExe(string path, string version)
        {
            using (var compiler = CodeDomProvider.CreateProvider("CSharp"))
            {
                var result = compiler.CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = path, GenerateExecutable = true },
                    $"[assembly: System.Reflection.AssemblyVersion(\"{version}\")] class Program {{ static void Main() {{ }} }}");
                Assert.False(result.Errors.HasErrors);
            }
        }

        private sealed class Server : IDisposable
        {
            private readonly Process process;
            private readonly string database;

            public Server(Process process, int port, string database)
            {
                this.process = process;
                this.database = database;
                WaitForPort("127.0.0.1", port, 100);
            }

            public void Dispose()
            {
                process.Kill();
                process.WaitForExit();
                File.Delete(database);
            }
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
