/*
 * Holds the limits and violation IDs for one HOSRuleSet as plain settable values with no logic of
 * their own; the durations are doubles whose units this class does not fix, so readers must agree
 * on them with whoever fills them in.
 */
namespace LANMEMEX.ELD.Models
{
    public class HOSRule
    {
        public HOSRuleSet RuleSet { get; set; }
  
        public bool BreakRequired { get; set; }

        public double BreakLength { get; set; }

        public double MaxDrivingBeforeBreak { get; set; }

        public double MaxOnDutyTime { get; set; }

        public double MinSleeperBerthExtension { get; set; }

        public double MinSleeperBerthCompliment { get; set; }

        public double MaxDrivingTime { get; set; }

        public double DailyResetTime { get; set; }

        public double FloatingResetTime { get; set; }

        public int DayBasis { get; set; }

        public double MaxFloatingOnDutyTime { get; set; }

        public int BreakViolationID { get; set; }

        public int DutyTimeViolationID { get; set; }

        public int DrivingTimeViolationID { get; set; }

        public int WeekViolationID { get; set; }
    }
}
