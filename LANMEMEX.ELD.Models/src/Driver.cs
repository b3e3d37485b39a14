/*
 * Extends User with the driver's license number and issuing state, both serialized through the
 * data contract.
 */
using LANMEMEX.ELD.Models.Lookups;
using System.Runtime.Serialization;
using LANMEMEX.ELD.Infrastructure;
using System.ComponentModel.DataAnnotations;

namespace LANMEMEX.ELD.Models
{
    [DataContract(Namespace = "http://www.lanmemex.example/schemas/LANMEMEX.ELD.Models")]
    public class Driver : User
    {
        [DataMember]
        public string LicenseNumber { get; set; }

        [DataMember]
        public State LicenseState { get; set; }
    }
}
