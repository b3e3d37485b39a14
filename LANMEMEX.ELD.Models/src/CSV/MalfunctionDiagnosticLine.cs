using LANMEMEX.ELD.Models.Lookups;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LANMEMEX.ELD.Models.CSV
{
    /// <summary>
    /// <Malfunction and Data Diagnostic Event Record Line>::= CSV
    /// <ELD Event Record ID>,
    /// <Event Code>,
    /// <Malfunction or Diagnostic Code>,
    /// <Event Record Date>,
    /// <Event Record Time>,
    /// <Total Vehicle Miles>,
    /// <Total Engine Hours>,
    /// <CMV Order Number>,
    /// <LineDataCheckValue>
    /// (CSV)-Required if fixed width segments were used to delimit the fields the CSV fields must be used. However, if fields were delimited by commas, there is no need for the CSV list to be presented.
    /// </summary>
    public class MalfunctionDiagnosticLine : FileLine, IEventLine
    {
        /// <summary>
        /// Sets the line type for malfunction and data diagnostic records.
        /// </summary>
        public MalfunctionDiagnosticLine(string text, int lineNumber, Interfaces.IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.MalfunctionDiagnosticLine;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            // Only the shared count and line data checks; the date and number fields are parsed
            // only when their properties are read.
            var errors = StandardValidation(); // Validate count and line data check

            return errors;
        }

        public string SequenceIdNumber { get { return Values[0]; } }
        /// <summary>
        /// The event type is fixed at 7, MalfunctionDiagnostic, so only the code value comes from
        /// the line.
        /// </summary>
        public EventCode Code { get { return _repo.GetEventCode((int)EventType.MalfunctionDiagnostic, Values[1]); } } //All malfunctions have the same connd type
        public GenericLookupValue MalfunctionOrDiagnosticCode { get { return _repo.GetGenericLookupValue(LookupSet.MalfunctionOrDiagnosticCode, Values[2]); } }
        /// <summary>
        /// Date and time are joined and read as MMddyyHHmmss, so "010218" and "134500" give 2 Jan
        /// 2018 13:45:00; text in any other form throws FormatException.
        /// </summary>
        public DateTime DateTime { get { return DateTime.ParseExact(string.Format("{0}{1}", Values[3], Values[4]), "MMddyyHHmmss", CultureInfo.InvariantCulture); } }
        /// <summary>
        /// A blank value gives null; non-numeric text throws instead.
        /// </summary>
        public int? VehicleMiles { get { return string.IsNullOrWhiteSpace(Values[5]) ? (int?)null : Convert.ToInt32(Values[5]); } }
        public double? EngineHours { get { return string.IsNullOrWhiteSpace(Values[6]) ? (double?)null : Convert.ToDouble(Values[6], CultureInfo.InvariantCulture); } }
        /// <summary>
        /// Unlike the mileage fields, a blank order number throws rather than giving null.
        /// </summary>
        public int CMVOrderNumber { get { return Convert.ToInt32(Values[7]); } }


        public override string LineDataCheck { get { return Values[8]; } }

        /// <summary>
        /// The users list is not used here.
        /// </summary>
        public Event ToEvent(TimeSpan offset, IEnumerable<CMV> cmvs, IEnumerable<User> users, IEnumerable<ELDEventAnnotationLine> eventAnnotations, IEnumerable<ValidationError> messages)
        {
            return new MalfunctionAndDataDiagnosticEvent
            {
                SequenceIdNumber = SequenceIdNumber,
                Code = Code,
                DateTime = new DateTimeOffset(DateTime, offset),
                VehicleMiles = VehicleMiles,
                TotalVehicleMiles = VehicleMiles,
                EngineHours = EngineHours,
                TotalEngineHours = EngineHours,
                MalfunctionOrDiagnosticCode = MalfunctionOrDiagnosticCode,
                CMV = cmvs.Where(x => x.OrderNumber == CMVOrderNumber).SingleOrDefault(),
                Annotations = eventAnnotations.Where(x => x.SequenceIdNumber == SequenceIdNumber && x.DateTime == DateTime).Select(x => x.ToEventAnnotation()).ToList(),
                RecordOrigin = _repo.GetGenericLookupValue(LookupSet.EventRecordOrigin, "1"),
                RecordStatus = _repo.GetGenericLookupValue(LookupSet.EventRecordStatus, "1"),
                ValidationMessages = messages.Where(x => x.Line == LineNumber).ToList()
            };
        }
    }
}
