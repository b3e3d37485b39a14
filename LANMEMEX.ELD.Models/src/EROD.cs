using LANMEMEX.ELD.Infrastructure;
using LANMEMEX.ELD.Models.CSV;
using LANMEMEX.ELD.Models.Interfaces;
using LANMEMEX.ELD.Models.Lookups;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Device.Location;
using System.Linq;
using System.Runtime.Serialization;

namespace LANMEMEX.ELD.Models
{
    [DataContract(Namespace = "http://www.regulator.example/schemas/LANMEMEX.ELD.Models")]
    public class EROD : Header
    {
        #region Properties
        [DataMember]
        public IList<User> UserList { get; set; } = new List<User>();

        /// <summary>
        /// Gets the file validation messages from each user and event of this EROD.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<ValidationError> AllFileValidationMessages => FileValidationMessages.Concat(UserList.SelectMany(x => x.ValidationMessages)).Concat(CMVList.SelectMany(x => x.ValidationMessages)).Concat(EventList.SelectMany(x => x.ValidationMessages));
        
        /// <summary>
        /// Gets or sets the list of Events for this ELD
        /// </summary>
        [DataMember]
        public IList<Event> EventList { get; set; } = new List<Event>();

        /// <summary>
        /// Gets or sets the eld source.
        /// </summary>
        [DataMember]
        public ELDSource ELDSource { get; set; }

        /// <summary>
        /// Indicates whether a DateTime in the EROD is in a day.
        /// </summary>
        /// <param name="dateTime">Date and Time to evaluate</param>
        /// <param name="day">Day to evaluate</param>
        /// <returns>True if the date and time are within the day</returns>
        private bool DateTimeInDay(DateTimeOffset dateTime, DateTime day) => dateTime >= StartTimeForDay(day) && dateTime < StartTimeForDay(day).AddDays(1d);

        /// <summary>
        /// Gets the date of the record from a DateTime in this ELD
        /// </summary>
        /// <param name="dateTime">DateTime to evaluate</param>
        /// <returns>Date record falls within</returns>
        private DateTime RecordDate(DateTimeOffset dateTime)
        {
            // A timestamp before DayStartTime belongs to the previous record date; e.g. with
            // DayStartTime 06:00, an event at 03:00 on the 5th is recorded on the 4th.
            return dateTime.TimeOfDay >= DayStartTime
                ? dateTime.Date
                : dateTime.Date.AddDays(-1);
        }

        /// <summary>
        /// Gets all the days included in the EROD, which may include days that are not in the start and end date of the EROD.
        /// </summary>
        [IgnoreDataMember]
        public DateTime[] Days
        {
            get
            {
                // The result is cached on first access and never recomputed, so changes to
                // EventList or the period afterwards are not reflected.
                if (days == null)
                {
                    // Index of the last day that had any event; days with no events are kept only
                    // while they fall within two days of it.
                    var lastNonOffDutyday = 0;
                    var days = new List<DateTime>();
                    for (var i = 0; i < TotalDays; i++)
                    {
                        // Day i of the period counted from the record date of the period start,
                        // not its calendar date.
                        var day = RecordDate(PeriodStartDateTime).AddDays(i);
                        if (EventList.Any(x => DateTimeInDay(x.DateTime, day)))
                        {
                            // After a gap of more than two empty days, the two days before this
                            // active day are added back so each active day is preceded by context;
                            // e.g. events on days 0 and 5 give days 0,1,2,3,4,5.
                            if (i - lastNonOffDutyday > 2)
                            {
                                days.Add(RecordDate(PeriodStartDateTime).AddDays(i - 2));
                                days.Add(RecordDate(PeriodStartDateTime).AddDays(i - 1));
                            }
                            days.Add(day);
                            lastNonOffDutyday = i;
                        }
                        else if (i - lastNonOffDutyday <= 2)
                        {
                            days.Add(day);
                        }
                    }
                    // Distinct is required because the two back-filled days can repeat days
                    // already added by the within-two-days branch.
                    this.days = days.Distinct().OrderBy(x => x).ToArray();
                }
                return days;
            }
        }
        private DateTime[] days;

        /// <summary>
        /// Gets or sets the file that this ERODs data was deserialized from.
        /// </summary>
        [IgnoreDataMember]
        public File OutputFile { get; set; }

        /// <summary>
        /// Gets or sets the odometer reading at the time of transfer.
        /// </summary>
        [DataMember]
        public int? CurrentTotalVehicleMiles { get; set; }

        /// <summary>
        /// Gets or sets the engine hours at the time of transfer
        /// </summary>
        [DataMember]
        public double? CurrentTotalEngineHours { get; set; }

        /// <summary>
        /// Gets or sets the ELD authentication value.
        /// </summary>
        [DataMember]
        public string ELDAuthenticationValue { get; set; }
        
        /// <summary>
        /// Gets or sets the start date range of this ERODs transfer.
        /// </summary>
        [DataMember]
        public DateTimeOffset PeriodStartDateTime { get; set; }

        /// <summary>
        /// Gets or sets the end date range of this ERODs transfer.
        /// </summary>
        [DataMember]
        public DateTimeOffset PeriodEndDateTime { get; set; }

        /// <summary>
        /// Gets the total number of days that this ERODs transfer ranges.
        /// </summary>
        [IgnoreDataMember]
        public Int32 TotalDays => Convert.ToInt32((RecordDate(PeriodEndDateTime) - RecordDate(PeriodStartDateTime)).TotalDays + 1);


        /// <summary>
        /// Gets or sets the list of vehicles operated by this ELD
        /// </summary>
        [DataMember]
        public IList<CMV> CMVList { get; set; }

