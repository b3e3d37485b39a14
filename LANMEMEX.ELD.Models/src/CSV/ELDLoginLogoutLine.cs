using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LANMEMEX.ELD.Models.Interfaces;
using LANMEMEX.ELD.Models.Lookups;

namespace LANMEMEX.ELD.Models.CSV
{
    /// <summary>
    /// Login and logout lines carry no event type column; the type is fixed at 5 and only the code
    /// is read from the line.
    /// </summary>
    public class ELDLoginLogoutLine : FileLine, IEventLine
    {
        public ELDLoginLogoutLine(String text, Int32 lineNumber, IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.ELDLoginLogoutLine;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            var messages = StandardValidation();

            return messages;
        }

        public String SequenceIdNumber { get { return Values[0]; } }
        /// <summary>
        /// Event type 5 is passed as a constant, so column 1 is looked up only among codes of that
        /// type.
        /// </summary>
        public EventCode Code { get => _repo.GetEventCode((int)EventType.LoginLogout, Values[1]); } 
        public String ELDUsername { get => Values[2]; }
        public DateTime DateTime
        {
            get
            {
                var date = $"{Values[3]}{Values[4]}";

                // Same joined format as the event line, MMddyy followed by HHmmss, parsed with the
                // invariant culture.
                return DateTime.ParseExact(date, "MMddyyHHmmss", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// See vehicle miles supported validation rule for rquired
        /// </summary>
        public Int32? VehicleMiles { get => (String.IsNullOrWhiteSpace(Values[5])) ? (Int32?)null : Convert.ToInt32(Values[5]); }

        /// <summary>
        /// See engine hours supported validation rule for required
        /// </summary>
        public Double? EngineHours { get => (String.IsNullOrWhiteSpace(Values[6])) ? (Double?)null : Convert.ToDouble(Values[6], CultureInfo.InvariantCulture); }

        public override String LineDataCheck { get => Values[7]; }

        public Event ToEvent(TimeSpan offset, IEnumerable<CMV> cmvs, IEnumerable<User> users, IEnumerable<ELDEventAnnotationLine> eventAnnotations, IEnumerable<ValidationError> messages)
        {
            // The user is built from the username alone rather than matched against the users
            // list, so it carries no order number.
            var ev = new Event()
            {
                Code = Code,
                User = new User() { ELDUserName = ELDUsername },
                DateTime = new DateTimeOffset(DateTime, offset),
                EngineHours = EngineHours,
                TotalEngineHours = EngineHours, //This wasn't provided in our original Rods file so this is just an added amount here. 
                VehicleMiles = VehicleMiles,
                TotalVehicleMiles = VehicleMiles, //This wasn't provided in our original Rods file so this is just an added amount here. 
                SequenceIdNumber = SequenceIdNumber,
                Annotations = eventAnnotations
                                    .Where(x => (x.SequenceIdNumber == SequenceIdNumber) && (x.DateTime == DateTime))
                                    .Select(x => x.ToEventAnnotation()).ToList(),
                RecordOrigin = _repo.GetGenericLookupValue(LookupSet.EventRecordOrigin, "1"), //This wasn't provided in our original Rods file so this is just an added amount here. 
                RecordStatus = _repo.GetGenericLookupValue(LookupSet.EventRecordStatus, "1"), //This wasn't provided in our original Rods file so this is just an added amount here. 
                ValidationMessages = messages.Where(x => x.Line == LineNumber).ToList()
            };

            return ev;
        }
    }
}
