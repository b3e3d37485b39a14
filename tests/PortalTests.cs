/*
 * Calls the running portal through ERODSServiceClient as the fixture's first user and replays the
 * flows eRODS uses. These are uploading queued encrypted files, refreshing vendor and validation
 * data into the local database, polling, searching, loading records valid and in error, fetching
 * original files, preserving a record and offering updates. xUnit creates one PortalFixture for
 * the class and hands it to each instance, so records submitted by one test stay on the portal for
 * the others. Tests that submit give their file a safety-official code of their own, so they can
 * find exactly their record again.
 */
using LANMEMEX.ELD.Data.Local;
using LANMEMEX.ELD.Infrastructure.ServiceAccess;
using LANMEMEX.ELD.Models;
using LANMEMEX.ELD.Models.Lookups;
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace eRODS.Tests
{
    /// <summary>
    /// The jobs that talk to the portal, through ERODSServiceClient as eRODS calls it.
    /// </summary>
    [Collection("database")]
    public class PortalTests : IClassFixture<PortalFixture>
    {
        private readonly PortalFixture portal;
        /// <summary>
        /// Read once; the portal's files folder holds a copy of the same file, so bodies can be
        /// compared as text.
        /// </summary>
        private static readonly string ValidBody = File.ReadAllText(OpenFileTests.DataFile("ELD_valid.csv"));

        public PortalTests(PortalFixture portal)
        {
            this.portal = portal;
        }

        /// <summary>
        /// A new client per call, with the user name and password of the fixture's first users.csv
        /// line.
        /// </summary>
        private static ERODSServiceClient Client()
        {
            var client = new ERODSServiceClient();
            client.ClientCredentials.UserName.UserName = "jsafety";
            client.ClientCredentials.UserName.Password = "Secret-1";
            return client;
        }

        /// <summary>
        /// Searches by the safety-official code alone; the other criteria stay unset.
        /// </summary>
        private static Header[] SearchByCode(ERODSServiceClient client, string code) => client.Search(new SearchRequest { InspectorKey = code }).Results;

        [Fact]
        public void PendingUploadsReachThePortalAtLogin()
        {
            // Swapping the code after the ELD identifier to SO7777 marks this upload so
            // SearchByCode finds only it; the test compares the portal's copy with
            // FixELDOutputFile's result.
            var body = LANMEMEX.ELD.Models.CSV.File.FixELDOutputFile(ValidBody.Replace("A1B2C3D4E5,SO1234,", "A1B2C3D4E5,SO7777,"));
            // Encrypts the body with the portal certificate and stores it as a pending row in the
            // local database.
            LocalDataAccess.SaveForTransmission(body, "pending.csv", LocalDataTests.PortalCertificate);
            var client = Client();
            Assert.Equal("SO1234", client.GetUser().BadgeNumber);
            // The idle check keeps the client while the session lives.
            Assert.True(client.CheckSession());

            // As Login does it: each pending file is sent, then deleted.
            foreach (DataRow row in LocalDataAccess.GetPendingELDTransmisisons().Rows)
            {
                client.SaveEncryptedELDFile(new EncryptedELDOutputFile
                {
                    FileName = row.Field<string>("file_name"),
                    Contents = row.Field<byte[]>("contents_enc"),
                    IV = row.Field<byte[]>("iv_enc"),
                    Key = row.Field<byte[]>("key_enc")
                });
                // Each row is deleted only after its send has returned, so a send that throws
                // leaves the file queued.
                LocalDataAccess.DeletePendingELDTransmission(row.Field<Guid>("eld_id"));
            }

            Assert.Empty(LocalDataAccess.GetPendingELDTransmisisons().Rows);
            // Single holds because only this upload carries SO7777.
            var uploaded = client.GetELDOutputFile(new GetERODRequest { Id = SearchByCode(client, "SO7777").Single().Id.Value });
            Assert.Equal("pending.csv", uploaded.FileName);
            // The portal hands back exactly the body that was encrypted and queued.
            Assert.Equal(body, uploaded.FileBody);
        }

        [Fact]
        public void ProviderAndMetadataRefreshLandsInTheLocalDatabase()
        {
            // The local copies differ from the portal's before the refresh.
            LocalDataAccess.UpdateVendorInfo(new LANMEMEX.ELD.Models.Registration.Device[0], new LANMEMEX.ELD.Models.Registration.Provider[0]);
            var client = Client();
            // GetUser runs first, as at login, before the refresh calls.
            client.GetUser();

            // As Login does it.
            var updateResponse = client.GetELDProviderFile();
            // The portal's device list replaces the emptied local one.
            LocalDataAccess.UpdateVendorInfo(updateResponse.ELDs, updateResponse.Providers);
            var data = client.GetValidationMetadataUpdate();
            LocalDataAccess.UpdateValidationMetadata(data.ErorrMessages.ToDataTable(), data.ErrorMessageDescriptions.ToDataTable(), data.RegularExpressions.ToDataTable(),
                data.FileLineValues.ToDataTable(), data.FileLines.ToDataTable(), data.LookupSets.ToDataTable(), data.LookupSetValues.ToDataTable());
            // The refresh time is stored as Unix seconds in text form.
            LocalDataAccess.SetConfigValue("last_db_update", DateTimeOffset.Now.ToUnixTimeSeconds().ToString());

            Assert.Equal(new[] { "RL1000", "RL2000", "SHORE7" }, new LocalVendorRepository().GetELDs().Select(x => x.ELDIdentifier).OrderBy(x => x));
            // The stored time must fall within the last 60 seconds.
            Assert.InRange(long.Parse(LocalDataAccess.GetConfigValue("last_db_update")), DateTimeOffset.Now.ToUnixTimeSeconds() - 60, DateTimeOffset.Now.ToUnixTimeSeconds());
        }

        [Fact]
        public void PollReturnsWhatWasSentToTheOfficial()
        {
            // A LastPoll one month back takes in the valid file the fixture placed at start.
            var response = Client().Poll(new PollRequest { InspectorKey = "SO1234", LastPoll = DateTime.Now.AddMonths(-1) });

            // What the Poll window lists, and the id that opens it.
            var header = Assert.Single(response.Results, x => x.Driver.FullName == "John Smith");
            Assert.Equal("Prairie Freight (U.S. DOT# 1234567)", header.Carrier);
            Assert.Equal("S12345678", header.Driver.LicenseNumber);
            Assert.NotNull(header.Id);
        }

        [Fact]
        public void SearchFindsTheRecordByWhatTheOfficialEnters()
        {
            // As the Search window sends it: a numeric carrier field goes as the DOT number.
            var found = Client().Search(new SearchRequest
            {
                DateFrom = new DateTime(2026, 3, 3),
                DateTo = new DateTime(2026, 3, 3),
                DOTNumber = 1234567,
                CarrierName = "",
                DriverLastName = "Smith",
                LicenseState = "IL",
                InspectorKey = "SO1234"
            }).Results;

            Assert.Equal("John Smith", Assert.Single(found).Driver.FullName);
        }

        [Fact]
        public void RecordLoadsWithItsDaysAndEvents()
        {
            var client = Client();
            // The record is loaded by the id that the search returned, as the Search and Poll
            // windows open it.
            var erod = client.GetEROD(new GetERODRequest { Id = SearchByCode(client, "SO1234").First().Id.Value }).EROD;

            Assert.Equal(2, erod.Days.Length);
            Assert.Equal(12, erod.EventList.Count(x => x.EventType == EventType.DutyStatusChange));
            // The portal's copy shows the same daily driving total and property violation as the
            // file opened locally.
            Assert.Equal(TimeSpan.FromHours(11.75), erod.GetDailyHeader(1).DrivingTime);
            Assert.Contains(erod.PotentialHOSViolations[HOSRuleSet.Property], v => v.LANMEMEXCode == "395.3(a)(3)(i)");
        }

        [Fact]
        public void RecordInErrorLoadsWithItsMessagesAndCanBeSaved()
        {
            var client = Client();
            // The damaged file is submitted with SO1234 as its comment, and its record is told
            // apart from the valid one with that code by its Error status.
            client.SubmitEROD(new SubmitERODRequest { ELDFileBody = File.ReadAllText(OpenFileTests.DataFile("ELD_damaged.csv")), ELDFileComment = "SO1234", ELDFilename = "damaged.csv" });
            var id = SearchByCode(client, "SO1234").Single(x => x.ValidationStatus == ValidationStatus.Error).Id.Value;

            // What the error view lists, and what Save original needs.
            var erod = client.GetEROD(new GetERODRequest { Id = id }).EROD;
            Assert.Equal(ValidationStatus.Error, erod.ValidationStatus);
            Assert.Contains(erod.FileValidationMessages, x => x.Line == 16 && x.Message.StartsWith("Line data check value 00 is not correct"));
            // ELDSource shows the record came from the portal and not from a local file.
            Assert.Equal(LANMEMEX.ELD.Models.Interfaces.ELDSource.ERODs, erod.ELDSource);
            Assert.Equal("damaged.csv", client.GetELDOutputFile(new GetERODRequest { Id = erod.Id.Value }).FileName);
        }

        [Fact]
        public void OriginalFileComesBackUnchanged()
        {
            var client = Client();
            // Searches by a carrier name fragment and takes the first result whose comment is
            // SO1234.
            var file = client.GetELDOutputFile(new GetERODRequest { Id = client.Search(new SearchRequest { CarrierName = "Prairie" }).Results.First(x => x.OutputFileComment == "SO1234").Id.Value });

            Assert.Equal("ELD_valid.csv", file.FileName);
            Assert.Equal(ValidBody, file.FileBody);
        }

        [Fact]
        public void PreservedRecordsReachThePortal()
        {
            var body = LANMEMEX.ELD.Models.CSV.File.FixELDOutputFile(ValidBody.Replace("A1B2C3D4E5,SO1234,", "A1B2C3D4E5,SO4321,"));
            var client = Client();
            // Taken a second before submitting, so the poll window starts before the new record.
            var before = DateTime.Now.AddSeconds(-1);

            // As Preserve does it: an opened file is submitted, a record from the portal is kept by its id.
            client.SubmitEROD(new SubmitERODRequest { ELDFileBody = body, ELDFileComment = "SO4321", ELDFilename = "submitted.csv" });
            var found = Assert.Single(client.Poll(new PollRequest { InspectorKey = "SO4321", LastPoll = before }).Results);
            var erod = client.GetEROD(new GetERODRequest { Id = found.Id.Value }).EROD;
            // A record from the portal is kept by its id alone.
            client.SaveELDFile(erod.Id.Value);

            Assert.Equal("submitted.csv", client.GetELDOutputFile(new GetERODRequest { Id = erod.Id.Value }).FileName);
        }

        [Fact]
        public void UpdateIsOfferedOnlyForANewerBuild()
        {
            var client = Client();
            var current = new Version(1, 0, 0, 0);
            // With nothing newer in the update folder, the portal answers with the version it was
            // given.
            Assert.Equal(current, client.GetLatestVersion(current));

            SqlServerFixture.BuildExe(Path.Combine(portal.UpdateFolder, "eRODS.exe"), "1.2.0.0");
            File.Copy(typeof(Header).Assembly.Location, Path.Combine(portal.UpdateFolder, "LANMEMEX.ELD.Models.dll"));
            Assert.Equal(new Version(1, 2, 0, 0), client.GetLatestVersion(current));

            var update = client.GetUpdate(current);
            // The update carries the exe's bytes unchanged.
            Assert.Equal(File.ReadAllBytes(Path.Combine(portal.UpdateFolder, "eRODS.exe")), update.Contents);
            Assert.Equal("LANMEMEX.ELD.Models.dll", Assert.Single(update.DLLs).FileName);
        }
    }
}
