using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    /// <summary>
    /// The numbers are event type ids; event line code casts a repository id to this enum.
    /// </summary>
    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public enum EventType
    {
        /// <summary>
        /// No event, this should not be used.
        /// </summary>
        [EnumMember]
        NoEvent = 0,

        /// <summary>
        /// User event to indicate a change in duty status.
        /// </summary>
        [EnumMember]
        DutyStatusChange = 1,

        /// <summary>
        /// Automatic recording generated when a change in location is > 1 mile and the time between
        /// duty status change is more than 3 hours,
        /// </summary>
        [EnumMember]
        IntermediateLog = 2,

        /// <summary>
        /// System event related to Diagnostic and Malfunction indicator change.
        /// </summary>
        [EnumMember]
        EventEffectingRecordOfDutyStatus = 3,

        /// <summary>
        /// User event to indicate driver has certified or re-certified data and has accepted or
        /// dismissed logged edits.
        /// </summary>
        [EnumMember]
        DriverCertification = 4,

        /// <summary>
        /// User event to indicate driver login or logout from the ELD
        /// </summary>
        [EnumMember]
        LoginLogout = 5,

        /// <summary>
        /// User event when ignition switch activated
        /// </summary>
        [EnumMember]
        EnginePower = 6,

        /// <summary>
        /// System event when malfunction was discovered
        /// </summary>
        [EnumMember]
        MalfunctionDiagnostic = 7
    }
}
