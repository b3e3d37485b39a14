using System;
using System.ComponentModel.DataAnnotations;

namespace LANMEMEX.ELD.Models.Interfaces
{
    /// <summary>
    /// ValidOnly is 0, so it is the absence of every other flag and cannot be tested with HasFlag.
    /// </summary>
    [Flags]
    public enum ELDLookupOptions
    {
        /// <summary>
        /// Return only active API keys from the portal.
        /// </summary>
        ValidOnly = 0,

        /// <summary>
        /// Include pending API keys. Has to be combined with other options.
        /// </summary>
        IncludePending = 1,

        /// <summary>
        /// Include decertified API keys. Has to be combined with other options.
        /// </summary>
        IncludeDecertified = 2,

        /// <summary>
        /// Include test API keys from the portal.
        /// </summary>
        IncludeTest = 4,

        /// <summary>
        /// Include expired API keys from the portal. Has to be combined with other options.
        /// </summary>
        IncludeExpired = 8,

        /// <summary>
        /// The options used when none are given: valid API keys only.
        /// </summary>
        Default = ValidOnly,

        /// <summary>
        /// Check that the ELD's registration has not expired.
        /// </summary>
        CheckRegistrationExpiration = 16,

        /// <summary>
        /// Check that the ELD is not suspended.
        /// </summary>
        CheckSuspension = 32,

        /// <summary>
        /// Check that the ELD is not revoked.
        /// </summary>
        CheckRevocation = 64,

        /// <summary>
        /// Check that the ELD is not decertified.
        /// </summary>
        CheckDecertification = 128
    }
}
