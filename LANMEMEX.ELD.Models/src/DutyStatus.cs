using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    /// <summary>
    /// DRIVER STATUSES: 1 - Off Duty; 2 - Driver Sleeping in berth; 3 - Driving; 4 - On duty not Driving;
    /// </summary>
    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public enum DutyStatus
    {
        /// <summary>
        /// These numbers match the status codes listed in the summary above.
        /// </summary>
        [EnumMember]
        OffDuty = 1,
        [EnumMember]
        SleeperBerth = 2,
        [EnumMember]
        Driving = 3,
        [EnumMember]
        OnDutyNotDriving = 4
    }
}
