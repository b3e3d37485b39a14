using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    /// <summary>
    /// NotValidated is the starting state; the other values come out of validation.
    /// </summary>
    [DataContract(Namespace = "http://www.lanmemex.dot.gov/schemas/LANMEMEX.ELD.Models")]
    public enum ValidationStatus
    {
        /// <summary>
        /// Record successfully validated
        /// </summary>
        [EnumMember]
        Valid = 1,

        /// <summary>
        /// Record could not be validated due to an error
        /// </summary>
        [EnumMember]
        Error = 2,

        /// <summary>
        /// Record has potential issues
        /// </summary>
        [EnumMember]
        Warning = 3,

        /// <summary>
        /// Add additional information about the record, posiible reson for the warning
        /// </summary>
        [EnumMember]
        Information = 4,

        /// <summary>
        /// Initial status of record prior to validation
        /// </summary>
        [EnumMember]
        NotValidated = 5
    }
}
