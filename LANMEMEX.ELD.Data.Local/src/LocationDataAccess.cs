using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.Caching;
using System.Configuration;
using LANMEMEX.ELD.Models;
using LANMEMEX.ELD.Infrastructure;


namespace LANMEMEX.ELD.Data.Local
{
    /// <summary>
    /// Static data-access helpers for location lookups. Each call opens its own connection and
    /// keeps no state between calls other than the cache instance.
    /// </summary>
    public static class LocationDataAccess
    {
        #region Private static fields
    
        /// <summary>
        /// Prefixed to every stored procedure name, so it must keep the brackets and the trailing
        /// dot, as in "[ELD].get_location_data_access".
        /// </summary>
        private static string schemaName = "[ELD]."; //Production

        private static string SchemaName
        {
            get { return LocationDataAccess.schemaName; }
        }

        private static string ConnectionString
        {
            // Read on every call rather than stored. A missing "ELD_ConnectionString" entry makes
            // the indexer return null, and the property access then throws a
            // NullReferenceException.
            get { return ConfigurationManager.ConnectionStrings["ELD_ConnectionString"].ConnectionString; }
        }


        private static MemoryCache Cache { get; set; }

        #endregion
        static LocationDataAccess()
        {
           // A named MemoryCache is a separate instance per construction. HOSDataAccess builds its
           // own "ELDCache", so entries are not shared between the two classes.
           Cache = new MemoryCache("ELDCache");
        }

        #region Low Level Sp Execution
                            
    /// <summary>
    ///     Execute storeprocedure and return results as a DataTable
    /// </summary>
    /// <param name="SPName"></param>
    /// <param name="parmName"></param>
    /// <param name="parmType"></param>
    /// <param name="parmValue"></param>
    /// <returns>
    ///     Results in the form of a DataTable
    /// </returns>
    private static DataTable Execute_SP_DataTable(string SPName, string[] parmName, SqlDbType[] parmType, object[] parmValue)
    {
        // The table is created before the connection opens. A procedure that returns no result set
        // still gives back an empty, non-null table.
        var dt = new DataTable();
        using (var Con = new SqlConnection(ConnectionString))
        {
            Con.Open();
            using (var Cmd = new SqlCommand())
            {
                Cmd.CommandType = CommandType.StoredProcedure;
                Cmd.CommandText = SPName;
                Cmd.Connection = Con;

                // The three arrays are read by the same index, so parmType and parmValue must be
                // at least as long as parmName. A null parmName throws here rather than meaning
                // "no parameters".
                if (parmName.Length != 0)
                {
                    for (var i = 0; i <= (parmName.Length - 1); i++)
                    {
                        // ADO.NET does not send a C# null as SQL NULL, so null values are mapped
                        // to DBNull.Value before binding.
                        Cmd.Parameters.Add(parmName[i], parmType[i]).Value = parmValue[i] == null ? DBNull.Value : parmValue[i];
                    }
                }

                using (var Da = new SqlDataAdapter(Cmd))
                {
                    // Fill opens and closes the connection itself only when it is closed. Because
                    // Open was already called, the connection stays open and the using block
                    // disposes it.
                    Da.Fill(dt);
                }
            }
            Con.Close();
        }
        return dt;
    }


     /// <summary>
    ///     Execute a SP with no results
    /// </summary>
    /// <param name="SPName"></param>
    /// <param name="parmName"></param>
    /// <param name="parmType"></param>
    /// <param name="parmValue"></param>
    private static void Execute_SP_Only(string SPName, string[] parmName, SqlDbType[] parmType, object[] parmValue)
    {
        using (var Con = new SqlConnection(ConnectionString))
        {
            Con.Open();
            var Cmd = new SqlCommand();
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.CommandText = SPName;
            Cmd.Connection = Con;

            if (parmName.Length != 0)
            {
                for (var i = 0; i <= (parmName.Length - 1); i++)
                {
                    Cmd.Parameters.Add(parmName[i], parmType[i]).Value = parmValue[i] == null ? DBNull.Value : parmValue[i];
                }
            }

            // The rows-affected count is discarded, so callers cannot tell whether any rows
            // changed.
            Cmd.ExecuteNonQuery();
        }
    }


