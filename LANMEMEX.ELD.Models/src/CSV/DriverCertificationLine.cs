/*
 * Parses one driver certification CSV line and builds a DriverCertificationEvent from it. The
 * event is linked to already-built CMVs by order number and to annotation lines by sequence id and
 * timestamp. Record origin and status are fixed lookup values from the repository. Only the
 * validation messages reported for this line are attached, copied into a list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LANMEMEX.ELD.Models.Interfaces;

namespace LANMEMEX.ELD.Models.CSV
{
    public class DriverCertificationLine : FileLine, IEventLine
    {
        public DriverCertificationLine(string text, int lineNumber, IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.DriverCertificationLine;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            var errors = StandardValidation();

            return errors;
        }

        public string SequenceIdNumber => Values[0];
        /// <summary>
        /// The event type is fixed to DriverCertification, and the second column picks the code
        /// within that type.
        /// </summary>
        public Lookups.EventCode EventCode => _repo.GetEventCode((int)EventType.DriverCertification, Values[1]);
        /// <summary>
        /// The date and time columns are joined before parsing, so the date must be exactly six
        /// digits (MMddyy) and the time six digits (HHmmss). ParseExact throws if either is
        /// malformed.
        /// </summary>
        public DateTime EventDateTime => DateTime.ParseExact(Values[2] + Values[3], "MMddyyHHmmss", CultureInfo.InvariantCulture);
        public DateTime DateOfCertifiedRecord => DateTime.ParseExact(Values[4], "MMddyy", CultureInfo.InvariantCulture);
        public int CMVOrderNumber => Convert.ToInt32(Values[5]);
        public override string LineDataCheck => Values[6];

        /// <summary>
        /// The parsed time has no zone, so the caller's offset pins it to a DateTimeOffset.
        /// SingleOrDefault returns null when no CMV has the order number and throws when two do.
        /// Annotations attach only if both their sequence id and their parsed timestamp equal this
        /// event's.
        /// </summary>
        public Event ToEvent(TimeSpan offset, IEnumerable<CMV> cmvs, IEnumerable<User> users, IEnumerable<ELDEventAnnotationLine> eventAnnotations, IEnumerable<ValidationError> messages) => new DriverCertificationEvent
        {
            SequenceIdNumber = SequenceIdNumber,
            Code = EventCode,
            DateTime = new DateTimeOffset(EventDateTime, offset),
            CMV = cmvs.Where(x => x.OrderNumber == CMVOrderNumber).SingleOrDefault(),
            DateOfCertifiedRecord = DateOfCertifiedRecord,
            Annotations = eventAnnotations.Where(x => x.SequenceIdNumber == SequenceIdNumber && x.DateTime == EventDateTime).Select(x => x.ToEventAnnotation()).ToList(),
            RecordOrigin = _repo.GetGenericLookupValue(Lookups.LookupSet.EventRecordOrigin, "1"),
            RecordStatus = _repo.GetGenericLookupValue(Lookups.LookupSet.EventRecordStatus, "1"),
            ValidationMessages = messages.Where(x => x.Line == LineNumber).ToList()
        };
    }
}
