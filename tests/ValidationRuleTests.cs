using LANMEMEX.ELD.Data.Local;
using LANMEMEX.ELD.Models;
using System.Linq;
using Xunit;
using ELDFile = LANMEMEX.ELD.Models.CSV.File;

namespace eRODS.Tests
{
    /// <summary>
    /// The rules that opening a file rests on, each broken once in a copy of the valid file whose
    /// data checks File.FixELDOutputFile recomputes.
    /// </summary>
    [Collection("database")]
    public class ValidationRuleTests
    {
        private static readonly string Valid = System.IO.File.ReadAllText(OpenFileTests.DataFile("ELD_valid.csv"));

        private static EROD Open(string body)
        {
            var val = new LocalValidationRepository();
            var erod = new ELDFile(body, "changed.csv", FileVersion.V1, val, new LocalVendorRepository()).ToEROD();
            if (erod.ValidationStatus != ValidationStatus.Error)
            {
                erod.AnalyzeELDOutputFile(val, new LocalHOSRulesRepository());
            }
            return erod;
        }

        private static string Changed(string from, string to) => ELDFile.FixELDOutputFile(Valid.Replace(from, to));

        [Fact]
        public void ExtraValueIsAValueCountError()
        {
            var erod = Open(Changed("BOL778,0,", "BOL778,0,X,"));

            Assert.Equal(ValidationStatus.Error, erod.ValidationStatus);
            var error = Assert.Single(erod.FileValidationMessages, x => x.MessageId == (int)ErrorMessage.InvalidValueCount);
            Assert.Equal(6, error.Line);
            Assert.Equal("Header Shipping Line has 4 values; 3 are expected", error.Message);
        }

        [Fact]
        public void MissingSectionStopsLineValidation()
        {
            var erod = Open(Valid.Replace("Unidentified Driver Profile Records:\r", ""));

            var error = Assert.Single(erod.FileValidationMessages);
            Assert.Equal((int)ErrorMessage.MissingSection, error.MessageId);
            Assert.Equal("The section Unidentified Driver Profile Records is missing", error.Message);
        }

        [Fact]
        public void CodeOfAnotherEventTypeIsAnInvalidEventCode()
        {
            // Code 5 is a certification code, not a duty status code.
            var erod = Open(Changed("1,1,2,1,4,030226,060000", "1,1,2,1,5,030226,060000"));

            var error = Assert.Single(erod.FileValidationMessages, x => x.MessageId == (int)ErrorMessage.InvalidEventCode);
            Assert.Equal(15, error.Line);
            Assert.Equal(ValidationStatus.Error, erod.ValidationStatus);
        }

        [Fact]
        public void WrongFileDataCheckIsReportedOnItsLine()
        {
            var erod = Open(Valid.Replace("\r16B1\r", "\r16B2\r"));

            var error = Assert.Single(erod.FileValidationMessages, x => x.MessageId == (int)ErrorMessage.FileDataCheck);
            Assert.Equal(44, error.Line);
            Assert.Equal("File data check value 16B2 is not correct; it should be 16B1", error.Message);
        }

        [Fact]
        public void PropertyCarrierDriverNeedsABreakAfterEightHoursDriving()
        {
            // The 30-minute stop on day two becomes on duty, not off duty.
            var erod = Open(Changed("E,1,1,1,1,030326,090000", "E,1,1,1,4,030326,090000"));

            Assert.NotEqual(ValidationStatus.Error, erod.ValidationStatus);
            Assert.Contains(erod.PotentialHOSViolations[HOSRuleSet.Property], v => v.LANMEMEXCode == "395.3(a)(3)(ii)");
            Assert.DoesNotContain(Open(Valid).PotentialHOSViolations[HOSRuleSet.Property], v => v.LANMEMEXCode == "395.3(a)(3)(ii)");
            Assert.DoesNotContain(erod.PotentialHOSViolations[HOSRuleSet.Passenger], v => v.LANMEMEXCode == "395.5");
        }
    }
}
