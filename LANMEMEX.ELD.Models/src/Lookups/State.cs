/*
 * A lookup value for a state that also carries its country as another lookup value, serialized by
 * data contract.
 */
using System.Runtime.Serialization;
using LANMEMEX.ELD.Models.Interfaces;

namespace LANMEMEX.ELD.Models.Lookups
{
   [DataContract(Namespace = "http://registry.example/schemas/LANMEMEX.ELD.Models/Lookups")]
   public class State : GenericLookupValue
   {
      [DataMember]
      public GenericLookupValue Country { get; set; }
   }
}
