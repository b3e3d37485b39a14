// Part of the SQL Server stand-in: one client connection, speaking TDS 7.4 without encryption.
using Microsoft.Data.Sqlite;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Serves one client connection: Run reads each TDS message, reassembled from its packets, and
    /// answers it by packet type, splitting every reply into packets of the size agreed at login.
    /// Stored procedure calls run a body looked up in the SQLite database's ELD.SQL_PROCEDURES
    /// table, and table-valued parameters become temporary tables that are dropped after the call.
    /// Batches are matched against a fixed set of statements. Sessions share a static list, locked
    /// on each use, so that taking a database offline can close the other connections on the same
    /// file.
    /// </summary>
    public sealed class TdsSession
    {
        private const byte PacketSqlBatch = 1, PacketRpc = 3, PacketReply = 4, PacketAttention = 6, PacketBulkLoad = 7, PacketLogin7 = 16, PacketPreLogin = 18;
        private const int SpExecuteSql = 10;
        // Latin1_General_CI_AS
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly List<TdsSession> Sessions = new List<TdsSession>();

        // The statements that the launcher sends to carry its tables into a new database version,
        // and those that SqlBulkCopy sends for it.
        private static readonly Regex TableExists = new Regex(@"^\s*IF\s+EXISTS\s*\(\s*SELECT\s+\*\s+FROM\s+ELD\.INFORMATION_SCHEMA\.TABLES\s+WHERE\s+TABLE_NAME\s*=\s*(@\w+)\s*\)\s*SELECT\s+1\s+ELSE\s+SELECT\s+0\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex SelectTable = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+ELD\.(\w+)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex SetOffline = new Regex(@"^\s*ALTER\s+DATABASE\s+ELD\s+SET\s+OFFLINE\s+WITH\s+ROLLBACK\s+IMMEDIATE\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex Detach = new Regex(@"^\s*(sys\.)?sp_detach_db\s+ELD\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex BulkTarget = new Regex(@"^\s*select\s+@@trancount;\s*SET\s+FMTONLY\s+ON\s+select\s+\*\s+from\s+ELD\.(\w+)\s+SET\s+FMTONLY\s+OFF\s+exec\s+\.\.sp_tablecollations_\d+\s+N'\[ELD\]\.\[\1\]'\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex InsertBulk = new Regex(@"^\s*insert\s+bulk\s+ELD\.(\w+)\s*\(", RegexOptions.IgnoreCase);

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private string databaseFile;
        private SqliteConnection db;
        private string bulkTable;
        private int packetSize = 4096;

        public TdsSession(TcpClient client, string databaseFile)
        {
            this.client = client;
            stream = client.GetStream();
            this.databaseFile = Path.GetFullPath(databaseFile);
        }

        /// <summary>
        /// The session's database: the file it logged in to, attached again after sp_detach_db
        /// released it.
        /// </summary>
        private SqliteConnection Database
        {
            get
            {
                if (db == null)
                {
                    db = Program.Open(databaseFile);
                }
                return db;
            }
        }

        public void Run()
        {
            lock (Sessions)
            {
                Sessions.Add(this);
            }
            try
            {
                while (ReadMessage(out byte type, out byte[] message))
                {
                    switch (type)
                    {
                        case PacketPreLogin: Send(PreLoginResponse()); break;
                        case PacketLogin7: Send(Login(message)); break;
                        case PacketRpc: Send(Rpc(message)); break;
                        case PacketAttention: Send(Done(0xFD, 0x20, 0)); break;
                        case PacketSqlBatch: Send(Batch(message)); break;
                        case PacketBulkLoad: Send(BulkLoad(message)); break;
                        default: return;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is ArgumentException)
            {
            }
            finally
            {
                lock (Sessions)
                {
                    Sessions.Remove(this);
                }
                Release();
                client.Close();
            }
        }

        private void Release()
        {
            if (db != null)
            {
                db.Dispose();
                db = null;
            }
        }

        private bool ReadMessage(out byte type, out byte[] message)
        {
            var body = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExactly(header))
                {
                    message = null;
                    return false;
                }
                type = header[0];
                var payload = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                if (!ReadExactly(payload))
                {
                    message = null;
                    return false;
                }
                body.Write(payload);
                if ((header[1] & 0x01) != 0)
                {
                    break;
                }
            }
            message = body.ToArray();
            return true;
        }

        private bool ReadExactly(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        private void Send(byte[] message)
        {
            int chunk = packetSize - 8, offset = 0;
            byte id = 1;
            do
            {
                int len = Math.Min(chunk, message.Length - offset);
                var packet = new byte[len + 8];
                packet[0] = PacketReply;
                packet[1] = (byte)(offset + len >= message.Length ? 0x01 : 0x00);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                packet[6] = id++;
                Array.Copy(message, offset, packet, 8, len);
                stream.Write(packet);
                offset += len;
            } while (offset < message.Length);
        }

        private static byte[] PreLoginResponse()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off)
            var tokens = new byte[] { 0x00, 0x01, 0x02, 0x04 };
            var options = new byte[][] { new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
            var w = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.WriteByte(tokens[i]);
                w.WriteByte((byte)(offset >> 8));
                w.WriteByte((byte)offset);
                w.WriteByte(0);
                w.WriteByte((byte)options[i].Length);
                offset += options[i].Length;
            }
            w.WriteByte(0xFF);
            foreach (var data in options)
            {
                w.Write(data);
            }
            return w.ToArray();
        }

        private byte[] Login(byte[] login)
        {
            // The login's user name and password are never read, so any login succeeds, unlike SQL
            // Server, which checks them; the database is always reported as ELD, whatever database
            // the login asks for.
            packetSize = Math.Clamp((int)BinaryPrimitives.ReadUInt32LittleEndian(login.AsSpan(8)), 512, 32767);
            // AttachDbFilename: the session's database is that file.
            int attachLength = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(84));
            if (attachLength > 0)
            {
                string attach = Encoding.Unicode.GetString(login, BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(82)), attachLength * 2);
                databaseFile = FindFile(attach);
                if (databaseFile == null)
                {
                    return Error($"Unable to open the physical file \"{attach}\".", 0xFD, 5120);
                }
            }
            var w = new TdsWriter();
            w.EnvChange(1, TdsWriter.BVarChar("ELD"), TdsWriter.BVarChar("master"));
            w.EnvChange(7, TdsWriter.BVarByte(Collation), TdsWriter.BVarByte(Array.Empty<byte>()));
            w.EnvChange(4, TdsWriter.BVarChar(packetSize.ToString()), TdsWriter.BVarChar("4096"));
            var ack = new TdsWriter();
            ack.Byte(1);
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.Bytes(TdsWriter.BVarChar("Microsoft SQL Server"));
            ack.Bytes(new byte[] { 12, 0, 0x07, 0xD0 });
            w.Byte(0xAD);
            w.UShort((ushort)ack.Length);
            w.Bytes(ack.ToArray());
            w.Bytes(Done(0xFD, 0, 0));
            return w.ToArray();
        }

        /// <summary>
        /// A call of a stored procedure, or of sp_executesql with the launcher's table check.
        /// </summary>
        private byte[] Rpc(byte[] message)
        {
            string procedure = "";
            var tables = new List<string>();
            try
            {
                var r = new TdsReader(message);
                r.Skip((int)r.UInt() - 4);  // ALL_HEADERS, whose length counts itself
                int nameLength = r.UShort();
                string body = null, tableColumns = null;
                if (nameLength == 0xFFFF)
                {
                    int id = r.UShort();
                    // Only sp_executesql may be called by its id here; SQL Server also accepts the
                    // other special procedure ids, such as those of sp_prepare and sp_execute.
                    if (id != SpExecuteSql)
                    {
                        throw new TdsException($"Procedure id {id} is not supported.");
                    }
                    procedure = "sp_executesql";
                }
                else
                {
                    procedure = r.UnicodeString(nameLength);
                    using (var find = Database.CreateCommand())
                    {
                        // Procedures are found by the last part of their name in a table of the
                        // SQLite file, and their body runs as SQLite SQL, unlike SQL Server, which
                        // runs T-SQL procedures from its catalog.
                        find.CommandText = "SELECT body, table_columns FROM ELD.SQL_PROCEDURES WHERE name = @name";
                        find.Parameters.AddWithValue("@name", procedure.Split('.').Last().Trim('[', ']'));
                        using (var found = find.ExecuteReader())
                        {
                            if (!found.Read())
                            {
                                throw new TdsException($"Could not find stored procedure '{procedure}'.", 2812);
                            }
                            body = found.GetString(0);
                            tableColumns = found.IsDBNull(1) ? null : found.GetString(1);
                        }
                    }
                }
                r.UShort();  // option flags
                using (var cmd = Database.CreateCommand())
                {
                    // sp_executesql's first two parameters, without names, are the statement and
                    // the declaration of the others.
                    int unnamed = body == null ? 2 : 0;
                    while (r.Remaining > 0 && r.Peek() != 0x80 && r.Peek() != 0xFF)
                    {
                        string paramName = r.UnicodeString(r.Byte()).TrimStart('@');
                        r.Byte();  // status flags
                        var type = TdsType.Read(r);
                        if (type.Id == TdsType.Tvp)
                        {
                            tables.Add(paramName);
                            TdsType.ReadTable(r, Database, paramName, TableColumns(tableColumns, paramName));
                        }
                        else if (unnamed > 0)
                        {
                            var value = type.ReadValue(r);
                            if (unnamed-- == 2)
                            {
                                body = Statement(value as string);
                            }
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@" + paramName, TdsType.ToSqlite(type.ReadValue(r)));
                        }
                    }
                    cmd.CommandText = body;
                    foreach (var p in cmd.Parameters.Cast<SqliteParameter>().ToList())
                    {
                        if (body.IndexOf(p.ParameterName, StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            cmd.Parameters.Remove(p);
                        }
                    }

                    var w = new TdsWriter();
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.FieldCount > 0)
                        {
                            WriteResult(w, reader, 0xFF, 0x10);
                        }
                        else
                        {
                            while (reader.NextResult())
                            {
                            }
                            w.Bytes(Done(0xFF, 0x10, Math.Max(reader.RecordsAffected, 0)));
                        }
                    }
                    // The return status is always 0, whereas SQL Server sends the value that the
                    // procedure returned.
                    w.Byte(0x79);  // RETURNSTATUS
                    w.UInt(0);
                    w.Bytes(Done(0xFE, 0, 0));
                    return w.ToArray();
                }
            }
            catch (Exception ex)
            {
                return Error(ex.Message, 0xFE, ex is TdsException t ? t.Number : 50000, procedure);
            }
            finally
            {
                foreach (var t in tables)
                {
                    using (var drop = Database.CreateCommand())
                    {
                        drop.CommandText = $"DROP TABLE IF EXISTS temp.\"{t}\"";
                        drop.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// The SQLite form of the one statement that comes through sp_executesql: the launcher's
        /// check that a table exists.
        /// </summary>
        private static string Statement(string text)
        {
            var exists = TableExists.Match(text ?? "");
            if (!exists.Success)
            {
                throw new TdsException("The SQL Server stand-in runs no such statement: " + text);
            }
            return $"SELECT CASE WHEN EXISTS (SELECT * FROM ELD.sqlite_master WHERE type = 'table' AND name = {exists.Groups[1].Value} COLLATE NOCASE) THEN 1 ELSE 0 END";
        }

        /// <summary>
        /// A batch: one of the launcher's carry-over statements (see the regular expressions above).
        /// </summary>
        private byte[] Batch(byte[] message)
        {
            var r = new TdsReader(message);
            r.Skip((int)r.UInt() - 4);  // ALL_HEADERS
            string text = r.UnicodeString(r.Remaining / 2);
            try
            {
                var w = new TdsWriter();
                Match match;
                if ((match = SelectTable.Match(text)).Success)
                {
                    Query(w, $"SELECT * FROM ELD.\"{match.Groups[1].Value}\"", 0);
                }
                else if ((match = BulkTarget.Match(text)).Success)
                {
                    // @@trancount, the table's columns without rows (FMTONLY), and a row per column
                    // whose fourth value is its collation: SQLite's columns have none of SQL Server's.
                    string table = match.Groups[1].Value;
                    Query(w, "SELECT 0", 0x01);
                    Query(w, $"SELECT * FROM ELD.\"{table}\" WHERE 0", 0x01);
                    using (var cmd = Database.CreateCommand())
                    {
                        cmd.CommandText = "SELECT cid + 1 AS colid, name, NULL AS tds_collation_100, NULL AS collation_name FROM pragma_table_info(@table, 'ELD') ORDER BY cid";
                        cmd.Parameters.AddWithValue("@table", table);
                        using (var reader = cmd.ExecuteReader())
                        {
                            WriteResult(w, reader, 0xFD, 0);
                        }
                    }
                }
                else if ((match = InsertBulk.Match(text)).Success)
                {
                    bulkTable = match.Groups[1].Value;
                    w.Bytes(Done(0xFD, 0, 0));
                }
                else if (SetOffline.IsMatch(text))
                {
                    // ROLLBACK IMMEDIATE: the other sessions on this database file end.
                    lock (Sessions)
                    {
                        // Only the other connections on the same file are closed: the database is
                        // not marked offline, and new sessions can still open it, unlike SQL
                        // Server.
                        foreach (var other in Sessions.Where(x => x != this && x.databaseFile == databaseFile))
                        {
                            other.client.Close();
                        }
                    }
                    w.Bytes(Done(0xFD, 0, 0));
                }
                else if (Detach.IsMatch(text))
                {
                    // Only this session's SQLite connection closes, and the Database property
                    // opens the same file again on its next use; SQL Server instead removes the
                    // database from the instance.
                    Release();
                    w.Bytes(Done(0xFD, 0, 0));
                }
                else
                {
                    throw new TdsException("The SQL Server stand-in runs stored procedures and the launcher's carry-over statements only, not this batch: " + text);
                }
                return w.ToArray();
            }
            catch (Exception ex)
            {
                return Error(ex.Message, 0xFD, ex is TdsException t ? t.Number : 50000);
            }
        }

        /// <summary>
        /// The rows that SqlBulkCopy sends after "insert bulk": written into the table by the column
        /// names of their metadata, which it chose by position.
        /// </summary>
        private byte[] BulkLoad(byte[] message)
        {
            try
            {
                var r = new TdsReader(message);
                if (bulkTable == null || r.Byte() != 0x81)
                {
                    throw new TdsException("A bulk load must follow insert bulk and start with its columns.");
                }
                var columns = new List<TdsType>();
                for (int i = r.UShort(); i > 0; i--)
                {
                    r.UInt();  // user type
                    r.UShort();  // flags
                    var c = TdsType.Read(r);
                    c.Name = r.UnicodeString(r.Byte());
                    columns.Add(c);
                }
                int rows = 0;
                using (var transaction = Database.BeginTransaction())
                {
                    while (r.Byte() == 0xD1)
                    {
                        TdsType.InsertRow(r, Database, $"ELD.\"{bulkTable}\"", columns);
                        rows++;
                    }
                    transaction.Commit();
                }
                return Done(0xFD, 0x10, rows);
            }
            catch (Exception ex)
            {
                return Error(ex.Message, 0xFD, ex is TdsException t ? t.Number : 50000);
            }
            finally
            {
                bulkTable = null;
            }
        }

        /// <summary>
        /// Runs a query and writes its result set; doneStatus 0x01 tells that more results follow.
        /// </summary>
        private void Query(TdsWriter w, string sql, ushort doneStatus)
        {
            using (var cmd = Database.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var reader = cmd.ExecuteReader())
                {
                    WriteResult(w, reader, 0xFD, doneStatus);
                }
            }
        }

        /// <summary>
        /// A result set: its columns, typed from their declared SQL types, its rows, and the DONE
        /// token that counts them.
        /// </summary>
        private static void WriteResult(TdsWriter w, SqliteDataReader reader, byte doneToken, ushort doneStatus)
        {
            var declared = DeclaredTypes(reader);
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            var columns = Enumerable.Range(0, reader.FieldCount)
                .Select(i => TdsType.ForColumn(reader.GetName(i), declared[i], rows.Select(x => x[i]))).ToList();
            w.Byte(0x81);
            w.UShort((ushort)columns.Count);
            foreach (var c in columns)
            {
                c.WriteMetadata(w);
            }
            foreach (var row in rows)
            {
                w.Byte(0xD1);
                for (int i = 0; i < columns.Count; i++)
                {
                    columns[i].WriteValue(w, row[i]);
                }
            }
            w.Bytes(Done(doneToken, (ushort)(doneStatus | 0x10), rows.Count));
        }

        /// <summary>
        /// The file that a path of the client's names, found as SQL Server on Windows finds it:
        /// backslashes separate folders and names match in any case. Null when there is none.
        /// </summary>
        private static string FindFile(string path)
        {
            string full = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
            string found = Path.GetPathRoot(full);
            foreach (var part in full.Substring(found.Length).Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries))
            {
                found = Directory.Exists(found)
                    ? Directory.EnumerateFileSystemEntries(found).FirstOrDefault(x => string.Equals(Path.GetFileName(x), part, StringComparison.OrdinalIgnoreCase))
                    : null;
                if (found == null)
                {
                    return null;
                }
            }
            return File.Exists(found) ? found : null;
        }

        /// <summary>
        /// The column names of a table-valued parameter, from table_columns written as
        /// "name(column, column); other(column)".
        /// </summary>
        private static string[] TableColumns(string tableColumns, string parameter)
        {
            var table = (tableColumns ?? "").Split(';').Select(x => x.Split('(', ')'))
                .FirstOrDefault(x => x.Length > 1 && x[0].Trim().TrimStart('@').Equals(parameter, StringComparison.OrdinalIgnoreCase));
            return table?[1].Split(',').Select(x => x.Trim()).ToArray();
        }

        /// <summary>
        /// The columns' declared SQL types, where a column comes straight from a table.
        /// </summary>
        private static string[] DeclaredTypes(SqliteDataReader reader)
        {
            return reader.GetSchemaTable().Rows.Cast<System.Data.DataRow>()
                .Select(x => x["BaseColumnName"] is string ? x["DataTypeName"] as string : null).ToArray();
        }

        private static byte[] Done(byte token, ushort status, long count)
        {
            var w = new TdsWriter();
            w.Byte(token);
            w.UShort(status);
            w.UShort(0);
            w.ULong((ulong)count);
            return w.ToArray();
        }

        private static byte[] Error(string text, byte doneToken, int number = 50000, string procedure = "")
        {
            var e = new TdsWriter();
            e.UInt((uint)number);
            // State is always 1, severity always 16, and the line number written below is always
            // 1, where SQL Server reports each error's own values.
            e.Byte(1);
            e.Byte(16);
            e.UShort((ushort)text.Length);
            e.Bytes(Encoding.Unicode.GetBytes(text));
            e.Bytes(TdsWriter.BVarChar("ELD"));
            e.Bytes(TdsWriter.BVarChar(procedure));
            e.UInt(1);
            var w = new TdsWriter();
            w.Byte(0xAA);
            w.UShort((ushort)e.Length);
            w.Bytes(e.ToArray());
            w.Bytes(Done(doneToken, 0x02, 0));
            return w.ToArray();
        }
    }

    public sealed class TdsException : Exception
    {
        public TdsException(string message, int number = 50000) : base(message)
        {
            Number = number;
        }

        public int Number { get; }
    }
}
