/*
 * Declares a credential check that returns an AuthenticationStatus, and a lookup of a PortalUser
 * by username.
 */
using System.ComponentModel.DataAnnotations;

namespace LANMEMEX.ELD.Models.Interfaces
{
    public interface IAuthenticationService
    {
        AuthenticationStatus AuthenticateUser(string username, string password);
        PortalUser GetUser(string username);
    }
}
