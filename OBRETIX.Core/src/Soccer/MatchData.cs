/*
 * Holds one soccer match as read from a JSON feed and exposes it to WPF bindings through
 * PropertyChanged. Each setter for feed data fires only on a real change. It also notifies the
 * derived display properties that read it, such as Time, FinalScore, HalfTimeScore and TimeLapse.
 * The constructor creates the event, line-up and substitute collections and queues their
 * registration for cross-thread access on the application dispatcher. The Add methods drop
 * duplicates. AddEvents also files each new event under its team and under the matching player, so
 * line-ups should be filled before events arrive.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace OBRETIX.Core.TO.Soccer
{
    public class MatchData
        : INotifyPropertyChanged
    {

        private string status;
        private string winner;
        private string finalScoreTeamA;
        private string finalScoreTeamB;
        private string halfTimeScoreTeamA;
        private string halfTimeScoreTeamB;
        private string matchPeriod;
        private bool lineup;
        private string minute;
        private string minuteExtra;

        /// <summary>
        /// The lock objects are static, so every MatchData instance registers its collection of a
        /// given kind with one shared lock; WPF takes that lock whenever it accesses the registered
        /// collection.
        /// </summary>
        private static object _lockEvents = new object();
        private static object _lockEventsTeamA = new object();
        private static object _lockEventsTeamB = new object();

        private static object _lockLineUpTeamA = new object();
        private static object _lockLineUpTeamB = new object();

        private static object _lockSubsTeamA = new object();
        private static object _lockSubsTeamB = new object();

        private InfoData info;
        private StatisticData stats;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event synchronously on whatever thread called the setter; with no subscribers
        /// it does nothing.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Needs a running WPF Application, because Application.Current is used for its dispatcher;
        /// this also holds when Json.NET builds the object during deserialization.
        /// </summary>
        public MatchData()
        {
            info = new InfoData();
            stats = new StatisticData();

            events = new ObservableCollection<EventData>();
            eventsTeamA = new ObservableCollection<EventData>();
            eventsTeamB = new ObservableCollection<EventData>();

            lineUpTeamA = new ObservableCollection<LineUp>();
            lineUpTeamB = new ObservableCollection<LineUp>();

            subsTeamA = new ObservableCollection<LineUp>();
            subsTeamB = new ObservableCollection<LineUp>();

            coachTeamA = null;
            coachTeamB = null;

            teamAName = string.Empty;
            teamBName = string.Empty;

            dateUTC = string.Empty;
            timeUTC = string.Empty;

            hasLiveScore = false;


            eventId = string.Empty;
            // Both details start as empty CompetitionDetails objects with a null Id, and
            // CompetitionDetails equality compares only Id, so all such defaults compare equal
            // until a real instance is assigned.
            competitionDetails = new CompetitionDetails();
            timeDetails = new CompetitionDetails();


            // BeginInvoke queues the registration and returns at once, so the collections become
            // synchronized only after the dispatcher runs the queued action; the collection
            // properties have no setters, so the registered instances stay the ones bindings see.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(events, _lockEvents);
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(eventsTeamA, _lockEventsTeamA);
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(eventsTeamB, _lockEventsTeamB);

                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(lineUpTeamA, _lockLineUpTeamA);
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(lineUpTeamB, _lockLineUpTeamB);

                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(subsTeamA, _lockSubsTeamA);
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(subsTeamB, _lockSubsTeamB);
            }));
        }

        public string MatchId { get; set; }

        [JsonProperty(PropertyName = "ow_match_id")]
        public string OwMatchId { get; set; }

        [JsonProperty(PropertyName = "date_utc")]
        public string DateUtc 
        {
            get { return dateUTC; }
            set 
            {
                // String != compares by value, so assigning the same date again raises nothing; a
                // change notifies only Time, the display text built from date and time when no
                // status or minute applies.
                if (dateUTC != value)
                {
                    dateUTC = value;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        [JsonProperty(PropertyName = "time_utc")]
        public string TimeUtc
        {
            get { return timeUTC; }
            set
            {
                if (timeUTC != value)
                {
                    timeUTC = value;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }


        [JsonProperty(PropertyName = "team_A_id")]
        public string TeamAId { get; set; }

        [JsonProperty(PropertyName = "ow_team_A_id")]
        public string OwTeamAId { get; set; }


        [JsonProperty(PropertyName = "team_A_name")]
        public string TeamAName
        {
            get { return teamAName; }
            set
            {
                if (teamAName != value)
                {
                    teamAName = value;
                    OnPropertyChanged(nameof(TeamAName));
                }
            }
        }

        [JsonProperty(PropertyName = "team_A_country")]
        public string TeamACountry { get; set; }

        [JsonProperty(PropertyName = "team_B_id")]
        public string TeamBId { get; set; }

        [JsonProperty(PropertyName = "ow_team_B_id")]
        public string OwTeamBId { get; set; }

        [JsonProperty(PropertyName = "team_B_name")]
        public string TeamBName 
        {
            get { return teamBName; }
            set
            {
                if (teamBName != value)
                {
                    teamBName = value;
                    OnPropertyChanged(nameof(TeamBName));
                }
            }
        }

        [JsonProperty(PropertyName = "team_B_country")]
        public string TeamBCountry { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status 
        {
            get { return status; }
            set 
            { 
                // Time, IsInPlay and TimeLapse all branch on status, so each is re-announced here
                // along with Status itself.
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged(nameof(Status));
                    OnPropertyChanged(nameof(Time));
                    OnPropertyChanged(nameof(IsInPlay));
                    OnPropertyChanged(nameof(TimeLapse));
                }
            }
        }

        [JsonProperty(PropertyName="gameweek")]
        public string GameWeek { get; set; }


        [JsonProperty(PropertyName = "winner")]
        public string Winner
        {
            get { return winner; }
            set 
            { 
                if (winner != value)
                {
                    winner = value;
                    OnPropertyChanged(nameof(Winner));
                    // TeamWinner maps this value to "1", "2" or "X", so it is re-announced too.
                    OnPropertyChanged(nameof(TeamWinner));
                }
            }
        }


        [JsonProperty(PropertyName = "fs_A")]
        public string FinalScoreTeamA 
        {
            get { return finalScoreTeamA; }
            set 
            {
                if (finalScoreTeamA != value)
                {
                    finalScoreTeamA = value;
                    OnPropertyChanged(nameof(FinalScoreTeamA));
                    // HalfTimeScore falls back to the final scores when half-time scores are
                    // missing, so it is re-announced here along with FinalScore and HasScores.
                    OnPropertyChanged(nameof(HalfTimeScore));
                    OnPropertyChanged(nameof(FinalScore));
                    OnPropertyChanged(nameof(HasScores));
                }
            }
        }

        [JsonProperty(PropertyName = "fs_B")]
        public string FinalScoreTeamB 
        {
            get { return finalScoreTeamB; }
            set 
            {
                if (finalScoreTeamB != value)
                {   
                    finalScoreTeamB = value;
                    OnPropertyChanged(nameof(FinalScoreTeamB));
                    OnPropertyChanged(nameof(HalfTimeScore));
                    OnPropertyChanged(nameof(FinalScore));
                    OnPropertyChanged(nameof(HasScores));
                }
            }
        }

        [JsonProperty(PropertyName = "hts_A")]
        public string HalfTimeScoreTeamA 
        {
            get { return halfTimeScoreTeamA; }
            set 
            {
                if (halfTimeScoreTeamA != value)
                {
                    halfTimeScoreTeamA = value;
                    OnPropertyChanged(nameof(HalfTimeScoreTeamA));
                    OnPropertyChanged(nameof(HalfTimeScore));
                }
            }
        }

        [JsonProperty(PropertyName = "hts_B")]
        public string HalfTimeScoreTeamB 
        {
            get { return halfTimeScoreTeamB; }
            set 
            {
                if (halfTimeScoreTeamB != value)
                {
                    halfTimeScoreTeamB = value;
                    OnPropertyChanged(nameof(HalfTimeScoreTeamB));
                    OnPropertyChanged(nameof(HalfTimeScore));
                }
            }
        }

        [JsonProperty(PropertyName = "match_period")]
        public string MatchPeriod 
        {
            get { return matchPeriod; }
            set 
            { 
                if (matchPeriod != value)
                {
                    matchPeriod = value;
                    OnPropertyChanged(nameof(MatchPeriod));
                }
            }
        }

        [JsonProperty(PropertyName = "timestamp")]
        public string Timestamp { get; set; }

        [JsonProperty(PropertyName = "lineup")]
        public bool Lineup 
        {
            get { return lineup; }
            set 
            {
                if (lineup != value)
                {
                    lineup = value;
                    OnPropertyChanged(nameof(Lineup));
                }
            }
        }

        [JsonProperty(PropertyName="minute")]
        public string Minute 
        {
            get { return minute; }
            set 
            {
                if (minute != value)
                {
                    minute = value;

                    OnPropertyChanged(nameof(Minute));
                    OnPropertyChanged(nameof(Time));
                    OnPropertyChanged(nameof(TimeLapse));

                }
            }
        }

        [JsonProperty(PropertyName = "minute_extra")]
        public string MinuteExtra 
        {
            get { return minuteExtra; }
            set 
            {
                if (minuteExtra != value)
                {
                    minuteExtra = value;

                    OnPropertyChanged(nameof(MinuteExtra));
                    OnPropertyChanged(nameof(Time));
                    OnPropertyChanged(nameof(TimeLapse));
                }
            }
        }

        /// <summary>
        /// Picks the first case that applies: status "HT", then "FT" or "Played" (both compared
        /// case-sensitively), then the running minute with optional extra time, then the kickoff in
        /// local time; minute "45" with extra "2" gives "45+2'".
        /// </summary>
        public string Time
        {
            get
            {
                if (status == "HT")
                {
                    return "HT";
                }
                else if (status == "FT" ||status == "Played")
                {
                    return "FT";
                }
                else if(!string.IsNullOrEmpty(minute))
                {
                    string retVal = minute;
                    if (!string.IsNullOrEmpty(minuteExtra))
                    {
                        retVal += "+" + minuteExtra;
                    }

                    return retVal + "\'";

                }
                
                // The kickoff text needs both parts; if either is missing an empty string is shown
                // and nothing is parsed.
                if (string.IsNullOrEmpty(DateUtc) || string.IsNullOrEmpty(TimeUtc))
                {
                    return string.Empty;
                }

                // Both strings are parsed with the current culture and throw if they do not parse;
                // the date plus the time of day gives the kickoff moment.
                DateTime date = DateTime.Parse(DateUtc);
                TimeSpan time = TimeSpan.Parse(TimeUtc);
                DateTime dateTime = date + time;

                // Converts that moment to the machine's time zone, so a TimeUtc of "19:45" shows
                // as "20:45" on a machine running at UTC+1 on that date.
                return TimeZone.CurrentTimeZone.ToLocalTime(dateTime).ToString("HH:mm");
            }
        }

        /// <summary>
        /// Shows "v" until both final scores are non-empty, then for example "2 - 1".
        /// </summary>
        public string FinalScore
        {
            get
            {
                if (string.IsNullOrEmpty(finalScoreTeamA) || string.IsNullOrEmpty(finalScoreTeamB))
                {
                    return "v";
                }

                return finalScoreTeamA + " - " + finalScoreTeamB;
            }
        }

        /// <summary>
        /// Prefers the half-time pair, falls back to the final pair, and is otherwise empty;
        /// half-time "1"/"0" reads "(1 - 0)", and with no half-time scores but final "2"/"1" it
        /// reads "(2 - 1)".
        /// </summary>
        public string HalfTimeScore
        {
            get
            {
                if (!string.IsNullOrEmpty(halfTimeScoreTeamA) && !string.IsNullOrEmpty(halfTimeScoreTeamB))
                {
                    return "(" + halfTimeScoreTeamA + " - " + halfTimeScoreTeamB + ")";
                }
                else if(!string.IsNullOrEmpty(finalScoreTeamA) && !string.IsNullOrEmpty(finalScoreTeamB))
                {
                    return "(" + finalScoreTeamA + " - " + finalScoreTeamB + ")";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Same parse as Time but with no local conversion, giving the raw date plus time;
        /// DateTime.MinValue marks a missing date or time.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                if (string.IsNullOrEmpty(DateUtc) || string.IsNullOrEmpty(TimeUtc))
                {
                    return DateTime.MinValue;
                }

                DateTime date = DateTime.Parse(DateUtc);
                TimeSpan time = TimeSpan.Parse(TimeUtc);
                return date + time;
            }
        }

        /// <summary>
        /// Unlike Time and TimeLapse, this status check ignores case, so "Playing" and "PLAYING"
        /// both count.
        /// </summary>
        public bool IsInPlay
        {
            get 
            {
                return status != null && status.ToLower().Equals("playing");
            }
        }

        /// <summary>
        /// Compares case-insensitively: "team_a" gives "1", "team_b" gives "2", and any other value
        /// gives "X".
        /// </summary>
        public string TeamWinner
        {
            get
            {
                string retVal = "X";

                if (winner.ToLower().Equals("team_a"))
                {
                    retVal = "1";
                }
                else if (winner.ToLower().Equals("team_b"))
                {
                    retVal = "2";
                }

                return retVal;
            }
        }

        public InfoData Info
        {
            get { return info; }
            set
            {
                if (info != value)
                {
                    info = value;
                    OnPropertyChanged(nameof(Info));
                }
            }
        }

        public StatisticData Stats
        {
            get { return stats; }
            set
            {
                // Compares references, so changing the Statistics list inside the current
                // StatisticData raises nothing here; only assigning a different object does.
                if (stats != value)
                {
                    stats = value;
                    OnPropertyChanged(nameof(Stats));
                }
            }
        }

        private ObservableCollection<EventData> events;
        private ObservableCollection<EventData> eventsTeamA;
        private ObservableCollection<EventData> eventsTeamB;

        public ObservableCollection<EventData> Events
        {
            get 
            {
                return this.events;
            }
        }

        public ObservableCollection<EventData> EventsTeamA
        {
            get
            {
                return eventsTeamA;
            }
        }

        public ObservableCollection<EventData> EventsTeamB
        {
            get
            {
                return eventsTeamB;
            }
        }

        /// <summary>
        /// Adds a feed event once per EventId and files it three ways: into Events, into the team's
        /// list, and into the Events of the matching line-up or substitute player. An event whose
        /// EventId is already present is ignored entirely, including the tooltip pairing.
        /// </summary>
        public void AddEvents(EventData item)
        {
            // Pairing happens only for a new event when at least one earlier event exists, and it
            // looks only at the last one added, so the two events of a pair must arrive back to
            // back.
            if (events.Count > 0 && events.Count(l => l.EventId == item.EventId) == 0)
            {
                // An "SO" right after an "SI" is read as one substitution: both events get the
                // same tooltip, with the earlier event's person as IN and this one's as OUT, e.g.
                // "60' Sub: IN: P1, OUT: P2" using this event's minute.
                if (item.Code.Equals("SO") && events.Last().Code.Equals("SI"))
                {
                    events.Last().ToolTipAux = string.Format("{0}\' Sub: IN: {1}, OUT: {2}", item.Minute, events.Last().Person, item.Person);
                    item.ToolTipAux = string.Format("{0}\' Sub: IN: {1}, OUT: {2}", item.Minute, events.Last().Person, item.Person);
                }

                // Likewise, an "AS" right after a "G" names the earlier person as scorer and this
                // one as the assist on both events.
                if (item.Code.Equals("AS") && events.Last().Code.Equals("G"))
                {
                    events.Last().ToolTipAux = string.Format("{0}\' GOAL: {1}, ASSIST: {2}", item.Minute, events.Last().Person, item.Person);
                    item.ToolTipAux = string.Format("{0}\' GOAL: {1}, ASSIST: {2}", item.Minute, events.Last().Person, item.Person);
                }
            }

            if (events.Count(l => l.EventId == item.EventId) == 0)
            {
                events.Add(item);

                // Any Team value other than "A", including null, is filed under team B.
                if (item.Team == "A")
                {
                    eventsTeamA.Add(item);
                    // Names are matched ignoring case via ToUpper, taking the first match; the
                    // starting line-up is searched before the substitutes, and an event for a
                    // player in neither list stays only in the match-level lists.
                    var player = lineUpTeamA.FirstOrDefault(l => l.Name.ToUpper().Equals(item.Person.ToUpper()));
                    if (player != null)
                    {
                        player.Events.Add(item);
                    }
                    else
                    {
                        player = subsTeamA.FirstOrDefault(l => l.Name.ToUpper().Equals(item.Person.ToUpper()));
                        if (player != null)
                        {
                            player.Events.Add(item);
                        }
                    }
                }
                else
                {
                    eventsTeamB.Add(item);
                    var player = lineUpTeamB.FirstOrDefault(l => l.Name.ToUpper().Equals(item.Person.ToUpper()));
                    if (player != null)
                    {
                        player.Events.Add(item);
                    }
                    else
                    {
                        player = subsTeamB.FirstOrDefault(l => l.Name.ToUpper().Equals(item.Person.ToUpper()));
                        if (player != null)
                        {
                            player.Events.Add(item);
                        }
                    }
                }
            }

        }


        private ObservableCollection<LineUp> lineUpTeamA;

        public ObservableCollection<LineUp> LineUpTeamA
        {
            get
            {
                return lineUpTeamA;
            }
        }

        public void AddLineUpTeamA(LineUp item)
        {
            // An entry counts as a duplicate only when Name, ShirtNumber and Type all match, so
            // the same name with a different shirt number is added again.
            if (lineUpTeamA.Count(l => l.Name == item.Name && l.ShirtNumber == item.ShirtNumber && l.Type == item.Type) == 0)
            {
                lineUpTeamA.Add(item);

                // The collection raises its own change events, but Lines is a computed flag over
                // both line-ups, so it is announced separately.
                OnPropertyChanged(nameof(Lines));
            }
        }

        private ObservableCollection<LineUp> lineUpTeamB;

        public ObservableCollection<LineUp> LineUpTeamB
        {
            get
            {
                return lineUpTeamB;
            }
        }

        public void AddLineUpTeamB(LineUp item)
        {
            if (lineUpTeamB.Count(l => l.Name == item.Name && l.ShirtNumber == item.ShirtNumber && l.Type == item.Type) == 0)
            {
                lineUpTeamB.Add(item);
                OnPropertyChanged(nameof(Lines));
            }
        }

        private ObservableCollection<LineUp> subsTeamA;

        public ObservableCollection<LineUp> SubsTeamA
        {
            get
            {
                return subsTeamA;
            }
        }

        public void AddSubsTeamA(LineUp item)
        {
            if (subsTeamA.Count(l => l.Name == item.Name && l.ShirtNumber == item.ShirtNumber && l.Type == item.Type) == 0)
            {
                subsTeamA.Add(item);

                // Subs is announced for the same reason Lines is in the line-up adders.
                OnPropertyChanged(nameof(Subs));
            }
        }

        private ObservableCollection<LineUp> subsTeamB;

        public ObservableCollection<LineUp> SubsTeamB
        {
            get
            {
                return subsTeamB;
            }
        }

        public void AddSubsTeamB(LineUp item)
        {
            if (subsTeamB.Count(l => l.Name == item.Name && l.ShirtNumber == item.ShirtNumber && l.Type == item.Type) == 0)
            {
                subsTeamB.Add(item);
                OnPropertyChanged(nameof(Subs));
            }
        }

        private LineUp coachTeamA;
        private LineUp coachTeamB;

        public LineUp CoachTeamA
        {
            get
            {
                return coachTeamA;
            }

            // Setting the coach also re-announces the name text and HasCoach, which both read this
            // field.
            set
            {
                if (coachTeamA != value)
                {
                    coachTeamA = value;
                    OnPropertyChanged(nameof(CoachTeamA));
                    OnPropertyChanged(nameof(CoachTeamAName));
                    OnPropertyChanged(nameof(HasCoach));
                }
            }
        }

        public LineUp CoachTeamB
        {
            get
            {
                return coachTeamB;
            }
            set
            {
                if (coachTeamB != value)
                {
                    coachTeamB = value;
                    OnPropertyChanged(nameof(CoachTeamB));
                    OnPropertyChanged(nameof(CoachTeamBName));
                    OnPropertyChanged(nameof(HasCoach));
                }
            }
        }

        /// <summary>
        /// Gives an empty string instead of null when no coach is set, so bindings show a blank.
        /// </summary>
        public string CoachTeamAName
        {
            get
            {
                if (coachTeamA == null)
                {
                    return string.Empty;
                }

                return coachTeamA.Name;
            }
        }

        public string CoachTeamBName
        {
            get
            {
                if (coachTeamB == null)
                {
                    return string.Empty;
                }

                return coachTeamB.Name;
            }
        }

        /// <summary>
        /// True when at least one side has a coach.
        /// </summary>
        public bool HasCoach
        {
            get
            {
                return coachTeamA != null || coachTeamB != null;
            }
        }

        public bool HasScores
        {
            get 
            {
                return !string.IsNullOrEmpty(FinalScoreTeamA) && !string.IsNullOrEmpty(FinalScoreTeamB);
            }

            // Assigning any value discards it and only raises the notification, which lets a
            // caller force bindings to re-read the getter; the getter still depends only on the
            // two final scores.
            set
            {
                OnPropertyChanged(nameof(HasScores));
            }
        }

        /// <summary>
        /// Numeric counterpart of Time: "45" at half time and "90" when finished. While running it
        /// gives the bare minute, dropping extra time, so "45" plus "2" gives "45". Before kickoff
        /// it gives "0".
        /// </summary>
        public string TimeLapse
        {
            get
            {
                if (status == "HT")
                {
                    return "45";
                }
                else if (status == "FT" || status == "Played")
                {
                    return "90";
                }
                else if (!string.IsNullOrEmpty(minute))
                {
                    return minute;
                }

                return "0";
            }
        }

        /// <summary>
        /// These public fields back TeamAName and TeamBName; writing them directly skips the change
        /// notification.
        /// </summary>
        public string teamAName;
        public string teamBName;
        private string dateUTC;
        private string timeUTC;
        private bool hasLiveScore;

        private string eventId;
        private CompetitionDetails competitionDetails;
        private CompetitionDetails timeDetails;

        /// <summary>
        /// Plain flag with no notification, so bindings do not see later changes.
        /// </summary>
        public bool HasLiveScores
        {
            get
            {
                return hasLiveScore;
            }

            set
            {
                hasLiveScore = value;
            }
        }

        /// <summary>
        /// True when either team has any starting line-up entry; bindings refresh through the
        /// notification raised by the line-up adders.
        /// </summary>
        public bool Lines
        {
            get
            {
                return lineUpTeamA.Count > 0 || lineUpTeamB.Count > 0;
            }
        }

        public bool Subs
        {
            get
            {
                return subsTeamA.Count > 0 || subsTeamB.Count > 0;
            }
        }

        /// <summary>
        /// Backed by eventId, which the constructor sets to an empty string.
        /// </summary>
        public string EventId
        {
            get
            {
                return eventId;
            }

            set
            {
                eventId = value;
            }
        }

        public CompetitionDetails CompetitionDetails
        {
            get
            {
                return competitionDetails;
            }

            // Setter raises no notification, so a replaced instance is not seen by bindings
            // already attached.
            set
            {
                competitionDetails = value;
            }
        }

        public CompetitionDetails TimeDetails
        {
            get
            {
                return timeDetails;
            }

            set
            {
                timeDetails = value;
            }
        }
    }
}
