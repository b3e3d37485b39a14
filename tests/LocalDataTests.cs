/*
 * Exercises the local-database side of eRODS: repositories read what the static LocalDataAccess
 * calls write, the way eRODS stores a portal refresh and later reads it. States, saved codes per
 * user, the ELD device list and the validation metadata are each written or read against the
 * shared database of the "database" collection, whose tests run one at a time. The vendor and
 * metadata updates take whole tables, so after a refresh the previous rows are gone, as the device
 * list test shows.
 */
using LANMEMEX.ELD.Data.Local;
using LANMEMEX.ELD.Models.Lookups;
using LANMEMEX.ELD.Models.Registration;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace eRODS.Tests
{
    /// <summary>
    /// The jobs on local data, through LocalDataAccess and the repositories as eRODS calls them.
    /// </summary>
    [Collection("database")]
    public class LocalDataTests
    {
        /// <summary>
        /// Builds a new certificate object from the repository's eRODS.crt on every access;
        /// PortalTests passes it to SaveForTransmission.
        /// </summary>
        public static X509Certificate2 PortalCertificate => new X509Certificate2(Path.Combine(SqlServerFixture.RepositoryRoot, "ERODS", "eRODS.crt"));

        [Fact]
        public void StatesComeFromTheDatabase()
        {
            // Each state row read from the database carries its country: IL belongs to US and ON
            // to CA.
            var states = new LocalValidationRepository().GetStates().ToList();

            var illinois = states.Single(x => x.Key == "IL");
            Assert.Equal("Illinois", illinois.Description);
            Assert.Equal("US", illinois.Country.Key);
            Assert.Equal("CA", states.Single(x => x.Key == "ON").Country.Key);
        }

        [Fact]
        public void SavedSafetyOfficialCodeIsKeptPerUser()
        {
            LocalDataAccess.SetSavedSafetyOfficialCode(101, "SO101");
            LocalDataAccess.SetSavedSafetyOfficialCode(102, "SO102");
            // The third call overwrites user 101's code: the last value wins per user and leaves
            // user 102's code alone.
            LocalDataAccess.SetSavedSafetyOfficialCode(101, "SO101B");

            Assert.Equal("SO101B", LocalDataAccess.GetSavedSafetyOfficialCode(101));
            Assert.Equal("SO102", LocalDataAccess.GetSavedSafetyOfficialCode(102));
            // Login falls back to the badge number for a user with no saved code.
            Assert.True(string.IsNullOrWhiteSpace(LocalDataAccess.GetSavedSafetyOfficialCode(999)));
        }

        [Fact]
        public void EldListShowsTheShippedThenTheRefreshedDevices()
        {
            var vendors = new LocalVendorRepository();
            // Before any refresh, the shipped list holds device RL1000 with status ID 5.
            Assert.Contains(vendors.GetELDs(), x => x.ELDIdentifier == "RL1000" && x.Provider.Name == "Prairie Telematics" && x.Status.ID == 5);

            var provider = new Provider { Id = Guid.NewGuid(), Name = "Harbor Devices", PrivateEmail = "eld@harbor.example", Website = "https://harbor.example" };
            // Only the status ID is set here; its description is filled in from the database when
            // the list is read back.
            var device = new Device { Id = Guid.NewGuid(), Provider = provider, ProductName = "HarborLog", Model = "H1", Version = "2.0", ELDIdentifier = "HRB001", ELDRegistrationId = "HB01", Status = new GenericLookupValue { ID = 5 } };
            LocalDataAccess.UpdateVendorInfo(new[] { device }, new[] { provider });

            // Single shows the update replaces the device list instead of adding to it: the
            // shipped RL1000 is gone.
            var eld = Assert.Single(vendors.GetELDs());
            Assert.Equal(device.Id, eld.Id);
            Assert.Equal("Harbor Devices", eld.Provider.Name);
            Assert.Equal("Registered", eld.Status.Description);
            // The provider name is looked up by the device's registration id, HB01, not by its
            // identifier HRB001.
            Assert.Equal("Harbor Devices", vendors.GetELDProviderName("HB01"));
        }

        [Fact]
        public void RefreshedValidationMetadataIsWhatValidationReads()
        {
            // The seven tables as the portal sends them, one lookup value changed.
            var data = Portal.PortalService.ValidationMetadata();
            var values = data.LookupSetValues;
            // Rows are string arrays, so column positions are found by name and the lookup set id
            // is compared as its decimal text.
            int set = Array.IndexOf(values.ColumnNames, "lookup_set_id"), key = Array.IndexOf(values.ColumnNames, "lookup_key");
            values.Data.Single(x => x[set] == ((int)LookupSet.MalfunctionOrDiagnosticCode).ToString() && x[key] == "P")[Array.IndexOf(values.ColumnNames, "lookup_value")] = "Power compliance malfunction (revised)";

            // All seven tables are converted with ToDataTable and passed in this order.
            LocalDataAccess.UpdateValidationMetadata(data.ErorrMessages.ToDataTable(), data.ErrorMessageDescriptions.ToDataTable(), data.RegularExpressions.ToDataTable(),
                data.FileLineValues.ToDataTable(), data.FileLines.ToDataTable(), data.LookupSets.ToDataTable(), data.LookupSetValues.ToDataTable());

            Assert.Equal("Power compliance malfunction (revised)", new LocalValidationRepository().GetGenericLookupValue(LookupSet.MalfunctionOrDiagnosticCode, "P").Description);
            Assert.Equal(data.FileLineValues.Data.Length, Portal.PortalService.ValidationMetadata().FileLineValues.Data.Length);
            // The header ELD info line's first file-line value reads back with its regular
            // expression text.
            var regex = ValidationDataAccess.getFileLineValues((int)LANMEMEX.ELD.Models.CSV.LineType.HeaderSegmentELDInfoLine, "N").Rows[0];
            Assert.Equal("^[A-Z0-9]{4}$", regex["regexp_text"]);
            // Readers of attribute1 must allow DBNull.Value: the first Country lookup value
            // carries none.
            Assert.Equal(DBNull.Value, ValidationDataAccess.getLookupSetValues((int)LookupSet.Country, "N").Rows[0]["attribute1"]);
        }
    }
}
