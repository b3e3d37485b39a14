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
        private static readonly string ValidBody = File.ReadAllText(OpenFileTests.DataFile("ELD_valid.csv"));

        public PortalTests(PortalFixture portal)
        {
            this.portal = portal;
        }

        private static ERODSServiceClient Client(string user = "jsafety", string password = "Secret-1")
        {
            var client = new ERODSServiceClient();
            client.ClientCredentials.UserName.UserName = user;
            client.ClientCredentials.UserName.Password = password;
            return client;
        }

        private static Header[] SearchByCode(ERODSServiceClient client, string code) => client.Search(new SearchRequest { InspectorKey = code }).Results;

        [Fact]
        public void LoginWithTheRightPasswordOnly()
        {
            var client = Client();
            var user = client.GetUser();
            Assert.Equal(7, user.Id);
            Assert.Equal("SO1234", user.BadgeNumber);
            Assert.True(client.CheckSession());

            Assert.ThrowsAny<Exception>(() => Client(password: "wrong").GetUser());
            // A user who never logged in has no live session.
            Assert.False(Client("rinspect", "Secret-2").CheckSession());
        }

        [Fact]
        public void PendingUploadsReachThePortalAtLogin()
        {
            var body = LANMEMEX.ELD.Models.CSV.File.FixELDOutputFile(ValidBody.Replace("A1B2C3D4E5,SO1234,", "A1B2C3D4E5,SO7777,"));
            LocalDataAccess.SaveForTransmission(body, "pending.csv", LocalDataTests.PortalCertificate);
            var client = Client();
            client.GetUser();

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
                LocalDataAccess.DeletePendingELDTransmission(row.Field<Guid>("eld_id"));
            }

            Assert.Empty(LocalDataAccess.GetPendingELDTransmisisons().Rows);
            var uploaded = client.GetELDOutputFile(new GetERODRequest { Id = SearchByCode(client, "SO7777").Single().Id.Value });
            Assert.Equal("pending.csv", uploaded.FileName);
            Assert.Equal(body, uploaded.FileBody);
        }

        [Fact]
        public void ProviderAndMetadataRefreshLandsInTheLocalDatabase()
        {
            // The local copies differ from the portal's before the refresh.
            LocalDataAccess.UpdateVendorInfo(new LANMEMEX.ELD.Models.Registration.Device[0], new LANMEMEX.ELD.Models.Registration.Provider[0]);
            var client = Client();
            client.GetUser();

            // As Login does it.
            var updateResponse = client.GetELDProviderFile();
            LocalDataAccess.UpdateVendorInfo(updateResponse.ELDs, updateResponse.Providers);
            var data = client.GetValidationMetadataUpdate();
            LocalDataAccess.UpdateValidationMetadata(data.ErorrMessages.ToDataTable(), data.ErrorMessageDescriptions.ToDataTable(), data.RegularExpressions.ToDataTable(),
                data.FileLineValues.ToDataTable(), data.FileLines.ToDataTable(), data.LookupSets.ToDataTable(), data.LookupSetValues.ToDataTable());
            LocalDataAccess.SetConfigValue("last_db_update", DateTimeOffset.Now.ToUnixTimeSeconds().ToString());

            Assert.Equal(new[] { "RL1000", "RL2000", "SHORE7" }, new LocalVendorRepository().GetELDs().Select(x => x.ELDIdentifier).OrderBy(x => x));
            Assert.Equal("Power compliance malfunction", ValidationDataAccess.getLookupSetValues((int)LookupSet.MalfunctionOrDiagnosticCode, "N").AsEnumerable().Single(x => x.Field<string>("lookup_key") == "P")["lookup_value"]);
            Assert.Equal(data.LookupSetValues.Data.Length, Portal.PortalService.ValidationMetadata().LookupSetValues.Data.Length);
            Assert.InRange(long.Parse(LocalDataAccess.GetConfigValue("last_db_update")), DateTimeOffset.Now.ToUnixTimeSeconds() - 60, DateTimeOffset.Now.ToUnixTimeSeconds());
        }

        [Fact]
        public void PollReturnsWhatWasSentToTheOfficialOnce()
        {
            var client = Client();
            var first = client.Poll(new PollRequest { InspectorKey = "SO1234", LastPoll = DateTime.Now.AddMonths(-1) });
            Assert.Contains(first.Results, x => x.Driver.LastName == "Smith" && x.OutputFileComment == "SO1234");
            Assert.DoesNotContain(first.Results, x => x.OutputFileComment != "SO1234");

            var again = client.Poll(new PollRequest { InspectorKey = "SO1234", LastPoll = first.AsOfTime });
            Assert.Empty(again.Results);
        }

        [Fact]
        public void SearchFiltersByCarrierDriverAndDate()
        {
            var client = Client();
            Assert.NotEmpty(client.Search(new SearchRequest { CarrierName = "prairie" }).Results);
            Assert.NotEmpty(client.Search(new SearchRequest { DOTNumber = 1234567 }).Results);
            Assert.NotEmpty(client.Search(new SearchRequest { DriverFirstName = "John", DriverLastName = "Smith", LicenseState = "IL" }).Results);
            Assert.NotEmpty(client.Search(new SearchRequest { DateFrom = new DateTime(2026, 3, 3), DateTo = new DateTime(2026, 3, 3) }).Results);
            Assert.Empty(client.Search(new SearchRequest { CarrierName = "Other Freight" }).Results);
            Assert.Empty(client.Search(new SearchRequest { DriverLastName = "Smith", LicenseState = "OH" }).Results);
            Assert.Empty(client.Search(new SearchRequest { DateFrom = new DateTime(2026, 3, 4) }).Results);
        }

        [Fact]
        public void RecordLoadsWithItsDaysAndEvents()
        {
            var client = Client();
            var erod = client.GetEROD(new GetERODRequest { Id = SearchByCode(client, "SO1234").First().Id.Value }).EROD;

            Assert.Equal(2, erod.Days.Length);
            Assert.Equal(12, erod.EventList.Count(x => x.EventType == EventType.DutyStatusChange));
            Assert.Equal(TimeSpan.FromHours(11.75), erod.GetDailyHeader(1).DrivingTime);
            Assert.Contains(erod.PotentialHOSViolations[HOSRuleSet.Property], v => v.LANMEMEXCode == "395.3(a)(3)(i)");
        }

        [Fact]
        public void RecordInErrorLoadsWithItsMessagesAndCanBeSaved()
        {
            var client = Client();
            client.SubmitEROD(new SubmitERODRequest { ELDFileBody = File.ReadAllText(OpenFileTests.DataFile("ELD_damaged.csv")), ELDFileComment = "SO1234", ELDFilename = "damaged.csv" });
            var id = SearchByCode(client, "SO1234").Single(x => x.ValidationStatus == ValidationStatus.Error).Id.Value;

            // What the error view lists, and what Save original needs.
            var erod = client.GetEROD(new GetERODRequest { Id = id }).EROD;
            Assert.Equal(ValidationStatus.Error, erod.ValidationStatus);
            Assert.Contains(erod.FileValidationMessages, x => x.Line == 16 && x.Message.StartsWith("Line data check value 00 is not correct"));
            Assert.Equal(LANMEMEX.ELD.Models.Interfaces.ELDSource.ERODs, erod.ELDSource);
            Assert.Equal("damaged.csv", client.GetELDOutputFile(new GetERODRequest { Id = erod.Id.Value }).FileName);
        }

        [Fact]
        public void OriginalFileComesBackUnchanged()
        {
            var client = Client();
            var file = client.GetELDOutputFile(new GetERODRequest { Id = client.Search(new SearchRequest { CarrierName = "Prairie" }).Results.First(x => x.OutputFileComment == "SO1234").Id.Value });

            Assert.Equal("ELD_valid.csv", file.FileName);
            Assert.Equal(ValidBody, file.FileBody);
        }

        [Fact]
        public void PreservedLocalFileIsFoundThenKept()
        {
            var body = LANMEMEX.ELD.Models.CSV.File.FixELDOutputFile(ValidBody.Replace("A1B2C3D4E5,SO1234,", "A1B2C3D4E5,SO4321,"));
            var client = Client();
            var before = DateTime.Now.AddSeconds(-1);
            client.SubmitEROD(new SubmitERODRequest { ELDFileBody = body, ELDFileComment = "SO4321", ELDFilename = "submitted.csv" });

            var found = Assert.Single(client.Poll(new PollRequest { InspectorKey = "SO4321", LastPoll = before }).Results);
            Assert.Empty(Directory.GetFiles(portal.FilesFolder, "*submitted.csv"));
            client.SaveELDFile(found.Id.Value);
            // Mono's SOAP client (not the Windows one) sends the file's carriage returns as line feeds.
            Assert.Equal(body.Replace('\r', '\n'), File.ReadAllText(Assert.Single(Directory.GetFiles(portal.FilesFolder, "*submitted.csv"))));
        }

        [Fact]
        public void UpdateIsOfferedOnlyForANewerBuild()
        {
            var client = Client();
            var current = new Version(1, 0, 0, 0);
            Assert.Equal(current, client.GetLatestVersion(current));

            SqlServerFixture.BuildExe(Path.Combine(portal.UpdateFolder, "eRODS.exe"), "1.2.0.0");
            File.Copy(typeof(Header).Assembly.Location, Path.Combine(portal.UpdateFolder, "LANMEMEX.ELD.Models.dll"));
            Assert.Equal(new Version(1, 2, 0, 0), client.GetLatestVersion(current));
            Assert.Equal(new Version(1, 3, 0, 0), client.GetLatestVersion(new Version(1, 3, 0, 0)));

            var update = client.GetUpdate(current);
            Assert.Equal(File.ReadAllBytes(Path.Combine(portal.UpdateFolder, "eRODS.exe")), update.Contents);
            Assert.Equal("LANMEMEX.ELD.Models.dll", Assert.Single(update.DLLs).FileName);
        }
    }
}
