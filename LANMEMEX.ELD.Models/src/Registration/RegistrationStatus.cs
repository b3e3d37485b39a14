/*
 * Approved is 1 and Unknown is 11, so a default status of 0 is neither.
 */
namespace LANMEMEX.ELD.Models.Registration {
    public enum RegistrationStatus {
        Approved = 1,
        Denied,
        Revoked,
        Pending,
        DocumentsRequested,
        Review2Pending,
        FinalReviewPending,
        ReApproved,
        Cleared,
        SelfRevoked,
        Unknown
    }
}
