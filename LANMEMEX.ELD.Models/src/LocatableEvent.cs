/*
 * Extends the base event with a position and the distance travelled since the last valid
 * coordinates; Event.GetLocationDescription relies on this type to produce location text.
 */
namespace LANMEMEX.ELD.Models
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public class LocatableEvent : Event
    {
        [DataMember]
        public Location Location { get; set; }

        [DataMember]
        public int DistanceSinceLastValidCoordinates { get; set; }
    }
}
