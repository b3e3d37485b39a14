/*
 * Gathers one day's log for a driver: duty-time totals, the vehicles used, indicators and every
 * event of the day. Most members are plain settings filled in by callers, while the getters derive
 * views from AllEventsForDay, StartingDutyStatus, DayStart and LastDay each time they are read.
 * DutyStatusTransitions and GetEventDutyStatus both build on DutyStatusPeriods, so those inputs
 * should be set before either is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANMEMEX.ELD.Infrastructure;
using LANMEMEX.ELD.Models.Lookups;

namespace LANMEMEX.ELD.Models
{
    public class DailyHeader
    {
        /// <summary>
        /// Collections start empty rather than null so the LINQ getters below can run on a fresh
        /// instance.
        /// </summary>
        public DailyHeader()
        {
            MalfunctionIndicators = new GenericLookupValue[] { };

            CMVs = new List<CMVUse>();

            InactiveEvents = false;

            RecordsCertified = false;

            AllEventsForDay = new List<Event>();

            PotentialHOSViolations = new Dictionary<HOSRuleSet, IEnumerable<HOSViolation>>();

            EventNotificationRanges = new List<Tuple<DateTimeOffset, DateTimeOffset, ValidationError>>();
        }

        public DateTime RecordDate { get; set; }

        public DateTimeOffset DayStart { get; set; }

        /// <summary>
        /// One second before the next day's start, so a day starting at 00:00:00 ends at 23:59:59.
        /// </summary>
        public DateTimeOffset DayEnd
        {
            get { return DayStart.AddDays(1).AddSeconds(-1); }
        }

        /// <summary>
        /// With no status carried in from an earlier day, DutyStatusPeriods adds no opening point
        /// at DayStart.
        /// </summary>
        public bool FirstDay
        {
            get { return StartingDutyStatus == null; }
        }

        public bool LastDay { get; set; }

        public DutyStatus? StartingDutyStatus { get; set; }

        /// <summary>
        /// This and the totals below fall back to zero only when their dictionary itself is null; a
        /// present dictionary is read through its indexer.
        /// </summary>
        public TimeSpan UnidentifiedDrivingTime
        {
            get
            {
                return UnidentifiedDriverDutyTime?[DutyStatus.Driving] ?? new TimeSpan();
            }
        }

        public TimeSpan DrivingTime
        {
            get
            {
                return DriverDutyTime?[DutyStatus.Driving] ?? new TimeSpan() ;
            }
        }

        public TimeSpan SleeperBerthTime
        {
            get
            {
                return DriverDutyTime?[DutyStatus.SleeperBerth] ?? new TimeSpan();
            }
        }

        public TimeSpan OnDutyNotDrivingTime
        {
            get
            {
                return DriverDutyTime?[DutyStatus.OnDutyNotDriving] ?? new TimeSpan();
            }
        }

        public TimeSpan OffDutyTime
        {
            get
            {
                return DriverDutyTime?[DutyStatus.OffDuty] ?? new TimeSpan();
            }
        }

        public IDictionary<DutyStatus, TimeSpan> DriverDutyTime { get; set; } = null;

        public IDictionary<DutyStatus, TimeSpan> UnidentifiedDriverDutyTime { get; set; } = null;

        public bool MultipleCMVs
        {
            get { return CMVs.Count() > 1; }
        }

        public CMVUse FirstCMV
        {
            get { return CMVs.FirstOrDefault(); }
        }

        public GenericLookupValue[] DataDiagnosticIndicators { get; set; }

        public GenericLookupValue[] MalfunctionIndicators { get; set; }

        public IEnumerable<CMVUse> CMVs { get; set; }

        public bool InactiveEvents { get; set; }

        public bool RecordsCertified { get; set; }

        public IEnumerable<Event> AllEventsForDay { get; set; }

        /// <summary>
        /// Cast requires every active identified duty-status-change event to be a RODsEvent.
        /// </summary>
        public IEnumerable<RODsEvent> ActiveDriverRODEvents
        {
            get
            {
                return AllEventsForDay.Where(x => x.EventType == EventType.DutyStatusChange && x.IsActive && !(x.IsUnidentifiedDrivingEvent))
                                            .Cast<RODsEvent>().OrderBy(x => x.DateTime);
            }
        }

        public IEnumerable<Event> ActiveDriverEvents
        {
            get
            {
                return AllEventsForDay.Where(x => x.IsActive && !(x.IsUnidentifiedDrivingEvent));
            }
        }

        public IDictionary<HOSRuleSet, IEnumerable<HOSViolation>> PotentialHOSViolations { get; set; }

        /// <summary>
        /// Builds (time, status) boundary points, sorts them and pairs each with the next, so a
        /// period runs to the following point with the earlier point's status. Example: start 00:00
        /// OffDuty, one event at 06:00 Driving, not the last day, gives 00:00–06:00 OffDuty and
        /// 06:00–23:59:59 Driving.
        /// </summary>
        public IEnumerable<Tuple<DateTimeOffset, DateTimeOffset, DutyStatus>> DutyStatusPeriods
        {
            get
            {
                var statuses = new List<Tuple<DateTimeOffset, DutyStatus>>();

                // Days other than the last close at DayEnd, carrying the latest active event's
                // status read from its Code.ID.
                if (!LastDay)
                {
                    statuses.Add(new Tuple<DateTimeOffset, DutyStatus>(DayEnd, ActiveDriverRODEvents.OrderBy(x => x.DateTime).Select(x => (DutyStatus)x.Code.ID).LastOrDefault()));
                }
                else
                {
                    // The last day closes one second after its latest event instead; LastOrDefault
                    // yields 0 when there are no active driver duty events, sending control to the
                    // fallback.
                    var end = ActiveDriverRODEvents.OrderBy(x => x.DateTime).Select(x => x.DutyStatus).LastOrDefault();
                    
                    if (end > 0)
                    {
                        statuses.Add(new Tuple<DateTimeOffset, DutyStatus>(AllEventsForDay.Select(x => x.DateTime).Max().AddSeconds(1), end));
                    }
                    else 
                    {
                        // A day with no events at all ends one second after its start.
                        statuses.Add(new Tuple<DateTimeOffset, DutyStatus>(AllEventsForDay.Select(x => x.DateTime).DefaultIfEmpty(DayStart).Max().AddSeconds(1), StartingDutyStatus ?? DutyStatus.OffDuty));
                    }
                }

                // StartingDutyStatus is non-null here because FirstDay is false, so the cast
                // cannot fail.
                if(!FirstDay)
                {
                    statuses.Add(new Tuple<DateTimeOffset, DutyStatus> (DayStart, (DutyStatus)StartingDutyStatus));
                }

                return statuses
                        .Concat(ActiveDriverRODEvents.Select(x => new Tuple<DateTimeOffset, DutyStatus>(x.DateTime, x.DutyStatus)))
                        .OrderBy(x => x.Item1).SelectWithNext((cur, next) => new Tuple<DateTimeOffset, DateTimeOffset, DutyStatus>(cur.Item1, next.Item1, cur.Item2))
                        .ToArray();
            }
        }

        public IEnumerable<Tuple<DateTimeOffset, DateTimeOffset, ValidationError>> EventNotificationRanges { get; set; }

        public IEnumerable<Event> EventsWithNotifications 
        {
            get
            {
                return AllEventsForDay.Where(x => x.IsActive && x.HasValidationMessages);
            }
        }

        /// <summary>
        /// Each item is (end of a period, its status, the next period's status), the moment the
        /// status changes.
        /// </summary>
        public IEnumerable<Tuple<DateTimeOffset, DutyStatus, DutyStatus>>  DutyStatusTransitions
        {
            get
            {
                return DutyStatusPeriods.OrderBy(x => x.Item1).SelectWithNext((cur, next) => new Tuple<DateTimeOffset, DutyStatus, DutyStatus>(cur.Item2, cur.Item3, next.Item3));
            }
        }

        /// <summary>
        /// Recomputes DutyStatusPeriods on each call. A period matches when it starts at or before
        /// the event and ends after it; otherwise the first period's status is used. With the
        /// periods above, an event at 03:00 gives OffDuty.
        /// </summary>
        public DutyStatus GetEventDutyStatus(Event e)
        {
            if (DutyStatusPeriods.Count() == 0)
            {
                return DutyStatus.OffDuty;
            }

            var status = DutyStatusPeriods.Where(x => x.Item1 <= e.DateTime && x.Item2 > e.DateTime)
                .OrderBy(x => x.Item1).Select(x => (int)x.Item3).FirstOrDefault();

            if (status == 0)
                status = DutyStatusPeriods.OrderBy(x => x.Item1).Select(x => (int)x.Item3).FirstOrDefault();

            return (DutyStatus)status;
        }
    }
}
