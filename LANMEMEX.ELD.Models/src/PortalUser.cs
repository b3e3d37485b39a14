/*
 * Plain holder for a portal user's name parts, ID, user name and badge number.
 */
namespace LANMEMEX.ELD.Models
{
    public class PortalUser
    {
        public string UserName { get; set; }

        public int Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string BadgeNumber { get; set; }
    }
}
