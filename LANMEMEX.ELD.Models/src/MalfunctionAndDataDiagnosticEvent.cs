/*
 * Event subtype carrying the malfunction or data-diagnostic code; as it is not locatable, its
 * location description is an empty string.
 */
namespace LANMEMEX.ELD.Models
{
    using LANMEMEX.ELD.Models.Lookups;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public class MalfunctionAndDataDiagnosticEvent : Event
    {
        [DataMember]
        public GenericLookupValue MalfunctionOrDiagnosticCode { get; set; }
    }
}
