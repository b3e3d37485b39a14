using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LANMEMEX.ELD.Models.Interfaces;
using LANMEMEX.ELD.Models.Lookups;

namespace LANMEMEX.ELD.Models.CSV
{
    /// <summary>
    /// Power-up and shut-down lines are fixed to event type 6, and the CMV is identified by VIN and
    /// power unit number rather than an order number.
    /// </summary>
    public class EnginePowerUpShutDownLine : FileLine, IEventLine
    {
        public EnginePowerUpShutDownLine(string text, int lineNumber, IValidationRepository repo) : base(text, lineNumber, repo)
        {
            LineType = LineType.EnginePowerUpShutDownLine;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            var messages = StandardValidation();

            return messages;
        }

        public string SequenceIdNumber { get { return Values[0]; } }
        public EventCode Code { get => _repo.GetEventCode((int)EventType.EnginePower, Values[1]); } //Always a SingleValue because Event -> "Power Up/ Shut Down" 
        public DateTime DateTime
        {
            get
            {
                var date = $"{Values[2]}{Values[3]}";

                return DateTime.ParseExact(date, "MMddyyHHmmss", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// See vehicle miles supported validation rule for required
        /// </summary>
        public Int32? VehicleMiles { get => (String.IsNullOrWhiteSpace(Values[4])) ? (Int32?)null : Convert.ToInt32(Values[4]); }

        /// <summary>
        /// See engine hours supported validation rule for required
        /// </summary>
        public Double? EngineHours { get => (String.IsNullOrWhiteSpace(Values[5])) ? (Double?)null : Convert.ToDouble(Values[5], CultureInfo.InvariantCulture); }
        public String Latitude { get => Values[6]; }
        public String Longitude { get => Values[7]; }
        public String PowerUnitNumber { get => Values[8]; }
        /// <summary>
        /// A new VIN is created on each read, so the match against cmvs depends on how VIN compares
        /// for equality.
        /// </summary>
        public VIN VIN { get => new VIN(Values[9]); }
        /// <summary>
        /// Trailer numbers are separated by spaces; an empty field gives an array with one empty
        /// string, not an empty array.
        /// </summary>
        public String[] TrailerNumbers { get => Values[10].Split(' '); }
        public String ShippingDocumentNumber { get => Values[11]; }
        public override String LineDataCheck { get => Values[12]; }

        public Event ToEvent(TimeSpan offset, IEnumerable<CMV> cmvs, IEnumerable<User> users, IEnumerable<ELDEventAnnotationLine> eventAnnotations, IEnumerable<ValidationError> messages)
        {
            var evnt = new EnginePowerUpShutDownEvent()
            {
                SequenceIdNumber = SequenceIdNumber,
                Code = Code,
                DateTime = new DateTimeOffset(DateTime, offset),
                VehicleMiles = VehicleMiles,
                TotalVehicleMiles = VehicleMiles, //This wasn't provided in our original Rods file so this is just an added amount here. 
                EngineHours = EngineHours,
                TotalEngineHours = EngineHours, //This wasn't provided in our original Rods file so this is just an added amount here. 
                Location = new Location(Latitude, Longitude),
                ShippingDocumentNumber = ShippingDocumentNumber,
                TrailerNumbers = TrailerNumbers,
                //We are currently not supporting mulitiple CMVs within the Rods file.
                CMV = cmvs.Where(x => x.VIN == VIN && x.PowerUnitNumber == PowerUnitNumber).FirstOrDefault() ?? new CMV(){ VIN = this.VIN, PowerUnitNumber = PowerUnitNumber}
            };

            // Annotations and the fields below are set after construction; the result matches
            // setting them in the initializer.
            evnt.Annotations = eventAnnotations
                                    .Where(x => (x.SequenceIdNumber == SequenceIdNumber) && (x.DateTime == DateTime))
                                    .Select(x => x.ToEventAnnotation()).ToList();

            evnt.RecordOrigin = _repo.GetGenericLookupValue(LookupSet.EventRecordOrigin, "1"); //This wasn't provided in our original Rods file so this is just an added amount here. 
            evnt.RecordStatus = _repo.GetGenericLookupValue(LookupSet.EventRecordStatus, "1"); //This wasn't provided in our original Rods file so this is just an added amount here. 
            evnt.ValidationMessages = messages.Where(x => x.Line == LineNumber).ToList();

            return evnt;
        }
    }
}
