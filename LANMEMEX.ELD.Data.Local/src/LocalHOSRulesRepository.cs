/*
 * Reads hours-of-service rules and violation texts from the local database through HOSDataAccess
 * and turns each returned row into a model object. GetRuleset packs the rule set and day basis
 * into one id, maps the row's columns onto an HOSRule and keeps the requested set and basis on it.
 * GetViolation fills in the looked-up description and code and stamps them with the time the
 * caller passes in.
 */
using LANMEMEX.ELD.Models;
using LANMEMEX.ELD.Models.Interfaces;
using System;
using System.Data;
using System.Linq;

namespace LANMEMEX.ELD.Data.Local
{
    public class LocalHOSRulesRepository : IHOSRulesRepository
    {
        #region IHOSRulesRepository Members

        /// <summary>
        /// The ruleset id is the rule set times 10 plus the multi-day basis: property on 8 days is 28.
        /// </summary>
        public HOSRule GetRuleset(HOSRuleSet set, int dayBasis)
        {
            // Single needs exactly one row, so no row or several rows for the id throw
            // InvalidOperationException, and a DBNull numeric column makes Convert throw. Only the
            // exact text "Y" turns BreakRequired on. The id packing keeps sets apart only while
            // the basis stays below 10: set 2 with basis 18 gives 38, the id of set 3 with basis
            // 8.
            return HOSDataAccess.getHosRuleset((int)set * 10 + dayBasis).AsEnumerable()
                .Select(r => new HOSRule()
                {
                    RuleSet = set,
                    DayBasis = dayBasis,
                    BreakRequired = r.Field<string>("break_required") == "Y",
                    BreakLength = Convert.ToDouble(r["break_length"]),
                    MaxDrivingBeforeBreak = Convert.ToDouble(r["max_driving_before_break"]),
                    MaxOnDutyTime = Convert.ToDouble(r["max_on_duty_time"]),
                    MinSleeperBerthExtension = Convert.ToDouble(r["min_sleeper_berth_extension"]),
                    MinSleeperBerthCompliment = Convert.ToDouble(r["min_sleeper_berth_compliment"]),
                    MaxDrivingTime = Convert.ToDouble(r["max_driving_time"]),
                    DailyResetTime = Convert.ToDouble(r["daily_reset_time"]),
                    FloatingResetTime = Convert.ToDouble(r["floating_reset_time"]),
                    MaxFloatingOnDutyTime = Convert.ToDouble(r["max_floating_on_duty_time"]),
                    BreakViolationID = Convert.ToInt32(r["break_violation_id"]),
                    DutyTimeViolationID = Convert.ToInt32(r["duty_time_violation_id"]),
                    DrivingTimeViolationID = Convert.ToInt32(r["driving_time_violation_id"]),
                    WeekViolationID = Convert.ToInt32(r["week_violation_id"])
                }).Single();
        }

        public HOSViolation GetViolation(int violationID, DateTimeOffset dateTime)
        {
            // The same single-row rule holds here, so an unknown violation id throws instead of
            // returning null.
            return HOSDataAccess.getViolation(violationID).AsEnumerable()
                .Select(r => new HOSViolation()
                {
                    DateTime = dateTime,
                    Description = r.Field<string>("description"),
                    LANMEMEXCode = r.Field<string>("lanmemex_code")
                }).Single();
        }

        public void UpdateRepository()
        {
            throw new NotImplementedException();
        }

        public bool UpdateRequired()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
