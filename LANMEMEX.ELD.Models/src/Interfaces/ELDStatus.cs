using System.ComponentModel.DataAnnotations;

namespace LANMEMEX.ELD.Models.Interfaces
{
    /// <summary>
    /// Valid is the only status described as usable in production.
    /// </summary>
    public enum ELDStatus
    {
        /// <summary>
        /// No ELD found for the OAuth token used.
        /// </summary>
        NoMatch = 1,

        /// <summary>
        /// ELD has expired and cannot be used any longer for production.
        /// </summary>
        Decertified = 2,

        /// <summary>
        /// ELD is in a pending status, cannot be used in a production system.
        /// </summary>
        Pending = 3,

        /// <summary>
        /// ELD is in the test LANMEMEX environment, cannot be used in a production system.
        /// </summary>
        Test = 4,

        /// <summary>
        /// ELD is certified and can be used in a production system
        /// </summary>
        Valid = 5,

        /// <summary>
        /// ELD has been decertified or may be in the middle of the decertification process.
        /// </summary>
        Expired = 6
    }
}
