/*
 * Selects which metadata GetMetadataUpdate returns, and numbering starts at Validation = 1.
 */
namespace LANMEMEX.ELD.Models.Interfaces
{
    public enum MetadataType
    {
        Validation = 1,
        HOSRules,
        VendorList,
        LocationData
    }
}
