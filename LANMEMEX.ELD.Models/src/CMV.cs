/*
 * Data-contract model of a vehicle with its power unit number, VIN and validation messages.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    [DataContract(Namespace = "http://www.lanmemex.example/schemas/LANMEMEX.ELD.Models")]
    public class CMV
    {
        [DataMember]
        public int OrderNumber { get; set; }

        [DataMember]
        public string PowerUnitNumber { get; set; }

        [DataMember]
        public VIN VIN { get; set; }

        [DataMember]
        public IEnumerable<ValidationError> ValidationMessages { get; set; }

        /// <summary>
        /// Two CMVs are equal when their OrderNumber values match, whatever the other fields hold;
        /// GetHashCode uses the same number so the two stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is CMV && OrderNumber == (obj as CMV).OrderNumber;
        }

        public override int GetHashCode()
        {
            return OrderNumber.GetHashCode();
        }
    }
}
