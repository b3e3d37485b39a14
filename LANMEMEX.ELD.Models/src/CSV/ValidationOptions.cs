/*
 * Bit flags, so options combine with the | operator and each value is a distinct power of two.
 */
using System;

namespace LANMEMEX.ELD.Models.CSV
{
    [Flags]
    public enum ValidationOptions
    {
        SkipValidationFileMatch = 1,
        SkipVendorValidation = 2,
        TestVendorValidation = 4,
        IncludePendingProviders = 8,
        IncludeDecertifiedProviders = 16
    }
}
