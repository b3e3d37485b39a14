/*
 * Reads and maintains validation reference data (lookup sets and their values, regular-expression
 * definitions, file lines and their values, error messages and descriptions), driver violation
 * data and registered ELD records by calling SQL Server stored procedures. Each public method
 * builds three parallel arrays of parameter names, SqlDbTypes and values, and prefixes the
 * procedure name with SchemaName. Reads pass these arrays to Execute_SP_DataTable, which returns a
 * DataTable, and writes pass them to Execute_SP_Only. Both helpers open a new connection from the
 * configured connection string on each call, so calls share no connection or transaction. The
 * private helpers getParamHash, cacheValues and mergeValues work on parameter values by their
 * ParameterDirection, building a key string and splitting or restoring non-input slots.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Runtime.Caching;

namespace LANMEMEX.ELD.Data.Local
{
    /// <summary>
    /// Because the class is static, its only state is the schema prefix and the cache set in the
    /// static constructor, and every caller in the process shares them.
    /// </summary>
    public static class ValidationDataAccess
    {
        /// <summary>
        /// Bracketed schema name with a trailing dot, placed in front of every SPName constant; for
        /// example "[ELD]." + "VALIDATION_DATA_ACCESS_GET_ELDS" gives
        /// "[ELD].VALIDATION_DATA_ACCESS_GET_ELDS".
        /// </summary>
        private static string schemaName;

        /// <summary>
        /// Runs once, before any static member is first used, so SchemaName and Cache are set
        /// before any procedure call builds its name.
        /// </summary>
        static ValidationDataAccess()
        {
            schemaName = "[ELD].";
            // Passing null as the configuration gives the named MemoryCache its default memory and
            // polling settings.
            Cache = new MemoryCache("ELDCache", null);
        }

        static string SchemaName
        {
            get { return schemaName; }
        }

        /// <summary>
        /// Read from configuration on every access rather than stored, so each call to either
        /// execute helper looks up "ELD_ConnectionString" again. If that entry is missing, the
        /// indexer returns null and reading ConnectionString from it throws NullReferenceException.
        /// </summary>
        static string ConnectionString
        {
            get
            {
                return ConfigurationManager.ConnectionStrings["ELD_ConnectionString"].ConnectionString;
            }
        }

        static MemoryCache Cache{ get; set; }

        /// <summary>
        /// Runs a stored procedure and loads its first result set into a new DataTable. The three
        /// arrays are matched by index, so parmType and parmValue must each be at least as long as
        /// parmName, or the loop throws IndexOutOfRangeException. A procedure that returns no rows
        /// yields an empty table, not null.
        /// </summary>
        internal static DataTable Execute_SP_DataTable(
            string SPName,
            string[] parmName,
            SqlDbType[] parmType,
            object[] parmValue)
        {
            DataTable dt = new DataTable();

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = SPName;
                    cmd.Connection = conn;

                    // Parameterless procedures pass zero-length arrays, and in that case no
                    // parameters are added.
                    if (parmName.Length != 0)
                    {
                        for (int x = 0; x <= parmName.Length - 1; x++)
                        {
                            // DBNull.Value is how ADO.NET sends SQL NULL, so a null argument such
                            // as an empty decimal? reaches the procedure as NULL instead of being
                            // left unset.
                            cmd.Parameters.Add(parmName[x], parmType[x]).Value = parmValue[x] ?? DBNull.Value;
                        }
                    }

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        // Fill uses the connection that is already open and leaves it open, so the
                        // using block and Close remain responsible for releasing it.
                        da.Fill(dt);
                    }
                }
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Runs a stored procedure only for its effect and discards any rows or affected-row count.
        /// It matches the three arrays by index and turns nulls into DBNull in the same way as
        /// Execute_SP_DataTable.
        /// </summary>
        static void Execute_SP_Only(
            string SPName,
            string[] parmName,
            SqlDbType[] parmType,
            object[] parmValue)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = SPName;
                cmd.Connection = conn;

                if (parmName.Length != 0)
                {
                    for (int x = 0; x <= parmName.Length - 1; x++)
                    {
                        cmd.Parameters.Add(parmName[x], parmType[x]).Value = parmValue[x] ?? DBNull.Value;
                    }
                }

                // Any SqlException raised by the procedure propagates to the public caller, and
                // the using block still disposes the connection.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gets the hashed version of the param values
        /// </summary>
        static string getParamHash(ParameterDirection[] dir, object[] values)
        {
            string hash = "";
            // Builds a comma-terminated string from the values whose direction is Input or
            // InputOutput, in order. Output and ReturnValue slots are skipped, and dir must be at
            // least as long as values. Example: dir {Input, Output, Input} with values {5, null,
            // new[] {"a", null}} gives "5," then nothing for the Output slot, then "a{<%null%>},",
            // for "5,a{<%null%>},".
            for (int i = 0; i < values.Length; i++)
            {
                //if not output param or  ret val  then add to hash
                if (!(dir[i] == ParameterDirection.Output || dir[i] == ParameterDirection.ReturnValue))
                {
                    // test for null
                    if (values[i] == null) { hash += "{<%null%>}"; }
                    // test for array
                    else if (values[i].GetType().IsArray)
                    {
                        // Arrays are expanded element by element so the text depends on their
                        // contents instead of on the type name that ToString returns for an array.
                        Array a = (Array)values[i];
                        // Elements are joined with no separator, and a null element uses the same
                        // marker as a null top-level value.
                        foreach (object o in a) { hash += (o == null) ? "{<%null%>}" : o.ToString(); }
                    }
                    // string and everything else
                    else { hash += values[i].ToString(); }

                    // The comma is added only for included values, so an empty values array, or
                    // one holding only output slots, returns "".
                    hash += ",";
                }
            }
            return hash;
        }

        /// <summary>
        /// Merges two object arrays, using the directions array to take the outputs from the cache and the
        /// inputs from the input array... 
        /// </summary>
        static object[] mergeValues(object[] ins, object[] cache, ParameterDirection[] dir)
        {
            // loop over all of the values
            for (int i = 0; i < ins.Length; i++)
            {
                // Writes into ins itself and returns that same array, so the caller's array is
                // changed. Every direction other than Input (InputOutput, Output, ReturnValue) is
                // taken from cache. Example: dir {Input, Output}, ins {7, null}, cache {null, 42}
                // gives {7, 42}. cache must be at least as long as ins.
                if (dir[i] != ParameterDirection.Input) ins[i] = cache[i];
            }
            return ins;
        }

        /// <summary>
        /// Stores "cachable" values, caching any output values... 
        /// </summary>
        static object[] cacheValues(object[] values, ParameterDirection[] dir)
        {
            // Returns a new array the same length as values, so mergeValues can later index it
            // position by position. Input slots stay null and the other directions are copied by
            // reference.
            object[] cachedValues = new object[values.Length];

            for (int i = 0; i < values.Length; i++)
            {
                if (dir[i] != ParameterDirection.Input) cachedValues[i] = values[i];
            }
            return cachedValues;
        }

        /// <summary>
        /// Procedure names without the schema prefix. Each value must match the database object
        /// name exactly, character for character, because it is sent verbatim as CommandText.
        /// </summary>
        static class SPName
        {
            public const string getDataTypes = "VALIDATION_DATA_ACCESS_GET_DATA_TYPES";
            public const string getLookupSets = "VALIDATION_DATA_ACCESS_GET_LOOKUP_SETS";
            public const string getLookupSet = "VALIDATION_DATA_ACCESS_GET_LOOKUP_SET";
            public const string activateLookupSet = "VALIDATION_DATA_ACCESS_ACTIVATE_LOOKUP_SET";
            public const string getLookupSetValues = "VALIDATION_DATA_ACCESS_GET_LOOKUP_SET_VALUES";
            public const string getLookupSetValue = "VALIDATION_DATA_ACCESS_GET_LOOKUP_SET_VALUE";
            public const string upsertLookupSetValue = "VALIDATION_DATA_ACCESS_UPSERT_LOOKUP_SET_VALUE";
            public const string activateLookupSetValue = "VALIDATION_DATA_ACCESS_ACTIVATE_LOOKUP_SET_VALUE";
            public const string getRegexpDefintiions = "VALIDATION_DATA_ACCESS_GET_REGEXP_DEFINTIIONS";
            public const string getRegexpDefinition = "VALIDATION_DATA_ACCESS_GET_GET_REGEXP_DEFINITION";
            public const string upsertRegexpDefinition = "VALIDATION_DATA_ACCESS_UPSERT_REGEXP_DEFINITION";
            public const string activateRegexpDefinition = "VALIDATION_DATA_ACCESS_ACTIVATE_REGEXP_DEFINITION";
            public const string getFileLines = "VALIDATION_DATA_ACCESS_GET_FILE_LINES";
            public const string getFileLine = "VALIDATION_DATA_ACCESS_GET_FILE_LINE";
            public const string upsertFileLine = "VALIDATION_DATA_ACCESS_UPSERT_FILE_LINE";
            public const string activateFileLine = "VALIDATION_DATA_ACCESS_ACTIVATE_FILE_LINE";
            public const string getFileLineValues = "VALIDATION_DATA_ACCESS_GET_FILE_LINE_VALUES";
            public const string getFileLineValue = "VALIDATION_DATA_ACCESS_GET_FILE_LINE_VALUE";
            public const string upsertFileLineValue = "VALIDATION_DATA_ACCESS_UPSERT_FILE_LINE_VALUE";
            public const string activateFileLineValue = "VALIDATION_DATA_ACCESS_ACTIVATE_FILE_LINE_VALUE";
            public const string getErrorMessages = "VALIDATION_DATA_ACCESS_GET_ERROR_MESSAGES";
            public const string getErrorMessage = "VALIDATION_DATA_ACCESS_GET_ERROR_MESSAGE";
            public const string upsertErrorMessage = "VALIDATION_DATA_ACCESS_UPSERT_ERROR_MESSAGE";
            /// <summary>
            /// Holds the same procedure name as upsertErrorMessage, which is why the two public
            /// methods call the same procedure.
            /// </summary>
            public const string upsertErrorMessageConnected = "VALIDATION_DATA_ACCESS_UPSERT_ERROR_MESSAGE";
            public const string activateErrorMessage = "VALIDATION_DATA_ACCESS_ACTIVATE_ERROR_MESSAGE";
            public const string getErrorMessageDescriptions = "VALIDATION_DATA_ACCESS_GET_ERROR_MESSAGE_DESCRIPTIONS";
            public const string getErrorMessageDescription = "VALIDATION_DATA_ACCESS_GET_ERROR_MESSAGE_DESCRIPTION";
            public const string upsertErrorMessageDesc = "VALIDATION_DATA_ACCESS_UPSERT_ERROR_MESSAGE_DESC";
            public const string activateErrorMessageDesc = "VALIDATION_DATA_ACCESS_ACTIVATE_ERROR_MESSAGE_DESC";
            public const string getDriverViolationParameterData = "VALIDATION_DATA_ACCESS_DRIVER_VIOLATION";
            public const string getDriverViolationMessage = "VALIDATION_DATA_ACCESS_VIOLATION_TYPE";
            public const string getEldProviderName = "VALIDATION_DATA_ACCESS_GET_ELD_PROVIDER_NAME";
            public const string getElds = "VALIDATION_DATA_ACCESS_GET_ELDS";
            public const string checkEldStatus = "VALIDATION_DATA_ACCESS_CHECK_ELD_STATUS";
        }

        // Data Type List
        public static DataTable getDataTypes()
        {
            //  SQL Server allows you to create more than one database within a server. Within a database, SQL Server allows you to create named groupings of objects (schemas)
            string SP = SchemaName + SPName.getDataTypes;
            // Zero-length arrays mean no parameters are added to the command.
            string[] Param = new string[0];
            SqlDbType[] ParamType = new SqlDbType[0];
            object[] Value = new object[0];
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        // lookup set master data
        public static DataTable getLookupSets(string pIncludeInactive)
        {
            string SP = SchemaName + SPName.getLookupSets;
            // The include-inactive flag is sent as a VarChar string, and the procedure decides how
            // to read it. A null argument is sent as NULL.
            string[] Param = new string[] { "P_INCLUDE_INACTIVE" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.VarChar };
            object[] Value = new object[] { pIncludeInactive };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        public static DataTable getLookupSet(decimal? pLookupSetId)
        {
            // Returns every row the procedure yields for the given id. A null id is sent as NULL,
            // and if nothing matches the table has zero rows.
            string SP = SchemaName + SPName.getLookupSet;
            string[] Param = new string[] { "P_LOOKUP_SET_ID" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal };
            object[] Value = new object[] { pLookupSetId };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        /// <summary>
        /// The active flag is passed through as text with no check here, so the procedure alone
        /// decides which values it accepts.
        /// </summary>
        public static void activateLookupSet(decimal? pLookupSetId, String pActiveFlag)
        {
            string SP = SchemaName + SPName.activateLookupSet;
            string[] Param = new string[] { "P_LOOKUP_SET_ID", "P_ACTIVE_FLAG" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.VarChar };
            object[] Value = new object[] { pLookupSetId, pActiveFlag };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }

        // lookup set value master data & maintenance
        public static DataTable getLookupSetValues(decimal? pLookupSetId, string pIncludeInactive)
        {
            // Sends both the parent lookup set id and the inactive flag, so the rows are limited
            // to one set.
            string SP = SchemaName + SPName.getLookupSetValues;
            string[] Param = new string[] { "P_LOOKUP_SET_ID", "P_INCLUDE_INACTIVE" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.VarChar };
            object[] Value = new object[] { pLookupSetId, pIncludeInactive };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        public static DataTable getLookupSetValue(decimal? pValueId)
        {
            // Calls the same procedure as the overload below but sends only P_VALUE_ID, so the
            // procedure must handle either parameter set.
            string SP = SchemaName + SPName.getLookupSetValue;
            string[] Param = new string[] { "P_VALUE_ID" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal };
            object[] Value = new object[] { pValueId };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        public static DataTable getLookupSetValue(decimal? pLookupSetId, string pKey)
        {
            // Looks a value up by its set and key instead of by id, using the same procedure as
            // the id-based overload.
            string SP = SchemaName + SPName.getLookupSetValue;
            string[] Param = new string[] { "P_LOOKUP_SET_ID", "P_KEY" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.VarChar };
            object[] Value = new object[] { pLookupSetId, pKey };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        public static void upsertLookupSetValue(decimal? pValueId,
                                                decimal? pLookupSetId,
                                                string pKey,
                                                string pDescription,
                                                string pAttribute1,
                                                string pAttribute2,
                                                string pAttribute3,
                                                string pAttribute4,
                                                string pAttribute5)
        {
            // The nine parameter names, types and values are parallel, so adding or reordering one
            // argument means changing all three arrays at the same index. Null ids and attributes
            // are sent as NULL.
            string SP = SchemaName + SPName.upsertLookupSetValue;
            string[] Param = new string[] { "P_VALUE_ID", "P_LOOKUP_SET_ID", "P_KEY", "P_DESCRIPTION", "P_ATTRIBUTE1", "P_ATTRIBUTE2", "P_ATTRIBUTE3", "P_ATTRIBUTE4", "P_ATTRIBUTE5" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.Decimal, SqlDbType.VarChar, SqlDbType.VarChar, SqlDbType.VarChar, SqlDbType.VarChar, SqlDbType.VarChar, SqlDbType.VarChar, SqlDbType.VarChar };
            object[] Value = new object[] { pValueId, pLookupSetId, pKey, pDescription, pAttribute1, pAttribute2, pAttribute3, pAttribute4, pAttribute5 };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }
        public static void activateLookupSetValue(String pValueId, String pActiveFlag)
        {
            // Unlike the other activate methods, the value id here is a string sent as VarChar
            // instead of a Decimal.
            string SP = SchemaName + SPName.activateLookupSetValue;
            string[] Param = new string[] { "P_VALUE_ID", "P_ACTIVE_FLAG" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.VarChar, SqlDbType.VarChar };
            object[] Value = new object[] { pValueId, pActiveFlag };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }

        // regexp definition master data
        public static DataTable getRegexpDefintiions(string pIncludeInactive)
        {
            // Passes only the inactive flag; the procedure decides which definitions to return.
            string SP = SchemaName + SPName.getRegexpDefintiions;
            string[] Param = new string[] { "P_INCLUDE_INACTIVE" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.VarChar };
            object[] Value = new object[] { pIncludeInactive };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        public static DataTable getRegexpDefinition(decimal? pRegexpId)
        {
            // Fetches one definition by id, and a null id is sent as NULL.
            string SP = SchemaName + SPName.getRegexpDefinition;
            string[] Param = new string[] { "P_REGEXP_ID" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal };
            object[] Value = new object[] { pRegexpId };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        public static void upsertRegexpDefinition(decimal? pRegexpId, string pDescription, string pRegexpText)
        {
            // The regular-expression text is sent as VarChar without being checked or compiled
            // here.
            string SP = SchemaName + SPName.upsertRegexpDefinition;
            string[] Param = new string[] { "P_REGEXP_ID", "P_DESCRIPTION", "P_REGEXP_TEXT" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.VarChar, SqlDbType.VarChar };
            object[] Value = new object[] { pRegexpId, pDescription, pRegexpText };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }

        public static void activateRegexpDefinition(decimal? pRegexpId, String pActiveFlag)
        {
            // Sends the definition id as Decimal and the flag as VarChar.
            string SP = SchemaName + SPName.activateRegexpDefinition;
            string[] Param = new string[] { "P_REGEXP_ID", "P_ACTIVE_FLAG" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.VarChar };
            object[] Value = new object[] { pRegexpId, pActiveFlag };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }

        // validatation file line master data
        public static DataTable getFileLines(string pIncludeInactive)
        {
            // Same pattern as the other list reads: a single VarChar inactive flag.
            string SP = SchemaName + SPName.getFileLines;
            string[] Param = new string[] { "P_INCLUDE_INACTIVE" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.VarChar };
            object[] Value = new object[] { pIncludeInactive };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        public static DataTable getFileLine(decimal? pLineId)
        {
            // A null line id is sent as NULL, and no matching row gives an empty table.
            string SP = SchemaName + SPName.getFileLine;
            string[] Param = new string[] { "P_LINE_ID" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal };
            object[] Value = new object[] { pLineId };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        public static void upsertFileLine(decimal? pLineId, string pDescription, string pRequired)
        {
            // The required flag is text, not a bool, and is forwarded unchanged.
            string SP = SchemaName + SPName.upsertFileLine;
            string[] Param = new string[] { "P_LINE_ID", "P_DESCRIPTION", "P_REQUIRED" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.VarChar, SqlDbType.VarChar };
            object[] Value = new object[] { pLineId, pDescription, pRequired };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }

        public static void activateFileLine(decimal? pLineId, String pActiveFlag)
        {
            // Sends the line id as Decimal and the flag as VarChar.
            string SP = SchemaName + SPName.activateFileLine;
            string[] Param = new string[] { "P_LINE_ID", "P_ACTIVE_FLAG" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.VarChar };
            object[] Value = new object[] { pLineId, pActiveFlag };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }

        // file line value
        public static DataTable getFileLineValues(decimal? pLineId, string pIncludeInactive)
        {
            // Scoped to one file line by P_LINE_ID together with the inactive flag.
            string SP = SchemaName + SPName.getFileLineValues;
            string[] Param = new string[] { "P_LINE_ID", "P_INCLUDE_INACTIVE" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.VarChar };
            object[] Value = new object[] { pLineId, pIncludeInactive };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        public static DataTable getFileLineValue(decimal? pValueId)
        {
            // Fetches one file line value by its id.
            string SP = SchemaName + SPName.getFileLineValue;
            string[] Param = new string[] { "P_VALUE_ID" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal };
            object[] Value = new object[] { pValueId };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        public static void upsertFileLineValue(decimal? pValueId,
                                               decimal? pLineId,
                                               string pDescription,
                                               decimal? pPosition,
                                               string pRequired,
                                               decimal? pMin,
                                               decimal? pMax,
                                               decimal? pRegexpId,
                                               decimal? pLookupId,
                                               decimal? pDataTypeId,
                                               decimal? pRequiredErrorMessageId,
                                               decimal? pLengthErrorMessageId,
                                               decimal? pRegexpErrorMessageId,
                                               decimal? pLookupErrorMessageId,
                                               decimal? pDataTypeErrorMessageId)
        {
            // Fifteen parallel entries; position, min and max are sent as Decimal and only the
            // description and required flag as VarChar. Each error-message id matches one kind of
            // check (required, length, regexp, lookup, data type), and any of them may be null,
            // which is sent as NULL.
            string SP = SchemaName + SPName.upsertFileLineValue;
            string[] Param = new string[] { "P_VALUE_ID", "P_LINE_ID", "P_DESCRIPTION", "P_POSITION", "P_REQUIRED", "P_MIN", "P_MAX", "P_REGEXP_ID", "P_LOOKUP_ID", "P_DATA_TYPE_ID", "P_REQUIRED_ERROR_MESSAGE_ID", "P_LENGTH_ERROR_MESSAGE_ID", "P_REGEXP_ERROR_MESSAGE_ID", "P_LOOKUP_ERROR_MESSAGE_ID", "P_DATA_TYPE_ERROR_MESSAGE_ID" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.Decimal, SqlDbType.VarChar, SqlDbType.Decimal, SqlDbType.VarChar, SqlDbType.Decimal, SqlDbType.Decimal, SqlDbType.Decimal, SqlDbType.Decimal, SqlDbType.Decimal, SqlDbType.Decimal, SqlDbType.Decimal, SqlDbType.Decimal, SqlDbType.Decimal, SqlDbType.Decimal };
            object[] Value = new object[] { pValueId, pLineId, pDescription, pPosition, pRequired, pMin, pMax, pRegexpId, pLookupId, pDataTypeId, pRequiredErrorMessageId, pLengthErrorMessageId, pRegexpErrorMessageId, pLookupErrorMessageId, pDataTypeErrorMessageId };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }
        public static void activateFileLineValue(decimal? pValueId, String pActiveFlag)
        {
            // Sends the value id as Decimal and the flag as VarChar.
            string SP = SchemaName + SPName.activateFileLineValue;
            string[] Param = new string[] { "P_VALUE_ID", "P_ACTIVE_FLAG" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.VarChar };
            object[] Value = new object[] { pValueId, pActiveFlag };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }

        // error message
        public static DataTable getErrorMessages(string pIncludeInactive)
        {
            // Lists error messages, filtered by the VarChar inactive flag.
            string SP = SchemaName + SPName.getErrorMessages;
            string[] Param = new string[] { "P_INCLUDE_INACTIVE" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.VarChar };
            object[] Value = new object[] { pIncludeInactive };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        public static DataTable getErrorMessage(decimal? pErrorMessageId)
        {
            // Fetches one error message by id.
            string SP = SchemaName + SPName.getErrorMessage;
            string[] Param = new string[] { "P_ERROR_MESSAGE_ID" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal };
            object[] Value = new object[] { pErrorMessageId };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        /// <summary>
        /// This and upsertErrorMessageConnected send identical parameters to the same procedure.
        /// </summary>
        public static void upsertErrorMessage(decimal? pErrorMessageId, decimal? pDescriptionId, string pDetail)
        {
            // The description is linked by P_DESCRIPTION_ID, so it refers to a row managed by
            // upsertErrorMessageDesc.
            string SP = SchemaName + SPName.upsertErrorMessage;
            string[] Param = new string[] { "P_ERROR_MESSAGE_ID", "P_DESCRIPTION_ID", "P_DETAIL" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.Decimal, SqlDbType.VarChar };
            object[] Value = new object[] { pErrorMessageId, pDescriptionId, pDetail };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }

        public static void upsertErrorMessageConnected(decimal? pErrorMessageId, decimal? pDescriptionId, string pDetail)
        {

            string SP = SchemaName + SPName.upsertErrorMessageConnected;
            string[] Param = new string[] { "P_ERROR_MESSAGE_ID", "P_DESCRIPTION_ID", "P_DETAIL" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.Decimal, SqlDbType.VarChar };
            object[] Value = new object[] { pErrorMessageId, pDescriptionId, pDetail };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }

        public static void activateErrorMessage(decimal? pErrorMessageId, String pActiveFlag)
        {
            // Sends the message id as Decimal and the flag as VarChar.
            string SP = SchemaName + SPName.activateErrorMessage;
            string[] Param = new string[] { "P_ERROR_MESSAGE_ID", "P_ACTIVE_FLAG" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.VarChar };
            object[] Value = new object[] { pErrorMessageId, pActiveFlag };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }

        // error message description
        public static DataTable getErrorMessageDescriptions(string pIncludeInactive)
        {
            // Lists error message descriptions, filtered by the VarChar inactive flag.
            string SP = SchemaName + SPName.getErrorMessageDescriptions;
            string[] Param = new string[] { "P_INCLUDE_INACTIVE" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.VarChar };
            object[] Value = new object[] { pIncludeInactive };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        public static DataTable getErrorMessageDescription(decimal? pDescriptionId)
        {
            // Fetches one description by id.
            string SP = SchemaName + SPName.getErrorMessageDescription;
            string[] Param = new string[] { "P_DESCRIPTION_ID" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal };
            object[] Value = new object[] { pDescriptionId };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        public static void upsertErrorMessageDesc(decimal? pDescriptionId, string pDescription)
        {
            // Sends the description id and text to the description upsert procedure.
            string SP = SchemaName + SPName.upsertErrorMessageDesc;
            string[] Param = new string[] { "P_DESCRIPTION_ID", "P_DESCRIPTION" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.VarChar };
            object[] Value = new object[] { pDescriptionId, pDescription };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }

        public static void activateErrorMessageDesc(decimal? pDescriptionId, String pActiveFlag)
        {
            // Sends the description id as Decimal and the flag as VarChar.
            string SP = SchemaName + SPName.activateErrorMessageDesc;
            string[] Param = new string[] { "P_DESCRIPTION_ID", "P_ACTIVE_FLAG" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.Decimal, SqlDbType.VarChar };
            object[] Value = new object[] { pDescriptionId, pActiveFlag };
            Execute_SP_Only(SP, Param, ParamType, Value);
        }
        /// <summary>
        /// Takes no arguments and returns the procedure's whole first result set.
        /// </summary>
        public static DataTable getDriverViolationParameterData()
        {
            string SP = SchemaName + SPName.getDriverViolationParameterData;
            string[] Param = new string[0];
            SqlDbType[] ParamType = new SqlDbType[0];
            object[] Value = new object[0];
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }
        /// <summary>
        /// Like the method above, it calls its procedure with zero-length arrays.
        /// </summary>
        public static DataTable getDriverViolationMessage()
        {
            string SP = SchemaName + SPName.getDriverViolationMessage;
            string[] Param = new string[0];
            SqlDbType[] ParamType = new SqlDbType[0];
            object[] Value = new object[0];
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        // registered ELDs and their providers
        public static string getEldProviderName(string pEldRegistrationId)
        {
            // Reads only the first column of the first row.
            string SP = SchemaName + SPName.getEldProviderName;
            string[] Param = new string[] { "P_ELD_REGISTRATION_ID" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.VarChar };
            object[] Value = new object[] { pEldRegistrationId };
            DataTable dt = Execute_SP_DataTable(SP, Param, ParamType, Value);
            // Returns null when no row comes back, and also when that cell is DBNull or any
            // non-string type, because "as string" gives null for those.
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0] as string;
        }

        /// <summary>
        /// An empty pEldRegistrationId lists every registered ELD.
        /// </summary>
        public static DataTable getElds(string pEldRegistrationId)
        {
            // The registration id is sent unchanged; a null argument is sent as NULL.
            string SP = SchemaName + SPName.getElds;
            string[] Param = new string[] { "P_ELD_REGISTRATION_ID" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.VarChar };
            object[] Value = new object[] { pEldRegistrationId };
            return Execute_SP_DataTable(SP, Param, ParamType, Value);
        }

        /// <summary>
        /// Returns the ELDStatus number of the device; the check flags are "Y" or "N".
        /// </summary>
        public static object checkEldStatus(string pEldRegistrationId, string pEldId, string pCertificate, string pCheckExpiration, string pCheckSuspension, string pCheckRevocation, string pCheckDecertification)
        {
            // The four check flags are forwarded as separate VarChar parameters, in the same order
            // as the arrays below.
            string SP = SchemaName + SPName.checkEldStatus;
            string[] Param = new string[] { "P_ELD_REGISTRATION_ID", "P_ELD_ID", "P_CERTIFICATE", "P_CHECK_EXPIRATION", "P_CHECK_SUSPENSION", "P_CHECK_REVOCATION", "P_CHECK_DECERTIFICATION" };
            SqlDbType[] ParamType = new SqlDbType[] { SqlDbType.VarChar, SqlDbType.VarChar, SqlDbType.VarChar, SqlDbType.VarChar, SqlDbType.VarChar, SqlDbType.VarChar, SqlDbType.VarChar };
            object[] Value = new object[] { pEldRegistrationId, pEldId, pCertificate, pCheckExpiration, pCheckSuspension, pCheckRevocation, pCheckDecertification };
            // Returns the first cell unconverted, so the caller gets whatever type the procedure
            // returns, including DBNull. If the procedure returns no rows, Rows[0] throws
            // IndexOutOfRangeException.
            return Execute_SP_DataTable(SP, Param, ParamType, Value).Rows[0][0];
        }
    }
}
