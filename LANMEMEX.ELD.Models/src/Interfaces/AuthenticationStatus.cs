/*
 * Results of AuthenticateUser; 0 means success and each other value names a reason the attempt
 * failed.
 */
namespace LANMEMEX.ELD.Models.Interfaces
{
    public enum AuthenticationStatus
    {
        Success = 0,
        InvalidUsernamePassword = 1,
        AccountDisabled = 2,
        AccountLocked = 3,
        Other = 4,
        PasswordExpired = 5,
        ROBExpired = 6,
        NotEnforcement = 7
    }
}
