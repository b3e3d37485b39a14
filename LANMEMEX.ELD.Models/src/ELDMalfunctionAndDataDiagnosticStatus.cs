using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    /// <summary>
    /// Event codes of the malfunction and data diagnostic events: 1, 2 malfunction; 3, 4 data diagnostic.
    /// </summary>
    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public enum ELDMalfunctionAndDataDiagnosticStatus
    {
        [EnumMember]
        ELDMalfunctionLogged = 1,
        [EnumMember]
        ELDMalfunctionCleared = 2,
        [EnumMember]
        ELDDataDiagnosticEventLogged = 3,
        [EnumMember]
        ELDDataDiagnosticEventCleared = 4
    }
}
