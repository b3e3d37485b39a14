/*
 * Lists the file format versions known here; V1, numbered 1, is the only member.
 */
using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public enum FileVersion
    {
        [EnumMember]
        V1 = 1,
    }
}
