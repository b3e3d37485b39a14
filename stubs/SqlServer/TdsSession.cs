// Part of the SQL Server stand-in: one client connection, speaking TDS 7.4 without encryption.
using Microsoft.Data.Sqlite;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{

    public sealed class TdsSession
    {
        private const byte PacketSqlBatch = 1, PacketRpc = 3, PacketReply = 4, PacketAttention = 6, PacketLogin7 = 16, PacketPreLogin = 18;
        // Latin1_General_CI_AS
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly string databaseFile;
        private int packetSize = 4096;

        public TdsSession(TcpClient client, string databaseFile)
        {
            this.client = client;
            stream = client.GetStream();
            this.databaseFile = databaseFile;
        }

        public void Run()
        {
            try
            {
                using (var db = Program.Open(databaseFile))
                {
                    while (ReadMessage(out byte type, out byte[] message))
                    {
                        switch (type)
                        {
                            case PacketPreLogin: Send(PreLoginResponse()); break;
                            case PacketLogin7: Send(Login(message)); break;
                            case PacketRpc: Send(Rpc(db, message)); break;
                            case PacketAttention: Send(Done(0xFD, 0x20, 0)); break;
                            case PacketSqlBatch: Send(Error("The SQL Server stand-in runs stored procedures only, not T-SQL batches.", 0xFD)); break;
                            default: return;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is ArgumentException)
            {
            }
            finally
            {
                client.Close();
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
            packetSize = Math.Clamp((int)BinaryPrimitives.ReadUInt32LittleEndian(login.AsSpan(8)), 512, 32767);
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

        private byte[] Rpc(SqliteConnection db, byte[] message)
        {
            string procedure = "";
            var tables = new List<string>();
            try
            {
                var r = new TdsReader(message);
                r.Skip((int)r.UInt() - 4);  // ALL_HEADERS, whose length counts itself
                int nameLength = r.UShort();
                if (nameLength == 0xFFFF)
                {
                    throw new TdsException($"Procedure id {r.UShort()} is not supported.");
                }
                procedure = r.UnicodeString(nameLength);
                r.UShort();  // option flags
                string name = procedure.Split('.').Last().Trim('[', ']');
                string body, tableColumns;
                using (var find = db.CreateCommand())
                {
                    find.CommandText = "SELECT body, table_columns FROM ELD.SQL_PROCEDURES WHERE name = @name";
                    find.Parameters.AddWithValue("@name", name);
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
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = body;
                    while (r.Remaining > 0 && r.Peek() != 0x80 && r.Peek() != 0xFF)
                    {
                        string paramName = r.UnicodeString(r.Byte()).TrimStart('@');
                        r.Byte();  // status flags
                        var type = TdsType.Read(r);
                        if (type.Id == TdsType.Tvp)
                        {
                            tables.Add(paramName);
                            TdsType.ReadTable(r, db, paramName, TableColumns(tableColumns, paramName));
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@" + paramName, TdsType.ToSqlite(type.ReadValue(r)));
                        }
                    }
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
                            w.Bytes(Done(0xFF, 0x10, rows.Count));
                        }
                        else
                        {
                            while (reader.NextResult())
                            {
                            }
                            w.Bytes(Done(0xFF, 0x10, Math.Max(reader.RecordsAffected, 0)));
                        }
                    }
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
                    using (var drop = db.CreateCommand())
                    {
                        drop.CommandText = $"DROP TABLE IF EXISTS temp.\"{t}\"";
                        drop.ExecuteNonQuery();
                    }
                }
            }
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
