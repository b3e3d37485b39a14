/*
 * Runs the built launcher under Mono as a child process inside a private temporary tree, then
 * checks what it left on disk. Each test instance copies the launcher's build output into its own
 * install folder and points HOME at a sibling folder, so the launcher's per-user data lands under
 * home/.config; Dispose deletes the whole tree. Most tests build an eRODS.exe of a chosen version
 * into the install and launch once to deploy. They then change a file, launch again and check what
 * was kept, replaced or backed up. Database checks call stored procedures on the deployed ELD.mdf.
 */
using LANMEMEX.ELD.Infrastructure;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace eRODS.Tests
{
    /// <summary>
    /// The launcher's jobs: the built launcher runs as a process with a home folder of its own, from
    /// a copy of its install, and the tests read the folders and files it leaves. Its config points
    /// at the tests' SQL Server stand-in.
    /// </summary>
    [Collection("database")]
    public sealed class LauncherTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each test its own tree, because xUnit creates a fresh
        /// class instance for every test.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), $"eRODS-launcher-{Guid.NewGuid():N}");

        public LauncherTests()
        {
            // Copies the net48 build output for the fixture's configuration, including the eRODS
            // folder with its DB files that the tests read and overwrite, so the launcher runs
            // from a writable copy private to this test.
            DirectoryCopy.Copy(Path.Combine(SqlServerFixture.RepositoryRoot, "eRODSLauncher", "bin", SqlServerFixture.Configuration, "net48"), Install);
        }

        private string Install => Path.Combine(root, "install");

        /// <summary>
        /// The tests expect the launcher's data under HOME/.config/LANMEMEX/eRODS, which is where
        /// Mono puts the per-user application data folder when XDG_CONFIG_HOME is unset.
        /// </summary>
        private string AppData => Path.Combine(root, "home", ".config", "LANMEMEX", "eRODS");

        private string UserDB => Path.Combine(AppData, "DB");

        /// <summary>
        /// Starts the launcher and returns its exit code; the test fails if the process has not
        /// exited within 60 seconds.
        /// </summary>
        private int Launch()
        {
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(Install, "eRODSLauncher.exe")}\"") { UseShellExecute = false, WorkingDirectory = root, RedirectStandardError = true };
            // HOME is redirected and XDG_CONFIG_HOME removed so the per-user folder falls inside
            // root and not in the real user's config.
            start.EnvironmentVariables["HOME"] = Path.Combine(root, "home");
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            // MONO_IOMAP=all makes Mono resolve file paths case-insensitively and accept backslash
            // separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var launcher = Process.Start(start))
            {
                // Stderr is drained before waiting so the child cannot block on a full pipe; the
                // text is discarded.
                launcher.StandardError.ReadToEnd();
                Assert.True(launcher.WaitForExit(60000));
                return launcher.ExitCode;
            }
        }

        /// <summary>
        /// Calls a stored procedure on the user's database file through the stand-in, as eRODS does.
        /// </summary>
        private DataTable Call(string procedure, params SqlParameter[] parameters)
        {
            // Keeps the server settings of ELD_ConnectionString but attaches the user's deployed
            // ELD.mdf; pooling is off so every call opens and closes its own connection and none
            // lingers in a pool holding the file.
            var connection = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["ELD_ConnectionString"].ConnectionString) { AttachDBFilename = Path.Combine(UserDB, "ELD.mdf"), Pooling = false };
            using (var adapter = new SqlDataAdapter("[ELD]." + procedure, connection.ConnectionString))
            {
                adapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                adapter.SelectCommand.Parameters.AddRange(parameters);
                var result = new DataTable();
                // Fill opens and closes the connection itself and loads the procedure's first
                // result set into the table.
                adapter.Fill(result);
                return result;
            }
        }

        /// <summary>
        /// Reads the version from the file's assembly metadata without loading it into the test
        /// process, so the exe can later be replaced or deleted.
        /// </summary>
        private static Version VersionOf(string exe) => AssemblyName.GetAssemblyName(exe).Version;

        public void Dispose()
        {
            // Recursive delete removes the install, the home folder and everything the launcher
            // wrote.
            Directory.Delete(root, true);
        }

        [Fact]
        public void FirstStartDeploysTheDatabaseAndTheProgram()
        {
            SqlServerFixture.BuildExe(Path.Combine(Install, "eRODS", "eRODS.exe"), "1.0.0.0");
            Launch();

            foreach (var name in new[] { "ELD.mdf", "ELD_log.ldf", "DB_Version.txt" })
            {
                // Each of the three DB files must be a byte-for-byte copy of the install's file.
                Assert.Equal(File.ReadAllBytes(Path.Combine(Install, "eRODS", "DB", name)), File.ReadAllBytes(Path.Combine(UserDB, name)));
            }
            Assert.Equal(new Version(1, 0, 0, 0), VersionOf(Path.Combine(AppData, "bin", "eRODS.exe")));
        }

        [Fact]
        public void LaterStartKeepsTheUsersDatabase()
        {
            Launch();
            // Overwriting the deployed database with plain text marks it, so the second launch can
            // be seen to leave it alone.
            File.WriteAllText(Path.Combine(UserDB, "ELD.mdf"), "the user's data");
            Launch();

            Assert.Equal("the user's data", File.ReadAllText(Path.Combine(UserDB, "ELD.mdf")));
            // A later start with both database files present makes no DB_BACKUP_ folder.
            Assert.Empty(Directory.GetDirectories(UserDB, "DB_BACKUP_*"));
        }

        [Fact]
        public void MissingLogFileIsBackedUpAndRecopied()
        {
            Launch();
            File.WriteAllText(Path.Combine(UserDB, "ELD.mdf"), "the user's data");
            // With the log file gone, the test expects the user's ELD.mdf moved into exactly one
            // DB_BACKUP_ folder and both files copied again from the install.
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

        [Fact]
        public void NewDatabaseVersionKeepsTheSavedCodeAndPendingFiles()
        {
            SqlServerFixture.BuildExe(Path.Combine(Install, "eRODS", "eRODS.exe"), "1.0.0.0");
            Launch();
            var eldId = Guid.NewGuid();
            // Saves a code for user 7 and queues one pending file, so there is user data to check
            // after the database version changes.
            Call("LOCAL_DATA_ACCESS_SET_SO_CODE", new SqlParameter("P_USER_ID", 7), new SqlParameter("P_SO_CODE", "SO7777"));
            Call("LOCAL_DATA_ACCESS_SAVE_FOR_TRANSMISSION", new SqlParameter("P_ELD_ID", eldId), new SqlParameter("P_FILE_NAME", "pending.csv"),
                new SqlParameter("P_CONTENTS_ENC", new byte[] { 1, 2, 3 }), new SqlParameter("P_IV_ENC", new byte[] { 4 }), new SqlParameter("P_KEY_ENC", new byte[] { 5 }));
            // Changes the install's DB_Version.txt after the first start, so it no longer matches
            // the copy in the user's DB folder.
            File.WriteAllText(Path.Combine(Install, "eRODS", "DB", "DB_Version.txt"), "20991231235959");

            // The launcher goes on to start eRODS.
            Assert.Equal(0, Launch());

            Assert.Equal("20991231235959", File.ReadAllText(Path.Combine(UserDB, "DB_Version.txt")));
            // The saved code and the pending row, with its id and encrypted bytes, must still read
            // back from the user's database after the version text has been taken over.
            Assert.Equal("SO7777", Call("LOCAL_DATA_ACCESS_GET_SO_CODE", new SqlParameter("P_USER_ID", 7)).Rows[0]["so_code"]);
            var pending = Call("LOCAL_DATA_ACCESS_GET_PENDING_OUTPUT_FILES").AsEnumerable().Single();
            Assert.Equal(eldId, pending.Field<Guid>("eld_id"));
            Assert.Equal(new byte[] { 1, 2, 3 }, pending.Field<byte[]>("contents_enc"));
        }

        [Fact]
        public void NewDatabaseVersionStillStartsERODSWhenTheOldDatabaseCannotBeAttached()
        {
            SqlServerFixture.BuildExe(Path.Combine(Install, "eRODS", "eRODS.exe"), "1.0.0.0");
            Launch();
            // An unattachable database must not stop the version change: the launcher still exits
            // with 0, takes the new version text and leaves one backup.
            File.WriteAllText(Path.Combine(UserDB, "ELD.mdf"), "a damaged database");
            File.WriteAllText(Path.Combine(Install, "eRODS", "DB", "DB_Version.txt"), "20991231235959");

            Assert.Equal(0, Launch());

            Assert.Equal("20991231235959", File.ReadAllText(Path.Combine(UserDB, "DB_Version.txt")));
            Assert.Single(Directory.GetDirectories(UserDB, "DB_BACKUP_*"));
        }
    }
}
