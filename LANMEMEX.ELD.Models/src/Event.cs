/*
 * Models one electronic-logging record and derives its identity, display text and type checks from
 * stored fields. Each record carries a hex sequence number, status and origin lookups, an event
 * code, a timestamp, vehicle and user data, annotations and validation messages. Subclasses add
 * location, malfunction, engine power or certification data, and several flags simply test which
 * subclass the instance is. Computed members are kept out of DataContract serialization with
 * IgnoreDataMember; those also marked JsonProperty still appear in Json.NET output, which is
 * opt-in for DataContract classes.
 */
using LANMEMEX.ELD.Models.Lookups;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    /// <summary>
    /// The KnownType list lets the DataContract serializer round-trip the derived event types
    /// through a property typed as Event.
    /// </summary>
    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    [KnownType(typeof(RODsEvent))]
    [KnownType(typeof(LocatableEvent))]
    [KnownType(typeof(MalfunctionAndDataDiagnosticEvent))]
    [KnownType(typeof(EnginePowerUpShutDownEvent))]
    [KnownType(typeof(DriverCertificationEvent))]
    public class Event
    {
        /// <summary>
        /// Packs the record into one 64-bit key: seconds since 2000-01-01 midnight at the event's
        /// own offset in the high 32 bits, the sequence number from bit 16, the status ID from bit
        /// 8 and the origin ID in the low byte. For example, 10 seconds after the base with
        /// sequence "0001", status 1 and origin 2 gives 0xA00010102. Fields stay apart only while
        /// the sequence is below 65536 and both IDs are below 256.
        /// </summary>
        [IgnoreDataMember]
        [JsonProperty]
        public Int64 Id
        {
            get
            {
                return
                    Convert.ToInt64((DateTime - new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTime.Offset)).TotalSeconds) << 32 |
                    Convert.ToInt64(SequenceIdNumberInt) << 16 |
                    Convert.ToInt64(RecordStatus.ID << 8) |
                    Convert.ToInt64(RecordOrigin.ID);
            }
        }

        /// <summary>
        /// Same packed value as Id, written as uppercase hex with no leading zeros, for example
        /// "A00010102".
        /// </summary>
        [IgnoreDataMember]
        [JsonProperty]
        public string IdString
        {
            get
            {
                return
                    String.Format("{0:X}",
                        Convert.ToInt64((DateTime - new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTime.Offset)).TotalSeconds) << 32 |
                        Convert.ToInt64(SequenceIdNumberInt) << 16 |
                        Convert.ToInt64(RecordStatus.ID << 8) |
                        Convert.ToInt64(RecordOrigin.ID)
                    );
            }
        }

        /// <summary>
        /// Reads SequenceIdNumber as hex, so "00FF" yields 255; text that is not hex makes
        /// Int32.Parse throw.
        /// </summary>
        [IgnoreDataMember]
        public int SequenceIdNumberInt
        {
            get
            {
                return Int32.Parse(SequenceIdNumber, System.Globalization.NumberStyles.HexNumber);
            }
        }

        [DataMember]
        public string SequenceIdNumber { get; set; }

        /// <summary>
        /// A record counts as active only when its status lookup has ID 1.
        /// </summary>
        [IgnoreDataMember]
        public bool IsActive { get { return RecordStatus.ID == 1; } }

        [DataMember]
        public bool HasRelatedEvents { get; set; }

        [DataMember]
        public GenericLookupValue RecordStatus { get; set; }

        [DataMember]
        public GenericLookupValue RecordOrigin { get; set; }

        [DataMember]
        public EventCode Code { get; set; }

        /// <summary>
        /// Falls back to 0 when the code, its event type or that type's ID is missing.
        /// </summary>
        [IgnoreDataMember]
        public EventType EventType { get { return (EventType)(Code?.EventType?.ID ?? 0); } }

        [DataMember]
        public DateTimeOffset DateTime { get; set; }

        [DataMember]
        public DateTime EventDate { get; set; }

        [DataMember]
        public CMV CMV { get; set; }
        /// <summary>
        /// True only for duty status changes and intermediate logs with no user attached.
        /// </summary>
        [IgnoreDataMember]
        public bool IsUnidentifiedDrivingEvent { get { return User == null && (this.EventType == Models.EventType.DutyStatusChange || this.EventType == Models.EventType.IntermediateLog); } }

        [DataMember]
        public User User { get; set; }

        [DataMember]
        public int? VehicleMiles { get; set; }

        [DataMember]
        public int? TotalVehicleMiles { get; set; }

        [DataMember]
        public double? EngineHours { get; set; }

        [DataMember]
        public double? TotalEngineHours { get; set; }

        [DataMember]
        public IList<EventAnnotation> Annotations{ get; set; }
        /// <summary>
        /// Keeps annotations whose comment has visible text; this is null when Annotations is null,
        /// and HasNonEmptyAnnotations then reports false.
        /// </summary>
        [IgnoreDataMember]
        public IList<EventAnnotation> NonEmptyAnnoation { get { return Annotations?.Where(x => !string.IsNullOrWhiteSpace(x.CommentOrAnnotation))?.ToList(); } }
        [IgnoreDataMember]
        public bool HasNonEmptyAnnotations { get => NonEmptyAnnoation?.Count() > 0; }

        [DataMember]
        public IList<ValidationError> ValidationMessages { get; set; }

        [IgnoreDataMember]
        public bool HasValidationMessages { get => ValidationMessages != null && ValidationMessages.Count() > 0; }

        [IgnoreDataMember]
        public string ValidationMessageSummary { get => string.Join("; ", ValidationMessages.Select(x => x.Message)); }

        [IgnoreDataMember]
        [JsonProperty]
        public string LocationDescription { get { return GetLocationDescription(); } }

        /// <summary>
        /// Returns an empty string for events that are not LocatableEvent. Manual or error
        /// positions are checked first and use the first annotation with a driver-entered location,
        /// or "Not Available" if none has one. A position flagged as not available also gives "Not
        /// Available", and any other position uses Location.ToString().
        /// </summary>
        public string GetLocationDescription()
        {
            if (this is LocatableEvent)
            {
                if (((LocatableEvent)this).Location.ManualEntry || ((LocatableEvent)this).Location.ErrorPresent)
                {
                    var description = Annotations?.Where(d => !string.IsNullOrWhiteSpace(d.DriverLocationDescription)).Select(d => d.DriverLocationDescription).FirstOrDefault();
                    return string.IsNullOrWhiteSpace(description) ? "Not Available" : description;
                }
                else if (((LocatableEvent)this).Location.NotAvailable)
                {
                    return "Not Available";
                }
                else
                    return ((LocatableEvent)this).Location.ToString();
            }
            else
                return string.Empty;
        }
        /// <summary>
        /// Appends the status short description when the record is inactive and "Unidentified" when
        /// no user drove; both together give "Code (Status, Unidentified)".
        /// </summary>
        public override string ToString()
        {
            if (!IsActive && IsUnidentifiedDrivingEvent)
                return $"{Code.ShortDescription} ({RecordStatus.ShortDescription}, Unidentified)";
            else if (!IsActive)
                return $"{Code.ShortDescription} ({RecordStatus.ShortDescription})";
            else if(IsUnidentifiedDrivingEvent)
                return $"{Code.ShortDescription} (Unidentified)";
            else
                return Code.ShortDescription;
        }

        [IgnoreDataMember]
        [JsonProperty]
        public string _toString { get => ToString(); }

        [IgnoreDataMember]
        [JsonProperty]
        public bool IsRODSEvent { get => this is RODsEvent; }

        [IgnoreDataMember]
        [JsonProperty]
        public bool IsMalfunction { get => this is MalfunctionAndDataDiagnosticEvent; }

        [IgnoreDataMember]
        [JsonProperty]
        public bool IsLogin { get => EventType == EventType.LoginLogout; }

        [IgnoreDataMember]
        [JsonProperty]
        public bool HasLocation { get => this is LocatableEvent; }

        [IgnoreDataMember]
        [JsonProperty]
        public bool IsEnginePower { get => this is EnginePowerUpShutDownEvent; }

        [IgnoreDataMember]
        [JsonProperty]
        public bool IsDriverCertification { get => this is DriverCertificationEvent; }

        [IgnoreDataMember]
        [JsonProperty]
        public bool HasUser { get => User != null; }
    }
}
