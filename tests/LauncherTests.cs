using LANMEMEX.ELD.Infrastructure;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace eRODS.Tests
{
    /// <summary>
    /// The launcher's jobs: the built launcher runs as a process with a home folder of its own, from
    /// a copy of its install, and the tests read the folders and files it leaves.
    /// </summary>
    public sealed class LauncherTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), $"eRODS-launcher-{Guid.NewGuid():N}");

        public LauncherTests()
        {
            DirectoryCopy.Copy(Path.Combine(SqlServerFixture.RepositoryRoot, "002_eRODSLauncher", "bin", SqlServerFixture.Configuration, "net48"), Install);
        }

        private string Install => Path.Combine(root, "install");

        private string AppData => Path.Combine(root, "home", ".config", "LANMEMEX", "eRODS");

        private string UserDB => Path.Combine(AppData, "DB");

        private void Launch()
        {
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(Install, "eRODSLauncher.exe")}\"") { UseShellExecute = false, WorkingDirectory = root, RedirectStandardError = true };
            start.EnvironmentVariables["HOME"] = Path.Combine(root, "home");
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var launcher = Process.Start(start))
            {
                launcher.StandardError.ReadToEnd();
                Assert.True(launcher.WaitForExit(60000));
            }
        }

        private static Version VersionOf(string exe) => AssemblyName.GetAssemblyName(exe).Version;

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void FirstStartDeploysTheDatabaseAndTheProgram()
        {
            SqlServerFixture.BuildExe(Path.Combine(Install, "eRODS", "eRODS.exe"), "1.0.0.0");
            Launch();

            foreach (var name in new[] { "ELD.mdf", "ELD_log.ldf", "DB_Version.txt" })
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(Install, "eRODS", "DB", name)), File.ReadAllBytes(Path.Combine(UserDB, name)));
            }
            Assert.Equal(new Version(1, 0, 0, 0), VersionOf(Path.Combine(AppData, "bin", "eRODS.exe")));
        }

        [Fact]
        public void LaterStartKeepsTheUsersDatabase()
        {
            Launch();
            File.WriteAllText(Path.Combine(UserDB, "ELD.mdf"), "the user's data");
            Launch();

            Assert.Equal("the user's data", File.ReadAllText(Path.Combine(UserDB, "ELD.mdf")));
            Assert.Empty(Directory.GetDirectories(UserDB, "DB_BACKUP_*"));
        }

        [Fact]
        public void MissingLogFileIsBackedUpAndRecopied()
        {
            Launch();
            File.WriteAllText(Path.Combine(UserDB, "ELD.mdf"), "the user's data");
            File.Delete(Path.Combine(UserDB, "ELD_log.ldf"));
            Launch();

            var backup = Assert.Single(Directory.GetDirectories(UserDB, "DB_BACKUP_*"));
            Assert.Equal("the user's data", File.ReadAllText(Path.Combine(backup, "ELD.mdf")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Install, "eRODS", "DB", "ELD.mdf")), File.ReadAllBytes(Path.Combine(UserDB, "ELD.mdf")));
            Assert.True(File.Exists(Path.Combine(UserDB, "ELD_log.ldf")));
        }

        [Fact]
        public void NewerInstallReplacesTheProgram()
        {
            SqlServerFixture.BuildExe(Path.Combine(Install, "eRODS", "eRODS.exe"), "1.0.0.0");
            Launch();
            SqlServerFixture.BuildExe(Path.Combine(Install, "eRODS", "eRODS.exe"), "1.1.0.0");
            Launch();

            Assert.Equal(new Version(1, 1, 0, 0), VersionOf(Path.Combine(AppData, "bin", "eRODS.exe")));
            var previous = Assert.Single(Directory.GetDirectories(AppData, "bin_*"));
            Assert.Equal(new Version(1, 0, 0, 0), VersionOf(Path.Combine(previous, "eRODS.exe")));
        }

        [Fact]
        public void DownloadedUpdateIsApplied()
        {
            SqlServerFixture.BuildExe(Path.Combine(Install, "eRODS", "eRODS.exe"), "1.0.0.0");
            Launch();
            // Where eRODS leaves a downloaded update: ../Update from its bin folder.
            Directory.CreateDirectory(Path.Combine(AppData, "Update"));
            SqlServerFixture.BuildExe(Path.Combine(AppData, "Update", "eRODS.exe"), "1.2.0.0");
            Launch();

            Assert.Equal(new Version(1, 2, 0, 0), VersionOf(Path.Combine(AppData, "bin", "eRODS.exe")));
            Assert.False(Directory.Exists(Path.Combine(AppData, "Update")));
            Assert.Single(Directory.GetDirectories(AppData, "bin_*"));
        }
    }
}