        /// <summary>
        /// Gets the list of RODsEvents for this ERODs.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<RODsEvent> RODEventList => EventList.Where(x => (x.Code.EventType.ID == (int)EventType.DutyStatusChange ||
                                                                            x.Code.EventType.ID == (int)EventType.EventEffectingRecordOfDutyStatus ||
                                                                            x.Code.EventType.ID == (int)EventType.IntermediateLog) && x is RODsEvent)
                                                                .OrderBy(x => x.Id)
                                                                .Select(x => (RODsEvent)x);

        /// <summary>
        /// Gets a dictionary containing potential HOS violations organized by rule set.
        /// </summary>
        [DataMember]
        public Dictionary<HOSRuleSet, List<HOSViolation>> PotentialHOSViolations { get; set; } = new Dictionary<HOSRuleSet, List<HOSViolation>>();

        /// <summary>
        /// Gets or sets a list of time ranges indicating periods that the driver performed actions other than driving.
        /// </summary>
        [DataMember]
        public IList<Tuple<DateTimeOffset, DateTimeOffset, ValidationError>> OtherEventRanges { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// Gets an event in this EROD by its ID.
        /// </summary>
        /// <param name="id">Id of event to find</param>
        /// <returns>Event in this EROD with the given ID, or null if that ID does not exist.</returns>
        public Event GetEvent(long id) => EventList.Where(x => x.Id == id).FirstOrDefault();

        /// <summary>
        /// Gets the events for a day in this EROD. 
        /// </summary>
        /// <param name="date">Date to filter events by, if null then all are used</param>
        /// <param name="eventTypes">Event types to filter events by, if null then all are used</param>
        /// <param name="includeInactive">True to include inactive events</param>
        /// <param name="includeUnidentifiedDrivingEvents">True to include unidentified driving events</param>
        /// <returns>The events that fit the filters given for the day</returns>
        private IEnumerable<Event> GetEventsForDay(DateTime date, EventType[] eventTypes, bool includeInactive = false, bool includeUnidentifiedDrivingEvents = false)
        {
            // Events are matched by the absolute day window built from DayStartTime and UTCOffset,
            // so an event's own offset does not change which day it falls on.
            var events = EventList.Where(x =>
                x.DateTime >= StartTimeForDay(date)
                && x.DateTime < StartTimeForDay(date).AddDays(1)
                && (eventTypes == null || eventTypes.Contains(x.EventType))
                && (includeInactive || x.IsActive)
                && (includeUnidentifiedDrivingEvents || x.IsUnidentifiedDrivingEvent == false)
            ).OrderBy(x => x.Id).ToArray();
            return events;
        }

        /// <summary>
        /// Gets the daily header for a given day in this EROD.
        /// </summary>
        /// <param name="dayIndex">Index of the day in this EROD</param>
        /// <returns>The daily header for the day at the dayIndex</returns>
        public DailyHeader GetDailyHeader(int dayIndex)
        {
            // Throws if dayIndex is outside Days, which can hold fewer entries than TotalDays.
            return GetDailyHeader(Days[dayIndex]);
        }

        /// <summary>
        /// Gets the start of the day at the given dayIndex
        /// </summary>
        /// <param name="dayIndex">Index of the day in this EROD</param>
        /// <returns></returns>
        public DateTimeOffset StartTimeForDay(int dayIndex)
        {
            return StartTimeForDay(Days[dayIndex]);
        }

        /// <summary>
        /// Gets the start of the given day.
        /// </summary>
        /// <param name="day">Day of the day</param>
        /// <returns></returns>
        public DateTimeOffset StartTimeForDay(DateTime day)
        {
            // The day start carries the EROD's UTCOffset regardless of any offset on the input
            // DateTime.
            return new DateTimeOffset(day.Date + DayStartTime, UTCOffset);
        }

        /// <summary>
        /// Gets the daily header for a given day in this EROD.
        /// </summary>
        /// <param name="date">Date of day</param>
        /// <returns>The daily header for a day</returns>
        public DailyHeader GetDailyHeader(DateTime date)
        {
            // Get all events for the day
            var ed = GetEventsForDay(date, null, true, true).OrderBy(x => x.DateTime).ToList();
            // ed keeps inactive events for display while the time totals use only active ones.
            var events = ed.Where(x => x.IsActive);
            var activeDriverEvents = events.Where(x => x.IsUnidentifiedDrivingEvent == false);
            // On the last day, time in the final status is counted up to PeriodEndDateTime instead
            // of the next day start.
            var lastDay = Days[Days.Length - 1] == date;

            // Construct a DailyHeader based on the events
            var dayStart = StartTimeForDay(date);
            // The status carried into the day is the last active status change before dayStart,
            // tracked separately for unidentified and identified driving.
            var lastUnidentifiedCode = EventList.Where(x => x.DateTime < dayStart && x.EventType == EventType.DutyStatusChange && x.IsUnidentifiedDrivingEvent && x.IsActive).Cast<RODsEvent>().OrderBy(x => x.DateTime).Select(x => x.Code).LastOrDefault();
            DutyStatus? lastUnidentifiedDrivingStatus = lastUnidentifiedCode != null ? (DutyStatus)lastUnidentifiedCode.ID.Value : (DutyStatus?)null;
            var lastDrivingStatus = EventList.Where(x => x.DateTime < dayStart && x.EventType == EventType.DutyStatusChange && !x.IsUnidentifiedDrivingEvent && x.IsActive).Cast<RODsEvent>().OrderBy(x => x.DateTime).Select(x => x.Code).LastOrDefault();
            DutyStatus? lastDriverDrivingStatus = lastDrivingStatus != null ? (DutyStatus)lastDrivingStatus.ID.Value : (DutyStatus?)null;

            // CMVs only includes vehicles whose events carry both odometer and engine hours; the
            // ?? fallbacks inside Min and Max are then never reached.
            var head = new DailyHeader
            {
                RecordDate = date,
                DayStart = dayStart,
                StartingDutyStatus = lastDriverDrivingStatus,
                LastDay = lastDay,
                UnidentifiedDriverDutyTime = CalculateTimeInStatus(events.Where(x => x.IsUnidentifiedDrivingEvent && x.EventType == EventType.DutyStatusChange), lastUnidentifiedDrivingStatus, dayStart, lastDay),
                DriverDutyTime = CalculateTimeInStatus(events.Where(x => x.IsUnidentifiedDrivingEvent == false && x.EventType == EventType.DutyStatusChange), lastDriverDrivingStatus, dayStart, lastDay),
                AllEventsForDay = ed,
                MalfunctionIndicators = events.Where(x => x.EventType == EventType.MalfunctionDiagnostic && (x.Code.Key == "1" || x.Code.Key == "2")).Cast<MalfunctionAndDataDiagnosticEvent>().Select(x => x.MalfunctionOrDiagnosticCode).Distinct().ToArray(),
                DataDiagnosticIndicators = events.Where(x => x.EventType == EventType.MalfunctionDiagnostic && (x.Code.Key == "3" || x.Code.Key == "4")).Cast<MalfunctionAndDataDiagnosticEvent>().Select(x => x.MalfunctionOrDiagnosticCode).Distinct().ToArray(),
                InactiveEvents = ed.Any(x => x.IsActive == false),
                PotentialHOSViolations = PotentialHOSViolations.ToDictionary(x => x.Key, x => x.Value.Where(v => v.DateTime >= dayStart && v.DateTime < dayStart.AddDays(1))),
                RecordsCertified = EventList.Any(x => x.EventType == EventType.DriverCertification && (x as DriverCertificationEvent).DateOfCertifiedRecord == date),
                CMVs = activeDriverEvents.Where(x => x.CMV?.OrderNumber > 0 && x.TotalVehicleMiles != null && x.TotalEngineHours != null).GroupBy(x => x.CMV).Select(x => new CMVUse
                {
                    CMV = x.Key,
                    EngineHourRange = new Range<double>
                    {
                        Minimum = x.Min(e => e.TotalEngineHours ?? 100000d),
                        Maximum = x.Max(e => e.TotalEngineHours ?? 0)
                    },
                    OdometerRange = new Range<int>
                    {
                        Minimum = x.Min(e => e.TotalVehicleMiles ?? 10000000),
                        Maximum = x.Max(e => e.TotalVehicleMiles ?? 0)
                    },
                    ShippingDocument = x.Where(i => i is EnginePowerUpShutDownEvent).Cast<EnginePowerUpShutDownEvent>().Select(i => i.ShippingDocumentNumber).LastOrDefault()
                }).ToArray()
            };
            // Time ranges that could not be analyzed
            head.EventNotificationRanges = OtherEventRanges.Where(x => x.Item1 <= head.DayEnd && head.DayStart <= x.Item2).Select(x => new Tuple<DateTimeOffset, DateTimeOffset, ValidationError>(x.Item1 < head.DayStart ? head.DayStart : x.Item1, x.Item2 > head.DayEnd ? head.DayEnd : x.Item2, x.Item3));

            // With no qualifying vehicle events that day, a vehicle is borrowed in order: the last
            // one used before the day, the first used after it, the lowest OrderNumber in CMVList,
            // or an empty placeholder.
            if (head.CMVs.Count() == 0)
            {
                // Find the last used vehicle with odometer values to use.
                var cmv = EventList.Where(x => x.IsActive && x.IsUnidentifiedDrivingEvent == false && x.DateTime < dayStart && x.CMV?.OrderNumber > 0)
                    .OrderByDescending(x => x.DateTime)
                    .Select(x => new CMVUse
                    {
                        CMV = x.CMV,
                        EngineHourRange = new Range<double>
                        {
                            Minimum = x.TotalEngineHours ?? 0,
                            Maximum = x.TotalEngineHours ?? 0
                        },
                        OdometerRange = new Range<int>
                        {
                            Minimum = x.TotalVehicleMiles ?? 0,
                            Maximum = x.TotalVehicleMiles ?? 0
                        },
                        ShippingDocument = string.Empty
                    }
                    ).FirstOrDefault();

                if (cmv == null)
                {
                    // Forward search uses DayEnd so an event inside this day is not picked, as
                    // those already failed the odometer filters above.
                    cmv = EventList.Where(x => x.IsActive && x.IsUnidentifiedDrivingEvent == false && x.DateTime > head.DayEnd && x.CMV?.OrderNumber > 0)
                        .OrderBy(x => x.DateTime)
                        .Select(x => new CMVUse
                        {
                            CMV = x.CMV,
                            EngineHourRange = new Range<double>
                            {
                                Minimum = x.TotalEngineHours ?? 0,
                                Maximum = x.TotalEngineHours ?? 0
                            },
                            OdometerRange = new Range<int>
                            {
                                Minimum = x.TotalVehicleMiles ?? 0,
                                Maximum = x.TotalVehicleMiles ?? 0
                            },
                            ShippingDocument = string.Empty
                        }
                        ).FirstOrDefault();
                    // Throws if CMVList is null, as it has no default initializer.
                    if (cmv == null && CMVList.Count() > 0)
                        cmv = CMVList.OrderBy(x => x.OrderNumber).Select(x => new CMVUse
                        {
                            CMV = x,
                            EngineHourRange = new Range<double>
                            {
                                Minimum = 0,
                                Maximum = 0
                            },
                            OdometerRange = new Range<int>
                            {
                                Minimum = 0,
                                Maximum = 0
                            },
                            ShippingDocument = string.Empty
                        }).First();
                    else if (cmv == null)
                        cmv = new CMVUse
                        {
                            CMV = new CMV()
                            {
                                VIN = new VIN(),
                                PowerUnitNumber = string.Empty,
                                OrderNumber = 0
                            },
                            EngineHourRange = new Range<double>
                            {
                                Minimum = 0,
                                Maximum = 0
                            },
                            OdometerRange = new Range<int>
                            {
                                Minimum = 0,
                                Maximum = 0
                            },
                            ShippingDocument = string.Empty
                        };
                }
                // cmv is always set by this point, so the header always ends up with exactly one
                // CMV use.
                if (cmv != null)
                {
                    head.CMVs = new CMVUse[] { cmv };
                }
            }
             return head;
        }

        /// <summary>
        /// Gets the events that are a counterpart to the given event.
        /// </summary>
        /// <param name="ev">Event to evaluate</param>
        /// <returns>Related events to the given event</returns>
        public IEnumerable<Event> GetRelatedEvents(Event ev)
        {
            // Counterparts share the timestamp and event type and are the inactive versions,
            // ordered by Id.
            return EventList.Where(x => x.DateTime == ev.DateTime && x.EventType == ev.EventType && x.IsActive == false).OrderBy(x => x.Id);
        }

        /// <summary>
        /// Calculates the time driver after a given day in each of the duty statuses.
        /// </summary>
        /// <param name="dayIndex">Index of the day in this EROD</param>
        /// <param name="forUnidentifiedDrivingProfile">True to calculate for the unidentified driving profile, false to limit exclude unidentified driver</param>
        /// <returns>A dictionary containing time driven for each duty status</returns>
        public Dictionary<DutyStatus, TimeSpan> CalculateTimeInStatus(int dayIndex, bool forUnidentifiedDrivingProfile = false)
        {
            // Throws if dayIndex is outside Days.
            return CalculateTimeInStatus(Days[dayIndex], forUnidentifiedDrivingProfile);
        }

        /// <summary>
        /// Calculates the time driver after a given day in each of the duty statuses.
        /// </summary>
        /// <param name="day">Date to calculate for</param>
        /// <param name="forUnidentifiedDrivingProfile">True to calculate for the unidentified driving profile, false to limit exclude unidentified driver</param>
        /// <returns>A dictionary containing time driver for each duty status</returns>
        public Dictionary<DutyStatus, TimeSpan> CalculateTimeInStatus(DateTime day, bool forUnidentifiedDrivingProfile = false)
        {
            // Add each duty status to dictionary
            var totals = new Dictionary<DutyStatus, TimeSpan>(Enum.GetNames(typeof(DutyStatus)).Length)
            {
               { DutyStatus.OffDuty, new TimeSpan(0) },
               { DutyStatus.SleeperBerth, new TimeSpan(0) },
               { DutyStatus.Driving, new TimeSpan(0) },
               { DutyStatus.OnDutyNotDriving, new TimeSpan(0) }
            };

            // Only active events count; unidentified events are included, and then required,
            // whenever the unidentified profile is requested.
            var events = GetEventsForDay(day, new EventType[] { EventType.DutyStatusChange }, false, forUnidentifiedDrivingProfile).Where(x => !forUnidentifiedDrivingProfile || x.IsUnidentifiedDrivingEvent);
            var dayStart = StartTimeForDay(day);

            // The carried-in status is the last active status change before the day start used
            // by GetEventsForDay.
            Event existingStatus = EventList
                .Where(x => x.IsActive && (x.IsUnidentifiedDrivingEvent == false || (forUnidentifiedDrivingProfile && x.IsUnidentifiedDrivingEvent)) && x.EventType == EventType.DutyStatusChange && x.DateTime < dayStart)
                .OrderByDescending(x => x.DateTime)
                .FirstOrDefault();
            DateTimeOffset lastDateTime;
            DutyStatus lastStatus;
            // With a prior status the count starts at the day start; otherwise it starts at the
            // first event of the day and the time before it is not counted.
            if (existingStatus != null)
            {
                lastDateTime = dayStart;
                lastStatus = (DutyStatus)existingStatus.Code;
            }
            else
            {
                // Ties at the same timestamp are broken by sequence id so the first status is
                // deterministic.
                var firstStatus = events.OrderBy(x => x.DateTime).ThenBy(x => x.SequenceIdNumberInt).FirstOrDefault();
                // No prior status and no events: all four totals stay zero.
                if (firstStatus == null) { return totals; }

                lastDateTime = firstStatus.DateTime;
                lastStatus = (DutyStatus)firstStatus.Code;
            }

            // Each interval is credited to the status in force at its start; e.g. Off at 00:00 and
            // Driving at 06:00 put 6 hours under OffDuty.
            foreach (var status in events)
            {
                totals[lastStatus] += status.DateTime - lastDateTime;
                lastDateTime = status.DateTime;
                lastStatus = (DutyStatus)status.Code;
            }
            // The final status runs to the next day start, so the totals cover one full 24-hour
            // span.
            totals[lastStatus] += dayStart.AddDays(1) - lastDateTime;
            return totals;
        }

        /// <summary>
        /// Calculates the time driver after a given day in each of the duty statuses based on a set of events
        /// </summary>
        /// <param name="rodEvents">Events to use for evaluation</param>
        /// <param name="initialStatus">The initial duty status to start calculating from</param>
        /// <param name="dayStart">First time of the day to evaluate</param>
        /// <param name="lastDay">True if this is the last day in the EROD, false otherwise</param>
        /// <returns></returns>
        public Dictionary<DutyStatus, TimeSpan> CalculateTimeInStatus(IEnumerable<Event> rodEvents, DutyStatus? initialStatus, DateTimeOffset dayStart, bool lastDay)
        {
            // Add each duty status to dictionary
            var totals = new Dictionary<DutyStatus, TimeSpan>(Enum.GetNames(typeof(DutyStatus)).Length)
            {
                { DutyStatus.OffDuty, new TimeSpan(0) },
                { DutyStatus.SleeperBerth, new TimeSpan(0) },
                { DutyStatus.Driving, new TimeSpan(0) },
                { DutyStatus.OnDutyNotDriving, new TimeSpan(0) }
            };

            DutyStatus lastStatus;
            DateTimeOffset lastDateTime;

            // A known incoming status counts from dayStart; without it, counting starts at the
            // first event and earlier time is left out.
            if(initialStatus != null)
            {
                lastDateTime = dayStart;
                lastStatus = (DutyStatus)initialStatus;
            }
            else
            {
                // Ordered by time then sequence id so simultaneous events start from a consistent
                // status.
                var taken = rodEvents.OrderBy(x => x.DateTime).ThenBy(x => x.SequenceIdNumberInt).FirstOrDefault();
                if(taken == null) { return totals; }

                lastDateTime = taken.DateTime;
                lastStatus = (DutyStatus)taken.Code;
            }
            
            // rodEvents is iterated in its given order, so callers must pass it sorted by time or
            // negative spans are added.
            foreach (var status in rodEvents)
            {
                totals[lastStatus] += status.DateTime - lastDateTime;
                lastDateTime = status.DateTime;
                lastStatus = (DutyStatus)status.Code;
            }
            // On the last day the tail ends at the transfer's period end rather than a full day,
            // so the totals can be less than 24 hours.
            totals[lastStatus] += (lastDay ? PeriodEndDateTime : dayStart.AddDays(1)) - lastDateTime;
            return totals;
        }


        /// <summary>
        /// Analyzes a deserialized EROD for reporting on missing events and other peculiarities.
        /// </summary>
        /// <param name="val">Validation Repository to be used</param>
        /// <param name="hos">Hours of Service Repository to be used</param>
        public void AnalyzeELDOutputFile(IValidationRepository val, IHOSRulesRepository hos)
        {
            //Odometer and Engine hours match the next EPS
            foreach (Event engineStart in EventList.Where(x => x.EventType == EventType.EnginePower && (x.Code.ID == (int)ELDEnginePowerStatus.ELDAutomaticPowerUp || x.Code.ID == (int)ELDEnginePowerStatus.ELDManualLogOn)))
            {
                // The matching stop is the first power-down or log-off of the same vehicle at or
                // after the start; a start with no stop is skipped.
                Event engineStop = EventList.Where(x => x.EventType == EventType.EnginePower && (x.Code.ID == (int)ELDEnginePowerStatus.ELDAutomaticPowerDown || x.Code.ID == (int)ELDEnginePowerStatus.ELDManualLogOff) && x.CMV.Equals(engineStart.CMV) && x.DateTime >= engineStart.DateTime).OrderBy(x => x.DateTime).FirstOrDefault();
                if (engineStop != null)
                {
                    // Add vehicle use to duty status changes
                    foreach (Event ev in EventList.Where(x => x.DateTime >= engineStart.DateTime && x.DateTime <= engineStop.DateTime && x.CMV != null && x.CMV.Equals(engineStop.CMV) && (x.EventType == EventType.DutyStatusChange || x.EventType == EventType.EventEffectingRecordOfDutyStatus || x.EventType == EventType.IntermediateLog)))
                    {
                        // Event engine hours and miles are relative to the power-up, so adding the
                        // power-up's values gives totals; e.g. 12.5 miles after a power-up at
                        // 100000 gives 100012.5 rounded per the property type.
                        ev.TotalEngineHours = ev.EngineHours + engineStart.EngineHours;
                        ev.TotalVehicleMiles = ev.VehicleMiles + engineStart.VehicleMiles;
                    }
                }
            }
            foreach (var ev in EventList)
            {
                // EventDate shifts back by DayStartTime so pre-start events land on the previous
                // date, matching RecordDate.
                ev.EventDate = (ev.DateTime.DateTime - DayStartTime).Date;
            }
            // Every event sharing type and timestamp with an inactive event is flagged, including
            // the inactive one itself.
            foreach (var re in EventList.Where(x => x.IsActive == false).SelectMany(x => EventList.Where(y => y.EventType == x.EventType && y.DateTime == x.DateTime)).Distinct())
            {
                re.HasRelatedEvents = true;
            }
            
            // Collected ranges for malfunctions and unidentified driving; assigned to
            // OtherEventRanges after both loops.
            var times = new List<Tuple<DateTimeOffset, DateTimeOffset, ValidationError>>();

            //Event Analyzers: Identifies the potential environmental cause for this event
            //not moving: Odometer jumps more than 1 mile    
            foreach (var pair in EventList.Where(x => x.EventType == EventType.EnginePower).OrderBy(x => x.DateTime).SelectWithPrevious((cur, prev) => new Tuple<Event, Event>(cur, prev)).Where(x =>
                x.Item1 != null && (x.Item1.Code.ID == (int)ELDEnginePowerStatus.ELDAutomaticPowerUp || x.Item1.Code.ID == (int)ELDEnginePowerStatus.ELDManualLogOn)
                && x.Item2 != null && (x.Item2.Code.ID == (int)ELDEnginePowerStatus.ELDAutomaticPowerDown || x.Item2.Code.ID == (int)ELDEnginePowerStatus.ELDManualLogOff)
                && x.Item1.CMV == x.Item2.CMV
                && Math.Abs((x.Item1.TotalVehicleMiles ?? 0) - (x.Item2.TotalVehicleMiles ?? 0)) > 1)
            )
            {
                // A power-up following a power-down of the same vehicle with an odometer change of
                // more than 1 mile is reported on the power-up event.
                var error = val.GetError(ErrorMessage.OdometerJump, 0, 0, 0, pair.Item2.TotalVehicleMiles, pair.Item1.TotalVehicleMiles);
                pair.Item1.ValidationMessages.Add(error);
            }
            
            //Diagnostic and Malfunction Events Times
            foreach (var ev in EventList.Where(x => x.EventType == EventType.MalfunctionDiagnostic).Cast<MalfunctionAndDataDiagnosticEvent>())
            {
                // Malfunction is used for a malfunction logged or cleared and DataDiagnostic otherwise;
                // the text says logged or cleared accordingly.
                var error = val.GetError(ev.Code.ID == (int)ELDMalfunctionAndDataDiagnosticStatus.ELDMalfunctionLogged || ev.Code.ID == (int)ELDMalfunctionAndDataDiagnosticStatus.ELDMalfunctionCleared ? ErrorMessage.Malfunction : ErrorMessage.DataDiagnostic, 0, 0, 0, ev.Code.Description, ev.Code.ID == (int)ELDMalfunctionAndDataDiagnosticStatus.ELDMalfunctionLogged || ev.Code.ID == (int)ELDMalfunctionAndDataDiagnosticStatus.ELDDataDiagnosticEventLogged ? "logged" : "cleared", ev.Code.Description, ev.Code.ID == (int)ELDMalfunctionAndDataDiagnosticStatus.ELDMalfunctionLogged || ev.Code.ID == (int)ELDMalfunctionAndDataDiagnosticStatus.ELDDataDiagnosticEventLogged ? "Logged" : "Cleared", ev.MalfunctionOrDiagnosticCode.ShortDescription);
                ev.ValidationMessages.Add(error);
                if (ev.Code.ID == (int)ELDMalfunctionAndDataDiagnosticStatus.ELDMalfunctionLogged || ev.Code.ID == (int)ELDMalfunctionAndDataDiagnosticStatus.ELDDataDiagnosticEventLogged)
                {
                    // The end is the first clear of the same code at or after the log; without one
                    // the range runs to CurrentDateTime.
                    MalfunctionAndDataDiagnosticEvent endEvent = EventList.Where(x => x.EventType == EventType.MalfunctionDiagnostic && x.DateTime >= ev.DateTime && (x.Code.ID == (int)ELDMalfunctionAndDataDiagnosticStatus.ELDMalfunctionCleared || x.Code.ID == (int)ELDMalfunctionAndDataDiagnosticStatus.ELDDataDiagnosticEventCleared)).Cast<MalfunctionAndDataDiagnosticEvent>().Where(x => x.MalfunctionOrDiagnosticCode.Equals(ev.MalfunctionOrDiagnosticCode)).FirstOrDefault();
                    times.Add(new Tuple<DateTimeOffset, DateTimeOffset, ValidationError>(ev.DateTime, endEvent?.DateTime ?? CurrentDateTime, error));
                }
            }
            
            //Unidentified Driving Time
            foreach (var ev in EventList.Where(x => x.IsActive && x.IsUnidentifiedDrivingEvent && x.EventType == EventType.DutyStatusChange))
            {
                var error = val.GetError(ErrorMessage.UnidentifiedDrivingTime, 0, 0, 0, ev.ToString());

                ev.ValidationMessages.Add(error);
                if (ev.Code.ID == (int)DutyStatus.Driving)
                {
                    // The unidentified driving range ends at the first later active unidentified
                    // non-driving status, or CurrentDateTime if none.
                    var endEvent = EventList.Where(x => x.EventType == EventType.DutyStatusChange && x.IsUnidentifiedDrivingEvent && x.IsActive && x.DateTime >= ev.DateTime && x.Code.ID != (int)DutyStatus.Driving).FirstOrDefault();
                    times.Add(new Tuple<DateTimeOffset, DateTimeOffset, ValidationError>(ev.DateTime, endEvent?.DateTime ?? CurrentDateTime, error));
                }
            }
            OtherEventRanges = times;

            //User analyzers
            foreach (var ev in EventList.Where(x => x.EventType == EventType.LoginLogout))
            {
                // An account is the primary driver account when its ELD user name matches the
                // header driver's.
                ev.User.IsPrimaryDriverAccount = ev.User.ELDUserName == Driver.ELDUserName;
            }

            //Update our violations
            LoadViolations(hos);
        }

        /// <summary>
        /// Loads Location descriptions from a location service
        /// </summary>
        /// <param name="_loc">Location Repository for looking up descriptions from</param>
        public void LoadLocationDescriptions(ILocationService _loc)
        {
            // CurrentLocation is appended so it is described too; manual, unavailable and error
            // locations are not sent to the service.
            var locations = EventList.Where(e => e is LocatableEvent).Cast<LocatableEvent>().Select(x => x.Location).Concat(new[] { CurrentLocation }).Where(x => !x.ManualEntry && !x.NotAvailable && !x.ErrorPresent);
            if (locations.Count() > 0)
            {
                // Distinct keeps the service request free of duplicates, while the loop below
                // updates every matching instance.
                IDictionary<Location, Location> locationResults = _loc.GetLocationDescriptions(locations.Distinct());
                foreach (var location in locations)
                {
                    if (locationResults.TryGetValue(location,out var val))
                    {
                        //Calculate this value
                        var gps1 = new GeoCoordinate(location.Latitude, location.Longitude);
                        var gps2 = new GeoCoordinate(val.Latitude, val.Longitude); 
                        location.FeatureName = val.FeatureName;
                        location.State = val.State;
                        // GetDistanceTo returns meters; multiplying by 0.000621371 converts to
                        // miles, e.g. 16093 m gives 10 miles.
                        location.Distance = Convert.ToInt32(gps1.GetDistanceTo(gps2) * 0.000621371);
                        // Bearing is from the described place to the event location, so the
                        // direction reads as the location being that way from the place.
                        location.Direction = location.Distance == 0 ? CompassDirection.UNK : gps2.GetDegreeBearing(gps1).ToCompassDirection();
                        location.Unknown = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Loads violations based on duty time and odometer values.
        /// </summary>
        /// <param name="_repo"></param>
        public void LoadViolations(IHOSRulesRepository _repo)
        {
            // A fresh dictionary is built per call and replaces PotentialHOSViolations only at the
            // end.
            var potentialViolations = new Dictionary<HOSRuleSet, List<HOSViolation>>();
            foreach (HOSRuleSet ruleSet in Enum.GetValues(typeof(HOSRuleSet)))
            {
                // Each rule set is evaluated with the same events but its own limits.
                var ruleSetRules = _repo.GetRuleset(ruleSet, MultidayBasis);
                var vio = new List<HOSViolation>();
                var drivingSeconds = new TimeSpan(0);
                var periodDrivingTime = new TimeSpan(0);
                DateTimeOffset? fourteenHourPeriodStart = null;
                DateTimeOffset? previousFourteenHourPeriodStart = null;
                var floatingResetPeriodStarts = new List<DateTimeOffset>();

                var offDutyTime = new TimeSpan(0);
                var drivingTime = new TimeSpan(0);

                var currentSleeperBerthTime = new TimeSpan(0);
                var currentOffDutyTime = new TimeSpan(0);
                var currentDrivingTime = new TimeSpan(0);

                var currentDutyTime = new TimeSpan(0);
                
                var driverEvents = EventList.Where(x => x.EventType == EventType.DutyStatusChange && x.IsActive && x.IsUnidentifiedDrivingEvent == false).OrderBy(x => x.DateTime).ThenBy(x => x.SequenceIdNumberInt);
                
                var previousEvent = driverEvents.FirstOrDefault();
                // With no driver events this assigns empty lists, but the loop below still runs
                // and the final assignment replaces it.
                if (previousEvent == null) { PotentialHOSViolations = new Dictionary<HOSRuleSet, List<HOSViolation>>() { { HOSRuleSet.Passenger, new List<HOSViolation>() }, { HOSRuleSet.Property, new List<HOSViolation>() } }; }
                // previousEvent starts as the earliest event, and the loop takes the rest in the
                // same time and sequence id order.
                foreach (var currentEvent in driverEvents.Skip(1))
                {
                    // The interval since the previous event is charged to the previous event's
                    // status.
                    var timeDiff = currentEvent.DateTime - previousEvent.DateTime;
                    var prevStatus = (DutyStatus)previousEvent.Code.ID;
                    // drivingSeconds accumulates time since the last qualifying break and is reset
                    // to the current interval only by a break or daily reset.
                    drivingSeconds += timeDiff;

                    if (prevStatus == DutyStatus.Driving || prevStatus == DutyStatus.OnDutyNotDriving)
                    {
                        if (ruleSet == HOSRuleSet.Property)
                        {
                            // Property rules: a long enough sleeper berth or off-duty stretch
                            // starts a new split-period anchor at the previous event.
                            if (currentSleeperBerthTime.TotalSeconds >= ruleSetRules.MinSleeperBerthExtension || offDutyTime.TotalSeconds >= ruleSetRules.MinSleeperBerthCompliment)
                            {
                                if (previousFourteenHourPeriodStart == null)
                                {
                                    if (currentSleeperBerthTime.TotalSeconds >= ruleSetRules.MinSleeperBerthExtension) { fourteenHourPeriodStart = fourteenHourPeriodStart + currentSleeperBerthTime; }
                                    previousFourteenHourPeriodStart = previousEvent.DateTime;
                                    periodDrivingTime = new TimeSpan();
                                }
                                else
                                {
                                    fourteenHourPeriodStart = previousFourteenHourPeriodStart;
                                    drivingTime = periodDrivingTime;
                                    previousFourteenHourPeriodStart = previousEvent.DateTime;
                                    periodDrivingTime = new TimeSpan();
                                    if (currentSleeperBerthTime.TotalSeconds >= ruleSetRules.MinSleeperBerthExtension) { fourteenHourPeriodStart = fourteenHourPeriodStart + currentSleeperBerthTime; }
                                }
                            }
                        }
                        else
                        {
                            // Passenger rules: a sleeper berth stretch that with prior off-duty
                            // time reaches the daily reset recomputes duty and driving from the
                            // split.
                            if (currentSleeperBerthTime.TotalSeconds >= ruleSetRules.MinSleeperBerthCompliment && (currentSleeperBerthTime + currentOffDutyTime).TotalSeconds >= ruleSetRules.DailyResetTime)
                            {
                                currentDutyTime = currentDrivingTime;
                                currentDrivingTime = new TimeSpan();
                                drivingTime = periodDrivingTime;
                                periodDrivingTime = new TimeSpan();
                                currentOffDutyTime = currentSleeperBerthTime;
                            }
                            else if (currentSleeperBerthTime.TotalSeconds >= ruleSetRules.MinSleeperBerthCompliment)
                            {
                                currentDrivingTime = new TimeSpan();
                                periodDrivingTime = new TimeSpan();
                                currentOffDutyTime = currentSleeperBerthTime;
                            }
                        }
                        // A break of at least BreakLength restarts the driving-before-break count
                        // from this interval.
                        if (offDutyTime.TotalSeconds >= ruleSetRules.BreakLength) { drivingSeconds = timeDiff; }
                        // A full daily reset clears every period anchor and counter.
                        if (offDutyTime.TotalSeconds >= ruleSetRules.DailyResetTime)
                        {
                            fourteenHourPeriodStart = null;
                            previousFourteenHourPeriodStart = null;
                            periodDrivingTime = new TimeSpan();
                            drivingTime = new TimeSpan();
                            currentDrivingTime = new TimeSpan();
                            currentDutyTime = new TimeSpan();
                            currentOffDutyTime = new TimeSpan();
                            drivingSeconds = timeDiff;
                        }
                        // Floating reset starts are later used to clear the multi-day totals.
                        if (offDutyTime.TotalSeconds >= ruleSetRules.FloatingResetTime)
                        {
                            floatingResetPeriodStarts.Add(previousEvent.DateTime);
                        }

                        // Off-duty and sleeper berth counters only measure the stretch just ended,
                        // so they reset on return to duty.
                        offDutyTime = new TimeSpan();
                        currentSleeperBerthTime = new TimeSpan();
                        currentDrivingTime += timeDiff;
                        currentDutyTime += timeDiff;

                        // The duty window opens at the first on-duty event after a reset.
                        if (fourteenHourPeriodStart == null)
                        {
                            fourteenHourPeriodStart = previousEvent.DateTime;
                        }

                        if (prevStatus == DutyStatus.Driving)
                        {
                            periodDrivingTime += timeDiff;
                            drivingTime += timeDiff;
                            if (drivingTime.TotalSeconds > ruleSetRules.MaxDrivingTime)
                            {
                                // The violation time is where driving crossed the limit, but never
                                // before the interval start; e.g. 1 hour over at the end of a
                                // 3-hour drive is placed 2 hours in.
                                vio.Add(_repo.GetViolation(ruleSetRules.DrivingTimeViolationID, new[] { previousEvent.DateTime, (previousEvent.DateTime + timeDiff).AddSeconds(-(drivingTime.TotalSeconds - ruleSetRules.MaxDrivingTime)) }.Max()));
                            }
                            if (drivingSeconds.TotalSeconds > ruleSetRules.MaxDrivingBeforeBreak)
                            {
                                vio.Add(_repo.GetViolation(ruleSetRules.BreakViolationID, new[] { previousEvent.DateTime, (previousEvent.DateTime + timeDiff).AddSeconds(-(drivingSeconds.TotalSeconds - ruleSetRules.MaxDrivingBeforeBreak)) }.Max()));
                            }
                            // Property uses elapsed time since the window start; passenger uses
                            // accumulated duty time.
                            if (ruleSet == HOSRuleSet.Property && (currentEvent.DateTime - fourteenHourPeriodStart.Value).TotalSeconds > ruleSetRules.MaxOnDutyTime)
                            {
                                vio.Add(_repo.GetViolation(ruleSetRules.DutyTimeViolationID, new[] { previousEvent.DateTime, fourteenHourPeriodStart.Value.AddSeconds(ruleSetRules.MaxOnDutyTime) }.Max()));
                            } else if (ruleSet == HOSRuleSet.Passenger && currentDutyTime.TotalSeconds > ruleSetRules.MaxOnDutyTime)
                            {
                                vio.Add(_repo.GetViolation(ruleSetRules.DutyTimeViolationID, new[] { previousEvent.DateTime, (previousEvent.DateTime + timeDiff).AddSeconds(-(currentDutyTime.TotalSeconds - ruleSetRules.MaxOnDutyTime)) }.Max()));
                            }
                        }
                    }
                    else if (prevStatus == DutyStatus.OffDuty || prevStatus == DutyStatus.SleeperBerth)
                    {
                        offDutyTime += timeDiff;
                        if (prevStatus == DutyStatus.SleeperBerth)
                        {
                            currentSleeperBerthTime += timeDiff;
                        }
                        else
                        {
                            if (currentSleeperBerthTime.TotalSeconds >= ruleSetRules.MinSleeperBerthExtension)
                            {
                                // An extension-length sleeper berth ending in off duty pushes the
                                // window start later by that sleeper time.
                                fourteenHourPeriodStart = fourteenHourPeriodStart + currentSleeperBerthTime;
                            }
                            else
                            {
                                if (ruleSet == HOSRuleSet.Passenger && currentSleeperBerthTime.TotalSeconds >= ruleSetRules.MinSleeperBerthCompliment && (currentSleeperBerthTime + currentOffDutyTime).TotalSeconds >= ruleSetRules.DailyResetTime)
                                {
                                    currentDutyTime = currentDrivingTime;
                                    currentDrivingTime = new TimeSpan();
                                    drivingTime = periodDrivingTime;
                                    periodDrivingTime = new TimeSpan();
                                    currentOffDutyTime = currentSleeperBerthTime;
                                }
                                else if (ruleSet == HOSRuleSet.Passenger && currentSleeperBerthTime.TotalSeconds >= ruleSetRules.MinSleeperBerthCompliment)
                                {
                                    currentDrivingTime = new TimeSpan();
                                    periodDrivingTime = new TimeSpan();
                                    currentOffDutyTime = currentSleeperBerthTime;
                                }
                            }
                            // The sleeper stretch ends once off duty follows it.
                            currentSleeperBerthTime = new TimeSpan();
                        }
                    }

                    previousEvent = currentEvent;
                }
                
                //70h violation
                var dailyOnDutyTimes = new List<TimeSpan>();
                // Multi-day duty is rolled over Days; a floating reset on a day clears the earlier
                // days' totals.
                foreach (var day in Days)
                {
                    if (floatingResetPeriodStarts.Any(x => DateTimeInDay(x, day)))
                    {
                        dailyOnDutyTimes.Clear();
                    }
                    var dailyHeader = GetDailyHeader(day);
                    var driverDutyTime = dailyHeader.DriverDutyTime;
                    dailyOnDutyTimes.Add(driverDutyTime[DutyStatus.Driving] + driverDutyTime[DutyStatus.OnDutyNotDriving]);
                    // The window keeps at most MultidayBasis days; e.g. with 8, the ninth day
                    // drops the first.
                    if (dailyOnDutyTimes.Count() > MultidayBasis) { dailyOnDutyTimes.RemoveAt(0); }
                    var floatingOnDutySeconds = dailyOnDutyTimes.Select(x => x.TotalSeconds).Sum();
                    if (floatingOnDutySeconds > ruleSetRules.MaxFloatingOnDutyTime)
                    {
                        //Subtract statuses over 70h from previousEvent to the day full rate
                        TimeSpan dayOnDutyTime = driverDutyTime[DutyStatus.Driving] + driverDutyTime[DutyStatus.OnDutyNotDriving];
                        // allowedSeconds is the on-duty time of this day still allowed before the
                        // multi-day limit is exceeded.
                        double allowedSeconds = dayOnDutyTime.TotalSeconds - (floatingOnDutySeconds - ruleSetRules.MaxFloatingOnDutyTime);
                        double countedSeconds = 0;
                        bool limitExceeded = false;
                        foreach (var dutyPeriod in dailyHeader.DutyStatusPeriods.Where(x => (x.Item3 == DutyStatus.Driving || x.Item3 == DutyStatus.OnDutyNotDriving)).OrderBy(x => x.Item1))
                        {
                            if (limitExceeded && dutyPeriod.Item3 == DutyStatus.Driving)
                            {
                                vio.Add(_repo.GetViolation(ruleSetRules.WeekViolationID, dutyPeriod.Item1));
                            }
                            else if (!limitExceeded)
                            {
                                // Each period is shortened by one second, apparently so touching
                                // periods are not double counted.
                                countedSeconds += (dutyPeriod.Item2 - dutyPeriod.Item1).TotalSeconds - 1;
                                if (countedSeconds >= allowedSeconds)
                                {
                                    // Once allowed time is used up, the crossing point and every
                                    // later driving period are reported.
                                    limitExceeded = true;
                                    if (dutyPeriod.Item3 == DutyStatus.Driving)
                                    {
                                        // Placed at the crossing point inside this period,
                                        // countedSeconds - allowedSeconds before its end, but never
                                        // before the period start.
                                        vio.Add(_repo.GetViolation(ruleSetRules.WeekViolationID, new[] { dutyPeriod.Item2.AddSeconds(allowedSeconds - countedSeconds), dutyPeriod.Item1 }.Max()));
                                    }
                                }
                            }
                        }
                    }
                }
                potentialViolations.Add(ruleSet, vio);
            }
            PotentialHOSViolations = potentialViolations;
        }

        #endregion

        #region Constructors
        public EROD() { }
        #endregion
    }
}
