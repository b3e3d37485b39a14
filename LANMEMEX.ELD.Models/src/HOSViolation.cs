/*
 * Records one hours-of-service violation as a timestamp, a description and a code, and renders it
 * as "code: description". The rendered text is also exposed to Json.NET through _toString.
 */
namespace LANMEMEX.ELD.Models
{
    using Newtonsoft.Json;
    using System;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public class HOSViolation
    {
        [DataMember]
        public DateTimeOffset DateTime { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string LANMEMEXCode { get; set; }

        public override string ToString()
        {
            return $"{LANMEMEXCode}: {Description}";
        }

        [IgnoreDataMember]
        [JsonProperty]
        public string _toString { get => ToString(); }
    }
}
