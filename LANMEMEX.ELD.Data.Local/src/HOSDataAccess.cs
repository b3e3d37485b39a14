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
    /// Static data-access helpers for hours-of-service rulesets and violation definitions. The
    /// helper methods match those in LocationDataAccess, so a change to one copy must be repeated
    /// in the other.
    /// </summary>
    public static class HOSDataAccess
    {

        #region Private static fields
    
        /// <summary>
        /// Prefixed to every stored procedure name, so it must keep the brackets and the trailing
        /// dot, as in "[ELD].get_hos_ruleset".
        /// </summary>
        private static string schemaName = "[ELD]."; //Production

        private static string SchemaName
        {
            get { return HOSDataAccess.schemaName; }
        }

        private static string ConnectionString
        {
            // Read on every call. A missing "ELD_ConnectionString" entry throws a
            // NullReferenceException at this point.
            get { return ConfigurationManager.ConnectionStrings["ELD_ConnectionString"].ConnectionString; }
        }


        private static MemoryCache Cache { get; set; }

        #endregion
        static HOSDataAccess()
        {
           // A separate instance from the one in LocationDataAccess, even though both are named
           // "ELDCache". Each has its own entries and memory limits.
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
        // An empty, non-null table is returned when the procedure produces no rows.
        var dt = new DataTable();
        using (var Con = new SqlConnection(ConnectionString))
        {
            Con.Open();
            using (var Cmd = new SqlCommand())
            {
                Cmd.CommandType = CommandType.StoredProcedure;
                Cmd.CommandText = SPName;
                Cmd.Connection = Con;

                // parmType and parmValue are indexed in step with parmName and must be at least as
                // long. A null parmName throws.
                if (parmName.Length != 0)
                {
                    for (var i = 0; i <= (parmName.Length - 1); i++)
                    {
                        // A C# null is not sent as SQL NULL, so it is replaced with DBNull.Value.
                        Cmd.Parameters.Add(parmName[i], parmType[i]).Value = parmValue[i] == null ? DBNull.Value : parmValue[i];
                    }
                }

                using (var Da = new SqlDataAdapter(Cmd))
                {
                    // The connection is already open, so Fill leaves it open. Disposal at the end
                    // of the using block releases it even if Fill throws.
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

            // The rows-affected count is ignored.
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
        // The key covers every direction except Output and ReturnValue. For example, (Input 7,
        // Output x) gives "7,". Array elements are joined with no separator, so different arrays
        // can produce the same key.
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
        // ins is overwritten in place for every direction other than Input. cache must be at least
        // as long as ins.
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
        // Only non-Input slots are filled. Input slots stay null so that mergeValues never
        // overwrites caller inputs.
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
    /// Get the hos logic used for the ruleset.
    /// </summary>
    /// <param name="pRulesetId"></param>
    /// <returns>Table of results</returns>
    public static DataTable getHosRuleset(int pRulesetId)
    {

        // SP Def:			[ELD].[get_hos_ruleset]
        // SP Params:		@id int
        // SP Type:			TABLE
        //    Returns:      		ResultSet


        var SPName = SchemaName + "get_hos_ruleset"; // Production

        var parms = new string[] { "@id" };
        var pTypes = new SqlDbType[] { SqlDbType.Int };
        // pRulesetId is a non-nullable int, so the parameter is never sent as NULL. A ruleset id
        // that does not exist comes back as an empty table, not an exception.
        var pValues = new object[] { pRulesetId };

        return Execute_SP_DataTable(SPName, parms, pTypes, pValues);

    }


    /// <summary>
    /// Gets a specific violation definition
    /// </summary>
    /// <param name="pViolationId"></param>
    /// <remarks></remarks>
    /// <returns>Table of results</returns>
    public static DataTable getViolation(int pViolationId)
    {

        // SP Def:			[ELD].[get_violation]
        // SP Params:		@id int
        // SP Type:			TABLE
        //    Returns:      		ResultSet


        var SPName = SchemaName + "get_violation"; // Production

        var parms = new string[] { "@id" };
        var pTypes = new SqlDbType[] { SqlDbType.Int };
        // The id is always sent as a value. A violation id that does not exist yields an empty
        // table from Execute_SP_DataTable.
        var pValues = new object[] { pViolationId };

        return Execute_SP_DataTable(SPName, parms, pTypes, pValues);

    }


    #endregion
    }
}
