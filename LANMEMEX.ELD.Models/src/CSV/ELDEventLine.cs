using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LANMEMEX.ELD.Models.Interfaces;
using LANMEMEX.ELD.Models.Lookups;
using Newtonsoft.Json;

namespace LANMEMEX.ELD.Models.CSV
{
    /// <summary>
    /// One line of the log holding a duty event; fields are read by position from Values, so every
    /// index below depends on the column order of this line type.
    /// </summary>
    public class ELDEventLine : FileLine, IEventLine
    {
        public ELDEventLine(string text, Int32 lineNumber, IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.ELDEventLine;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            var messages = StandardValidation();

            var additional = new List<ValidationError>();

            try
            {
                // The code in column 4 must exist for the event type in column 3; a code that is
                // valid only under another type still fails here.
                if (_repo.GetEventCodes().Where(x => x.Key == Values[4] && x.EventType.Key == Values[3]).Count() == 0)
                {
                    var validCodes = _repo.GetEventCodes().Where(x => x.EventType.Key == Values[3]);

                    // The message lists every code allowed for the stated type, so a user can see
                    // which values would have passed.
                    additional.Add(_repo.GetError(ErrorMessage.InvalidEventCode, LineNumber, ValueStartPosition(4), ValueEndPosition(4), new String[] { Values[4], String.Join(", ", validCodes.Select(x => x.Key)), _repo.GetGenericLookupValue(LookupSet.EventType, Values[3]).Key, _repo.GetGenericLookupValue(LookupSet.EventType, Values[3]).Description }));
                }
            }
            catch
            {
                //There would be better error handling here but invalid event codes are not expected for the eventype.  We are going to get an exception here becaase there would be no valid event types
                //for an eventcode that isn't valid.  We are going to swallow it just so that an unhandled exception doesn't break the system becuase we already have a validation message indicating that 
                //event code is invalid which is what we are trying to get to. 
            }

            // Standard checks come first and the event-code check is appended after them.
            return messages.Concat(additional);
        }

        public string SequenceIdNumber { get { return Values[0]; } }
        /// <summary>
        /// Lookups are resolved on every read, not cached, so repeated reads go back to the
        /// repository each time.
        /// </summary>
        public GenericLookupValue RecordStatus { get => _repo.GetGenericLookupValue(LookupSet.EventRecordStatus, Values[1]); }
        public GenericLookupValue RecordOrigin { get => _repo.GetGenericLookupValue(LookupSet.EventRecordOrigin, Values[2]); }
        /// <summary>
        /// Column 3 must parse as an integer here, or Convert.ToInt32 throws when Code is read.
        /// </summary>
        public EventCode Code { get => _repo.GetEventCode(Convert.ToInt32(Values[3]), Values[4]); }
        public DateTime DateTime
        {
            get
            {
                // Date and time columns are joined before parsing, e.g. "031524" and "142530" give
                // 15 March 2024 14:25:30.
                var dt = $"{Values[5]}{Values[6]}";

                return DateTime.ParseExact(dt, "MMddyyHHmmss", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// See vehicle miles supported validation rule for rquired
        /// </summary>
        public Int32? VehicleMiles { get => (String.IsNullOrWhiteSpace(Values[7])) ? (Int32?)null : Convert.ToInt32(Values[7]); }

        /// <summary>
        /// See engine hours supported validation rule for required
        /// </summary>
        public Double? EngineHours { get => (String.IsNullOrWhiteSpace(Values[8])) ? (Double?)null : Convert.ToDouble(Values[8], CultureInfo.InvariantCulture); }
        public String Latitude { get => Values[9]; }
        public String Longitude { get => Values[10]; }
        /// <summary>
        /// These three conversions throw on blank or non-numeric text, unlike the nullable miles
        /// and hours above.
        /// </summary>
        public Int32 DistanceSinceLastValidCoordinates { get => Convert.ToInt32(Values[11]); }
        public Int32 CMVOrderNumber { get => Convert.ToInt32(Values[12]); }
        public Int32 UserOrderNumber { get => Convert.ToInt32(Values[13]); }
        public Boolean MalfunctionIndicatorStatus { get => (Values[14] == "1"); }
        public Boolean DataDaignosticEventStatus { get => (Values[15] == "1"); }
        public String DataCheckValue { get => Values[16]; }
        public override String LineDataCheck { get => Values[17]; }

        /// <summary>
        /// Annotations match on both sequence id and local timestamp, so an annotation with the
        /// same id but another time is not attached.
        /// </summary>
        public Event ToEvent(TimeSpan offset, IEnumerable<CMV> cmvs, IEnumerable<User> users, IEnumerable<ELDEventAnnotationLine> eventAnnotations, IEnumerable<ValidationError> messages)
        {
            var evnt = new RODsEvent()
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
                User = users.Where(x => x.OrderNumber == UserOrderNumber).SingleOrDefault(),
                RecordStatus = RecordStatus,
                UnidetifiedDriverProfileRecord = false, //this is the ELD File not the driver profile
                MalfunctionIndicatorStatus = MalfunctionIndicatorStatus,
                DataDaignosticEventStatus = DataDaignosticEventStatus,
                DataCheckValue = DataCheckValue,
                Annotations = eventAnnotations
                                    .Where(x => (x.SequenceIdNumber == SequenceIdNumber) && (x.DateTime == DateTime))
                                    .Select(x => x.ToEventAnnotation()).ToList(),
                ValidationMessages = messages.Where(x => x.Line == LineNumber).ToList()
            };

            return evnt;
        }
    }
}
