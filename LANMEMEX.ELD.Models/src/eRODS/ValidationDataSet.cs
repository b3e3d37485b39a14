/*
 * Defines data-contract types for shipping binaries and tabular data. DLL and EXE carry a
 * versioned file, and EXE adds configuration and database-update text. SimpleDataTable flattens a
 * DataTable into column names, a simple type per column and every cell as a string, and rebuilds a
 * typed DataTable from that. ValidationDataSet groups the tables that hold error messages, regular
 * expressions, file line definitions and lookups.
 */
using LANMEMEX.ELD.Models.Lookups;
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models.eRODS
{
    /// <summary>
    /// A binary file with its version, name and raw contents.
    /// </summary>
    [DataContract(Namespace = "http://registry.example/schemas/LANMEMEX.ELD.Infrastructure.Models.eRODS")]
    public class DLL
    {
      [DataMember]
      public Version Version { get; set; }

      [DataMember]
      public string FileName { get; set; }

      [DataMember]
      public byte[] Contents { get; set; }
    }
    /// <summary>
    /// Adds configuration text and database-update text to the file fields.
    /// </summary>
    [DataContract(Namespace = "http://registry.example/schemas/LANMEMEX.ELD.Infrastructure.Models.eRODS")]
    public class EXE : DLL
    {
      [DataMember]
      public string Config { get; set; }
      [DataMember]
      public string DBUpdates { get; set; }   
    }

    [DataContract(Namespace = "http://registry.example/schemas/LANMEMEX.ELD.Infrastructure.Responses")]
   public class SimpleDataTable
   {
      [DataMember]
      public String[] ColumnNames { get; set; }
      [DataMember]
      public SimpleDataType[] ColumnTypes { get; set; }
      [DataMember]
      public String[][] Data { get; set; }

      /// <summary>
      /// Only int, double, decimal and DateTime, with their nullable forms, get their own kind.
      /// Every other type, such as long or bool, becomes String.
      /// </summary>
      public static SimpleDataType TypeToSimpleDataType(Type type)
      {
         if (type == typeof(int) || type == typeof(int?))
            return SimpleDataType.Int;
         else if (type == typeof(double) || type == typeof(decimal) || type == typeof(decimal?) || type == typeof(double?))
            return SimpleDataType.Double;
         else if (type == typeof(DateTime) || type == typeof(DateTime?))
            return SimpleDataType.DateTime;
         return SimpleDataType.String;
      }

      /// <summary>
      /// Not an exact inverse: a decimal column comes back as double, and a nullable int column as
      /// plain int.
      /// </summary>
      public static Type SimpleTypeToType(SimpleDataType type)
      {
         switch (type)
         {
            case SimpleDataType.DateTime:
               return typeof(DateTime);
            case SimpleDataType.Double:
               return typeof(double);
            case SimpleDataType.Int:
               return typeof(int);
            default: return typeof(string);
         }
      }

      public static SimpleDataTable FromDataTable(DataTable data)
      {
         // Builds an all-null override array, one entry per column, so every column uses its
         // detected type.
         return FromDataTable(data, data.Columns.Cast<DataColumn>().Select(x => (SimpleDataType?)null).ToArray());
      }
      /// <summary>
      /// The override array is indexed by column ordinal, so it must be at least as long as the
      /// column count. A null entry falls back to the column's own type.
      /// </summary>
      public static SimpleDataTable FromDataTable(DataTable data, SimpleDataType?[] typeOverride)
      {
         return new SimpleDataTable()
         {
            ColumnTypes = data.Columns.Cast<DataColumn>().OrderBy(x => x.Ordinal).Select(x => typeOverride[x.Ordinal] ?? TypeToSimpleDataType(x.DataType)).ToArray(),
            ColumnNames = data.Columns.Cast<DataColumn>().OrderBy(x => x.Ordinal).Select(x => x.ColumnName).ToArray(),
            Data = data.AsEnumerable().Select(x => data.Columns.Cast<DataColumn>().OrderBy(c => c.Ordinal).Select(c => x[c.Ordinal].ToString()).ToArray()).ToArray()
         };
      }

      /// <summary>
      /// Rebuilds a typed table. ColumnTypes must match ColumnNames in length, and every row needs
      /// one string per column.
      /// </summary>
      public DataTable ToDataTable()
      {
         DataTable table = new DataTable();
         
         for(int i = 0; i < ColumnNames.Length; i++)
         {
            table.Columns.Add(new DataColumn(ColumnNames[i], SimpleDataTable.SimpleTypeToType(ColumnTypes[i])));
         }

         for(int i = 0; i < Data.Length; i++)
         {
            DataRow r = table.NewRow();
            for(int c = 0; c < ColumnNames.Length; c++)
            {
               switch (ColumnTypes[c])
               {
                  case SimpleDataType.DateTime:
                     // Blank or whitespace text becomes DBNull. Convert parses with the current
                     // culture, so text from FromDataTable parses back only under a compatible
                     // culture.
                     r[c] = string.IsNullOrWhiteSpace(Data[i][c]) ? (object)DBNull.Value : Convert.ToDateTime(Data[i][c]);
                     break;
                  case SimpleDataType.Int:
                     // A value like "3.5" in an Int column makes Convert.ToInt32 throw a
                     // FormatException.
                     r[c] = string.IsNullOrWhiteSpace(Data[i][c]) ? (object)DBNull.Value : Convert.ToInt32(Data[i][c]);
                     break;
                  case SimpleDataType.Double:
                     r[c] = string.IsNullOrWhiteSpace(Data[i][c]) ? (object)DBNull.Value : Convert.ToDouble(Data[i][c]);
                     break;
                  default:
                     // String columns keep the text exactly as stored, with no blank-to-null
                     // conversion.
                     r[c] = Data[i][c];
                     break;
               }
            }
            table.Rows.Add(r);
         }

         return table;
      }
   }


   /// <summary>
   /// Holds the validation reference tables as SimpleDataTables: error messages and their
   /// descriptions, regular expressions, file lines and their values, lookup sets and their values.
   /// </summary>
   public class ValidationDataSet
   {
      public SimpleDataTable ErorrMessages { get; set; }
      public SimpleDataTable ErrorMessageDescriptions { get; set; }
      public SimpleDataTable RegularExpressions { get; set; }
      public SimpleDataTable FileLines { get; set; }
      public SimpleDataTable FileLineValues { get; set; }
      public SimpleDataTable LookupSets { get; set; }
      public SimpleDataTable LookupSetValues { get; set; }

   }
}
