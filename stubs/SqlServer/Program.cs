// Stand-in for SQL Server (the program ships a LocalDB database, and SQL Server cannot run here).
// A small TDS server on 127.0.0.1 that System.Data.SqlClient logs in to. A session's database is the
// file that its login names with AttachDbFilename (found as on Windows: backslashes, any case), else
// the served file. It answers RPC calls to [ELD].NAME by running the SQLite text that the database
// stores for NAME in ELD.SQL_PROCEDURES, with the call's parameters bound by name; a table-valued
// parameter becomes a temporary table of its name, with the column names that table_columns gives
// it. Beyond those it runs only what the launcher sends to carry its tables into a new database
// version: the table-exists check (through sp_executesql), SELECT * FROM ELD.<table>, ALTER DATABASE
// ELD SET OFFLINE WITH ROLLBACK IMMEDIATE (ends the other sessions on the file), sys.sp_detach_db ELD
// (releases the file) and SqlBulkCopy's metadata query, insert bulk and rows (by the columns' names,
// which SqlBulkCopy chose by position). No other T-SQL.
//   SqlServer serve <port> <database file>
//   SqlServer create <script file> <database file>
using Microsoft.Data.Sqlite;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "create")
            {
                if (File.Exists(args[2]))
                {
                    File.Delete(args[2]);
                }
                using (var db = Open(args[2]))
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = File.ReadAllText(args[1]);
                    cmd.ExecuteNonQuery();
                }
                return 0;
            }
            if (args.Length == 3 && args[0] == "serve")
            {
                var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
                listener.Start();
                Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{args[1]}, serving {args[2]}");
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => new TdsSession(client, args[2]).Run()) { IsBackground = true }.Start();
                }
            }
            Console.Error.WriteLine("usage: SqlServer serve <port> <database file> | SqlServer create <script file> <database file>");
            return 2;
        }

        /// <summary>
        /// A connection whose schema ELD is the database file, so "ELD.TABLE" names its tables.
        /// </summary>
        public static SqliteConnection Open(string file)
        {
            var db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "ATTACH DATABASE @file AS ELD; PRAGMA busy_timeout = 10000;";
                cmd.Parameters.AddWithValue("@file", Path.GetFullPath(file));
                cmd.ExecuteNonQuery();
            }
            return db;
        }
    }
}
