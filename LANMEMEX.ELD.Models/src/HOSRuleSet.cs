/*
 * Two hours-of-service rule sets: passenger as 1 and property as 2.
 */
namespace LANMEMEX.ELD.Models
{
    public enum HOSRuleSet
    {
        Passenger = 1,
        Property = 2
    }
}
