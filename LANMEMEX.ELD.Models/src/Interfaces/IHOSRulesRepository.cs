/*
 * Supplies HOS rulesets by set and day basis and violations by id and time, with a refresh check.
 */
namespace LANMEMEX.ELD.Models.Interfaces
{
	public interface IHOSRulesRepository
	{
		void UpdateRepository();

		bool UpdateRequired();

		HOSRule GetRuleset(HOSRuleSet set, int dayBasis);

		HOSViolation GetViolation(int violationID, System.DateTimeOffset dateTime);
    }
}
