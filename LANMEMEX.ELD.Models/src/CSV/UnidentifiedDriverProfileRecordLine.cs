/*
 * Parses one record of the unidentified driver section into sixteen positional fields and turns it
 * into an event. Validate adds an event code check on top of StandardValidation, comparing the
 * type and code texts at positions 3 and 4 against the repository's code list. ToEvent chooses the
 * event class from the type of the resolved code: duty status changes and intermediate logs become
 * RODsEvent, engine power events become EnginePowerUpShutDownEvent, and any other type throws.
 * Most properties parse their field on every read, so bad text raises an exception at the point of
 * access.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LANMEMEX.ELD.Models.Lookups;

namespace LANMEMEX.ELD.Models.CSV
{
    /// <summary>
    /// 	<Unidentified Driver Profile Record Line>::=
    ///     <ELD Event Record Sequence ID Number>,
    ///     <Event Record Status>,
    ///     <Event Record Origin>,
    ///     <Event Type>,
    ///     <Event Code>,
    ///     <Event Record Date>,
    ///     <Event Record Time>,
    ///     <Total Vehicle Miles>,
    ///     <Total Engine Hours>,
    ///     <Vehicle Latitude>,
    ///     <Vehicle Longitude>,
    ///     <Distance Since Last Valid Coordinates>,
    ///     <CMV Order Number>,
    ///     <Malfunction Logged?>,
    ///     <Event Data Check Value>,
    ///     <LineDataCheckValue>
    /// </summary>
    public class UnidentifiedDriverProfileRecordLine : FileLine, IEventLine
    {
        public UnidentifiedDriverProfileRecordLine(string text, int lineNumber, Interfaces.IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.UnidentifiedDriverProfileRecordLine;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            var errors = StandardValidation(); // Validate count and line data check

            List<ValidationError> addedErrors = new List<ValidationError>();
            // The empty catch swallows any exception, for example from a short Values array or a
            // failing lookup, and in that case only the standard errors are returned.
            try {
                if (_repo.GetEventCodes().Where(x => x.Key == Values[4] && x.EventType.Key == Values[3]).Count() == 0)
                {
                    //Must find available codes first, if the event type is bad, it will fail to construct the error message
                    var availableCodes = _repo.GetEventCodes().Where(x => x.EventType.Key == Values[3]);

                    // The error carries the bad code, the span of its value, a comma-separated
                    // list of the codes valid for the given type, and that type's key and
                    // description.
                    addedErrors.Add(_repo.GetError(ErrorMessage.InvalidEventCode, LineNumber, ValueStartPosition(4), ValueEndPosition(4), Values[4], string.Join(", ", availableCodes.Select(x => x.Key)), _repo.GetGenericLookupValue(LookupSet.EventType, Values[3]).Key, _repo.GetGenericLookupValue(LookupSet.EventType, Values[3]).Description));
                }

            }
            catch
            {
            }

            // Concat is lazy, so both sequences are enumerated only when the caller reads the
            // result.
            var allErrors = errors.Concat(addedErrors);

            return allErrors;
        }

        public string SequenceIdNumber { get { return Values[0]; } }
        public GenericLookupValue RecordStatus { get { return _repo.GetGenericLookupValue(LookupSet.EventRecordStatus, Values[1]); } }
        public GenericLookupValue RecordOrigin { get { return _repo.GetGenericLookupValue(LookupSet.EventRecordOrigin, Values[2]); } }
        /// <summary>
        /// The event type id is read from position 3 as an integer, so non-numeric type text throws
        /// FormatException here.
        /// </summary>
        public EventCode Code { get { return _repo.GetEventCode(Convert.ToInt32(Values[3]), Values[4]); } }
        /// <summary>
        /// Date text in MMddyy and time text in HHmmss are joined into one twelve-digit string and
        /// parsed with the invariant culture; any other shape throws FormatException.
        /// </summary>
        public DateTime DateTime { get { return DateTime.ParseExact(string.Format("{0}{1}", Values[5], Values[6]), "MMddyyHHmmss", CultureInfo.InvariantCulture); } }
        /// <summary>
        /// A blank or whitespace field gives null; otherwise the text must parse, and engine hours
        /// use a period as the decimal separator.
        /// </summary>
        public int? VehicleMiles { get { return string.IsNullOrWhiteSpace(Values[7]) ? (int?)null : Convert.ToInt32(Values[7]); } }
        public double? EngineHours { get { return string.IsNullOrWhiteSpace(Values[8]) ? (double?)null : Convert.ToDouble(Values[8], CultureInfo.InvariantCulture); } }
        public string Latitude { get { return Values[9]; } }
        public string Longitude { get { return Values[10]; } }
        public int DistanceSinceLastValidCoordinates { get { return Convert.ToInt32(Values[11]); } }
        public int CMVOrderNumber { get { return Convert.ToInt32(Values[12]); } }
        /// <summary>
        /// True only for the exact text 1; any other text, including blank, is false.
        /// </summary>
        public bool MalfunctionIndicatorStatus { get { return Values[13] == "1"; } }
        public string DataCheckValue { get { return Values[14]; } }
        public override string LineDataCheck { get { return Values[15]; } }

        public Event ToEvent(TimeSpan offset, IEnumerable<CMV> cmvs, IEnumerable<User> users, IEnumerable<ELDEventAnnotationLine> eventAnnotations, IEnumerable<ValidationError> messages)
        {            
            // Throws InvalidOperationException if the code's event type has no ID.
            var eventType = (EventType)Code.EventType.ID.Value;

            switch (eventType)
            {
                case EventType.DutyStatusChange:
                case EventType.IntermediateLog:

                    // CMV matching uses SingleOrDefault, which gives null when no CMV has the
                    // order number and throws when two do; an annotation must match both the
                    // sequence id and the timestamp.
                    return new RODsEvent
                    {
                        SequenceIdNumber = SequenceIdNumber,
                        Code = Code,
                        RecordOrigin = RecordOrigin,
                        DateTime = new DateTimeOffset(DateTime, offset),
                        EngineHours = EngineHours,
                        VehicleMiles = VehicleMiles,
                        Location = new Location(Latitude, Longitude),
                        DistanceSinceLastValidCoordinates = DistanceSinceLastValidCoordinates,
                        CMV = cmvs.Where(x => x.OrderNumber == CMVOrderNumber).SingleOrDefault(),
                        RecordStatus = RecordStatus,
                        UnidetifiedDriverProfileRecord = true,
                        MalfunctionIndicatorStatus = MalfunctionIndicatorStatus,
                        DataCheckValue = DataCheckValue,
                        Annotations = eventAnnotations.Where(x => x.SequenceIdNumber == SequenceIdNumber && x.DateTime == DateTime).Select(x => x.ToEventAnnotation()).ToList(),
                        ValidationMessages = messages.Where(x => x.Line == LineNumber).ToList()
                    };

                case EventType.EnginePower:
                    // Origin and status come from lookup key 1 instead of positions 1 and 2, and
                    // the distance, malfunction flag and data check value are not carried over.
                    return new EnginePowerUpShutDownEvent
                    {
                        SequenceIdNumber = SequenceIdNumber,
                        Code = Code,
                        DateTime = new DateTimeOffset(DateTime, offset),
                        VehicleMiles = VehicleMiles,
                        EngineHours = EngineHours,
                        Location = new Location(Latitude, Longitude),
                        CMV = cmvs.Where(x => x.OrderNumber == CMVOrderNumber).SingleOrDefault(),
                        Annotations = eventAnnotations.Where(x => x.SequenceIdNumber == SequenceIdNumber && x.DateTime == DateTime).Select(x => x.ToEventAnnotation()).ToList(),

                        RecordOrigin = _repo.GetGenericLookupValue(LookupSet.EventRecordOrigin, "1"),
                        RecordStatus = _repo.GetGenericLookupValue(LookupSet.EventRecordStatus, "1"),
                        ValidationMessages = messages.Where(x => x.Line == LineNumber).ToList()
                    };
            }

            // Reached for every other event type, such as certification or login events.
            throw new ArgumentException("Invalid event found in the unideified driver profile event list");
        }
    }
}
