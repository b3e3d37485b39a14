/*
 * Records-of-duty event that adds malfunction and data-diagnostic status flags, a data check value
 * and an unidentified-driver marker to a locatable event.
 */
namespace LANMEMEX.ELD.Models
{
    using LANMEMEX.ELD.Models.Lookups;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public class RODsEvent : LocatableEvent
    {
        [DataMember]
        public bool MalfunctionIndicatorStatus { get; set; }

        [DataMember]
        public bool DataDaignosticEventStatus { get; set; }

        [DataMember]
        public string DataCheckValue { get; set; }

        [DataMember]
        public bool UnidetifiedDriverProfileRecord { get; set; }

        /// <summary>
        /// Casts the code ID directly without checking the event type, unlike the EventCode
        /// conversion; a null ID makes .Value throw InvalidOperationException.
        /// </summary>
        [IgnoreDataMember]
        public DutyStatus DutyStatus { get { return (DutyStatus)this.Code.ID.Value; } }
    }
}
