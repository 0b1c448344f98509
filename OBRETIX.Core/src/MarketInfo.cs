/*
 * Keeps one market's display state for a bound view: event details fixed at construction, plus
 * prices, status, score, alerts and conditions that change later. The constructor splits the event
 * name into home and away teams, fills text fields with empty strings and takes a snapshot of the
 * time left until the start. Most setters of changing values raise PropertyChanged for themselves
 * and for the read-only values derived from them, such as StatusText, Separator and
 * SeparatorColor, so a view refreshes those too. The derived properties combine the stored status
 * with the in-play and going-live flags, the score and the time to start. Where a field is empty
 * they fall back to the venue, event name or market name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core.TO.Alerts;
using Condition = OBRETIX.Core.TO.Alerts.Condition;

namespace OBRETIX.Core.TO
{
    public class MarketInfo : INotifyPropertyChanged
    {
        private string id;
        private string eventTypeId;
        private string eventTypeName;
        private string eventId;
        private string eventName;
        private string name;
        private string countryFlag;
        private string competitionName;
        private string venue;
        private string homeTeam;
        private string awayTeam;
        private bool isGoingLive;
        private bool isInPlay;
        /// <summary>
        /// Raw stored status; the Status getter refines it with isInPlay and isGoingLive, while
        /// Separator reads this raw value directly.
        /// </summary>
        private MarketStatus status;
        private string score;
        private string timeElapsed;
        private DateTime startDate;
        /// <summary>
        /// Time left until startDate, taken once in the constructor and changed only through the
        /// Starting setter; negative once the start has passed.
        /// </summary>
        private TimeSpan starting;
        private string sel1;
        private string backOddSel1;
        private string layOddSel1;
        private string sel2;
        private string backOddSel2;
        private string layOddSel2;
        private string sel3;
        private string backOddSel3;
        private string layOddSel3;
        private double totalMatched;
        private bool visible;
        private string matchId;
        private int zindexMarketsHighlighted;
        private List<string> broadcasts;
        private bool hasAlert;
        private bool isAlertMarket;
        private int alertSelIndex;
        private string country;
        private bool hasAlertSuccess;
        /// <summary>
        /// Copy of the start date made at construction; later StartDate sets do not change it.
        /// </summary>
        private DateTime bfDate;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name, skipping the call when no handler is
        /// attached. Names are plain strings, so renaming a property means updating every matching
        /// string passed here.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// eventName must not be null, since Contains is called on it. order feeds Order and
        /// defaults to 0. Every field not passed in gets an empty or neutral value, so getters that
        /// format or join strings do not meet null on those fields.
        /// </summary>
        public MarketInfo(string id, string eventTypeId, string eventTypeName, string eventId, string eventName,
            string venue, string competitionName, string name, DateTime startDate, double totalMatched, string countryFlag, string country, int order = 0)
        {
            try
            {
                this.id = id;
                this.eventTypeId = eventTypeId;
                this.eventTypeName = eventTypeName;
                this.eventId = eventId;
                this.eventName = eventName;
                this.venue = venue;
                this.competitionName = competitionName;
                this.name = name;
                this.startDate = startDate;
                this.totalMatched = totalMatched;
                this.countryFlag = countryFlag;
                this.country = country;

                this.status = MarketStatus.OPEN;
                // The MarketStatus property has its own field, separate from status; both start
                // OPEN and setting one leaves the other unchanged.
                this.marketStatus = MarketStatus.OPEN;
                this.score = string.Empty;
                this.timeElapsed = string.Empty;
                // Snapshot only: with a start 90 minutes away this holds about 1:30:00, and it
                // keeps that value until the Starting setter is called, which Separator relies on.
                this.starting = this.startDate.Subtract(DateTime.Now);
                this.homeTeam = string.Empty;
                this.awayTeam = string.Empty;
                // Uses the first separator found, checked in the order " v ", " x ", " @ ", " vs
                // ". "Arsenal v Chelsea" gives home "Arsenal" and away "Chelsea". Only the first
                // two pieces are kept, and with no separator both stay empty so HomeTeamList and
                // AwayTeamList fall back.
                if (this.eventName.Contains(" v "))
                {
                    this.homeTeam = this.eventName.Split(new string[] { " v " }, StringSplitOptions.None)[0];
                    this.awayTeam = this.eventName.Split(new string[] { " v " }, StringSplitOptions.None)[1];
                }
                else if (this.eventName.Contains(" x "))
                {
                    this.homeTeam = this.eventName.Split(new string[] { " x " }, StringSplitOptions.None)[0];
                    this.awayTeam = this.eventName.Split(new string[] { " x " }, StringSplitOptions.None)[1];
                }
                else if (this.eventName.Contains(" @ "))
                {
                    this.homeTeam = this.eventName.Split(new string[] { " @ " }, StringSplitOptions.None)[0];
                    this.awayTeam = this.eventName.Split(new string[] { " @ " }, StringSplitOptions.None)[1];
                }
                else if (this.eventName.Contains(" vs "))
                {
                    this.homeTeam = this.eventName.Split(new string[] { " vs " }, StringSplitOptions.None)[0];
                    this.awayTeam = this.eventName.Split(new string[] { " vs " }, StringSplitOptions.None)[1];
                }
                this.sel1 = string.Empty;
                this.backOddSel1 = string.Empty;
                this.layOddSel1 = string.Empty;
                this.sel2 = string.Empty;
                this.backOddSel2 = string.Empty;
                this.layOddSel2 = string.Empty;
                this.sel3 = string.Empty;
                this.backOddSel3 = string.Empty;
                this.layOddSel3 = string.Empty;
                this.visible = false;
                this.matchId = string.Empty;
                this.zindexMarketsHighlighted = -1;
                this.broadcasts = new List<string>();
                this.hasAlert = false;
                this.isAlertMarket = false;
                this.alertSelIndex = -1;
                this.hasAlertSuccess = false;
                this.bfDate = startDate;

                this.marketIds = new List<string>();
                // LastCheckDateText shows the construction time until a caller sets LastCheckDate.
                this.lastCheckDate = DateTime.Now;
                conditions = new List<Condition>();

                this.raceType = string.Empty;
                this.hasBetfairTV = false;
                this.selections = new List<SelectionInfo>();

                Order = order;
            }
            catch
            {
                throw;
            }
        }

        public int Order { get; private set; }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Not set by the constructor, so it is null until assigned.
        /// </summary>
        public string Key { get; set; }

        public string EventTypeId
        {
            get { return eventTypeId; }
        }

        public string EventTypeName
        {
            get { return eventTypeName; }
        }

        /// <summary>
        /// Relative path built from eventTypeId, e.g. "Resources/s7.png" for "7"; EventTypeIconUC
        /// gives the same path one folder up.
        /// </summary>
        public string EventTypeIcon
        {
            get { return string.Format("Resources/s{0}.png", this.eventTypeId); }
        }

        public string EventTypeIconUC
        {
            get { return string.Format("../Resources/s{0}.png", this.eventTypeId); }
        }

        public string EventId
        {
            get { return eventId; }
        }

        /// <summary>
        /// Falls back to venue when the event name is null or empty; HomeTeamList in turn falls
        /// back to this value.
        /// </summary>
        public string EventName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.eventName))
                {
                    return eventName;
                }
                else
                {
                    return venue;
                }
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string CountryFlag
        {
            get
            {
                return countryFlag;
            }
        }

        public string CompetitionDetails
        {
            get
            {
                if (!string.IsNullOrEmpty(this.competitionName))
                    return this.competitionName;
                else
                    return this.venue;
            }
        }

        public string Venue
        {
            get
            {
                return this.venue;
            }
        }

        /// <summary>
        /// Upper-cased for display, with the literal "NONE" when empty: "premier league" reads
        /// "PREMIER LEAGUE".
        /// </summary>
        public string CompetitionName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.competitionName))
                    return this.competitionName.ToUpper();
                else
                    return "NONE";
            }
        }

        /// <summary>
        /// Team name split from the event name, else the whole EventName, so an event without a
        /// separator shows its full name on this line.
        /// </summary>
        public string HomeTeamList
        {
            get
            {
                if (string.IsNullOrEmpty(homeTeam))
                    return EventName;
                else
                    return homeTeam;
            }
        }

        /// <summary>
        /// Without an away team, shows the market name, with the race type in brackets unless it is
        /// empty or "NO_VALUE": name "R1 1200m" and race type "Flat" give "R1 1200m - [Flat]".
        /// </summary>
        public string AwayTeamList
        {
            get
            {
                if (string.IsNullOrEmpty(this.awayTeam))
                {
                    if (string.IsNullOrEmpty(raceType) || raceType.Equals("NO_VALUE"))
                        return this.name;
                    else
                        return string.Format("{0} - [{1}]", this.name, this.raceType);
                }
                else
                    return this.awayTeam;
            }
        }
        /// <summary>
        /// A change also notifies Status, StatusText and SeparatorColor, which read the flag
        /// through Status, and Separator.
        /// </summary>
        public bool IsGoingLive
        {
            get
            {
                return isGoingLive;
            }
            set
            {
                if (isGoingLive != value)
                {
                    isGoingLive = value;
                    OnPropertyChanged("IsGoingLive");
                    OnPropertyChanged("Status");
                    OnPropertyChanged("StatusText");
                    OnPropertyChanged("Separator");
                    OnPropertyChanged("SeparatorColor");
                }
            }
        }

        /// <summary>
        /// Separator and SeparatorColor read this flag directly as well as through Status, so all
        /// four derived names are notified with it.
        /// </summary>
        public bool IsInPlay
        {
            get
            {
                return isInPlay;
            }
            set
            {
                if (isInPlay != value)
                {
                    isInPlay = value;
                    OnPropertyChanged("IsInPlay");
                    OnPropertyChanged("Status");
                    OnPropertyChanged("StatusText");
                    OnPropertyChanged("Separator");
                    OnPropertyChanged("SeparatorColor");
                }
            }
        }

        /// <summary>
        /// Reads the computed Status, so it can show GOINGLIVE or INPLAY while the stored status
        /// is OPEN.
        /// </summary>
        public string StatusText
        {
            get
            {
                return Status.ToString();
            }
        }

        /// <summary>
        /// Shows the start as "dd/MM/yyyy HH:mm" until TimeElapsed holds text, then that text
        /// instead; the TimeElapsed setter notifies this name.
        /// </summary>
        public string StartDateText
        {
            get
            {
                if (string.IsNullOrEmpty(timeElapsed))
                    return startDate.ToString("dd/MM/yyyy HH:mm");
                else
                    return timeElapsed;
            }
        }

        /// <summary>
        /// Start time alone; Separator shows it for starts more than an hour away but before
        /// midnight tonight.
        /// </summary>
        public string Hour
        {
            get
            {
                return this.startDate.ToString("HH:mm");
            }
        }


        /// <summary>
        /// The selection name setters raise no PropertyChanged, unlike the odds setters, so ShowSel
        /// and tooltip bindings see a new name only when they are read again.
        /// </summary>
        public string Sel1
        {
            get { return sel1; }
            set
            {
                sel1 = value;
            }
        }

        /// <summary>
        /// Odds are kept as display strings and notified only when the string value actually
        /// changes; the other five odds setters follow the same rule.
        /// </summary>
        public string BackOddSel1
        {
            get { return backOddSel1; }
            set
            {
                if (backOddSel1 != value)
                {
                    backOddSel1 = value;
                    OnPropertyChanged("BackOddSel1");
                }

            }
        }

        public string LayOddSel1
        {
            get { return layOddSel1; }
            set
            {
                if (layOddSel1 != value)
                {
                    layOddSel1 = value;
                    OnPropertyChanged("LayOddSel1");
                }
                
            }
        }

        public string Sel2
        {
            get { return sel2; }
            set
            {
                sel2 = value;
            }
        }

        public string BackOddSel2
        {
            get { return backOddSel2; }
            set
            {
                if (backOddSel2 != value)
                {
                    backOddSel2 = value;
                    OnPropertyChanged("BackOddSel2");
                }

            }
        }

        public string LayOddSel2
        {
            get { return layOddSel2; }
            set
            {
                if (layOddSel2 != value)
                {
                    layOddSel2 = value;
                    OnPropertyChanged("LayOddSel2");
                }
                
            }
        }

        public string Sel3
        {
            get { return sel3; }
            set
            {
                sel3 = value;
            }
        }

        public string BackOddSel3
        {
            get { return backOddSel3; }
            set
            {
                if (backOddSel3 != value)
                {
                    backOddSel3 = value;
                    OnPropertyChanged("BackOddSel3");
                }

            }
        }

        public string LayOddSel3
        {
            get { return layOddSel3; }
            set
            {
                if (layOddSel3 != value)
                {
                    layOddSel3 = value;
                    OnPropertyChanged("LayOddSel3");
                }
                
            }
        }

        /// <summary>
        /// True only when sel1 is non-empty; ShowSel2 and ShowSel3 apply the same rule to their own
        /// selections.
        /// </summary>
        public bool ShowSel1
        {
            get
            {
                return !string.IsNullOrEmpty(this.sel1);
            }
        }

        public bool ShowSel2
        {
            get
            {
                return !string.IsNullOrEmpty(this.sel2);
            }
        }

        public bool ShowSel3
        {
            get
            {
                return !string.IsNullOrEmpty(this.sel3);
            }
        }

        /// <summary>
        /// Selection name with a side tag, e.g. "Draw [BACK]"; an empty name gives " [BACK]".
        /// </summary>
        public string ToolTipBackSel1
        {
            get
            {
                return string.Format("{0} [BACK]", this.sel1);
            }
        }

        public string ToolTipLaySel1
        {
            get
            {
                return string.Format("{0} [LAY]", this.sel1);
            }
        }

        public string ToolTipBackSel2
        {
            get
            {
                return string.Format("{0} [BACK]", this.sel2);
            }
        }

        public string ToolTipLaySel2
        {
            get
            {
                return string.Format("{0} [LAY]", this.sel2);
            }
        }

        public string ToolTipBackSel3
        {
            get
            {
                return string.Format("{0} [BACK]", this.sel3);
            }
        }

        public string ToolTipLaySel3
        {
            get
            {
                return string.Format("{0} [LAY]", this.sel3);
            }
        }

        /// <summary>
        /// Also notifies TotalMatchedText, which formats this value.
        /// </summary>
        public double TotalMatched
        {
            get { return totalMatched; }
            set
            {
                if (totalMatched != value)
                {
                    totalMatched = value;
                    OnPropertyChanged("TotalMatched");
                    OnPropertyChanged("TotalMatchedText");
                }
            }
        }

        /// <summary>
        /// Setting raises no notification and does not recompute starting or BFDate, so Separator
        /// keeps using the old time to start.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                return startDate;
            }
            set
            {
                startDate = value;
            }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        /// <summary>
        /// The only way starting changes after construction; only Separator is notified, as it is
        /// the only derived value that reads starting.
        /// </summary>
        public TimeSpan Starting
        {
            get
            {
                return starting;
            }
            set
            {
                if (starting != value)
                {
                    starting = value;
                    OnPropertyChanged("Separator");
                }
            }
        }

        public string MatchId
        {
            get { return matchId; }
            set { matchId = value; }
        }

        /// <summary>
        /// Background image path from eventTypeId, e.g. "Resources/b1.jpg" for "1".
        /// </summary>
        public string EventTypeBackground
        {
            get
            {
                return string.Format("Resources/b{0}.jpg", this.eventTypeId);
            }
        }

        /// <summary>
        /// No decimals, with the group separators of the current culture: 12345.6 reads "12,346"
        /// under an English culture.
        /// </summary>
        public string TotalMatchedText
        {
            get { return this.totalMatched.ToString("N0"); }
        }

        /// <summary>
        /// Starts at -1; the setter notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public int ZindexMarketsHighlighted
        {
            get { return zindexMarketsHighlighted; }
            set
            {
                zindexMarketsHighlighted = value;
                OnPropertyChanged("ZindexMarketsHighlighted");
            }
        }

        /// <summary>
        /// Change is detected by reference: passing the same list instance, or adding to it in
        /// place, raises nothing. A new list notifies BroadcastList and HasBroadcastList but not
        /// Broadcasts itself.
        /// </summary>
        public List<string> Broadcasts
        {
            get { return broadcasts; }
            set
            {
                if (broadcasts != value)
                {
                    broadcasts = value;
                    OnPropertyChanged("BroadcastList");
                    OnPropertyChanged("HasBroadcastList");
                }
            }
        }

        /// <summary>
        /// Sorted copy joined by newlines: ["TV2", "TV1"] reads "TV1\nTV2", and the stored list
        /// keeps its order.
        /// </summary>
        public string BroadcastList
        {
            get
            {
                return string.Join("\n", broadcasts.OrderBy<string, string>(l => l).ToArray());
            }
        }

        public bool HasBroadcastList
        {
            get { return broadcasts.Count > 0; }
        }

        /// <summary>
        /// Only Separator is notified, because a non-empty score replaces any time or status text
        /// there.
        /// </summary>
        public string Score
        {
            get
            {
                return score;
            }
            set
            {
                if (score != value)
                {
                    score = value;
                    OnPropertyChanged("Separator");
                }
            }
        }

        public string TimeElapsed
        {
            get{
                return timeElapsed;
            }
            set
            {
                if (this.timeElapsed != value)
                {
                    this.timeElapsed = value;
                    OnPropertyChanged("StartDateText");
                }
            }
        }

        public bool HasAlert
        {
            get{
                return hasAlert;
            }
            set
            {
                if( hasAlert != value )
                {
                    hasAlert = value;
                    OnPropertyChanged("HasAlert");
                }
            }
        }

        public bool IsAlertMarket
        {
            get
            {
                return isAlertMarket;
            }
            set
            {
                isAlertMarket = value;
            }
        }

        public int AlertSelIndex
        {
            get
            {
                return alertSelIndex;
            }
            set
            {
                alertSelIndex = value;
            }
        }

        public bool HasBetfairTV
        {
            get
            {
                return false;
            }
            set
            {
                if (hasBetfairTV != value)
                {
                    hasBetfairTV = value;
                    OnPropertyChanged("HasBetfairTV");
                }
            }
        }

        public string Country
        {
            get
            {
                return country;
            }
        }

        /// <summary>
        /// Backed by hasAlertSuccess; a change notifies AlertVisible, the only value derived from
        /// it, and not this property's own name.
        /// </summary>
        public bool IsAlertChecked
        {
            get
            {
                return hasAlertSuccess;
            }
            set
            {
                if( hasAlertSuccess != value )
                {
                    hasAlertSuccess = value;
                    OnPropertyChanged("AlertVisible");
                }                
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so in WPF the element keeps its layout space while not
        /// shown.
        /// </summary>
        public Visibility AlertVisible
        {
            get
            {
                if (hasAlertSuccess)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        public DateTime BFDate
        {
            get
            {
                return bfDate;
            }
        }

        private DateTime lastCheckDate;

        public DateTime LastCheckDate
        {
            get
            {
                return lastCheckDate;
            }
            set
            {
                if (lastCheckDate != value)
                {
                    lastCheckDate = value;
                    OnPropertyChanged("LastCheckDateText");
                }
            }
        }

        /// <summary>
        /// Time of day only; the date part is dropped.
        /// </summary>
        public string LastCheckDateText
        {
            get
            {
                return lastCheckDate.ToString("HH:mm:ss");
            }
        }

        private List<Condition> conditions;

        /// <summary>
        /// Replacing the list notifies ConditionsOrder; adding to or removing from the current list
        /// raises nothing.
        /// </summary>
        public List<Condition> Conditions
        {
            get
            {
                return conditions;
            }
            set
            {
                conditions = value;
                OnPropertyChanged("ConditionsOrder");
            }
        }

        /// <summary>
        /// Sorted by Id afresh on every enumeration, leaving the stored list in its own order;
        /// conditions must not be null when read.
        /// </summary>
        public IEnumerable<Condition> ConditionsOrder
        {
            get
            {
                return conditions.OrderBy(l => l.Id);
            }
        }

        private List<string> marketIds;

        /// <summary>
        /// Getter only: the list created in the constructor can be changed in place but not
        /// replaced; Selections works the same way.
        /// </summary>
        public List<string> MarketIds
        {
            get
            {
                return marketIds;
            }
        }

        public bool IsLine
        {
            get
            {
                return false;
            }
        }

        private string raceType;

        /// <summary>
        /// Read by AwayTeamList; the setter raises no notification.
        /// </summary>
        public string RaceType
        {
            get
            {
                return raceType;
            }
            set
            {
                raceType = value;
            }
        }

        private bool hasBetfairTV;

        private List<SelectionInfo> selections;

        public List<SelectionInfo> Selections
        {
            get
            {
                return selections;
            }
        }

        private MarketStatus marketStatus;

        /// <summary>
        /// Independent of Status and its field: no notification, and no refinement by the in-play
        /// or going-live flags.
        /// </summary>
        public MarketStatus MarketStatus
        {
            get
            {
                return marketStatus;
            }
            set
            {
                marketStatus = value;
            }
        }

        /// <summary>
        /// Only a stored OPEN is refined, and in-play wins over going-live: OPEN with IsInPlay
        /// and isGoingLive both true reads INPLAY. Any other stored status is returned unchanged,
        /// so reading back after a set may differ from what was set.
        /// </summary>
        public MarketStatus Status
        {
            get
            {
                if (status == MarketStatus.OPEN)
                {
                    if (!IsInPlay)
                    {
                        if (isGoingLive)
                            return MarketStatus.GOINGLIVE;
                        else
                            return status;
                    }
                    else
                        return MarketStatus.INPLAY;
                }
                else
                    return status;
            }
            // Compares with the raw stored value, not the refined getter result, and notifies the
            // same four names as the in-play and going-live setters.
            set
            {
                if( status != value )
                {
                    status = value;
                    OnPropertyChanged("Status");
                    OnPropertyChanged("StatusText");
                    OnPropertyChanged("Separator");
                    OnPropertyChanged("SeparatorColor");
                }
            }
        }

        

        /// <summary>
        /// Checked in order, first match wins: in play and not CLOSED, then going live without in
        /// play, then SUSPENDED, then CLOSED, else the same colour as going live. An in-play
        /// SUSPENDED market still gets the in-play colour, while an in-play CLOSED one reaches the
        /// CLOSED case.
        /// </summary>
        public string SeparatorColor
        {
            get
            {
                if (IsInPlay && Status != MarketStatus.CLOSED)
                    return "#5ab964";
                else if (!IsInPlay && IsGoingLive)
                    return "#243875";
                else if (Status == MarketStatus.SUSPENDED)
                    return "#f5831f";
                else if (Status == MarketStatus.CLOSED)
                    return "#ed1b2e";
                else
                    return "#243875";
            }
        }

        /// <summary>
        /// Uses the raw status field and the starting snapshot, not the refined Status. A non-empty
        /// score wins outright; otherwise the branch is chosen by start time. In play reads
        /// "in-play" in every time branch unless the status is CLOSED.
        /// </summary>
        public string Separator
        {
            get
            {
                if (!string.IsNullOrEmpty(score))
                {
                    return score;
                }
                else
                {
                    // DateTime.Today.AddDays(1) is 00:00 tomorrow, so any later start takes this
                    // branch even when only minutes away, e.g. at 23:50 today with a start at
                    // 00:10.
                    if (startDate > DateTime.Today.AddDays(1))
                    {
                        if (!isInPlay)
                        {
                            if (status == MarketStatus.CLOSED)
                                return "closed";
                            else
                                return startDate.ToString("dd/MM HH:mm");
                        }
                        else
                        {
                            if (status == MarketStatus.CLOSED)
                                return "closed";
                            else
                                return "in-play";
                        }
                    }
                    else if (starting.TotalMinutes > 60)
                    {
                        // More than 60 minutes off but before midnight tonight, so only the start
                        // time is shown.
                        if (!isInPlay)
                        {
                            if (status == MarketStatus.CLOSED)
                                return "closed";
                            else
                                return Hour;
                        }
                        else
                        {
                            if (status == MarketStatus.CLOSED)
                                return "closed";
                            else
                                return "in-play";
                        }
                    }
                    else if (starting.TotalMinutes < 0)
                    {
                        // starting is below zero, so the snapshot start has passed; not in play,
                        // OPEN reads "starting soon" and any status other than OPEN or SUSPENDED
                        // reads "closed".
                        if (!isInPlay)
                        {
                            if (status == MarketStatus.OPEN)
                                return "starting soon";
                            else if (status == MarketStatus.SUSPENDED)
                                return "suspended";
                            else
                                return "closed";
                        }
                        else
                        {
                            if (status == MarketStatus.CLOSED)
                                return "closed";
                            else
                                return "in-play";
                        }
                    }
                    else
                    {
                        if (!isInPlay)
                        {
                            // From 0 to 60 minutes, rounded to whole minutes by "F0": 24.6 reads
                            // "starting in 25'". Exactly 60 lands here, since the earlier branch
                            // needs more than 60.
                            if (status == MarketStatus.OPEN)
                                return "starting in " + starting.TotalMinutes.ToString("F0") + "'";
                            else if (status == MarketStatus.SUSPENDED)
                                return "suspended";
                            else
                                return "closed";
                        }
                        else
                        {
                            if (status == MarketStatus.CLOSED)
                                return "closed";
                            else
                                return "in-play";
                        }
                    }
                }
            }
        }
    }
}
