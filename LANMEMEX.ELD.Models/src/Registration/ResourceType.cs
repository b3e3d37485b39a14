/*
 * Runs from Manual = 1 to Certificate = 7, and 0 names no type.
 */
namespace LANMEMEX.ELD.Models.Registration {
    public enum ResourceType {
        Manual = 1,
        DeviceImage,
        Other,
        RestrictedResource,
        PublicResource,
        LANMEMEXResource,
        Certificate

    }
}
