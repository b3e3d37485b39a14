/*
 * An Event that also carries the date of the record being certified, serialized through the data
 * contract.
 */
using LANMEMEX.ELD.Models.Lookups;
using System;
using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    [DataContract(Namespace = "http://www.lanmemex.example/schemas/LANMEMEX.ELD.Models")]
    public class DriverCertificationEvent : Event
    {
        [DataMember]
         public DateTime DateOfCertifiedRecord { get; set; } 
    }
}
