/*
 * Extends a lookup value with the event type it belongs to, so one code number can mean different
 * things under different event types. Implicit conversions move between codes and the DutyStatus
 * enum, and equality requires both the lookup match and the same event type.
 */
namespace LANMEMEX.ELD.Models.Lookups
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models/Lookups")]
    public class EventCode : GenericLookupValue
    {
        [DataMember]
        public GenericLookupValue EventType { get; set; }

        public static implicit operator EventCode(DutyStatus status)
        {
            // Builds a duty-status code whose ID and Key hold the enum's number and whose event
            // type is DutyStatusChange.
            return new EventCode { ID = (int)status, Key = ((int)status).ToString(), EventType = new GenericLookupValue { ID = (int)Models.EventType.DutyStatusChange, Key = "1" } };
        }

        public static implicit operator DutyStatus(EventCode code)
        {
            // Codes of any other event type cannot become a duty status, so
            // NotImplementedException is thrown.
            if (code.EventType.ID == (int)Models.EventType.DutyStatusChange)
            {
                return (DutyStatus)code.ID.Value;
            }                
            else
            {
                throw new System.NotImplementedException("Cannot convert a non duty status event code to a duty status enum");
            }
        }

        public override bool Equals(object obj)
        {
            // A code with ID 1 under one event type is not equal to ID 1 under another.
            return obj is EventCode && base.Equals(obj) && EventType.Equals((obj as EventCode).EventType);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode() + EventType.GetHashCode();
        }
    }
}
