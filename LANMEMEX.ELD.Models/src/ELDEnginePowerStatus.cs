using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    /// <summary>
    /// Event codes of the engine power-up and shut-down events: 1, 2 power up; 3, 4 shut down.
    /// </summary>
    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public enum ELDEnginePowerStatus
    {
        [EnumMember]
        ELDAutomaticPowerUp = 1,
        [EnumMember]
        ELDManualLogOn = 2,
        [EnumMember]
        ELDAutomaticPowerDown = 3,
        [EnumMember]
        ELDManualLogOff = 4
    }
}
