/*
 * Starts the portal program under Mono once for the PortalTests class and stops it afterwards. It
 * reads the portal's own config for its connection string and has SqlServerFixture serve that
 * database. It writes a users file and copies the valid ELD file into a temporary folder, then
 * starts the portal on the port of the tests' first client endpoint and waits until that port
 * accepts connections. Dispose undoes these steps in reverse.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.ServiceModel.Configuration;

namespace eRODS.Tests
{
    /// <summary>
    /// Starts the portal stand-in at the address of the tests' client endpoint, with two users, the
    /// valid ELD output file in its files folder, an update folder, and its own database served on
    /// the port of its ELD_ConnectionString.
    /// </summary>
    public sealed class PortalFixture : IDisposable
    {
        private readonly IDisposable database;
        private readonly Process portal;

        public PortalFixture()
        {
            string bin = Path.Combine(SqlServerFixture.RepositoryRoot, "stubs", "Portal", "bin", SqlServerFixture.Configuration, "net48");
            var portalConfig = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(bin, "Portal.exe.config") }, ConfigurationUserLevel.None);
            // Kept as a handle so Dispose can stop the database after the portal process has gone.
            database = SqlServerFixture.Serve(portalConfig.ConnectionStrings.ConnectionStrings["ELD_ConnectionString"].ConnectionString);

            Folder = Path.Combine(Path.GetTempPath(), $"eRODS-portal-{Guid.NewGuid():N}");
            Directory.CreateDirectory(FilesFolder);
            Directory.CreateDirectory(UpdateFolder);
            File.Copy(OpenFileTests.DataFile("ELD_valid.csv"), Path.Combine(FilesFolder, "ELD_valid.csv"));
            // PortalTests logs in with the first line's name and password and expects SO1234 as
            // that user's badge number.
            File.WriteAllLines(Path.Combine(Folder, "users.csv"), new[] { "jsafety,Secret-1,7,SO1234,Jane,Safety", "rinspect,Secret-2,8,SO5678,Rob,Inspect" });

            // The first endpoint of the test config's client section, so the portal listens where
            // ERODSServiceClient connects by default.
            var endpoint = ((ClientSection)ConfigurationManager.GetSection("system.serviceModel/client")).Endpoints[0].Address;
            portal = SqlServerFixture.Start("mono", $"\"{Path.Combine(bin, "Portal.exe")}\" {endpoint.Port} \"{Path.Combine(Folder, "users.csv")}\" \"{FilesFolder}\" \"{UpdateFolder}\"");
            SqlServerFixture.WaitForPort(endpoint.Host, endpoint.Port, 300);
        }

        public string Folder { get; }

        public string FilesFolder => Path.Combine(Folder, "files");

        public string UpdateFolder => Path.Combine(Folder, "update");

        public void Dispose()
        {
            // The process is killed and awaited before the database stops and the folder is
            // deleted, so nothing still uses them.
            portal.Kill();
            portal.WaitForExit();
            database.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
