/*
 * A LocatableEvent that adds a shipping document number and trailer numbers, serialized through
 * the data contract.
 */
using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    [DataContract(Namespace = "http://www.lanmemex.example/schemas/LANMEMEX.ELD.Models")]
    public class EnginePowerUpShutDownEvent : LocatableEvent
    {
        [DataMember]
        public string ShippingDocumentNumber { get; set; }

        [DataMember]
        public string[] TrailerNumbers { get; set; }
    }
}
