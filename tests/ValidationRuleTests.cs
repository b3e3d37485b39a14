/*
 * Checks how opening and analyzing a CSV output file reacts to one change made to a known valid
 * file. Each test edits the text of ELD_valid.csv, usually through Changed, which recomputes the
 * file's data check values so that only the intended rule breaks. Open then parses the text into
 * an EROD and analyzes it against validation and hours-of-service rules unless parsing already
 * reported an error. Tests assert on the file messages, the days laid out, time in each duty
 * status, or the potential violations per rule set.
 */
using LANMEMEX.ELD.Data.Local;
using LANMEMEX.ELD.Models;
using System;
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
        /// <summary>
        /// Read once for the class; lines in it end with \r, which is why the replacements below
        /// match on \r rather than on line breaks.
        /// </summary>
        private static readonly string Valid = System.IO.File.ReadAllText(OpenFileTests.DataFile("ELD_valid.csv"));

        /// <summary>
        /// Parses a file's text into an EROD with the shared local repositories; a file with parse
        /// errors comes back unanalyzed.
        /// </summary>
        private static EROD Open(string body)
        {
            var val = new LocalValidationRepository();
            var erod = new ELDFile(body, "changed.csv", FileVersion.V1, val, new LocalVendorRepository()).ToEROD();
            // Analysis needs a parsed file, so it only runs when no error was found; tests of
            // errors therefore see messages only, with no violations.
            if (erod.ValidationStatus != ValidationStatus.Error)
            {
                erod.AnalyzeELDOutputFile(val, new LocalHOSRulesRepository());
            }
            return erod;
        }

        /// <summary>
        /// Replace changes every occurrence of from, so each pattern used is picked to occur once
        /// in the valid file.
        /// </summary>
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
            // Not passed through Changed, yet only one message is expected: a missing section
            // stops validation before the data check value is compared.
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
            // Changed is not used here, because recomputing the check would undo the edit; the
            // expected value stays the valid file's own.
            var erod = Open(Valid.Replace("\r16B1\r", "\r16B2\r"));

            var error = Assert.Single(erod.FileValidationMessages, x => x.MessageId == (int)ErrorMessage.FileDataCheck);
            Assert.Equal(44, error.Line);
            Assert.Equal("File data check value 16B2 is not correct; it should be 16B1", error.Message);
        }

        [Fact]
        public void FixingAFileKeepsTrailingCommasAfterTheNewCheck()
        {
            // The check value is set to 00 with a comma after it; fixing must write back 8D and
            // keep that trailing comma.
            Assert.Contains("\rBOL778,0,8D,\r", ELDFile.FixELDOutputFile(Valid.Replace("BOL778,0,8D", "BOL778,0,00,")));
        }

        [Fact]
        public void FileWithoutEventsLaysOutADayWithoutDutyStatusPeriods()
        {
            // The valid file is cut at the event list and every later section heading is appended
            // with no records, then fixed so its check values match.
            var erod = Open(ELDFile.FixELDOutputFile(Valid.Substring(0, Valid.IndexOf("ELD Event List:")) + "ELD Event List:\rELD Event Annotations or Comments:\r" +
                "Driver's Certification/Recertification Actions:\rMalfunctions and Data Diagnostic Events:\rELD Login/Logout Report:\r" +
                "CMV Engine Power-Up and Shut Down Activity:\rUnidentified Driver Profile Records:\rEnd of File:\r\r"));

            Assert.NotEqual(ValidationStatus.Error, erod.ValidationStatus);
            Assert.Empty(erod.GetDailyHeader(Assert.Single(erod.Days)).DutyStatusPeriods);
        }

        [Fact]
        public void UnidentifiedDrivingDaysLaterIsCountedOnItsOwnDay()
        {
            // Sequence ids pass 7FFF; 18:30 to 19:00 on the 7th at UTC-6 is past midnight UTC.
            var erod = Open(Changed("Unidentified Driver Profile Records:\r", "Unidentified Driver Profile Records:\r" +
                "7FFF,1,1,1,3,030726,183000,720,13.0,39.05,-95.68,0,1,0,00,00\r8000,1,1,1,1,030726,190000,750,13.5,39.10,-95.60,0,1,0,00,00\r"));

            Assert.Equal(new DateTime(2026, 3, 7), erod.Days.Last());
            // Both added records, with sequence ids 7FFF and 8000, must be kept as unidentified
            // driver records.
            Assert.Equal(2, erod.EventList.OfType<RODsEvent>().Count(x => x.UnidetifiedDriverProfileRecord));
            // Driving from 18:30 to 19:00 gives 30 minutes, counted on the file's last day, the
            // 7th.
            Assert.Equal(TimeSpan.FromMinutes(30), erod.CalculateTimeInStatus(erod.Days.Length - 1, true)[DutyStatus.Driving]);
            // The driver's totals of a day run from day start to day start, as its daily header's do.
            Assert.Equal(erod.GetDailyHeader(0).DriverDutyTime, erod.CalculateTimeInStatus(0));
        }

        [Fact]
        public void ViolationsDoNotDependOnTheOrderOfTheEventList()
        {
            // On duty from 02:30, the driver drives past the 14-hour window at 16:30 on the 2nd.
            var erod = Open(Changed("1,1,2,1,4,030226,060000", "1,1,2,1,4,030226,023000"));

            // Reversing the list and reloading violations checks that the 14-hour window is found
            // without relying on events being in time order.
            erod.EventList = erod.EventList.Reverse().ToList();
            erod.LoadViolations(new LocalHOSRulesRepository());

            Assert.Contains(erod.PotentialHOSViolations[HOSRuleSet.Property], v => v.LANMEMEXCode == "395.3(a)(2)" && v.DateTime.Date == new DateTime(2026, 3, 2));
        }

        [Fact]
        public void SixtyHourViolationIsPlacedWhereDrivingCrossesTheLimit()
        {
            // Three more days of 13 hours on duty under the 7-day basis: 62.5 hours by the 6th.
            var days = string.Concat(Enumerable.Range(4, 3).Select(d => $"{d}1,1,2,1,4,030{d}26,040000,0,0.0,39.05,-95.68,0,1,1,0,0,00,00\r" +
                $"{d}2,1,2,1,3,030{d}26,043000,0,0.0,39.05,-95.68,0,1,1,0,0,00,00\r{d}3,1,2,1,1,030{d}26,170000,0,0.0,39.05,-95.68,0,1,1,0,0,00,00\r"));
            // Each of days 4 to 6 gets on duty at 04:00, driving at 04:30 and off duty at 17:00,
            // that is 13 hours; the carrier's day count changes from 8 to 7.
            var erod = Open(ELDFile.FixELDOutputFile(Valid.Replace("Prairie Freight,8,", "Prairie Freight,7,").Replace("ELD Event Annotations", days + "ELD Event Annotations")));

            var week = Assert.Single(erod.PotentialHOSViolations[HOSRuleSet.Property], v => v.LANMEMEXCode == "395.3(b)(1)");
            // 10.5 of the 6th's 13 hours are allowed: the limit is crossed at 14:30, not at 04:30.
            Assert.Equal(new DateTime(2026, 3, 6), week.DateTime.Date);
            // One minute on either side allows for rounding in where the crossing is placed.
            Assert.InRange(week.DateTime.TimeOfDay, new TimeSpan(14, 29, 0), new TimeSpan(14, 31, 0));
        }

        [Fact]
        public void PropertyCarrierDriverNeedsABreakAfterEightHoursDriving()
        {
            // The 30-minute stop on day two becomes on duty, not off duty.
            var erod = Open(Changed("E,1,1,1,1,030326,090000", "E,1,1,1,4,030326,090000"));

            Assert.NotEqual(ValidationStatus.Error, erod.ValidationStatus);
            Assert.Contains(erod.PotentialHOSViolations[HOSRuleSet.Property], v => v.LANMEMEXCode == "395.3(a)(3)(ii)");
            // The unchanged file has no break violation, so the one found above comes from the
            // edit.
            Assert.DoesNotContain(Open(Valid).PotentialHOSViolations[HOSRuleSet.Property], v => v.LANMEMEXCode == "395.3(a)(3)(ii)");
            // The same file has no 395.5 violation under the passenger rule set.
            Assert.DoesNotContain(erod.PotentialHOSViolations[HOSRuleSet.Passenger], v => v.LANMEMEXCode == "395.5");
        }
    }
}
