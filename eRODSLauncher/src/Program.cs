/*
 * Prepares a per-user copy of the application's local SQL Server database and program files, then
 * starts the program from that copy. Main reads the debug switch, may kill its parent process,
 * points DataDirectory at the per-user folder, runs SetupLocalDB and then LoadERODS, and launches
 * the copied executable. SetupLocalDB uses file presence and a version file to decide whether to
 * keep the database, back it up and replace it, or copy it in fresh, and it hands table migration
 * to ReSetDatabaseFiles. The file helpers return 0 or an IniStatus code and log failures through
 * EnumDescription and ExceptionInformation, whose detail depends on the static debug flag set
 * first.
 */
using LANMEMEX.ELD.Infrastructure;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Linq;
namespace eRODSLauncher
{
    class Program
    {
        /// <summary>
        /// Set by CheckInlineArgs before any other work; when true, logged exceptions carry their
        /// full text with stack trace instead of only the message.
        /// </summary>
        static bool ApplicationDebugMode = false;
        /// <summary>
        /// Compared against each upper-cased command-line argument, so debug, Debug and DEBUG all
        /// match.
        /// </summary>
        static string _DebugFlag = "DEBUG";
        /// <summary>
        /// Per-user root under the roaming application-data folder; it holds the DB folder, the bin
        /// folder the program runs from, any Update folder and the bin_ backups, and Main also sets
        /// it as DataDirectory.
        /// </summary>
        static string appDataPath = Path.Combine(Environment
            .GetFolderPath(Environment.SpecialFolder.ApplicationData), 
            @"LANMEMEX\eRODS");
        /// <summary>
        /// Install folder of this launcher; its eRODS subfolder is the source copied into the
        /// per-user bin.
        /// </summary>
        static string appBasePath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Scans every argument, including the executable path at index 0, and can only turn debug
        /// mode on; with no match the flag stays false.
        /// </summary>
        private static void CheckInlineArgs()
        {
            string[] ARGS = System.Environment.GetCommandLineArgs();
            if (ARGS.Length > 0)
            {
                for (int i = 0; i < ARGS.Length; i++)
                {
                    if (ARGS[i].ToUpper() == _DebugFlag)
                    {
                        ApplicationDebugMode = true;
                    }
                }
            }
        }
        /// <summary>
        /// Creates the folder and any missing parents, and an existing folder is not an error.
        /// Returns 0 on success, or the given IniStatus as an int after logging the exception under
        /// that status's description.
        /// </summary>
        private static int CreateFolder(string _FolderLocation, IniStatus _Exception_MSG)
        {
            int _Status = 0;
            try
            {
                //Create user temp folder
                Directory.CreateDirectory(_FolderLocation);

            }
            catch (Exception e)
            {
                _Status = (int)_Exception_MSG;
                CreateWindowEventLog_Debug(ExceptionInformation(e),
                    EnumDescription(_Exception_MSG));
            }
            return _Status;
        }
        /// <summary>
        /// Copies FileName from one folder to the same name in another and overwrites any existing
        /// target. It follows the same contract as CreateFolder: 0, or the passed status code after
        /// logging.
        /// </summary>
        private static int CopyFile(string _SourceLocation, string _TargetLocation, string FileName, IniStatus _Exception_MSG)
        {
            int _Status = 0;
            try
            {
                //Copy local DB Files
                File.Copy(Path.Combine(_SourceLocation, FileName),
                    Path.Combine(_TargetLocation, FileName), true);

            }
            catch (Exception e)
            {
                _Status = (int)_Exception_MSG;
                CreateWindowEventLog_Debug(ExceptionInformation(e),
                    EnumDescription(_Exception_MSG));
            }
            return _Status;
        }
        /// <summary>
        /// Deletes one file; File.Delete does not throw when the file is already absent, so a
        /// missing file still yields 0. Any other failure returns the passed status code and is
        /// logged.
        /// </summary>
        private static int DeleteFile(string _FileLocation, string FileName, IniStatus _Exception_MSG)
        {
            int _Status = 0;
            try
            {
                //Delete local DB File
                File.Delete(Path.Combine(_FileLocation, FileName));

            }
            catch (Exception e)
            {
                _Status = (int)_Exception_MSG;
                CreateWindowEventLog_Debug(ExceptionInformation(e),
                    EnumDescription(_Exception_MSG));
            }
            return _Status;
        }
        /// <summary>
        /// Brings the per-user DB folder into a usable state in one of four ways: create and fill
        /// an absent folder; replace a folder missing its mdf or ldf; keep files whose version file
        /// passes CheckVersionInformation; or back up, replace with the install copies and migrate
        /// rows when the version check fails or the version file is missing. Every step assigns
        /// _LocalDBFileStatusCode, so the value left at the end is the code of the last step run.
        /// </summary>
        private static void SetupLocalDB(ref int _LocalDBFileStatusCode, ref int _LocalDBConnectionStatusCode)
        {
            //Get Current Date string for backup folder name
            string BackupFolderName = "DB_BACKUP_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_FFFFFFF");
            //Get DB source folder name
            string _SourceFileLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"eRODS\DB");
            //Genenrate user temp Local DB Folder
            string _TargetFileLocation = Path.Combine(appDataPath,"DB");
            //Local MDF FileName
            string _LocalDBFileName = "ELD.mdf";
            //Local Log FileName
            string _LocalDBLogName = "ELD_log.ldf";
            //Local DB Version FileName
            string _LocalDBVersionName = "DB_Version.txt";
            //Check user temp folder
            if (Directory.Exists(_TargetFileLocation))
            {
                //User Temp Folder does exist. Need to check Local MDF, Ldf, and Version files
                //Check user temp mdf file and log file does exist, do nothing, using current local DB file
                if (!(File.Exists(Path.Combine(_TargetFileLocation, _LocalDBFileName))) ||
                    !(File.Exists(Path.Combine(_TargetFileLocation, _LocalDBLogName))))
                {
                    //One of the Local DB File Does not exist
                    _LocalDBFileStatusCode = (int)IniStatus.Successful_DB_Not_Exist;
                    //Back up whichever Local DB File still exists with current Date and Time
                    if (File.Exists(Path.Combine(_TargetFileLocation, _LocalDBFileName)))
                    {
                        //mdf file exists, create new folder to save mdf file
                        _LocalDBFileStatusCode = CreateFolder(Path.Combine(_TargetFileLocation, BackupFolderName),
                            IniStatus.Failed_Create_BackupFolder);
                        //Copy mdf file to backup folder
                        _LocalDBFileStatusCode = CopyFile(_TargetFileLocation, Path.Combine(_TargetFileLocation, BackupFolderName), _LocalDBFileName, IniStatus.Failed_MDF_Backup);
                        // Without a backup the user's database is kept as it is.
                        if (_LocalDBFileStatusCode != 0) return;
                        //Delete existed mdf file
                        _LocalDBFileStatusCode = DeleteFile(_TargetFileLocation, _LocalDBFileName, IniStatus.Failed_MDF_Delete);
                    }
                    // Runs independently of the mdf branch above, so it also handles an ldf left
                    // without its mdf. Calling CreateFolder a second time does no harm when the
                    // mdf branch already made the folder. Both files land in the same timestamped
                    // folder because BackupFolderName is computed once per call.
                    if (File.Exists(Path.Combine(_TargetFileLocation, _LocalDBLogName)))
                    {
                        //log file exists, create new folder to save log file
                        _LocalDBFileStatusCode = CreateFolder(Path.Combine(_TargetFileLocation, BackupFolderName),
                            IniStatus.Failed_Create_BackupFolder);
                        //Copy log file to backup folder
                        _LocalDBFileStatusCode = CopyFile(_TargetFileLocation, Path.Combine(_TargetFileLocation, 
                            BackupFolderName), _LocalDBLogName, IniStatus.Failed_LOG_Backup);
                        //Delete existed log file
                        _LocalDBFileStatusCode = DeleteFile(_TargetFileLocation, _LocalDBLogName, IniStatus.Failed_LOG_Delete);
                    }
                    //Copy original MDF file to user temp folder
                    _LocalDBFileStatusCode = CopyFile(_SourceFileLocation, _TargetFileLocation, _LocalDBFileName, 
                        IniStatus.Failed_MDF_Copy);
                    //Copy origianl Log file to user temp folder
                    _LocalDBFileStatusCode = CopyFile(_SourceFileLocation, _TargetFileLocation, _LocalDBLogName, 
                        IniStatus.Failed_LOG_Copy);
                    //Copy version file
                    _LocalDBFileStatusCode = CopyFile(_SourceFileLocation, _TargetFileLocation, _LocalDBVersionName,
                        IniStatus.Failed_Version_Copy);
                }
                else
                {
                    //Check version file
                    //User temp version file does exist, need to compare whether version is the same, yes, exit, no backup, create new temp version file
                    if(File.Exists(Path.Combine(_TargetFileLocation, _LocalDBVersionName)))
                    {
                        // Reached only when both mdf and ldf exist. True keeps the user's files
                        // untouched; false, or any read or parse failure, falls through to backup
                        // and replacement.
                        if(CheckVersionInformation(_SourceFileLocation, _TargetFileLocation, _LocalDBVersionName))
                        {
                            _LocalDBFileStatusCode = (int)IniStatus.Successful_DB_Exist;
                        }
                        else
                        {
                            //Version does not match
                            //Still backup file
                            _LocalDBFileStatusCode = CreateFolder(Path.Combine(_TargetFileLocation, 
                                BackupFolderName), IniStatus.Failed_Create_BackupFolder);
                            //Copy mdf file to backup folder
                            _LocalDBFileStatusCode = CopyFile(_TargetFileLocation, Path.Combine(_TargetFileLocation, 
                                BackupFolderName), _LocalDBFileName, IniStatus.Failed_MDF_Backup);
                            // Without a backup the user's database is kept as it is.
                            if (_LocalDBFileStatusCode != 0) return;
                            //Copy log file to backup folder
                            _LocalDBFileStatusCode = CopyFile(_TargetFileLocation, Path.Combine(_TargetFileLocation, 
                                BackupFolderName), _LocalDBLogName, IniStatus.Failed_LOG_Backup);
                            //Copy Version file to backup folder
                            _LocalDBFileStatusCode = CopyFile(_TargetFileLocation, Path.Combine(_TargetFileLocation, 
                                BackupFolderName), _LocalDBVersionName, IniStatus.Failed_Version_Copy);
                            //Delete existed mdf file
                            _LocalDBFileStatusCode = DeleteFile(_TargetFileLocation, _LocalDBFileName, IniStatus.Failed_MDF_Delete);
                            //Delete existed log file
                            _LocalDBFileStatusCode = DeleteFile(_TargetFileLocation, _LocalDBLogName, IniStatus.Failed_LOG_Delete);
                            //Delete existed Version file
                            _LocalDBFileStatusCode = DeleteFile(_TargetFileLocation, _LocalDBVersionName, IniStatus.Failed_Version_File_Delete);
                            //Copy original MDF file to user temp folder
                            _LocalDBFileStatusCode = CopyFile(_SourceFileLocation, _TargetFileLocation, _LocalDBFileName,
                                IniStatus.Failed_MDF_Copy);
                            //Copy origianl Log file to user temp folder
                            _LocalDBFileStatusCode = CopyFile(_SourceFileLocation, _TargetFileLocation, _LocalDBLogName,
                                IniStatus.Failed_LOG_Copy);
                            //Copy origianl Version file to user temp folder
                            _LocalDBFileStatusCode = CopyFile(_SourceFileLocation, _TargetFileLocation, _LocalDBVersionName,
                                IniStatus.Failed_Version_Copy);
                            // This runs after the fresh files are in place, so rows are read from
                            // the backup copy and written into the new copy. A failure is logged,
                            // and the rows stay in the backup.
                            _LocalDBFileStatusCode = Utility.RunAndCatch(() => ReSetDatabaseFiles(_TargetFileLocation, Path.Combine(_TargetFileLocation, BackupFolderName)), EnumDescription(IniStatus.Failed_Copy_DB_Tables)) ? 0 : (int)IniStatus.Failed_Copy_DB_Tables;
                        }
                    }
                    else
                    {
                        //Version file does not exist, still backup current store file, re-copy latest original version
                        _LocalDBFileStatusCode =  CreateFolder(Path.Combine(_TargetFileLocation, 
                            BackupFolderName), IniStatus.Failed_Create_BackupFolder);
                        //Copy mdf file to backup floder
                        _LocalDBFileStatusCode = CopyFile(_TargetFileLocation, Path.Combine(_TargetFileLocation, 
                            BackupFolderName), _LocalDBFileName, IniStatus.Failed_MDF_Backup);
                        // Without a backup the user's database is kept as it is.
                        if (_LocalDBFileStatusCode != 0) return;
                        //Copy log file to backup floder
                        _LocalDBFileStatusCode = CopyFile(_TargetFileLocation, Path.Combine(_TargetFileLocation, 
                            BackupFolderName), _LocalDBLogName, IniStatus.Failed_LOG_Backup);
                        //Copy Version file to backup floder
                        _LocalDBFileStatusCode = CopyFile(_TargetFileLocation, Path.Combine(_TargetFileLocation, 
                            BackupFolderName), _LocalDBVersionName, IniStatus.Failed_Version_Copy);
                        //delete origianl mdf file
                        _LocalDBFileStatusCode = DeleteFile(_TargetFileLocation, _LocalDBFileName, IniStatus.Failed_MDF_Delete);
                        //delete origianl ldf file
                        _LocalDBFileStatusCode = DeleteFile(_TargetFileLocation, _LocalDBLogName, IniStatus.Failed_LOG_Delete);
                        //delete origianl Version file
                        _LocalDBFileStatusCode = DeleteFile(_TargetFileLocation, _LocalDBVersionName, IniStatus.Failed_Version_File_Delete);

                        //Copy origianl mdf file to user temp folder
                        _LocalDBFileStatusCode = CopyFile(_SourceFileLocation, _TargetFileLocation, _LocalDBFileName, 
                            IniStatus.Failed_MDF_Copy);
                        //Copy origianl ldf file to user temp folder
                        _LocalDBFileStatusCode = CopyFile(_SourceFileLocation, _TargetFileLocation, _LocalDBLogName, 
                            IniStatus.Failed_LOG_Copy);
                        //Copy origianl Version file to user temp folder
                        _LocalDBFileStatusCode = CopyFile(_SourceFileLocation, _TargetFileLocation, _LocalDBVersionName, 
                            IniStatus.Failed_Version_Copy);
                        // Same migration as in the version-mismatch branch: it copies the listed
                        // tables from the backed-up mdf into the fresh one, and RunAndCatch turns
                        // success into 0 and a logged failure into Failed_Copy_DB_Tables.
                        _LocalDBFileStatusCode = Utility.RunAndCatch(() => ReSetDatabaseFiles(_TargetFileLocation, Path.Combine(_TargetFileLocation, BackupFolderName)), EnumDescription(IniStatus.Failed_Copy_DB_Tables)) ? 0 : (int)IniStatus.Failed_Copy_DB_Tables;
                    }
                }
            }
            else
            {
                //User temp folder does not exist, need to create one
                _LocalDBFileStatusCode = (int)IniStatus.Successful_DB_Not_Exist;
                //Create user temp folder
                _LocalDBFileStatusCode = CreateFolder(_TargetFileLocation, IniStatus.Failed_Create_UserFolder);
                //Copy original DB Files
                _LocalDBFileStatusCode = CopyFile(_SourceFileLocation, _TargetFileLocation, _LocalDBFileName, IniStatus.Failed_MDF_Copy);
                // With no earlier per-user folder there is nothing to back up or migrate, so the
                // three install files are copied straight in.
                _LocalDBFileStatusCode = CopyFile(_SourceFileLocation, _TargetFileLocation, _LocalDBLogName, IniStatus.Failed_LOG_Copy);
                _LocalDBFileStatusCode = CopyFile(_SourceFileLocation, _TargetFileLocation, _LocalDBVersionName, IniStatus.Failed_Version_Copy);
            }
        }

        //Exception system information
        private static string ExceptionInformation(Exception ex)
        {
            // Debug mode returns ToString, which adds the exception type, inner exceptions and
            // stack trace; otherwise only Message goes into the event log entry.
            if (ApplicationDebugMode)
            {
                return ex.ToString();
            }
            else
            {
                return ex.Message;
            }
        }
        //Re-set db tables information
        private static void ReSetDatabaseFiles(string _UserDataDBFileLocation, string _BackupFolderLocation)
        {
            // Only these tables are carried from the backup database to the fresh one, and any
            // other data stays in the backup folder. The names are joined into SQL text below, so
            // entries must stay fixed identifiers.
            string[] TableNames = { "USER_SO_CODE", "PENDING_OUTPUT_FILES" };
            
            // Both strings append AttachDbFilename to the configured base connection string, so
            // opening a connection attaches that mdf under the name ELD. They differ only in which
            // file they attach, and both allow 120 seconds to connect.
            string _OldConnectionString = ConfigurationManager.ConnectionStrings["ELD_ConnectionString"].ConnectionString + ";AttachDbFilename=" 
                + Path.Combine(_BackupFolderLocation,  @"ELD.MDF") + 
                ";Initial Catalog=ELD;Connect Timeout=120";

            string _NewConnectionString = ConfigurationManager.ConnectionStrings["ELD_ConnectionString"].ConnectionString + ";AttachDbFilename="
                + Path.Combine(_UserDataDBFileLocation, @"ELD.MDF") +
                ";Initial Catalog=ELD;Connect Timeout=120";

            // One table buffer is reused across iterations; Reset after a copied table clears its
            // rows and columns, so the next table loads with its own schema.
            DataTable dt = new DataTable();
            bool _NeedCopy = false;
            //Get Data from Old DB
            foreach(string _table in TableNames)
            {
                // The old database is opened anew for each table, which attaches the backup file
                // again after the previous iteration detached it.
                using (SqlConnection oldconn = new SqlConnection(_OldConnectionString))
                {
                    oldconn.Open();
                    // Returns 1 or 0 depending on whether the table exists in the backup, so a
                    // backup whose schema lacks a table is skipped instead of failing the SELECT.
                    string checkTableExists = "IF EXISTS(SELECT * FROM ELD.INFORMATION_SCHEMA.TABLES \r\n" +
                        "                           WHERE TABLE_NAME=@TableName) SELECT 1 ELSE SELECT 0";
                    using (SqlCommand cmdCheckerExists = new SqlCommand(checkTableExists, oldconn))
                    {
                        cmdCheckerExists.Parameters.AddWithValue("@TableName", _table);
                        int _checkResult = Convert.ToInt32( cmdCheckerExists.ExecuteScalar() );
                        if (_checkResult == 1)
                        {
                            // The table name comes only from the fixed array above.
                            using (SqlCommand oldcmd = new SqlCommand("SELECT * FROM ELD." + _table, oldconn))
                            {
                                SqlDataReader da = oldcmd.ExecuteReader();
                                // Load reads the reader to its end, and the rows stay in dt after
                                // the connection closes.
                                dt.Load(da);
                                _NeedCopy = true;
                            }
                        }
                    }

                    // Detach the database before copying over
                    using (SqlCommand detachOld1 = new SqlCommand("ALTER DATABASE ELD " +
                        "SET OFFLINE WITH ROLLBACK IMMEDIATE", oldconn))
                    {
                        // Both attachments use the one database name ELD, so the backup must go
                        // offline and be detached before the new file can be attached under that
                        // name. ROLLBACK IMMEDIATE ends other sessions' open transactions instead
                        // of waiting for them.
                        detachOld1.ExecuteNonQuery();
                        detachOld1.Dispose();
                    }
                    // Detaching also releases the backup's mdf and ldf files.
                    using (SqlCommand detachOld2 = new SqlCommand("sys.sp_detach_db ELD", oldconn))
                    {
                        detachOld2.ExecuteNonQuery();
                        detachOld2.Dispose();
                    }

                    // Force a pooled connection to close
                    oldconn.Close();
                    oldconn.Dispose();
                }

                // Save table data to new database
                if (_NeedCopy)
                {
                    // Opening this connection attaches the fresh per-user mdf under ELD, which
                    // works only because the backup was detached above.
                    using (SqlConnection newconn = new SqlConnection(_NewConnectionString))
                    {
                        newconn.Open();
                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(newconn))
                        {
                            // No column mappings are set, so columns are matched by position, and
                            // the fresh table must list its columns in the same order as the
                            // backup's.
                            bulkCopy.DestinationTableName = "ELD." + _table;
                            bulkCopy.WriteToServer(dt);
                        }
                        // Detach the database before copying over
                        using (SqlCommand newDetach1 = new SqlCommand("ALTER DATABASE ELD " +
                            "SET OFFLINE WITH ROLLBACK IMMEDIATE", newconn))
                        {
                            // Detached again so that the next iteration's old connection can
                            // attach the backup under the same name.
                            newDetach1.ExecuteNonQuery();
                            newDetach1.Dispose();
                        }
                        using (SqlCommand newDetach2 = new SqlCommand("sys.sp_detach_db ELD", newconn))
                        {
                            newDetach2.ExecuteNonQuery();
                            newDetach2.Dispose();
                        }
                        // Force a pooled connection to close
                        newconn.Close();
                        newconn.Dispose();
                    }
                    // Reached only when rows were loaded; a skipped table never filled dt.
                    dt.Reset();
                    _NeedCopy = false;
                }
            }
        }
        //Check DB Version file status
        private static bool CheckVersionInformation(string _SourceFileLocation, string _TargetFileLocation, string _FileName)
        {
            // Returns true only when both first lines are exactly 14 characters and the user
            // file's leading 8 digits and trailing 6 digits are each at least the install file's.
            // A missing file, an empty file or non-numeric text throws and yields false. Example:
            // install 10000000000200 and user 10000000000100 have equal first parts, but 100 is
            // less than 200, so the result is false and the database is replaced.
            try
            {
                bool _Return = false;
                //version file根目录
                int _Version_Length = 14; //纪年位数
                // The install copy is read first; an empty file makes ReadLine return null, so the
                // Length check throws and the catch returns false.
                StreamReader sr = new StreamReader(Path.Combine(_SourceFileLocation, _FileName));
                string _Old_Version = sr.ReadLine();
                sr.Close();
                //version file用户目录
                StreamReader sr1 = new StreamReader(Path.Combine(_TargetFileLocation, _FileName));
                string _New_Version = sr1.ReadLine();
                sr1.Close();
                if ((_Old_Version.Length != _Version_Length) || (_New_Version.Length != _Version_Length))
                {
                    _Return = false;
                }
                else
                {
                    if (Convert.ToInt32(_New_Version.Substring(0, 8)) >= Convert.ToInt32(_Old_Version.Substring(0, 8))
                        &&
                        Convert.ToInt32(_New_Version.Substring(8, 6)) >= Convert.ToInt32(_Old_Version.Substring(8, 6))
                        )
                    {
                        _Return = true;
                    }
                    else
                    {
                        _Return = false;
                    }
                }
                return _Return;
            }
            catch
            {
                return false;

            }
        }
        //Write event log entries
        private static void CreateWindowEventLog_Debug(string SystemMsg, string EnumDesc)
        {
            // Writes the exception text and the status description as one Information entry under
            // source ERODS on the local machine. Any failure is swallowed, so logging never stops
            // setup.
            string MSGInfo = SystemMsg + "\n" + EnumDesc;
            try
            {
                using (EventLog ELD_EventLog = new EventLog("ErodsEventLog", ".", "ERODS"))
                {
                    ELD_EventLog.WriteEntry(MSGInfo, EventLogEntryType.Information);
                }
            }
            catch
            {
                
            }
        }
        //Get enum description information
        private static string EnumDescription(Enum value)
        {
            // Looks up the enum member's field by name and returns its Description text, or the
            // member name when it has none. The value must be a named member, because an undefined
            // numeric value finds no field.
            string strValue = "";
            Type enumType = value.GetType();
            FieldInfo fi = enumType.GetField(value.ToString());
            object[] arrayDesc = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (arrayDesc.Length == 0)
            {
                strValue = value.ToString();
            }
            else
            {
                strValue = ((DescriptionAttribute)arrayDesc[0]).Description;
            }
            return strValue;
        }
        private static bool ProgramExists()
        {
            // True when the per-user bin folder exists, whether or not it holds the executable.
            return Directory.Exists(Path.Combine(appDataPath, "bin"));
        }

        private static void LoadERODS()
        {
            // Chooses one of three actions in priority order: a missing bin or executable gets a
            // full copy from the install; otherwise a newer assembly version in the install
            // replaces bin; otherwise a downloaded Update folder becomes bin. Each action runs
            // through RunAndCatch, so a failure is logged and launching continues.
            var bin = Path.Combine(appDataPath, "bin");
            var update = Path.Combine(appDataPath, "Update");
            var eRODSSource = Path.Combine(appBasePath, "eRODS");

            if (!Directory.Exists(bin) || !File.Exists(Path.Combine(bin, "eRODS.exe")))
            {
                Utility.RunAndCatch(() =>
                {
                    DirectoryCopy.Copy(eRODSSource, bin);
                }, "Loading eRODS executable into user directory");
            }
            else if (AssemblyName.GetAssemblyName(Path.Combine(eRODSSource, "eRODS.exe")).Version >
                     AssemblyName.GetAssemblyName(Path.Combine(bin, "eRODS.exe")).Version)
            {
                Utility.RunAndCatch(() =>
                {
                    // The current bin is renamed to bin_ plus a 14-digit timestamp from year to
                    // second before the copy, which keeps the previous program.
                    Directory.Move(bin, Path.Combine(appDataPath, string.Format("bin_{0:yyyyMMddHHmmss}", DateTime.Now)));
                    DirectoryCopy.Copy(eRODSSource, bin);
                }, "Deploying update from eRODS install");
            }
            else if (Directory.Exists(update))
            {
                Utility.RunAndCatch(() =>
                {
                    Directory.Move(bin, Path.Combine(appDataPath, string.Format("bin_{0:yyyyMMddHHmmss}", DateTime.Now)));
                    // Moving Update onto the bin name uses up the Update folder, so it is not
                    // applied again on the next launch.
                    Directory.Move(update, bin);
                }, "Appply update from downlaod");
            }
        }

        static void Main(string[] args)
        {
            // Runs first so that debug mode already governs exception detail in every later log
            // entry.
            CheckInlineArgs();
            // Only the first real argument is checked, and the check is case-sensitive, unlike the
            // debug flag.
            if (Environment.GetCommandLineArgs().Length > 1 && Environment.GetCommandLineArgs()[1] == "/KILLPARENT")
            {
                ParentProcessUtilities.GetParentProcess().Kill();
            }
            // Lets |DataDirectory| in connection strings resolve to the per-user folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", appDataPath);

            int _LocalDBFileStatusCode = 0;
            int _LocalDBConnectionStatusCode = 0; 
            // Database setup finishes before the program files are refreshed and the program is
            // started, so the launched program finds its per-user database in place.
            SetupLocalDB(ref _LocalDBFileStatusCode, ref _LocalDBConnectionStatusCode);

            LoadERODS();
            // The program runs from the per-user bin and receives the launcher's current directory
            // as its argument string.
            ProcessStartInfo ps = new ProcessStartInfo
            {
                WorkingDirectory = Path.Combine(appDataPath, "bin"),
                FileName = Path.Combine(appDataPath, @"bin\eRODS.exe"),
                Arguments = Directory.GetCurrentDirectory()
            };
            // The launcher does not wait for the started process.
            Process.Start(ps);
        }
    }
    //Enum variable declaration and analysing
    public enum IniStatus
    {
        /// <summary>
        /// Codes returned by the file helpers and stored as the setup status; 0, meaning success,
        /// is not a member. Each Description is the text written to the event log through
        /// EnumDescription.
        /// </summary>
        [Description("The LOCAL_DB is in CurrentUser\\AppData\\LANMEMEX\\DB folder.")]
        Successful_DB_Exist = 1,

        [Description("The LOCAL_DB is not in user AppData folder. New LOCAL_DB is copied and created Successfully.")]
        Successful_DB_Not_Exist = 2,

        [Description("Can not create user CurrentUser\\AppData\\LANMEMEX\\DB folder.")]
        Failed_Create_UserFolder = 3,

        [Description("one of the LOCAL_DB files is missing. \nCan't create BACKUP folder for saving  existed mdf or ldf file.")]
        Failed_Create_BackupFolder = 4,

        [Description("Can not copy mdf file to backup folder.")]
        Failed_MDF_Backup = 5,

        [Description("Can not copy ldf file to backup folder.")]
        Failed_LOG_Backup = 6,

        [Description("Can not delete mdf file.")]
        Failed_MDF_Delete = 7,

        [Description("Can not delete ldf file.")]
        Failed_LOG_Delete = 8,

        [Description("Can not delete version file.")]
        Failed_Version_File_Delete = 9,

        [Description("Can copy original mdf file to CurrentUser\\AppData\\LANMEMEX\\DB folder.")]
        Failed_MDF_Copy = 10,

        [Description("Can copy original ldf file to CurrentUser\\AppData\\LANMEMEX\\DB folder.")]
        Failed_LOG_Copy = 11,

        [Description("Can copy original DB Version file to CurrentUser\\AppData\\LANMEMEX\\DB folder.")]
        Failed_Version_Copy = 12,

        [Description("Open HOS log file failed")]
        Failed_Open_LogFile = 13,

        [Description("Open DB Version source log file failed")]
        Failed_Open_DB_Version_SourceFile = 14,

        [Description("Open DB Version user log file failed")]
        Failed_Open_DB_Version_UserFile = 15,

        [Description("Failed Compare DB Version File Content")]
        Failed_Compare_DB_Version_File_Content = 16,

        [Description("Failed copy user table data")]
        Failed_Copy_DB_Tables = 17,

        [Description("DB Files are re-copied to user profile becuase of version mismatch")]
        DB_Files_ReCopy_Action = 18,
    }

    public enum LocalDB_IniStatus
    {
        [Description("LOCAL_DB connected.")]
        ConnectionSuccessful = 1,

        [Description("Failed to connect LOCAL_DB.")]
        ConnectionFailed = 2,
    }
}
