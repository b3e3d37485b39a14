/*
 * Describes one validation problem with its status, message, detail, line and position numbers.
 * The six members marked IsRequired must be present when deserializing through the data contract,
 * while GroupByText and MessageId are left out of serialization. ToString returns only Message.
 */
using LANMEMEX.ELD.Models.Lookups;
using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    [DataContract(Namespace = "http://www.lanmemex.example/schemas/LANMEMEX.ELD.Models")]
    public class ValidationError
    {
        [DataMember(IsRequired = true)]
        public ValidationStatus ErrorType { get; set; }
        
        [DataMember(IsRequired = true)]
        public string Message { get; set; }

        [DataMember(IsRequired = true)]
        public string Detail { get; set; }

        [DataMember(IsRequired = true)]
        public int Line { get; set; }

        [DataMember(IsRequired = true)]
        public int Start { get; set; }

        [DataMember(IsRequired = true)]
        public int End { get; set; }

        [IgnoreDataMember]
        public string GroupByText { get; set; }

        [IgnoreDataMember]
        public int MessageId { get; set; }
        
        public override string ToString()
        {
            return Message;
        }
    }
}
