// Part of the SQL Server stand-in: reading and writing TDS values.
using Microsoft.Data.Sqlite;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class TdsReader
    {
        private readonly byte[] data;
        private int pos;

        public TdsReader(byte[] data)
        {
            this.data = data;
        }

        public int Remaining
        {
            get { return data.Length - pos; }
        }

        public byte Peek()
        {
            return data[pos];
        }

        public void Skip(int n)
        {
            pos += n;
        }

        public byte Byte()
        {
            return data[pos++];
        }

        public byte[] Bytes(int n)
        {
            var b = data.AsSpan(pos, n).ToArray();
            pos += n;
            return b;
        }

        public ushort UShort()
        {
            var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(pos));
            pos += 2;
            return v;
        }

        public uint UInt()
        {
            var v = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(pos));
            pos += 4;
            return v;
        }

        public ulong ULong()
        {
            var v = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(pos));
            pos += 8;
            return v;
        }

        public string UnicodeString(int chars)
        {
            return Encoding.Unicode.GetString(Bytes(chars * 2));
        }

        /// <summary>
        /// A PLP value: total length, then chunks until a zero-length one; null for PLP NULL.
        /// </summary>
        public byte[] Plp()
        {
            if (ULong() == ulong.MaxValue)
            {
                return null;
            }
            var w = new MemoryStream();
            for (uint len = UInt(); len != 0; len = UInt())
            {
                w.Write(Bytes((int)len));
            }
            return w.ToArray();
        }
    }

    public sealed class TdsWriter
    {
        private readonly MemoryStream w = new MemoryStream();

        public int Length
        {
            get { return (int)w.Length; }
        }

        public byte[] ToArray()
        {
            return w.ToArray();
        }

        public void Byte(byte b)
        {
            w.WriteByte(b);
        }

        public void Bytes(byte[] b)
        {
            w.Write(b);
        }

        public void UShort(ushort v)
        {
            Span<byte> b = stackalloc byte[2];
            BinaryPrimitives.WriteUInt16LittleEndian(b, v);
            w.Write(b);
        }

        public void UInt(uint v)
        {
            Span<byte> b = stackalloc byte[4];
            BinaryPrimitives.WriteUInt32LittleEndian(b, v);
            w.Write(b);
        }

        public void ULong(ulong v)
        {
            Span<byte> b = stackalloc byte[8];
            BinaryPrimitives.WriteUInt64LittleEndian(b, v);
            w.Write(b);
        }

        public static byte[] BVarChar(string s)
        {
            return new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
        }

        public static byte[] BVarByte(byte[] b)
        {
            return new[] { (byte)b.Length }.Concat(b).ToArray();
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort((ushort)(1 + newValue.Length + oldValue.Length));
            Byte(type);
            Bytes(newValue);
            Bytes(oldValue);
        }

        public void Plp(byte[] value)
        {
            if (value == null)
            {
                ULong(ulong.MaxValue);
                return;
            }
            ULong((ulong)value.Length);
            if (value.Length > 0)
            {
                UInt((uint)value.Length);
                Bytes(value);
            }
            UInt(0);
        }
    }

    /// <summary>
    /// A TDS type: what a parameter or column carries and how its values are read and written.
    /// </summary>
    public sealed class TdsType
    {
        public const byte Tvp = 0xF3;
        private const byte Guid = 0x24, IntN = 0x26, BitN = 0x68, DecimalN = 0x6A, NumericN = 0x6C, FloatN = 0x6D, MoneyN = 0x6E, DateTimeN = 0x6F,
            DateN = 0x28, DateTime2N = 0x2A, BigVarBinary = 0xA5, BigVarChar = 0xA7, BigBinary = 0xAD, BigChar = 0xAF, NVarChar = 0xE7, NChar = 0xEF;
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        public byte Id;
        public int Length;
        public byte Precision, Scale;
        public string Name;

        public static TdsType Read(TdsReader r)
        {
            var t = new TdsType { Id = r.Byte() };
            switch (t.Id)
            {
                case 0x30: t.Id = IntN; t.Length = 1; break;   // fixed-length types as their nullable forms
                case 0x32: t.Id = BitN; t.Length = 1; break;
                case 0x34: t.Id = IntN; t.Length = 2; break;
                case 0x38: t.Id = IntN; t.Length = 4; break;
                case 0x7F: t.Id = IntN; t.Length = 8; break;
                case 0x3B: t.Id = FloatN; t.Length = 4; break;
                case 0x3E: t.Id = FloatN; t.Length = 8; break;
                case 0x3D: t.Id = DateTimeN; t.Length = 8; break;
                case Guid: case IntN: case BitN: case FloatN: case MoneyN: case DateTimeN: t.Length = r.Byte(); break;
                case DecimalN: case NumericN: t.Length = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte(); break;
                case DateN: break;
                case DateTime2N: t.Scale = r.Byte(); break;
                case BigVarBinary: case BigBinary: t.Length = r.UShort(); break;
                // The five collation bytes are skipped, and ReadValue decodes every char or
                // varchar value as Latin-1 whatever collation they name, where SQL Server uses the
                // collation's code page.
                case BigVarChar: case BigChar: case NVarChar: case NChar: t.Length = r.UShort(); r.Bytes(5); break;
                // The database, schema and type names of the table type are read and dropped, so
                // no declared table type is looked up as SQL Server does; the columns come only
                // from the parameter's own metadata and the names passed to ReadTable.
                case Tvp: r.Bytes(r.Byte() * 2); r.Bytes(r.Byte() * 2); r.Bytes(r.Byte() * 2); break;
                // Parameters of any other type id, such as time, datetimeoffset, text, ntext,
                // image, xml or sql_variant, raise a TdsException here, where SQL Server accepts
                // them.
                default: throw new TdsException($"The SQL Server stand-in does not take parameters of TDS type 0x{t.Id:X2}.");
            }
            return t;
        }

        public object ReadValue(TdsReader r)
        {
            switch (Id)
            {
                case BigVarBinary: case BigBinary: case BigVarChar: case BigChar: case NVarChar: case NChar:
                    byte[] bytes;
                    if (Length == 0xFFFF)
                    {
                        bytes = r.Plp();
                    }
                    else
                    {
                        int len = r.UShort();
                        bytes = len == 0xFFFF ? null : r.Bytes(len);
                    }
                    if (bytes == null)
                    {
                        return null;
                    }
                    if (Id == BigVarBinary || Id == BigBinary)
                    {
                        return bytes;
                    }
                    return (Id == NVarChar || Id == NChar ? Encoding.Unicode : Encoding.Latin1).GetString(bytes);
            }
            int n = r.Byte();
            if (n == 0)
            {
                return null;
            }
            var v = r.Bytes(n);
            switch (Id)
            {
                case IntN: return n == 1 ? v[0] : n == 2 ? BitConverter.ToInt16(v) : n == 4 ? BitConverter.ToInt32(v) : BitConverter.ToInt64(v);
                case BitN: return v[0] != 0;
                case FloatN: return n == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v);
                case MoneyN: return (n == 4 ? BitConverter.ToInt32(v) : ((long)BitConverter.ToInt32(v) << 32) | BitConverter.ToUInt32(v, 4)) / 10000m;
                case Guid: return new Guid(v);
                case DateTimeN:
                    return n == 4 ? SqlEpoch.AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2))
                                  : SqlEpoch.AddDays(BitConverter.ToInt32(v)).AddMilliseconds(BitConverter.ToUInt32(v, 4) * 10 / 3.0);
                case DateN: return DateTime.MinValue.AddDays(v[0] | v[1] << 8 | v[2] << 16);
                case DateTime2N:
                    long ticks = 0;
                    for (int i = n - 4; i >= 0; i--)
                    {
                        ticks = ticks << 8 | v[i];
                    }
                    for (int s = Scale; s < 7; s++)
                    {
                        ticks *= 10;
                    }
                    return DateTime.MinValue.AddDays(v[n - 3] | v[n - 2] << 8 | v[n - 1] << 16).AddTicks(ticks);
                default:  // DecimalN, NumericN: sign, then the magnitude little-endian
                    decimal m = 0;
                    for (int i = n - 1; i >= 1; i--)
                    {
                        m = m * 256 + v[i];
                    }
                    for (int s = 0; s < Scale; s++)
                    {
                        m /= 10;
                    }
                    return v[0] == 1 ? m : -m;
            }
        }

        /// <summary>
        /// Reads a table-valued parameter into a temporary table named after the parameter.
        /// </summary>
        public static void ReadTable(TdsReader r, SqliteConnection db, string name, string[] columnNames)
        {
            int count = r.UShort();
            var columns = new List<TdsType>();
            if (count != 0xFFFF)
            {
                for (int i = 0; i < count; i++)
                {
                    r.UInt();  // user type
                    bool isDefault = (r.UShort() & 0x0200) != 0;
                    var c = Read(r);
                    c.Name = r.UnicodeString(r.Byte());
                    if (string.IsNullOrEmpty(c.Name))
                    {
                        c.Name = columnNames != null && i < columnNames.Length ? columnNames[i] : $"c{i + 1}";
                    }
                    // A column flagged as default sends no values, and the temporary table
                    // declares no default for it, so its cells stay NULL, where SQL Server fills
                    // in the table type's column default.
                    if (isDefault)
                    {
                        c.Length = -1;
                    }
                    columns.Add(c);
                }
            }
            while (r.Peek() != 0x00)  // optional ordering tokens
            {
                byte token = r.Byte();
                int n = r.UShort();
                r.Skip(n * (token == 0x10 ? 3 : 2));
            }
            r.Byte();
            using (var create = db.CreateCommand())
            {
                create.CommandText = $"CREATE TEMP TABLE \"{name}\" ({string.Join(", ", columns.Select(c => $"\"{c.Name}\" {c.SqliteType}"))})";
                if (columns.Count == 0)
                {
                    create.CommandText = $"CREATE TEMP TABLE \"{name}\" (c1)";
                }
                create.ExecuteNonQuery();
            }
            var sent = columns.Where(c => c.Length != -1).ToList();
            while (r.Byte() == 0x01)
            {
                InsertRow(r, db, $"temp.\"{name}\"", sent);
            }
        }

        /// <summary>
        /// Reads a row's values of the columns and inserts them into the table's columns of those names.
        /// </summary>
        public static void InsertRow(TdsReader r, SqliteConnection db, string table, List<TdsType> columns)
        {
            using (var insert = db.CreateCommand())
            {
                insert.CommandText = $"INSERT INTO {table} ({string.Join(", ", columns.Select(c => $"\"{c.Name}\""))}) VALUES ({string.Join(", ", columns.Select((c, i) => "@p" + i))})";
                for (int i = 0; i < columns.Count; i++)
                {
                    insert.Parameters.AddWithValue("@p" + i, ToSqlite(columns[i].ReadValue(r)));
                }
                insert.ExecuteNonQuery();
            }
        }

        private string SqliteType
        {
            get
            {
                switch (Id)
                {
                    case IntN: case BitN: return "INTEGER";
                    case FloatN: return "REAL";
                    case DecimalN: case NumericN: case MoneyN: return "NUMERIC";
                    case BigVarBinary: case BigBinary: return "BLOB";
                    default: return "TEXT";
                }
            }
        }

        /// <summary>
        /// A value as SQLite stores it: whole decimals as integers, Guids and dates as text.
        /// </summary>
        public static object ToSqlite(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is decimal d)
            {
                return d == Math.Truncate(d) && Math.Abs(d) < long.MaxValue ? (object)(long)d : (double)d;
            }
            if (value is System.Guid g)
            {
                return g.ToString();
            }
            if (value is DateTime t)
            {
                return t.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            return value;
        }

        /// <summary>
        /// The type of a result column: from its declared SQL type, else from its values.
        /// </summary>
        public static TdsType ForColumn(string name, string declared, IEnumerable<object> values)
        {
            var t = new TdsType { Name = name };
            string decl = (declared ?? "").ToUpperInvariant();
            string baseType = decl.Split('(')[0].Trim();
            var sample = values.FirstOrDefault(v => v != null && v != DBNull.Value);
            if (baseType == "")
            {
                if (sample is long)
                {
                    baseType = values.All(v => !(v is long l) || (l >= int.MinValue && l <= int.MaxValue)) ? "INT" : "BIGINT";
                }
                else if (sample is double)
                {
                    baseType = "FLOAT";
                }
                else if (sample is byte[])
                {
                    baseType = "VARBINARY";
                }
                else
                {
                    baseType = "NVARCHAR";
                }
            }
            switch (baseType)
            {
                // SMALLINT and TINYINT columns are reported and sent as 4-byte int, not as
                // smallint or tinyint as SQL Server would report them.
                case "INT": case "INTEGER": case "SMALLINT": case "TINYINT": t.Id = IntN; t.Length = 4; break;
                case "BIGINT": t.Id = IntN; t.Length = 8; break;
                case "BIT": t.Id = BitN; t.Length = 1; break;
                case "FLOAT": case "REAL": case "DOUBLE": t.Id = FloatN; t.Length = 8; break;
                case "DATETIME": t.Id = DateTimeN; t.Length = 8; break;
                case "UNIQUEIDENTIFIER": t.Id = Guid; t.Length = 16; break;
                case "VARBINARY": case "BINARY": case "BLOB": case "IMAGE": t.Id = BigVarBinary; t.Length = 0xFFFF; break;
                case "DECIMAL": case "NUMERIC": case "MONEY":
                    // Every decimal, numeric or money column goes out as a 17-byte decimal of
                    // precision 38, whatever its declared precision, and money is not sent as
                    // money, unlike SQL Server, which reports each column's own type and
                    // precision.
                    t.Id = DecimalN; t.Length = 17; t.Precision = 38;
                    var args = decl.Contains('(') ? decl.Split('(', ')')[1].Split(',') : Array.Empty<string>();
                    t.Scale = args.Length == 2 ? byte.Parse(args[1]) : (byte)Math.Min(10, values.Where(v => v is double).Select(v => (int)((decimal)(double)v).Scale).DefaultIfEmpty(0).Max());
                    break;
                default: t.Id = NVarChar; t.Length = 0xFFFF; break;
            }
            return t;
        }

        public void WriteMetadata(TdsWriter w)
        {
            w.UInt(0);           // user type
            w.UShort(0x0009);    // nullable, updateable unknown
            w.Byte(Id);
            switch (Id)
            {
                case DecimalN: w.Byte((byte)Length); w.Byte(Precision); w.Byte(Scale); break;
                case BigVarBinary: w.UShort(0xFFFF); break;
                case NVarChar: w.UShort(0xFFFF); w.Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
                default: w.Byte((byte)Length); break;
            }
            w.Bytes(TdsWriter.BVarChar(Name));
        }

        public void WriteValue(TdsWriter w, object value)
        {
            if (value == DBNull.Value)
            {
                value = null;
            }
            switch (Id)
            {
                case NVarChar: w.Plp(value == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture))); return;
                case BigVarBinary: w.Plp(value == null ? null : value as byte[] ?? Encoding.UTF8.GetBytes(value.ToString())); return;
            }
            if (value == null)
            {
                w.Byte(0);
                return;
            }
            switch (Id)
            {
                case IntN:
                    w.Byte((byte)Length);
                    if (Length == 4)
                    {
                        w.UInt((uint)Convert.ToInt32(value));
                    }
                    else
                    {
                        w.ULong((ulong)Convert.ToInt64(value));
                    }
                    break;
                case BitN:
                    w.Byte(1);
                    w.Byte(Convert.ToInt64(value) != 0 ? (byte)1 : (byte)0);
                    break;
                case FloatN:
                    w.Byte(8);
                    w.ULong((ulong)BitConverter.DoubleToInt64Bits(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                    break;
                case Guid:
                    w.Byte(16);
                    w.Bytes((value is byte[] b ? new Guid(b) : System.Guid.Parse(value.ToString())).ToByteArray());
                    break;
                case DateTimeN:
                    var t = value is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDateTime(value);
                    w.Byte(8);
                    w.UInt((uint)(t.Date - SqlEpoch).Days);
                    w.UInt((uint)Math.Round((t - t.Date).TotalMilliseconds * 3 / 10));
                    break;
                default:  // DecimalN
                    decimal d = Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), Scale);
                    decimal m = Math.Abs(d);
                    for (int i = 0; i < Scale; i++)
                    {
                        m *= 10;
                    }
                    var bits = decimal.GetBits(decimal.Truncate(m));
                    w.Byte(17);
                    w.Byte(d < 0 ? (byte)0 : (byte)1);
                    w.UInt((uint)bits[0]);
                    w.UInt((uint)bits[1]);
                    w.UInt((uint)bits[2]);
                    w.UInt(0);
                    break;
            }
        }
    }
}