    #endregion

    #region Stored Procedure Calls - Cached

    /// <summary>
    ///     Transforms parameters or attributes into a cache key for that
    ///     attribute.  Excludes output parameters from the cache key
    /// </summary>
    /// <param name="dir"></param>
    /// <param name="values"></param>
    /// <returns></returns>
    /// <remarks></remarks>
    private static string getParamHash(ParameterDirection[] dir, object[] values)
    {
        // Builds a cache key from input values only, joined with commas. For example, inputs 5 and
        // null give "5,{<%null%>},". Array elements are concatenated with no separator between
        // them, so {1,23} and {12,3} both give "123,".
        string hash = "";
        for (var i = 0; i < values.Length; i++)
        {
            //Don't consider any output or return parameters
            if (dir[i] != ParameterDirection.Output & dir[i] != ParameterDirection.ReturnValue)
            {
                //Check for null values
                if (values[i] == null)
                {
                    hash += "{<%null%>}";
                }
                else if (values[i].GetType().IsArray)
                {
                    //for arrays, enumerate through them
                    Array array = (Array)values[i];
                    foreach (object element in array)
                    {
                        if (element == null)
                        {
                            hash += "{<%null%>}";
                        }
                        else
                        {
                            hash += element.ToString();
                        }
                    }
                }
                else
                {
                    hash += values[i].ToString();
                }

                //Delimit each value
                hash += ",";
            }
        }

        return hash;
    }

    /// <summary>
    ///     Merges the cache values into output parameters.
    /// </summary>
    /// <param name="ins"></param>
    /// <param name="cache"></param>
    /// <param name="dir"></param>
    /// <returns></returns>
    /// <remarks></remarks>
    private static object[] mergeValues(object[] ins, object[] cache, ParameterDirection[] dir)
    {
        // Copies cached values into every slot that is not Input, which includes InputOutput,
        // Output and ReturnValue. ins is changed in place and also returned.
        for (var i = 0; i < ins.Length; i++)
        {
            if (dir[i] != ParameterDirection.Input)
                ins[i] = cache[i];
        }
        return ins;
    }


    /// <summary>
    ///     Cache values.  Does not store input direction parameters
    /// </summary>
    /// <param name="values"></param>
    /// <param name="dir"></param>
    /// <returns></returns>
    /// <remarks></remarks>
    private static object[] cacheValues(object[] values, ParameterDirection[] dir)
    {
        // Slots for Input parameters stay null, so a cached array keeps only output-side values,
        // in the same index positions that mergeValues reads back.
        var cachedValues = new object[values.Length];
        for (var i = 0; i < values.Length; i++)
        {
            if (dir[i] != ParameterDirection.Input)
                cachedValues[i] = values[i];
        }
        return cachedValues;
    }

    #endregion
    #region Stored Procedures Calls - Unmanaged

    /// <summary>
    ///     Get location descriptions used on logs and displayed on log edits
    /// </summary>
    /// <param name="locs"></param>
    /// <returns>DataTable containing Latitude, Longitude, Description for
    /// each location input as a table.</returns>
    public static DataTable getLocationDescriptions(DataTable locs)
    {

        // SP Def:			[ELD].[get_location_data_access]
        // SP Params:		@locs (table)
        // SP Type:			TABLE
        //    Returns:      		ResultSet


        var SPName = SchemaName + "get_location_data_access"; // Production

        // The name must match the parameter declared by the procedure. The Structured type
        // requires locs to have columns shaped like the procedure's table type.
        var parms = new string[] { "@locs" };
        var pTypes = new SqlDbType[] { SqlDbType.Structured };
        var pValues = new object[] { locs };

        return Execute_SP_DataTable(SPName, parms, pTypes, pValues);

    }




    #endregion
}
}
