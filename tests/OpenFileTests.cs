/*
 * Parses an ELD output file into an EROD and, only when that gives no error, runs the
 * hours-of-service analysis and the location lookup, all against the local repositories. The tests
 * check the days, daily totals, potential violations and location descriptions of a valid file.
 * They also check that it reads alike under a culture with a comma decimal separator, and that a
 * damaged file yields messages with their line numbers.
 */
using LANMEMEX.ELD.Data.Local;
using LANMEMEX.ELD.Models;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace eRODS.Tests
{
    /// <summary>
    /// The job "open an ELD output file", through the classes as MainWindow.OpenFromFilesystem joins them.
    /// </summary>
    [Collection("database")]
    public class OpenFileTests
    {
        /// <summary>
        /// Shared with PortalFixture and PortalTests, which use the same two data files.
        /// </summary>
        public static string DataFile(string name) => Path.Combine(SqlServerFixture.RepositoryRoot, "tests", "Data", name);

        public static EROD Open(string path)
        {
            var val = new LocalValidationRepository();
            // FromPath parses and validates with the validation and vendor repositories; ToEROD
            // turns the result into the model the window shows.
            var erod = LANMEMEX.ELD.Models.CSV.File.FromPath(path, val, new LocalVendorRepository()).ToEROD();
            // A file in error skips analysis and location lookup, so its EROD carries only its
            // validation messages.
            if (erod.ValidationStatus != ValidationStatus.Error)
            {
                erod.AnalyzeELDOutputFile(val, new LocalHOSRulesRepository());
                erod.LoadLocationDescriptions(new LocalLocationService());
            }
            return erod;
        }

        [Fact]
        public void ValidFileIsLaidOutAsDaysWithViolationsAndLocations()
        {
            var erod = Open(DataFile("ELD_valid.csv"));

            Assert.NotEqual(ValidationStatus.Error, erod.ValidationStatus);
            Assert.Equal(new[] { new DateTime(2026, 3, 2), new DateTime(2026, 3, 3) }, erod.Days);
            Assert.Equal(12, erod.EventList.Count(x => x.EventType == EventType.DutyStatusChange));
            // Daily headers are indexed by position in Days, 0 for the first day.
            var first = erod.GetDailyHeader(0);
            var second = erod.GetDailyHeader(1);
            Assert.Equal(TimeSpan.FromHours(10), first.DrivingTime);
            Assert.Equal(TimeSpan.FromHours(11.75), second.DrivingTime);
            // Either day may carry the certification, so the test accepts both.
            Assert.True(second.RecordsCertified || first.RecordsCertified);

            // Day two drives 11 h 45 min: over the 11-hour property and the 10-hour passenger limit.
            Assert.Contains(erod.PotentialHOSViolations[HOSRuleSet.Property], v => v.LANMEMEXCode == "395.3(a)(3)(i)" && v.DateTime.Date == new DateTime(2026, 3, 3));
            Assert.Contains(erod.PotentialHOSViolations[HOSRuleSet.Passenger], v => v.LANMEMEXCode == "395.5(a)(1)");
            Assert.DoesNotContain(erod.PotentialHOSViolations[HOSRuleSet.Property], v => v.DateTime.Date == new DateTime(2026, 3, 2));
            // The 10.5 hours off duty between the days reset the passenger 15-hour on-duty count.
            Assert.DoesNotContain(erod.PotentialHOSViolations[HOSRuleSet.Passenger], v => v.LANMEMEXCode == "395.5(a)(2)");

            // The first locatable event must resolve to a named place in Illinois at a Distance
            // between 0 and 40, and its text must include the place name.
            var springfield = erod.EventList.OfType<LocatableEvent>().First().Location;
            Assert.False(springfield.Unknown);
            Assert.Equal("IL", springfield.State.Key);
            Assert.InRange(springfield.Distance, 0, 40);
            Assert.Contains(springfield.FeatureName, springfield.ToString());
            Assert.Equal("KS", erod.CurrentLocation.State.Key);
        }

        [Fact]
        public void ValidFileReadsTheSameWhereTheDecimalSeparatorIsAComma()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as the decimal separator, so a parser that followed the thread
            // culture would misread the file's numbers.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var erod = Open(DataFile("ELD_valid.csv"));

                Assert.NotEqual(ValidationStatus.Error, erod.ValidationStatus);
                // The engine hours and latitude must equal what any culture reads.
                Assert.Equal(5024.5, erod.CurrentTotalEngineHours);
                Assert.Equal(39.80, erod.EventList.OfType<LocatableEvent>().First().Location.Latitude);
            }
            finally
            {
                // Restored in finally so later tests on this thread keep the original culture even
                // if an assertion fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DamagedFileGivesItsErrorsWithLineNumbers()
        {
            var erod = Open(DataFile("ELD_damaged.csv"));

            Assert.Equal(ValidationStatus.Error, erod.ValidationStatus);
            var lookup = Assert.Single(erod.FileValidationMessages, x => x.MessageId == 27);
            Assert.Equal(2, lookup.Line);
            // The message is HTML-encoded, so it is decoded before comparing the quoted state.
            Assert.Equal("Driver's License Issuing State \"ZZ\" is not one of the valid values", System.Web.HttpUtility.HtmlDecode(lookup.Message));
            var check = Assert.Single(erod.FileValidationMessages, x => x.MessageId == (int)ErrorMessage.LineDataCheck);
            Assert.Equal(16, check.Line);
            Assert.StartsWith("Line data check value 00 is not correct", check.Message);
        }
    }
}
