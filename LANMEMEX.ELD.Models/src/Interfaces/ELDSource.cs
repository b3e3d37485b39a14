using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models.Interfaces
{
    /// <summary>
    /// Where a file came from; both NotSpecified and Unknown are available.
    /// </summary>
    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public enum ELDSource
    {
        /// <summary>
        /// Unknown, no specified.
        /// </summary>
        [EnumMember]
        NotSpecified = 0,

        [EnumMember]
        WebService = 1,

        [EnumMember]
        ERODs = 2,

        [EnumMember]
        Email = 3,

        [EnumMember]
        FileValidator = 4,

        [EnumMember]
        Unknown = 5,

        /// <summary>
        /// Opened from an ELD output file on disk.
        /// </summary>
        [EnumMember]
        ELDFile = 6,
    }
}
