using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using LANMEMEX.ELD.Models.Registration;

namespace LANMEMEX.ELD.Data.Local
{
    /// <summary>
    /// Static data-access helpers for the program's own local data: settings, the official's saved
    /// code, files waiting for upload to the portal, and the refreshed vendor and validation data.
    /// </summary>
    public static class LocalDataAccess
    {
        private static string schemaName = "[ELD].";

        /// <summary>
        /// Runs a stored procedure of the ELD schema through ValidationDataAccess's helper and
        /// returns its first result set.
        /// </summary>
        private static DataTable Execute_SP_DataTable(string SPName, string[] parmName, SqlDbType[] parmType, object[] parmValue)
        {
            return ValidationDataAccess.Execute_SP_DataTable(schemaName + SPName, parmName, parmType, parmValue);
        }

        public static string GetConfigValue(string key)
        {
            var dt = Execute_SP_DataTable("LOCAL_DATA_ACCESS_GET_CONFIG_VALUE", new[] { "P_CONFIG_KEY" }, new[] { SqlDbType.VarChar }, new object[] { key });
            return dt.Rows.Count == 0 ? null : dt.Rows[0]["config_value"] as string;
        }

        public static void SetConfigValue(string key, string value)
        {
            Execute_SP_DataTable("LOCAL_DATA_ACCESS_SET_CONFIG_VALUE", new[] { "P_CONFIG_KEY", "P_CONFIG_VALUE" }, new[] { SqlDbType.VarChar, SqlDbType.NVarChar }, new object[] { key, value });
        }

        /// <summary>
        /// Keeps an ELD output file for upload at the next login so that only the portal can read
        /// it: a fresh AES key and IV encrypt the contents, and the portal certificate's public key
        /// encrypts the key and the IV.
        /// </summary>
        public static void SaveForTransmission(string body, string fileName, X509Certificate2 cert)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor())
            using (var rsa = cert.GetRSAPublicKey())
            {
                var contents = Encoding.UTF8.GetBytes(body);
                Execute_SP_DataTable("LOCAL_DATA_ACCESS_SAVE_FOR_TRANSMISSION",
                    new[] { "P_ELD_ID", "P_FILE_NAME", "P_CONTENTS_ENC", "P_IV_ENC", "P_KEY_ENC" },
                    new[] { SqlDbType.UniqueIdentifier, SqlDbType.NVarChar, SqlDbType.VarBinary, SqlDbType.VarBinary, SqlDbType.VarBinary },
                    new object[] { Guid.NewGuid(), fileName, encryptor.TransformFinalBlock(contents, 0, contents.Length),
                        rsa.Encrypt(aes.IV, RSAEncryptionPadding.OaepSHA1), rsa.Encrypt(aes.Key, RSAEncryptionPadding.OaepSHA1) });
            }
        }

        /// <summary>
        /// The files waiting for upload: eld_id, file_name, contents_enc, iv_enc, key_enc.
        /// </summary>
        public static DataTable GetPendingELDTransmisisons()
        {
            return Execute_SP_DataTable("LOCAL_DATA_ACCESS_GET_PENDING_OUTPUT_FILES", new string[0], new SqlDbType[0], new object[0]);
        }

        public static void DeletePendingELDTransmission(Guid id)
        {
            Execute_SP_DataTable("LOCAL_DATA_ACCESS_DELETE_PENDING_OUTPUT_FILE", new[] { "P_ELD_ID" }, new[] { SqlDbType.UniqueIdentifier }, new object[] { id });
        }

        /// <summary>
        /// The code the official last set, or null when none is saved.
        /// </summary>
        public static string GetSavedSafetyOfficialCode(int userId)
        {
            var dt = Execute_SP_DataTable("LOCAL_DATA_ACCESS_GET_SO_CODE", new[] { "P_USER_ID" }, new[] { SqlDbType.Int }, new object[] { userId });
            return dt.Rows.Count == 0 ? null : dt.Rows[0]["so_code"] as string;
        }

        public static void SetSavedSafetyOfficialCode(int userId, string code)
        {
            Execute_SP_DataTable("LOCAL_DATA_ACCESS_SET_SO_CODE", new[] { "P_USER_ID", "P_SO_CODE" }, new[] { SqlDbType.Int, SqlDbType.NVarChar }, new object[] { userId, code });
        }

        /// <summary>
        /// Replaces the registered ELDs and their providers with the portal's lists.
        /// </summary>
        public static void UpdateVendorInfo(IEnumerable<Device> elds, IEnumerable<Provider> providers)
        {
            var p = new DataTable();
            foreach (var c in new[] { "vendor_id", "company_name", "email", "public_email", "public_phone", "website" })
                p.Columns.Add(c, c == "vendor_id" ? typeof(Guid) : typeof(string));
            foreach (var x in providers)
                p.Rows.Add(x.Id, x.Name, x.PrivateEmail, x.PublicEmail, x.PublicPhone, x.Website);

            var e = new DataTable();
            e.Columns.Add("eld_id", typeof(Guid));
            e.Columns.Add("vendor_id", typeof(Guid));
            foreach (var c in new[] { "device_name", "model_number", "software_version", "eld_identifier", "eld_registration_id" })
                e.Columns.Add(c, typeof(string));
            e.Columns.Add("status_id", typeof(int));
            e.Columns.Add("revoke_reason", typeof(string));
            foreach (var x in elds)
                e.Rows.Add(x.Id, x.Provider.Id, x.ProductName, x.Model, x.Version, x.ELDIdentifier, x.ELDRegistrationId, x.Status.ID, x.RevokeReason);

            Execute_SP_DataTable("LOCAL_DATA_ACCESS_UPDATE_VENDOR_INFO", new[] { "@providers", "@elds" }, new[] { SqlDbType.Structured, SqlDbType.Structured }, new object[] { p, e });
        }

        /// <summary>
        /// Replaces the seven validation tables with the portal's; each table's columns are in the
        /// order of the local table.
        /// </summary>
        public static void UpdateValidationMetadata(DataTable errorMessages, DataTable errorMessageDescriptions, DataTable regularExpressions, DataTable fileLineValues, DataTable fileLines, DataTable lookupSets, DataTable lookupSetValues)
        {
            Execute_SP_DataTable("LOCAL_DATA_ACCESS_UPDATE_VALIDATION_METADATA",
                new[] { "@errorMessages", "@errorMessageDescriptions", "@regularExpressions", "@fileLineValues", "@fileLines", "@lookupSets", "@lookupSetValues" },
                Enumerable.Repeat(SqlDbType.Structured, 7).ToArray(),
                new object[] { errorMessages, errorMessageDescriptions, regularExpressions, fileLineValues, fileLines, lookupSets, lookupSetValues });
        }
    }
}
