/*
 * Holds the main window's state: the signed-in user, the web service client and its session
 * timing, the loaded record, the selected day, event and violation, the event-type filters and the
 * hours-of-service rule set. Assigning EROD cascades: it resets SelectedDayIndex, which sets
 * SelectedDay and that day's earliest event. Each setter then announces the derived read-only
 * properties that views bind to. User activity is compared with the last service access. After
 * more than ten minutes without access, the session is checked, and the client is dropped if the
 * check fails.
 */
using ERODS.Util;
using LANMEMEX.ELD.Infrastructure.ServiceAccess;
using LANMEMEX.ELD.Models;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ERODS.ViewModels
{
    public class MainWindowViewModel : BaseViewModel
    {
        #region Time Controllers
        private bool loading = false;
        /// <summary>
        /// LastWSAccess is still null here, so stamping the activity time does not start a session
        /// check.
        /// </summary>
        public MainWindowViewModel()
        {
            LastUserActivity = DateTime.Now;
        }
        private DateTime lastUserActivity;
        /// <summary>
        /// Null whenever there is no client. It is stamped when WSClient is assigned, when a
        /// session check succeeds, or when LogWSActivity is called.
        /// </summary>
        public DateTime? LastWSAccess { get; set; }
        /// <summary>
        /// Callers record each service use here, so the ten-minute idle window counts from the last
        /// real access.
        /// </summary>
        public void LogWSActivity()
        {
            LastWSAccess = DateTime.Now;
        }
        public DateTime LastUserActivity
        {
            get
            {
                return lastUserActivity;
            }

            // The session is checked only when a client exists and the gap exceeds ten minutes.
            // For example, last access at 9:00 and activity at 9:11 is 11 minutes, so CheckSession
            // runs; activity at 9:08 does nothing.
            set
            {
                lastUserActivity = value;
                if (
                    LastWSAccess != null
                    && WSClient != null
                    && lastUserActivity - LastWSAccess.Value > new TimeSpan(0,10, 0)
                    )
                {
                    Utility.RunAndCatch(
                        () =>
                        {
                            // A failed check nulls the client, which also clears LastWSAccess
                            // through the WSClient setter and disables further checks. A passing
                            // check restarts the ten-minute window.
                            if (!WSClient.CheckSession())
                                WSClient = null;
                            else
                                LastWSAccess = DateTime.Now;
                        },
                        ""
                    );
                }
            }
        }
        public void LogActivity()
        {
            LastUserActivity = DateTime.Now;
        }
        #endregion
        #region Variables
        private ERODSServiceClient wsClient;
        /// <summary>
        /// Keeps LastWSAccess in step with the client: a null client gives a null time, and a new
        /// client starts timing from now.
        /// </summary>
        public ERODSServiceClient WSClient
        {
            get
            {
                return wsClient;
            }
            set
            {
                wsClient = value;
                if (value == null)
                    LastWSAccess = null;
                else
                    LastWSAccess = DateTime.Now;

            }
        }
        public bool Loading
        {
            get => loading; set
            {
                loading = value;
                NotifyPropertyChanged("Loading");
            }
        }
        private EROD erod;
        public EROD EROD
        {
            get
            {
                return erod;
            }
            // SelectedDayIndex is reset to 0 after the new record is stored, so the first day is
            // selected and its earliest event becomes the selected event. A record in error was
            // not analysed and has no days to show, so it clears the day (-1).
            set
            {
                erod = value;
                NotifyPropertyChanged("EROD");
                // ERODError reads the newly stored erod, so the choice between -1 and 0 depends on
                // this order.
                SelectedDayIndex = ERODError ? -1 : 0;
                // These properties all read the record, so each must be re-announced when it
                // changes.
                NotifyPropertyChanged("HasCoDriver");
                NotifyPropertyChanged("AllEvents");
                NotifyPropertyChanged("CMVs");
                NotifyPropertyChanged("ELDUsers");
                NotifyPropertyChanged("PotentialHOSViolations");
                NotifyPropertyChanged("ERODLoaded");
                NotifyPropertyChanged("ERODError");
            }
        }

        /// <summary>
        /// A record with Error validation status counts as an error, not as loaded; with no
        /// record both flags are false.
        /// </summary>
        public bool ERODLoaded => erod != null && erod.ValidationStatus != ValidationStatus.Error;
        /// <summary>
        /// ERODLoaded and ERODError are opposites only while a record is present.
        /// </summary>
        public bool ERODError => erod != null && erod.ValidationStatus == ValidationStatus.Error;

        /// <summary>
        /// A co-driver with a blank or whitespace-only user name counts as none.
        /// </summary>
        public bool HasCoDriver => EROD != null && EROD.CoDriver != null && !string.IsNullOrWhiteSpace(EROD.CoDriver.ELDUserName);
        public bool UserLoggedIn => user != null;
        private PortalUser user;
        public PortalUser User
        {
            get { return user; }
            set
            {
                user = value;
                NotifyPropertyChanged("User");
                NotifyPropertyChanged("UserLoggedIn");
            }
        }
        private double maxWidth;
        public double MaxWidth
        {
            get
            {
                return maxWidth;
            }
            set
            {
                maxWidth = value;
                NotifyPropertyChanged("MaxWidth");
            }
        }
        private double maxHeight;
        public double MaxHeight
        {
            get
            {
                return maxHeight;
            }
            set
            {
                maxHeight = value;
                NotifyPropertyChanged("MaxHeight");
            }
        }
        private string lookupKey;
        public string LookupKey
        {
            get
            {
                return lookupKey;
            }
            // Pushing LastPoll back one month makes the next poll with the new code fetch the past
            // month. The button caption is re-announced because it depends on whether a key is
            // set.
            set
            {
                lookupKey = value;
                LastPoll = DateTime.Now.AddMonths(-1);
                NotifyPropertyChanged("LookupKey");
                NotifyPropertyChanged("SetSafetyOfficialCodeMessage");
            }
        }
        /// <summary>
        /// A null or empty key shows the "Set" caption; any other value, even whitespace, shows
        /// "Update".
        /// </summary>
        public string SetSafetyOfficialCodeMessage => string.IsNullOrEmpty(LookupKey) ? "Set Safety Official Code" : "Update Safety Official Code";

        private int selectedDayIndex;
        public int SelectedDayIndex
        {
            get
            {
                return selectedDayIndex;
            }
            // A non-negative index asks the record for that day's header. If the day has events,
            // its earliest event by DateTime becomes selected; otherwise the previous
            // SelectedEvent stays. A negative index clears the day but leaves SelectedEvent as it
            // was.
            set
            {
                selectedDayIndex = value;
                if (selectedDayIndex >= 0)
                {
                    SelectedDay = EROD?.GetDailyHeader(selectedDayIndex);
                    if (selectedDay?.AllEventsForDay?.Count() > 0)
                        SelectedEvent = selectedDay.AllEventsForDay.OrderBy(x => x.DateTime).First();
                }
                else
                {
                    SelectedDay = null;
                }

                NotifyPropertyChanged("SelectedDayIndex");
                NotifyPropertyChanged("SelectedDate");
            }
        }
        /// <summary>
        /// Reads the record's Days list at the selected index. Returns the default DateTime when
        /// there is no record or the index is negative.
        /// </summary>
        public DateTime SelectedDate => EROD != null && selectedDayIndex >= 0 ? EROD.Days[selectedDayIndex] : default(DateTime);

        private DailyHeader selectedDay;
        public DailyHeader SelectedDay
        {
            get
            {
                return selectedDay;
            }
            // These day-scoped lists all read selectedDay, so each is re-announced.
            set
            {
                selectedDay = value;
                NotifyPropertyChanged("SelectedDay");
                NotifyPropertyChanged("OtherEventsForDay");
                NotifyPropertyChanged("ErrorRangesForDay");
                NotifyPropertyChanged("PotentialHOSViolationsForSelectedDay");
            }
        }

        /// <summary>
        /// 97 values span the whole day including its end: x = 0 gives 0:00, x = 4 gives 1:00, and
        /// x = 96 gives 1440 minutes, that is 24:00.
        /// </summary>
        public IEnumerable<TimeSpan> QuarterHours => Enumerable.Range(0, 97).Select(x => new TimeSpan(0, 15 * x, 0));
        /// <summary>
        /// 24 values, 0:00 through 23:00, with no end-of-day mark, unlike QuarterHours.
        /// </summary>
        public IEnumerable<TimeSpan> Hours => Enumerable.Range(0, 24).Select(x => new TimeSpan(x, 0, 0));

        /// <summary>
        /// Visibility per event type. DriverCertification and NoEvent start hidden and have no
        /// toggle property, so they stay hidden.
        /// </summary>
        readonly Dictionary<EventType, bool> displayEventTypesStatuses = new Dictionary<EventType, bool>()
        {
            {EventType.DriverCertification, false},
            {EventType.DutyStatusChange, true},
            {EventType.EnginePower, true},
            {EventType.EventEffectingRecordOfDutyStatus, true},
            {EventType.IntermediateLog, true},
            {EventType.LoginLogout, true},
            {EventType.NoEvent, false}
        };
        /// <summary>
        /// Returns the same dictionary instance, so readers see the toggles' current values. Each
        /// toggle re-announces this property so bindings read it again.
        /// </summary>
        public Dictionary<EventType, bool> DisplayEventTypesStatuses => displayEventTypesStatuses;
        public bool DisplayDutyStatusChange
        {
            get => displayEventTypesStatuses[EventType.DutyStatusChange];
            set
            {
                displayEventTypesStatuses[EventType.DutyStatusChange] = value;
                NotifyPropertyChanged("DisplayDutyStatusChange");
                NotifyPropertyChanged("DisplayEventTypesStatuses");
            }
        }
        public bool DisplayIntermediateLogs
        {
            get => displayEventTypesStatuses[EventType.IntermediateLog];
            set
            {
                displayEventTypesStatuses[EventType.IntermediateLog] = value;
                NotifyPropertyChanged("DisplayIntermediateLogs");
                NotifyPropertyChanged("DisplayEventTypesStatuses");
            }
        }
        public bool DisplayLogins
        {
            get => displayEventTypesStatuses[EventType.LoginLogout];
            set
            {
                displayEventTypesStatuses[EventType.LoginLogout] = value;
                NotifyPropertyChanged("DisplayLogins");
                NotifyPropertyChanged("DisplayEventTypesStatuses");
            }
        }
        public bool DisplayEnginePower
        {
            get => displayEventTypesStatuses[EventType.EnginePower];
            set
            {
                displayEventTypesStatuses[EventType.EnginePower] = value;
                NotifyPropertyChanged("DisplayEnginePower");
                NotifyPropertyChanged("DisplayEventTypesStatuses");
            }
        }
        /// <summary>
        /// This toggle drives the EventEffectingRecordOfDutyStatus entry.
        /// </summary>
        public bool DisplayPCYM
        {
            get => displayEventTypesStatuses[EventType.EventEffectingRecordOfDutyStatus];
            set
            {
                displayEventTypesStatuses[EventType.EventEffectingRecordOfDutyStatus] = value;
                NotifyPropertyChanged("DisplayPCYM");
                NotifyPropertyChanged("DisplayEventTypesStatuses");
            }
        }

        public long SelectedEventId
        {
            // Returns -1 when nothing is selected. The setter looks the event up by id in the
            // loaded record.
            get => SelectedEvent == null ? -1 : SelectedEvent.Id; set
            {
                SelectedEvent = EROD.GetEvent(value);
            }
        }

        Event selectedEvent;
        public Event SelectedEvent
        {
            get
            {
                return selectedEvent;
            }
            set
            {
                // SelectedEventId is derived from this field, so both are announced.
                selectedEvent = value;
                NotifyPropertyChanged("SelectedEvent");
                NotifyPropertyChanged("SelectedEventId");
            }
        }

        HOSViolation selectedViolation;
        public HOSViolation SelectedViolation
        {
            get
            {
                return selectedViolation;
            }
            set
            {
                selectedViolation = value;
                NotifyPropertyChanged("SelectedViolation");
            }
        }

        /// <summary>
        /// Starts at 1, the unscaled view.
        /// </summary>
        double zoomLevel = 1;
        public double ZoomLevel
        {
            get
            {
                return zoomLevel;
            }
            set
            {
                zoomLevel = value;
                NotifyPropertyChanged("ZoomLevel");
            }
        }
        /// <summary>
        /// Lower bound sent with each poll. The poll results model advances it to the response's
        /// as-of time, and LookupKey resets it.
        /// </summary>
        public DateTime LastPoll { get; set; }

        HOSRuleSet activeRuleSet = HOSRuleSet.Property;
        public HOSRuleSet ActiveRuleSet
        {
            get
            {
                return activeRuleSet;
            }
            set
            {
                // Notifications fire only on a real change. The violation lists and both
                // radio-button flags are re-announced because all of them read this value.
                if (activeRuleSet != value)
                {
                    activeRuleSet = value;
                    NotifyPropertyChanged("ActiveRuleSet");
                    NotifyPropertyChanged("PotentialHOSViolationsForSelectedDay");
                    NotifyPropertyChanged("PotentialHOSViolations");
                    NotifyPropertyChanged("PropertyChecked");
                    NotifyPropertyChanged("PassengerChecked");
                }
            }
        }

        /// <summary>
        /// PropertyChecked and PassengerChecked are two views of one enum, so setting either to
        /// false selects the other rule set. For example, a binding that sets PassengerChecked to
        /// true switches to Passenger, and PropertyChecked then reads false.
        /// </summary>
        public bool PropertyChecked
        {
            get
            {
                return ActiveRuleSet == HOSRuleSet.Property;
            }
            set
            {
                if (value)
                {
                    ActiveRuleSet = HOSRuleSet.Property;
                }
                else
                {
                    ActiveRuleSet = HOSRuleSet.Passenger;
                }
            }
        }

        public bool PassengerChecked
        {
            get
            {
                return ActiveRuleSet == HOSRuleSet.Passenger;
            }
            set
            {
                if (value)
                {
                    ActiveRuleSet = HOSRuleSet.Passenger;
                }
                else
                {
                    ActiveRuleSet = HOSRuleSet.Property;
                }
            }
        }

        /// <summary>
        /// Tells every binding that all properties changed, so the views read them again.
        /// </summary>
        public void ForceRefresh()
        {
            NotifyPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Clearing LookupKey also resets LastPoll. Clearing WSClient also clears LastWSAccess, so
        /// no session check runs after logout.
        /// </summary>
        public void Logout()
        {
            User = null;
            LookupKey = "";
            WSClient = null;
        }

        #endregion
        #region Events
        /// <summary>
        /// Violations are indexed by the active rule set. The result is null when no day is
        /// selected or the day holds no violations.
        /// </summary>
        public IEnumerable<HOSViolation> PotentialHOSViolationsForSelectedDay => SelectedDay?.PotentialHOSViolations?[ActiveRuleSet];
        public IEnumerable<HOSViolation> PotentialHOSViolations => EROD?.PotentialHOSViolations?[ActiveRuleSet];
        /// <summary>
        /// All events of the record, sorted by time; null when no record is loaded.
        /// </summary>
        public IEnumerable<Event> AllEvents => EROD?.EventList.OrderBy(x => x.DateTime);
        public IEnumerable<CMV> CMVs => EROD?.CMVList;
        public IEnumerable<User> ELDUsers => EROD?.UserList;
        /// <summary>
        /// Only the selected day's events that carry validation messages.
        /// </summary>
        public IEnumerable<Event> OtherEventsForDay => SelectedDay?.AllEventsForDay.Where(x => x.HasValidationMessages);
        /// <summary>
        /// Keeps error ranges that overlap the selected day and clips them to its bounds. For
        /// example, a range from 22:00 the previous day to 02:00 becomes DayStart to 02:00. Returns
        /// null when no record or no day is selected.
        /// </summary>
        public IEnumerable<Tuple<DateTimeOffset, DateTimeOffset, ValidationError>> ErrorRangesForDay => EROD != null && SelectedDay != null ? EROD?.OtherEventRanges
            .Where(x => x.Item1 <= SelectedDay.DayEnd && SelectedDay.DayStart <= x.Item2)
            .Select(x => new Tuple<DateTimeOffset, DateTimeOffset, ValidationError>(
                x.Item1 < SelectedDay.DayStart ? SelectedDay.DayStart : x.Item1,
                x.Item2 > SelectedDay.DayEnd ? SelectedDay.DayEnd : x.Item2,
                x.Item3)) : null;
        #endregion
    }

}
