/*
 * Holds the client-side state of one betting market for WPF data binding: event details passed to
 * the constructor, live status, matched volume, overround, profit, a bet-delay countdown, ping
 * statistics and many display strings derived from these. Selections and bets sit in observable
 * collections. The constructor registers those collections with WPF collection synchronization
 * using static locks, and every change this class makes to them happens inside the matching lock.
 * Most setters store a value and then raise PropertyChanged for that property and for each
 * computed property whose getter reads it. Bets are tracked by ProcessingId while in flight, then
 * move into the unmatched or matched lists, and each step also updates the owning Selection.
 * Dispose clears the lists, disposes the selections and detaches the score.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Threading;
using OBRETIX.BetfairAPI.TO;
using System.Data;
using System.Windows;
using System.Windows.Data;
using System.Linq;
using OBRETIX.Core.TO.APIStatus;

namespace OBRETIX.Core.TO
{
    public class Market : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Makes Dispose(bool) run its cleanup at most once per instance.
        /// </summary>
        private bool disposedValue = false;

        #region " Fields "

        private string id;
        private string eventTypeId;
        private string eventTypeName;
        private string eventId;
        private string eventName;
        private string countryCode;
        private string venue;
        private string competitionId;
        private string competitionName;
        private string name;
        private DateTime startDate;
        private bool hasVideo;
        private double totalMatched;
        private bool isMainMarket;
        private string countryFlag;
        private string marketType;
        private bool isGoingLive;
        private bool isInPlay;
        private DateTime lastRefreshDate;
        private MarketStatus state;
        private double profit;
        /// <summary>
        /// Moved to the current time by TotalMatched when the matched total grows;
        /// LastMatchedDateText formats it.
        /// </summary>
        private DateTime refreshDate;
        /// <summary>
        /// Size of the latest increase in TotalMatched, not the running total.
        /// </summary>
        private double lastMatchedValue;
        private Score score;
        private string matchId;
        /// <summary>
        /// Time left until startDate. It is computed once in the constructor and afterwards changes
        /// only through the Starting setter. Separator reads this stored span and does not
        /// recompute it from the clock.
        /// </summary>
        private TimeSpan starting;
        private double backOverround;
        private double layOverround;
        /// <summary>
        /// Positions in Selections behind the three odds slots (the …Sel1, …Sel2 and …Sel3
        /// properties). A slot counts as empty when its index is -1 or past the end of the
        /// collection.
        /// </summary>
        private int indexOdd1;
        private int indexOdd2;
        private int indexOdd3;
        /// <summary>
        /// Exposed through the Timer property. This class never arms it, and ClearAll only drops
        /// the reference.
        /// </summary>
        private Timer timer;
        private double bfCommission;
        private OBRETIX.BetfairAPI.TO.MarketDescription description;
        private int numberWinners;
        /// <summary>
        /// Text shown by SeparatorIn when there is no score: the token that split the event name
        /// into teams, or else a start hour plus the market name.
        /// </summary>
        private string separator;
        private string homeTeam;
        private string awayTeam;
        private int betDelay;
        private bool isBetDelay;
        private DateTime betDelayEnd;
        private string betDelayText;
        private int betDelayMax;
        private int betDelayValue;
        private ObservableCollection<Selection> selections;
        private ObservableCollection<Bet> unmatchedBets;
        private ObservableCollection<Bet> bets;
        /// <summary>
        /// Latest ping plus its running minimum, maximum, count, sum and mean. All of them are
        /// updated together in the Ping setter.
        /// </summary>
        private int ping;
        private int minPing;
        private int maxPing;
        private double countPing;
        private double totalPing;
        private double avgPing;
        private bool hasCashOut;
        private bool addStake;
        private bool editStake;
        private bool isMarketSelected;
        private MultiBetTypeEnum objMultiBetTypeEnum;
        /// <summary>
        /// Odd value tied to the multi-bet mode; the ObjMultiBetTypeEnum setter overwrites it
        /// whenever the mode changes.
        /// </summary>
        private double oddField;
        private bool? hasRule;
        private bool isAlertRule;
        /// <summary>
        /// Index in Selections of the last selection that reported itself as favourite; -1 until
        /// that happens.
        /// </summary>
        private int favoriteIndex;
        private string favoriteOddText;
        private string ruleReferenceMarketId;
        private bool hasData;
        private bool isHorseLive;
        private int horseLiveMax;
        /// <summary>
        /// When this is zero or more, SelectionChanged forwards odds changes to the HighlightSel…
        /// properties; -1 turns the forwarding off.
        /// </summary>
        private int zindexMarketsHighlighted;
        private bool isTickOfSetActive;
        private bool isStopLossActive;
        private bool isPinBetActive;
        private bool isPinMenuActive;
        private bool persistenceEnable;
        private bool bspMarket;
        private bool isSoundOn;
        private bool isSoundCashOutOn;
        private bool isCashoutVisible;
        /// <summary>
        /// Copy of the start date given to the constructor; it has no setter, so StartDate changes
        /// don't reach it.
        /// </summary>
        private DateTime bfDate;
        private string raceStatus;
        private Options options;
        /// <summary>
        /// One-shot timer that drives the bet-delay countdown. Each tick re-arms it for the next
        /// tick.
        /// </summary>
        private Timer betDelayTimer;
        /// <summary>
        /// Creation time of this object.
        /// </summary>
        private DateTime openDate;
        private bool allowCashOut;
        private int cashOutBuffer;
        private bool hasProfitLossPercentage;
        /// <summary>
        /// Running minimum of the selections' profits, starting at 0. SelectionChanged only ever
        /// lowers it.
        /// </summary>
        private double profitLossLiability;
        private double horseBarProgress;
        private string horseBarText;
        private DateTime horseBarEnd;
        private bool isOpen;
        private bool hasBetfairState;
        private bool isVisibleMatchedBets;
        private bool isVisibleMatchedBetsAvg;
        private ObservableCollection<Bet> orderBets;
        private int estado;
        private DateTime actualizaData;
        private List<long> selIds;
        private bool hasSounded;
        private int validation;
        private BetfairStatus betfairStatus;
        private bool hasCashoutFinish;
        private int profitType;
        private string raceType;
        private DateTime cashoutDate;
        private int betfairPLCheck;
        /// <summary>
        /// ProcessingId values of bets that are in flight. ProcessingBetsAdd refuses duplicates,
        /// and every add or remove of a matched or unmatched bet clears the bet's id.
        /// </summary>
        private List<string> processingBets;
        private bool percentagePL;
        private double percentagePLStake;
        /// <summary>
        /// Set by SelectionChanged when one selection is deselected. It lets the next false
        /// assigned to IsMarketSelected go through without touching any selection.
        /// </summary>
        private bool isMarketSelectedFlag;

        #endregion

        /// <summary>
        /// Managed cleanup runs only when disposing is true. The flag is set on either path, so any
        /// later call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.ClearAll();
                }

                disposedValue = true;
            }
        }

        #region " Dispose "

        /// <summary>
        /// Runs Dispose(true) to clear collections, selections and score handlers. Repeat calls
        /// return at once.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);             
        }

        #endregion
        #region " Property Changed "

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event synchronously on the thread that made the change, including timer pool
        /// threads. With no subscribers it does nothing.
        /// </summary>
        private void OnPropertyChanged(string propertyName) 
        { 
            if (PropertyChanged != null) 
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); 
        }
        #endregion
        #region " Market (Constructor) "

        /// <summary>
        /// These locks are static, so every Market shares one lock per kind of collection. The same
        /// objects are handed to EnableCollectionSynchronization in the constructor, and this class
        /// wraps each Insert, Remove and Clear on these collections in the matching lock.
        /// </summary>
        private static object _lockUnmatchedBets = new object();
        private static object _lockBets = new object();
        private static object _lockOrderBets = new object();
        private static object _lockSelections = new object();

        /// <summary>
        /// Stores the arguments as given and sets every other field to a neutral start: OPEN state,
        /// zero money and ping values, -1 slot indices, empty collections and a stopped bet-delay
        /// timer. eventName must be non-null because it is searched for team separators further
        /// down.
        /// </summary>
        public Market(string id, string eventTypeId, string eventTypeName, string eventId, string eventName, 
            string countryCode, string venue, string competitionId, string competitionName, string name, 
            DateTime startDate, bool hasVideo, double totalMatched, bool isMainMarket, string countryFlag, string marketType, Options options,
            BetfairStatus betfairStatus, bool percentagePL, double percentagePLStake)
        {
            try
            {
                this.id = id;
                this.eventTypeId = eventTypeId;
                this.eventTypeName = eventTypeName;
                this.eventId = eventId;
                this.eventName = eventName;
                this.countryCode = countryCode;
                this.venue = venue;
                this.competitionId = competitionId;
                this.competitionName = competitionName;
                this.name = name;
                this.startDate = startDate;
                // bfDate keeps this first start date; a later StartDate assignment changes only
                // startDate.
                this.bfDate = startDate;
                this.hasVideo = hasVideo;
                this.totalMatched = totalMatched;
                this.isMainMarket = isMainMarket;
                this.countryFlag = countryFlag;
                this.marketType = marketType;
                this.options = options;
                this.lastRefreshDate = DateTime.Now;
                this.state = OBRETIX.BetfairAPI.TO.MarketStatus.OPEN;
                this.profit = 0;
                this.refreshDate = DateTime.Now;
                this.lastMatchedValue = 0;
                this.score = null;                
                this.matchId = string.Empty;
                // A start time already in the past gives a negative span, which Separator treats
                // as "due".
                this.starting = this.startDate.Subtract(DateTime.Now);
                this.backOverround = 0;
                this.layOverround = 0;
                this.bfCommission = 0;
                this.description = null;
                this.numberWinners = 1;
                this.hasCashOut = false;
                this.addStake = false;
                this.editStake = false;
                // The three odds slots start unassigned until IndexOdd1, IndexOdd2 and IndexOdd3
                // are set.
                this.indexOdd1 = -1;
                this.indexOdd2 = -1;
                this.indexOdd3 = -1;
                this.homeTeam = string.Empty;
                this.awayTeam = string.Empty;
                this.separator = string.Empty;

                // The tokens are tried in this order and the first match wins. Each token needs a
                // space on both sides, so "A vs B" does not match " v " and falls through to the "
                // vs " branch. When no token is found, the separator becomes the start hour plus
                // the market name. That fallback reads Hour, which depends on startDate having
                // been assigned above.
                if (this.eventName.Contains(" v "))
                {
                    // Only the pieces before the first and second split points are kept: "A v B v
                    // C" gives home "A" and away "B".
                    this.homeTeam = this.eventName.Split(new string[] { " v " }, StringSplitOptions.None)[0];
                    this.awayTeam = this.eventName.Split(new string[] { " v " }, StringSplitOptions.None)[1];
                    this.separator = "v";
                }
                else if (this.eventName.Contains(" x "))
                {
                    this.homeTeam = this.eventName.Split(new string[] { " x " }, StringSplitOptions.None)[0];
                    this.awayTeam = this.eventName.Split(new string[] { " x " }, StringSplitOptions.None)[1];
                    this.separator = "x";
                }
                else if (this.eventName.Contains(" @ "))
                {
                    this.homeTeam = this.eventName.Split(new string[] { " @ " }, StringSplitOptions.None)[0];
                    this.awayTeam = this.eventName.Split(new string[] { " @ " }, StringSplitOptions.None)[1];
                    this.separator = "@";
                }
                else if (this.eventName.Contains(" vs "))
                {
                    this.homeTeam = this.eventName.Split(new string[] { " vs " }, StringSplitOptions.None)[0];
                    this.awayTeam = this.eventName.Split(new string[] { " vs " }, StringSplitOptions.None)[1];
                    this.separator = "vs";
                }
                else
                    this.separator = string.Format("{0} {1}", this.Hour, this.name);

                this.betDelay = 0;
                this.isBetDelay = false;
                this.betDelayEnd = DateTime.Now;
                this.betDelayText = string.Empty;
                this.betDelayMax = 0;
                this.betDelayValue = 0;

                // These collections are created once and never reassigned, so bindings to
                // Selections, UnmatchedBets, Bets and OrderBets stay attached for the object's
                // whole life.
                this.selections = new ObservableCollection<Selection>();
                this.unmatchedBets = new ObservableCollection<Bet>();
                this.bets = new ObservableCollection<Bet>();

                this.ping = 0;
                this.minPing = 0;
                this.maxPing = 0;
                this.countPing = 0.0;
                this.totalPing = 0.0;
                this.avgPing = 0.0;
                this.isMarketSelected = false;
                // Starts in DUTCHING mode with oddField 0. Only the ObjMultiBetTypeEnum setter
                // assigns the 2 or 3 values.
                this.objMultiBetTypeEnum = MultiBetTypeEnum.DUTCHING;
                this.oddField = 0.0;
                this.hasRule = null;
                this.isAlertRule = false;
                this.favoriteIndex = -1;
                this.favoriteOddText = string.Empty;
                this.ruleReferenceMarketId = string.Empty;
                this.hasData = false;
                this.horseLiveMax = 0;
                this.isHorseLive = false;
                this.zindexMarketsHighlighted = -1;
                this.isTickOfSetActive = false;
                this.isStopLossActive = false;
                this.persistenceEnable = false;
                this.bspMarket = false;
                this.isSoundOn = false;
                this.isSoundCashOutOn = false;
                this.isCashoutVisible = true;
                this.raceStatus = string.Empty;

                // Created with infinite due time and period, so it stays idle until the IsBetDelay
                // setter arms it.
                this.betDelayTimer = new Timer(this.BetDelayCallback, null, Timeout.Infinite, Timeout.Infinite);
                this.openDate = DateTime.Now;
                this.allowCashOut = true;
                this.cashOutBuffer = 0;
                this.hasProfitLossPercentage = false;
                this.profitLossLiability = 0;
                this.horseBarProgress = 0;
                this.horseBarText = string.Empty;
                this.horseBarEnd = DateTime.MinValue;

                this.orderBets = new ObservableCollection<Bet>();
                
                // The registration is queued on the WPF dispatcher with BeginInvoke, so it runs
                // later on the UI thread, not before the constructor returns. Application.Current
                // must exist when a Market is built. Once registered, bound views take the same
                // lock objects that guard changes in this class.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    BindingOperations.EnableCollectionSynchronization(this.unmatchedBets, _lockUnmatchedBets);
                    BindingOperations.EnableCollectionSynchronization(this.bets, _lockBets);
                    BindingOperations.EnableCollectionSynchronization(this.orderBets, _lockOrderBets);
                    BindingOperations.EnableCollectionSynchronization(this.selections, _lockSelections);
                }));
                
                this.isOpen = false;
                this.isVisibleMatchedBets = false;
                this.isVisibleMatchedBetsAvg = false;
                this.hasBetfairState = false;
                this.estado = 0;
                this.actualizaData = DateTime.Now;
                this.selIds = new List<long>();
                this.hasSounded = false;
                this.validation = 0;
                this.betfairStatus = betfairStatus;
                this.hasCashoutFinish = false;
                this.profitType = 0;
                this.raceType = string.Empty;
                this.cashoutDate = DateTime.Now;
                this.betfairPLCheck = 0;
                this.processingBets = new List<string>();
                this.percentagePL = percentagePL;
                this.percentagePLStake = percentagePLStake;
            }
            catch
            {
                // Rethrows the original exception unchanged, keeping its stack trace.
                throw;
            }
        }

        #endregion
        #region " Market Propertys "

        #region Id
        public string Id
        {
            get
            {
                return this.id;
            }
        }
        #endregion
        #region Key
        public string Key
        {
            get;
            set;
        }
        #endregion
        #region EventTypeId
        public string EventTypeId
        {
            get
            {
                return this.eventTypeId;
            }
        }
        #endregion
        #region EventTypeName
        public string EventTypeName
        {
            get
            {
                return this.eventTypeName;
            }
        }
        #endregion
        #region EventTypeNameShort
        /// <summary>
        /// Returns the first character of the event type name. An empty name throws
        /// IndexOutOfRangeException, and a null name throws NullReferenceException.
        /// </summary>
        public string EventTypeNameShort
        {
            get
            {
                return this.eventTypeName[0].ToString();
            }
        }
        #endregion
        #region EventId
        public string EventId
        {
            get
            {
                return this.eventId;
            }
        }
        #endregion
        #region EventName
        public string EventName
        {
            get
            {
                return this.eventName;
            }
        }
        #endregion
        #region CountryCode
        public string CountryCode
        {
            get
            {
                return this.countryCode;
            }
        }
        #endregion
        #region Venue
        public string Venue
        {
            get
            {
                return this.venue;
            }
        }
        #endregion
        #region CompetitionId
        /// <summary>
        /// Unlike the other identity fields, this one can be set after construction.
        /// CompetitionText reads it, but no change notification is raised here.
        /// </summary>
        public string CompetitionId
        {
            get
            {
                return this.competitionId;
            }
            set
            {
                this.competitionId = value;
            }
        }
        #endregion
        #region CompetitionName
        public string CompetitionName
        {
            get
            {
                return this.competitionName;
            }
        }
        #endregion
        #region CompetitionText
        /// <summary>
        /// Decides on competitionId, not on the name: with no id it shows the venue even when a
        /// competition name is present.
        /// </summary>
        public string CompetitionText
        {
            get
            {
                if (String.IsNullOrEmpty(this.competitionId))
                    return this.venue;

                return this.competitionName;

            }
        }
        #endregion
        #region Name
        public string Name
        {
            get
            {
                return this.name;
            }
        }
        #endregion
        #region StartDate
        /// <summary>
        /// The setter changes only startDate and raises nothing. bfDate, starting and the separator
        /// built in the constructor keep their earlier values.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                return this.startDate;
            }
            set
            {
                this.startDate = value;
            }
        }
        #endregion
        #region StartDateText
        public string StartDateText
        {
            get
            {
                return this.startDate.ToString("dd/MM/yyyy HH:mm");
            }
        }
        #endregion
        #region Hour
        public string Hour
        {
            get
            {
                return this.startDate.ToString("HH:mm");
            }
        }
        #endregion
        #region HasVideo
        /// <summary>
        /// The getter returns false whatever the field holds. The setter still stores the value and
        /// raises HasVideo and HasLiveInfo on a change.
        /// </summary>
        public bool HasVideo
        {
            get 
            {
                return false;
            }
            set 
            {
                if (this.hasVideo != value)
                {
                    this.hasVideo = value;
                    this.OnPropertyChanged("HasVideo");
                    this.OnPropertyChanged("HasLiveInfo");
                }
            }
        }
        #endregion
        #region CountryFlag
        public string CountryFlag
        {
            get
            {
                return this.countryFlag;
            }
        }
        #endregion
        #region EventTypeIcon
        /// <summary>
        /// Relative image path built from the event type id; for example, id "1" gives
        /// "Resources/s1.png". The …UserControl variants below add a "../" prefix.
        /// </summary>
        public string EventTypeIcon
        {
            get
            {
                return string.Format(@"Resources/s{0}.png", this.EventTypeId);
            }
        }
        #endregion
        #region EventTypeIconUserControl

        public string EventTypeIconUserControl
        {
            get
            {
                return string.Format(@"../Resources/s{0}.png", this.EventTypeId);
            }
        }
        #endregion
        #region EventTypeBackground

        public string EventTypeBackground
        {
            get
            {
                return string.Format(@"Resources/b{0}.jpg", this.EventTypeId);
            }
        }
        #endregion

        #region EventTypeBackgroundUserControl

        public string EventTypeBackgroundUserControl
        {
            get
            {
                return string.Format(@"../Resources/b{0}.jpg", this.EventTypeId);
            }
        }
        #endregion

        #region EventTypeIconWhite
        public string EventTypeIconWhite
        {
            get
            {
                return string.Format(@"Resources/ws{0}.png", this.EventTypeId);
            }
        }
        #endregion
        #region CompetitionDetails
        /// <summary>
        /// Picks the same text as the bracket in MarketTitle: the competition name when it is
        /// non-empty, else the venue. CompetitionText, by contrast, tests the id.
        /// </summary>
        public string CompetitionDetails
        {
            get
            {
                if (!string.IsNullOrEmpty(this.competitionName))
                    return this.competitionName;

                return this.venue;
            }
        }
        #endregion
        #region MarketType
        public string MarketType
        {
            set
            {
                this.marketType = value;
            }
            get
            {
                return this.marketType;
            }
        }
        #endregion
        #region MarketTitle
        /// <summary>
        /// For example, event "A v B" with an empty competition name and venue "V" gives "A v B
        /// (V)".
        /// </summary>
        public string MarketTitle
        {
            get
            {
                return string.Format("{0} ({1})",this.eventName, (!string.IsNullOrEmpty(this.competitionName)) ? this.competitionName : this.venue); 
            }
        }
        #endregion
        #region SubName
        /// <summary>
        /// eventTypeId must be non-null. For the two listed ids the start hour is put in front, so
        /// a market named "R1" at 15:05 shows "15:05 R1"; every other type shows the plain name.
        /// </summary>
        public string SubName
        {
            get
            {
                if (
                    this.eventTypeId.Equals("7") //HorseRacing
                    ||
                    this.eventTypeId.Equals("4339") //GreyHound
                    )
                    return string.Format("{0} {1}",this.Hour, this.name);
                else
                    return this.name;
            }
        }
        #endregion

        #region IsGoingLive
        /// <summary>
        /// Status, its text, number and icon, and the three separator texts all read this flag, so
        /// each of them is raised on a change.
        /// </summary>
        public bool IsGoingLive
        {
            get
            {
                return this.isGoingLive;
            }
            set
            {
                if (this.isGoingLive != value)
                {
                    this.isGoingLive = value;
                    this.OnPropertyChanged("IsGoingLive");
                    this.OnPropertyChanged("Status");
                    this.OnPropertyChanged("StatusText");
                    this.OnPropertyChanged("StatusInt");
                    this.OnPropertyChanged("StatusText2");
                    this.OnPropertyChanged("StatusIcon");
                    this.OnPropertyChanged("Separator");
                    this.OnPropertyChanged("SeparatorTip");
                    this.OnPropertyChanged("SeparatorIn");
                }
            }
        }
        #endregion
        #region IsInPlay
        /// <summary>
        /// Raises the same family as IsGoingLive, plus IsPersistenceEnable, so views read the
        /// persistence flag again when the market turns in-play.
        /// </summary>
        public bool IsInPlay
        {
            get
            {
                return this.isInPlay;
            }
            set
            {
                if (this.isInPlay != value)
                {
                    this.isInPlay = value;
                    this.OnPropertyChanged("IsInPlay");
                    this.OnPropertyChanged("Status");
                    this.OnPropertyChanged("StatusText");
                    this.OnPropertyChanged("StatusInt");
                    this.OnPropertyChanged("StatusText2");
                    this.OnPropertyChanged("StatusIcon");
                    this.OnPropertyChanged("Separator");
                    this.OnPropertyChanged("SeparatorTip");
                    this.OnPropertyChanged("SeparatorIn");
                    this.OnPropertyChanged("IsPersistenceEnable");
                }
            }
        }
        #endregion

        #region LastRefreshDate
        public DateTime LastRefreshDate
        {
            get
            {
                return this.lastRefreshDate;
            }
            set
            {
                if (this.lastRefreshDate != value)
                {
                    this.lastRefreshDate = value;
                    this.OnPropertyChanged("LastRefreshDate");
                    this.OnPropertyChanged("LastRefreshDateText");
                }
            }
        }
        #endregion
        #region LastRefreshDateText
        public string LastRefreshDateText
        {
            get
            {
                return this.lastRefreshDate.ToString("HH:mm:ss");
            }
        }
        #endregion
        #region TotalMatchedText
        public string TotalMatchedText
        {
            get
            {
                return this.totalMatched.ToString("N2");
            }
        }
        #endregion
        #region Profit
        /// <summary>
        /// HasCashOut and the cash-out colours and image are raised too, because their getters read
        /// profit.
        /// </summary>
        public double Profit
        {
            get
            {
                return this.profit;
            }
            set
            {
                if (this.profit != value)
                {
                    this.profit = value;
                    this.OnPropertyChanged("ProfitText");
                    this.OnPropertyChanged("Profit");
                    this.OnPropertyChanged("ProfitColor");
                    this.OnPropertyChanged("HasCashOut");
                    this.OnPropertyChanged("CashOutValueBorderColor");
                    this.OnPropertyChanged("CashOutValueBackgroundColor");
                    this.OnPropertyChanged("CashOutValueForegroundColor");
                    this.OnPropertyChanged("CashOutButtonBorderColor");
                    this.OnPropertyChanged("CashOutButtonBackgroundColor");
                    this.OnPropertyChanged("CashOutButtonImage");
                }
            }
        }
        #endregion
        #region ProfitText
        /// <summary>
        /// Positive profit is multiplied by BFCommission when Options asks for commission. Losses
        /// are never adjusted. In percentage mode the result is divided by PercentagePLStake and
        /// multiplied by 100. Example: profit 10 and commission 0.95 give 9.5; with a stake of 50
        /// that becomes 19, shown as "19.00". If BFCommission is still at its start value of 0, a
        /// positive profit shows "0.00". A stake of 0 in percentage mode divides a double by zero,
        /// which yields infinity or NaN, not an exception.
        /// </summary>
        public string ProfitText
        {
            get
            {
                double profit;

                if ((this.options != null && this.options.HasBetfairCommission) && this.profit > 0)
                    profit = this.profit * this.bfCommission;
                else
                    profit = this.profit;

                return (profit / (this.percentagePL ? this.percentagePLStake : 1) * (this.percentagePL ? 100 : 1)).ToString("N2");
            }
        }
        #endregion
        #region ProfitColor
        /// <summary>
        /// Rounds to 2 places before comparing, so 0.004 and -0.004 both get the neutral colour,
        /// matching what N2 formatting would show.
        /// </summary>
        public string ProfitColor
        {
            get
            {
                if (Math.Round(this.profit, 2) > 0) return "#5AB964"; //FF5AB964
                else if (Math.Round(this.profit, 2) < 0) return "#ED1B2E"; //FFED1B2E
                else return "#463F3D";  //FF463F3D
            }
        }
        #endregion
        #region RefreshDate
        /// <summary>
        /// TotalMatched assigns this when the matched total grows. It raises LastMatchedDateText,
        /// which formats this same value.
        /// </summary>
        public DateTime RefreshDate
        {
            get
            {
                return this.refreshDate;
            }
            set
            {
                if (this.refreshDate != value)
                {
                    this.refreshDate = value;
                    this.OnPropertyChanged("LastMatchedDateText");
                    this.OnPropertyChanged("RefreshDate");
                }
            }
        }	
        #endregion
        #region LastMatchedDateText
        public string LastMatchedDateText
        {
            get
            {
                return this.refreshDate.ToString("HH:mm:ss");
            }
        }
        #endregion
        #region LastMatchedValue
        /// <summary>
        /// Fed by TotalMatched with the size of each increase. Only LastMatchedValueText is raised.
        /// </summary>
        public double LastMatchedValue
        {
           get
            {
                return this.lastMatchedValue;
            }
            set
            {
                if (this.lastMatchedValue != value)
                {
                    this.lastMatchedValue = value;
                    this.OnPropertyChanged("LastMatchedValueText");
                }
            }
        }	
        #endregion
        #region LastMatchedValueText
        public string LastMatchedValueText
        {
            get
            {
                return this.lastMatchedValue.ToString("N2");
            }
        }
        #endregion
        #region Selections
        /// <summary>
        /// Returned directly. This class changes it only inside the selections lock, and adds
        /// selections through AddSelection so their change handler is attached.
        /// </summary>
        public ObservableCollection<Selection> Selections
        {
            get
            {
                return this.selections;
            }
        }
        #endregion
        #region UnmatchedBets
        public ObservableCollection<Bet> UnmatchedBets
        {
            get
            {
                return this.unmatchedBets;
            }
        }
        #endregion
        #region Bets
        public ObservableCollection<Bet> Bets
        {
            get
            {
                return this.bets;
            }
        }
        #endregion

        #region UnmatchedBetsAdd
        /// <summary>
        /// New unmatched bets go to the front of both the market list and the selection's list, so
        /// the newest bet is shown first. The subscription lets Odd or Stake edits raise
        /// UnmatchedBetsCount again. Clearing the bet's ProcessingId at the end marks it as no
        /// longer in flight.
        /// </summary>
        public void UnmatchedBetsAdd(Bet bet)
        {                        
            lock (_lockUnmatchedBets) { this.unmatchedBets.Insert(0, bet); }
            bet.PropertyChanged += betChanged;
            this.OnPropertyChanged("UnmatchedBetsCount");
            // A bet whose SelectionId matches no selection is still kept at market level; only the
            // per-selection copy is skipped.
            Selection sel = this.selections.FirstOrDefault(l => l.Id == bet.SelectionId);
            if (sel != null)
                sel.UnmatchedBets.Insert(0, bet);

            this.ProcessingBetsRemove(bet);
        }

        /// <summary>
        /// Only Odd and Stake edits matter here; any other bet property is ignored.
        /// </summary>
        private void betChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Odd") || e.PropertyName.Equals("Stake"))
                this.OnPropertyChanged("UnmatchedBetsCount");
        }
        #endregion
        #region UnmatchedBetsRemove
        /// <summary>
        /// Removes the bet from the market and from its selection, raises the count, and clears any
        /// in-flight id the bet still carries.
        /// </summary>
        public void UnmatchedBetsRemove(Bet bet)
        {           
            lock (_lockUnmatchedBets) { this.unmatchedBets.Remove(bet); }
            this.OnPropertyChanged("UnmatchedBetsCount");
            Selection sel = this.selections.FirstOrDefault(l => l.Id == bet.SelectionId);
            if (sel != null)
                sel.UnmatchedBets.Remove(bet);

            this.ProcessingBetsRemove(bet);
        }
        #endregion

        #region MatchedBetsAdd
        /// <summary>
        /// Flags the bet as matched, puts it first in Bets, and places it in grouped order in
        /// OrderBets through OrderBetsAdd. Then it mirrors the bet into the selection and clears
        /// its in-flight id.
        /// </summary>
        public void MatchedBetsAdd(Bet bet)
        {
            bet.IsMatchedBet = true;            
            lock (_lockBets) { this.bets.Insert(0, bet); }
            this.OnPropertyChanged("BetsCount");
            this.OrderBetsAdd(bet);
            Selection sel = this.selections.FirstOrDefault(l => l.Id == bet.SelectionId);
            if (sel != null)
                sel.Bets.Insert(0, bet);

            this.ProcessingBetsRemove(bet);
        }
        #endregion
        #region MatchedBetsRemove
        /// <summary>
        /// Removes the bet from Bets and from its selection, and clears any in-flight id it still
        /// carries.
        /// </summary>
        public void MatchedBetsRemove(Bet bet)
        {
            lock (_lockBets) { this.bets.Remove(bet); }
            this.OnPropertyChanged("BetsCount");
            Selection sel = this.selections.FirstOrDefault(l => l.Id == bet.SelectionId);
            if (sel != null)
                sel.Bets.Remove(bet);

            this.ProcessingBetsRemove(bet);
        }
        #endregion

        #region ClearAll
        /// <summary>
        /// The event is detached first, so none of the notifications raised further down reach a
        /// listener. Selections are disposed before the collection is emptied, so each one still
        /// gets its own cleanup.
        /// </summary>
        private void ClearAll()
        {
            this.PropertyChanged = null;

            lock (_lockUnmatchedBets) { this.unmatchedBets.Clear(); }
            this.OnPropertyChanged("UnmatchedBets");
            this.OnPropertyChanged("UnmatchedBetsCount");
            lock (_lockBets) { this.bets.Clear(); }
            this.OnPropertyChanged("Bets");
            this.OnPropertyChanged("BetsCount");
            foreach (Selection sel in this.selections)
            {
                sel.Dispose();
            }
            lock (_lockSelections) { this.selections.Clear(); }

            this.timer = null;
            this.profit = 0;
            this.hasCashOut = false;
            // ScoreChanged is unhooked before the score is dropped, so the score no longer calls
            // back into this market.
            if (this.score != null)
                this.score.PropertyChanged -= ScoreChanged;
            this.score = null;
            
            this.OnPropertyChanged("Profit");
            this.OnPropertyChanged("ProfitText");
            this.OnPropertyChanged("ProfitColor");
            this.OnPropertyChanged("HasCashOut");
            this.OnPropertyChanged("CashOutValueBorderColor");
            this.OnPropertyChanged("CashOutValueBackgroundColor");
            this.OnPropertyChanged("CashOutValueForegroundColor");
            this.OnPropertyChanged("CashOutButtonBorderColor");
            this.OnPropertyChanged("CashOutButtonBackgroundColor");
            this.OnPropertyChanged("CashOutButtonImage");
        }
        #endregion

        #region UnmatchedBetsCount
        public int UnmatchedBetsCount
        {
            get
            {
                return this.unmatchedBets.Count;
            }
        }
        #endregion
        #region BetsCount
        public int BetsCount
        {
            get
            {
                return this.bets.Count;
            }
        }
        #endregion
        #region UnmatchedBetsCountText
        /// <summary>
        /// Returns an empty string when there are no unmatched bets; three bets give "You have 3
        /// unmatched bet(s)".
        /// </summary>
        public string UnmatchedBetsCountText
        {
            get
            {
                if (this.UnmatchedBetsCount <= 0)                
                    return string.Empty;

                return string.Format("You have {0} unmatched bet(s)",this.UnmatchedBetsCount);
            }
        }
        #endregion

        #region Status
        /// <summary>
        /// The in-play and going-live flags are folded in only for an OPEN market. An OPEN market
        /// reports INPLAY when in play, otherwise GOINGLIVE when going live, otherwise OPEN. Any
        /// other state, such as SUSPENDED, is returned as it is and both flags are ignored. In-play
        /// takes priority over going-live.
        /// </summary>
        public MarketStatus Status
        {
            get
            {
                if (this.state == OBRETIX.BetfairAPI.TO.MarketStatus.OPEN)
                {
                    if (!this.isInPlay)
                    {
                        if (!this.isGoingLive)
                            return this.state;
                        else
                            return OBRETIX.BetfairAPI.TO.MarketStatus.GOINGLIVE;
                    }
                    else
                        return OBRETIX.BetfairAPI.TO.MarketStatus.INPLAY;
                }
                else
                    return this.state;

            }
        }
        #endregion
        #region State
        /// <summary>
        /// A real change pushes IsMarketActive to each selection and raises every status, separator
        /// and IsActive property that reads state.
        /// </summary>
        public MarketStatus State
        {
            get
            {
                return this.state;
            }
            set
            {
                if (this.state != value)
                {
                    this.state = value;
                    foreach (Selection sel in this.selections)
                    {
                        // A selection is active exactly when the market is OPEN.
                        sel.IsMarketActive = this.state == MarketStatus.OPEN;                        
                    }
                    this.OnPropertyChanged("State");
                    this.OnPropertyChanged("Status");
                    this.OnPropertyChanged("StatusIcon");
                    this.OnPropertyChanged("StatusText");
                    this.OnPropertyChanged("StatusInt");
                    this.OnPropertyChanged("StatusText2");
                    this.OnPropertyChanged("Separator");
                    this.OnPropertyChanged("SeparatorTip");
                    this.OnPropertyChanged("SeparatorIn");
                    this.OnPropertyChanged("IsActive");
                }
            }
        }
        #endregion
        #region StatusText
        /// <summary>
        /// Text of the derived Status, so an open market that is in play reads "INPLAY".
        /// </summary>
        public string StatusText
        {
            get
            {
                return this.Status.ToString();
            }
        }
        #endregion
        #region StatusInt
        /// <summary>
        /// Maps the derived Status to 1 (OPEN) up to 6 (NONE). Any enum value outside those six
        /// gives 0.
        /// </summary>
        public int StatusInt
        {
            get
            {
                switch (this.Status)
                {
                    case MarketStatus.OPEN:
                        return 1;

                    case MarketStatus.SUSPENDED:
                        return 2;

                    case MarketStatus.CLOSED:
                        return 3;

                    case MarketStatus.INPLAY:
                        return 4;

                    case MarketStatus.GOINGLIVE:
                        return 5;

                    case MarketStatus.NONE:
                        return 6;

                    default:
                        return 0;
                }

            }
        }
        #endregion
        #region StatusText2
        /// <summary>
        /// Lower-cases the enum name and title-cases it with the current culture, so SUSPENDED
        /// becomes "Suspended" and GOINGLIVE becomes "Goinglive".
        /// </summary>
        public string StatusText2
        {
            get
            {
                return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(this.Status.ToString().ToLower());
            }
        }
        #endregion
        #region StatusIcon
        /// <summary>
        /// Switches on the raw state and repeats the OPEN sub-cases of Status. NONE and any
        /// unlisted state share the default image with a plain open market.
        /// </summary>
        public string StatusIcon
        {
            get
            {
                switch (this.state)
                {
                    case MarketStatus.OPEN:
                        if (!this.isInPlay)
                        {
                            if (!this.isGoingLive)
                                return "Resources/0.png";
                            else
                                return "Resources/state_goinglive.png";
                        }
                        else
                            return "Resources/state_inplay.png";

                    case MarketStatus.SUSPENDED:
                        return "Resources/state_suspended.png";


                    case MarketStatus.CLOSED:
                        return "Resources/state_closed.png";

                    default:
                        return "Resources/0.png";
                }

            }
        }
        #endregion

        #region TotalMatched
        /// <summary>
        /// A change is detected by exact double comparison. Both TotalMatched and TotalMatchedText
        /// are raised.
        /// </summary>
        public double TotalMatched
        {
            get
            {
                return this.totalMatched;
            }
            set
            {
                if (this.totalMatched != value)
                {
                    double diff = value - this.totalMatched;
                    // Only a rise from a nonzero previous total counts as new trade. The first
                    // value after 0, or any drop, updates the total but leaves RefreshDate and
                    // LastMatchedValue alone. For example, 100 to 150 sets LastMatchedValue to 50,
                    // while 0 to 150 does not touch it.
                    if ((diff > 0) && (this.totalMatched > 0))
                    {
                        this.RefreshDate = DateTime.Now;
                        this.LastMatchedValue = diff;

                        
                    }
                    this.totalMatched = value;
                    this.OnPropertyChanged("TotalMatched");
                    this.OnPropertyChanged("TotalMatchedText");
                }
            }
        }
        #endregion

        #region AddSelection
        /// <summary>
        /// Attaching SelectionChanged here keeps the market's slot, favourite, select-all,
        /// highlight, MaxMatched and liability properties in step with the selection. This is the
        /// only place that handler is attached.
        /// </summary>
        public void AddSelection(Selection sel)
        {
            lock (_lockSelections) { this.selections.Add(sel); }

            sel.PropertyChanged += SelectionChanged;
        }
        #endregion
        #region SelectionChanged
        /// <summary>
        /// Turns selection change events into market-level notifications and updates the select-all
        /// flag, the favourite, and the running liability minimum.
        /// </summary>
        private void SelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            // The three slot checks are separate ifs, so one selection that fills two slots raises
            // both. The bound check protects against indices left over after the collection
            // shrinks.
            if (this.indexOdd1 > -1 && this.selections.Count > this.indexOdd1 && sender == this.selections[this.indexOdd1])
            {
                if (e.PropertyName.Equals("BackOddText"))
                    this.OnPropertyChanged("BackOddSel1");
                else if (e.PropertyName.Equals("LayOddText"))
                    this.OnPropertyChanged("LayOddSel1");
            }
            if (this.indexOdd2 > -1 && this.selections.Count > this.indexOdd2 && sender == this.selections[this.indexOdd2])
            {
                if (e.PropertyName.Equals("BackOddText"))
                    this.OnPropertyChanged("BackOddSel2");
                else if (e.PropertyName.Equals("LayOddText"))
                    this.OnPropertyChanged("LayOddSel2");
            }
            if (this.indexOdd3 > -1 && this.selections.Count > this.indexOdd3 && sender == this.selections[this.indexOdd3])
            {
                if (e.PropertyName.Equals("BackOddText"))
                    this.OnPropertyChanged("BackOddSel3");
                else if (e.PropertyName.Equals("LayOddText"))
                    this.OnPropertyChanged("LayOddSel3");
            }

            // Deselecting any selection clears the market's select-all flag at once. Selecting one
            // sets the flag again only when every selection is selected.
            if (e.PropertyName.Equals("IsSelected"))
            {
                if (!((Selection)sender).IsSelected)
                {
                    this.isMarketSelectedFlag = true;
                    this.isMarketSelected = false;
                    this.OnPropertyChanged("IsMarketSelected");
                }
                else
                {
                    // Compares against the full Count, removed runners included. This differs from
                    // the IsMarketSelected setter, which counts only non-removed runners.
                    if (this.selections.Count(l => l.IsSelected) == this.selections.Count)
                    {
                        this.isMarketSelected = true;
                        this.OnPropertyChanged("IsMarketSelected");
                    }
                }
            }


            // favoriteIndex moves only when a selection gains the favourite flag; losing the flag
            // leaves the old index in place.
            if (e.PropertyName.Equals("IsFavorite"))
            {
                if (((Selection)sender).IsFavorite)
                {
                    this.favoriteIndex = this.selections.IndexOf((Selection)sender);
                    this.OnPropertyChanged("FavoriteIndex");
                }
            }

            // Only the odd of the selection currently flagged as favourite is formatted and
            // published.
            if (e.PropertyName.Equals("FavoriteOdd"))
            {
                if (((Selection)sender).IsFavorite)
                {
                    this.favoriteOddText = Tool.OddText(((Selection)sender).FavoriteOdd);
                    this.OnPropertyChanged("FavoriteOddText");
                }
            }

            // Any back or lay change raises all three highlight odds, because the highlight slots
            // are picked by position among ACTIVE selections, not by sender.
            if (this.zindexMarketsHighlighted > -1)
            {
                if (e.PropertyName.Equals("BackOddText"))
                {
                    this.OnPropertyChanged("HighlightSel1BackOdd");
                    this.OnPropertyChanged("HighlightSel2BackOdd");
                    this.OnPropertyChanged("HighlightSel3BackOdd");
                }
                else if (e.PropertyName.Equals("LayOddText"))
                {
                    this.OnPropertyChanged("HighlightSel1LayOdd");
                    this.OnPropertyChanged("HighlightSel2LayOdd");
                    this.OnPropertyChanged("HighlightSel3LayOdd");
                }
            }
            if (e.PropertyName.Equals("TotalAmountMatched"))
            {
                this.OnPropertyChanged("MaxMatched");
            }

            // Keeps profitLossLiability as a running minimum. Example: starting at 0, selection
            // profits 5, -12 and 3 give a minimum of -12, so the liability becomes -12. If every
            // profit later rises to 2, the minimum 2 is above -12 and the liability stays at -12.
            // Because it starts at 0, an all-positive set never changes it.
            if (e.PropertyName.Equals("Profit"))
            {
                if (this.selections!=null && this.selections.Count>0)
                {
                    double minProfit = this.selections.Min<Selection>(l => l.Profit);
                    this.ProfitLossLiability = (this.profitLossLiability > minProfit) ? minProfit : this.profitLossLiability;
                }
            }

        }
        #endregion

        #region ToolTipBackSel1
        /// <summary>
        /// Uses the same bound check as the odds slots. A selection named "X" gives "X [BACK]"; an
        /// empty slot gives an empty string.
        /// </summary>
        public string ToolTipBackSel1
        {
            get
            {
                if (this.indexOdd1 > -1 && this.selections.Count > this.indexOdd1)
                    return string.Format("{0} [BACK]", this.selections[this.indexOdd1].Name);
                else
                    return string.Empty;
            }
        }
        #endregion
        #region ToolTipLaySel1
        public string ToolTipLaySel1
        {
            get
            {
                if (this.indexOdd1 > -1 && this.selections.Count > this.indexOdd1)
                    return string.Format("{0} [LAY]", this.selections[this.indexOdd1].Name);
                else
                    return string.Empty;
            }
        }
        #endregion
        #region ToolTipBackSel2
        public string ToolTipBackSel2
        {
            get
            {
                if (this.indexOdd2 > -1 && this.selections.Count > this.indexOdd2)
                    return string.Format("{0} [BACK]", this.selections[this.indexOdd2].Name);
                else
                    return string.Empty;
            }
        }
        #endregion
        #region ToolTipLaySel2
        public string ToolTipLaySel2
        {
            get
            {
                if (this.indexOdd2 > -1 && this.selections.Count > this.indexOdd2)
                    return string.Format("{0} [LAY]", this.selections[this.indexOdd2].Name);
                else
                    return string.Empty;
            }
        }
        #endregion
        #region ToolTipBackSel3
        public string ToolTipBackSel3
        {
            get
            {
                if (this.indexOdd3 > -1 && this.selections.Count > this.indexOdd3)
                    return string.Format("{0} [BACK]", this.selections[this.indexOdd3].Name);
                else
                    return string.Empty;
            }
        }
        #endregion
        #region ToolTipLaySel3
        public string ToolTipLaySel3
        {
            get
            {
                if (this.indexOdd3 > -1 && this.selections.Count > this.indexOdd3)
                    return string.Format("{0} [LAY]", this.selections[this.indexOdd3].Name);
                else
                    return string.Empty;
            }
        }
        #endregion

        #region ShowSel1
        /// <summary>
        /// True when slot 1 points at an existing selection; this is the same check used by every
        /// Sel1 property.
        /// </summary>
        public bool ShowSel1
        {
            get
            {
                return (this.indexOdd1 > -1 && this.selections.Count > this.indexOdd1);
            }
        }
        #endregion
        #region ShowSel2
        public bool ShowSel2
        {
            get
            {
                return (this.indexOdd2 > -1 && this.selections.Count > this.indexOdd2);
            }
        }
        #endregion
        #region ShowSel3
        public bool ShowSel3
        {
            get
            {
                return (this.indexOdd3 > -1 && this.selections.Count > this.indexOdd3);
            }
        }
        #endregion

        #region BackOddSel1Value
        /// <summary>
        /// Returns 1000 when the slot is empty or its selection has no back odd; otherwise it
        /// returns that selection's back odd.
        /// </summary>
        public double BackOddSel1Value
        {
            get
            {
                if (this.indexOdd1 > -1 && this.selections.Count > this.indexOdd1 && this.selections[this.indexOdd1].BackOdd.HasValue)
                    return this.selections[this.indexOdd1].BackOdd.Value;
                else
                    return 1000;
            }
        }

        #endregion
        #region BackOddSel2Value
        public double BackOddSel2Value
        {
            get
            {
                if (this.indexOdd2 > -1 && this.selections.Count > this.indexOdd2 && this.selections[this.indexOdd2].BackOdd.HasValue)
                    return this.selections[this.indexOdd2].BackOdd.Value;
                else
                    return 1000;
            }
        }
        #endregion
        #region BackOddSel3Value
        public double BackOddSel3Value
        {
            get
            {
                if (this.indexOdd3 > -1 && this.selections.Count > this.indexOdd3 && this.selections[this.indexOdd3].BackOdd.HasValue)
                    return this.selections[this.indexOdd3].BackOdd.Value;
                else
                    return 1000;
            }
        }
        #endregion

        #region IndexOddSel1
        /// <summary>
        /// Plain assignment with no notification. The slot's display properties refresh only when
        /// the selection now at this index next reports a BackOddText or LayOddText change.
        /// </summary>
        public int IndexOdd1
        {
            get
            {
                return this.indexOdd1;
            }
            set
            {
                this.indexOdd1 = value;
            }
        }
        #endregion
        #region IndexOddSel2
        public int IndexOdd2
        {
            get
            {
                return this.indexOdd2;
            }
            set
            {
                this.indexOdd2 = value;
            }
        }
        #endregion
        #region IndexOddSel3
        public int IndexOdd3
        {
            get
            {
                return this.indexOdd3;
            }
            set
            {
                this.indexOdd3 = value;
            }
        }
        #endregion

        #region BackOddSel1
        /// <summary>
        /// Gives the slot's back odd text, or an empty string when the slot is empty; the Lay and
        /// Sel2/Sel3 variants below follow the same rule.
        /// </summary>
        public string BackOddSel1
        {
            get
            {
                if (this.indexOdd1 > -1 && this.selections.Count > this.indexOdd1)
                    return this.selections[this.indexOdd1].BackOddText;
                else
                    return string.Empty;
            }
        }
        #endregion
        #region LayOddSel1
        public string LayOddSel1
        {
            get
            {
                if (this.indexOdd1 > -1 && this.selections.Count > this.indexOdd1)
                    return this.selections[this.indexOdd1].LayOddText;
                else
                    return string.Empty;                
            }
        }
        #endregion
        #region BackOddSel2
        public string BackOddSel2
        {
            get
            {
                if (this.indexOdd2 > -1 && this.selections.Count > this.indexOdd2)
                    return this.selections[this.indexOdd2].BackOddText;
                else
                    return string.Empty;  
            }
        }
        #endregion
        #region LayOddSel2
        public string LayOddSel2
        {
            get
            {
                if (this.indexOdd2 > -1 && this.selections.Count > this.indexOdd2)
                    return this.selections[this.indexOdd2].LayOddText;
                else
                    return string.Empty;                
            }
        }
        #endregion
        #region BackOddSel3
        public string BackOddSel3
        {
            get
            {                
                if (this.indexOdd3 > -1 && this.selections.Count > this.indexOdd3)
                    return this.selections[this.indexOdd3].BackOddText;
                else
                    return string.Empty;
            }
        }
        #endregion
        #region LayOddSel3
        public string LayOddSel3
        {
            get
            {
                if (this.indexOdd3 > -1 && this.selections.Count > this.indexOdd3)
                    return this.selections[this.indexOdd3].LayOddText;
                else
                    return string.Empty;
            }
        }
        #endregion

        #region HomeTeam
        public string HomeTeam
        {
            get
            {
                return this.homeTeam;
            }
        }
        #endregion
        #region AwayTeam
        public string AwayTeam
        {
            get
            {
                return this.awayTeam;
            }
        }
        #endregion
        #region HomeTeamList
        /// <summary>
        /// When no team was parsed from the event name, the home column shows the whole event name
        /// and AwayTeamList shows the market name.
        /// </summary>
        public string HomeTeamList
        {
            get
            {
                if (string.IsNullOrEmpty(this.homeTeam))
                    return this.eventName;

                return this.homeTeam;
            }
        }
        #endregion
        #region AwayTeamList
        public string AwayTeamList
        {
            get
            {
                if (string.IsNullOrEmpty(this.awayTeam))
                    return this.name;

                return this.awayTeam;
            }
        }
        #endregion

        #region Separator
        /// <summary>
        /// A score takes priority and shows its result. Without a score, the text depends on start
        /// time, in-play flag and raw state.
        /// </summary>
        public string Separator
        {
            get
            {
                if (this.score != null)
                    return this.score.Result;
                else
                {
                    // Today.AddDays(1) is midnight at the start of tomorrow, so a start after that
                    // shows day/month and time unless the market is in play or CLOSED. Next, more
                    // than 60 minutes to go shows the hour. A negative span means the start has
                    // passed. Otherwise the market is within the hour and shows a countdown. In
                    // every band, an in-play market shows "in-play" unless it is CLOSED.
                    if (this.startDate > DateTime.Today.AddDays(1))
                    {
                        if (this.isInPlay)
                        {
                            if (this.state == MarketStatus.CLOSED)
                                return "closed";
                            else
                                return "in-play";
                        }
                        else
                        {
                            if (this.state == MarketStatus.CLOSED)
                                return "closed";
                            else
                                return this.startDate.ToString("dd/MM HH:mm");
                        }
                    }
                    else if (this.starting.TotalMinutes > 60)
                    {
                        if (this.isInPlay)
                        {
                            if (this.state == MarketStatus.CLOSED)
                                return "closed";
                            else
                                return "in-play";
                        }
                        else
                        {
                            if (this.state == MarketStatus.CLOSED)
                                return "closed";
                            else
                                return this.Hour;
                        }
                    }
                    else if (this.starting.TotalMinutes < 0)
                    {
                        // The start time has passed but the market is not in play.
                        if (this.isInPlay)
                        {
                            if (this.state == MarketStatus.CLOSED)
                                return "closed";
                            else
                                return "in-play";
                        }
                        else
                        {
                            if (this.state == MarketStatus.OPEN)
                                return "starting soon";
                            else if (this.state == MarketStatus.SUSPENDED)
                                return "suspended";
                            else
                                return "closed";
                        }
                    }
                    else
                    {
                        if (this.isInPlay)
                        {
                            if (this.state == MarketStatus.CLOSED)
                                return "closed";
                            else
                                return "in-play";
                        }
                        else
                        {
                            // The countdown uses "F0", which rounds: a span of 12.6 minutes shows
                            // "starting in 13'".
                            if (this.state == MarketStatus.OPEN)
                                return "starting in " + this.starting.TotalMinutes.ToString("F0") + "'";
                            else if (this.state == MarketStatus.SUSPENDED)
                                return "suspended";
                            else
                                return "closed";
                        }
                    }
                }
            }
        }
        #endregion
        #region SeparatorTip
        /// <summary>
        /// Tooltip text that exists only while there is a score.
        /// </summary>
        public string SeparatorTip
        {
            get
            {
                if (this.score != null)
                    return this.score.Result;
                else
                    return string.Empty;
            }
        }
        #endregion
        #region SeparatorIn
        /// <summary>
        /// Shows the score result when there is one; otherwise it shows the team separator or the
        /// hour-plus-name text set in the constructor or by RaceType.
        /// </summary>
        public string SeparatorIn
        {
            get
            {
                if (this.score != null)
                    return this.score.Result;
                else
                    return this.separator;

            }
        }
        #endregion
        #region IsMainMarket
        public bool IsMainMarket
        {
            get
            {
                return this.isMainMarket;
            }
            
        }
        #endregion
        #region Starting
        /// <summary>
        /// The only way starting changes after construction. Each change raises the three separator
        /// texts so the countdown in Separator moves.
        /// </summary>
        public TimeSpan Starting
        {
            get
            {
                return this.starting;
            }
            set
            {
                if (this.starting != value)
                {
                    this.starting = value;
                    this.OnPropertyChanged("Separator");
                    this.OnPropertyChanged("SeparatorTip");
                    this.OnPropertyChanged("SeparatorIn");
                }
            }
        }
        #endregion
        #region MatchId
        public string MatchId
        {
            get
            {
                return this.matchId;
            }
            set
            {
                this.matchId = value;
            }
        }
        #endregion
        #region Score
        /// <summary>
        /// Assigning a non-null score subscribes ScoreChanged and raises the score and separator
        /// properties.
        /// </summary>
        public Score Score
        {
            get
            {
                return this.score;
            }
            set
            {
                if (this.score != value)
                {
                    // The old score is unsubscribed only when the new value is null.
                    if (value==null && this.score!=null)
                        this.score.PropertyChanged -= ScoreChanged;                        

                    this.score = value;
                    

                    // Notifications go out only when the new score is non-null.
                    if (this.score != null)
                    {                        
                        this.score.PropertyChanged += ScoreChanged;
                        this.OnPropertyChanged("Score");
                        this.OnPropertyChanged("Separator");
                        this.OnPropertyChanged("SeparatorTip");
                        this.OnPropertyChanged("SeparatorIn");
                        this.OnPropertyChanged("HasScore");
                    }
                }
            }
        }
        #endregion
        #region ScoreChanged
        /// <summary>
        /// Any property change on the score may alter its Result, so all three separator texts are
        /// raised again.
        /// </summary>
        private void ScoreChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged("Separator");
            this.OnPropertyChanged("SeparatorTip");
            this.OnPropertyChanged("SeparatorIn");
        }
        #endregion
        #region BackOverround
        public double BackOverround
        {
            get
            {
                return this.backOverround;
            }
            set
            {
                if (this.backOverround != value)
                {
                    this.backOverround = value;
                    this.OnPropertyChanged("BackOverround");
                    this.OnPropertyChanged("BackOverroundText");
                }
            }
        }
        #endregion
        #region BackOverroundText
        /// <summary>
        /// Formatted with "P", so 1.05 shows as roughly 105 percent in the current culture's
        /// percent style.
        /// </summary>
        public string BackOverroundText
        {
            get
            {
                return this.backOverround.ToString("P");
            }
        }
        #endregion
        #region LayOverround
        public double LayOverround
        {
            get
            {
                return this.layOverround;
            }
            set
            {
                if (this.layOverround != value)
                {
                    this.layOverround = value;
                    this.OnPropertyChanged("LayOverround");
                    this.OnPropertyChanged("LayOverroundText");
                }
            }
        }
        #endregion
        #region LayOverroundText
        public string LayOverroundText
        {
            get
            {
                return this.LayOverround.ToString("P");
            }
        }
        #endregion

        #region BFCommission
        /// <summary>
        /// ProfitText multiplies positive profit by this value; setting it raises nothing, so
        /// ProfitText refreshes only on its next notification.
        /// </summary>
        public double BFCommission
        {
            get
            {
                return this.bfCommission;
            }
            set
            {
                this.bfCommission = value;
            }
        }
        #endregion

        #region Description
        /// <summary>
        /// Setting a new description recomputes the persistence and BSP flags; it raises no
        /// notification.
        /// </summary>
        public OBRETIX.BetfairAPI.TO.MarketDescription Description
        {
            get
            {
                return this.description;
            }
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    // Persistence counts only when the description allows both persistence and
                    // turn-in-play. A null description clears both flags.
                    this.persistenceEnable = this.description != null && this.description.IsPersistenceEnabled && this.description.IsTurnInPlayEnabled;
                    this.bspMarket = this.description != null && this.description.IsBspMarket;
                }
            }
        }
        #endregion
        #region Timer
        /// <summary>
        /// Stored and returned as it is; ClearAll sets it to null.
        /// </summary>
        public System.Threading.Timer Timer
        {
            get
            {
                return this.timer;
            }
            set
            {
                this.timer = value;
            }
        }
        #endregion
        #region NumberWinners
        public int NumberWinners
        {
            get
            {
                return numberWinners;
            }
            set
            {
                if (this.numberWinners != value)
                {               
                    this.numberWinners = value;
                    this.OnPropertyChanged("NumberWinners");
                }
            }
        }
        #endregion

        #region BetDelay
        /// <summary>
        /// Plain value; the countdown logic uses BetDelayEnd and BetDelayMax, not this field.
        /// </summary>
        public int BetDelay
        {
            get
            {
                return this.betDelay;
            }
            set
            {
                this.betDelay = value;
            }
        }
        #endregion
        #region IsBetDelay
        /// <summary>
        /// Always raises IsBetDelay, even when the value does not change. BetDelayEnd should
        /// already hold the end time when this is set to true, because the timer is armed only if
        /// that end lies in the future.
        /// </summary>
        public bool IsBetDelay
        {
            get
            {
                return this.isBetDelay;
            }
            set
            {
                this.isBetDelay = value;
                this.OnPropertyChanged("IsBetDelay");

                // Arms one tick 100 ms from now; each tick then re-arms itself.
                if (this.betDelayEnd > DateTime.Now)
                {
                    this.betDelayTimer.Change(100, Timeout.Infinite);
                }
            }
        }
        #endregion
        #region BetDelayEnd
        public DateTime BetDelayEnd
        {
            get
            {
                return this.betDelayEnd;
            }
            set
            {
                if (this.betDelayEnd != value)
                {
                    this.betDelayEnd = value;
                    this.OnPropertyChanged("BetDelayEnd");
                }
            }
        }
        #endregion
        #region BetDelayText
        public string BetDelayText
        {
            get
            {
                return this.betDelayText;
            }
            set
            {
                if (this.betDelayText != value)
                {
                    this.betDelayText = value;
                    this.OnPropertyChanged("BetDelayText");
                }
            }
        }
        #endregion
        #region BetDelayMax
        public int BetDelayMax
        {
            get
            {
                return this.betDelayMax;
            }
            set
            {
                if (this.betDelayMax != value)
                {
                    this.betDelayMax = value;
                    this.OnPropertyChanged("BetDelayMax");
                }
            }
        }
        #endregion
        #region BetDelayValue
        public int BetDelayValue
        {
            get
            {
                return this.betDelayValue;
            }
            set
            {
                if (this.betDelayValue != value)
                {
                    this.betDelayValue = value;
                    this.OnPropertyChanged("BetDelayValue");
                }
            }
        }
        #endregion

        #region BetDelayCallback
        /// <summary>
        /// Runs on a thread-pool thread, so the notifications it raises come from off the UI
        /// thread. While time remains and the delay is on, it updates the progress value and text
        /// and schedules the next tick. Otherwise it ends the delay.
        /// </summary>
        private void BetDelayCallback(object state)
        {
            TimeSpan ts = this.betDelayEnd.Subtract(DateTime.Now);
            if (ts.TotalMilliseconds > 0 && this.isBetDelay)
            {
                // Progress equals BetDelayMax minus the remaining milliseconds. With BetDelayMax
                // 5000 and 3.2 s left, the value is 1800 and the text reads "3.200 seg".
                this.BetDelayValue = this.betDelayMax - (int)ts.TotalMilliseconds;
                this.BetDelayText = string.Format("{0}.{1} seg",ts.Seconds.ToString(),ts.Milliseconds.ToString("000"));
                this.betDelayTimer.Change(100, Timeout.Infinite);
            }
            else
            {
                // The stop call must come after this assignment. If the end still lies ahead, for
                // example after the delay was switched off early, the IsBetDelay setter re-arms
                // the timer, and the following Change cancels it.
                this.IsBetDelay = false;
                this.betDelayTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }
        #endregion
        #region MaxMatched
        /// <summary>
        /// Returns 0 for an empty market; otherwise the largest TotalAmountMatched of any
        /// selection.
        /// </summary>
        public double MaxMatched
        {
            get
            {
                if (this.selections.Count <= 0)
                    return 0;
                
                return this.selections.Max<Selection>(l => l.TotalAmountMatched);
            }
        }
        #endregion
        #region Ping

        /// <summary>
        /// Each assignment counts as one sample, including 0 and repeated values. Example: 50, then
        /// 30, then 0 gives min 30, max 50 and average 80/3, about 26.67.
        /// </summary>
        public int Ping
        {
            get
            {
                return this.ping;
            }
            set
            {
                this.ping = value;

                // A minimum of 0 is treated as "not set yet", so the first positive sample
                // replaces it. Later zero samples never lower it.
                if (this.minPing == 0 || (this.minPing > value && value>0))
                    this.minPing = value;

                if (this.maxPing < value)
                    this.maxPing = value;

                this.countPing += 1;
                this.totalPing += value;
                this.avgPing = this.totalPing / this.countPing;

                this.OnPropertyChanged("PingText");

            }
        }	
        #endregion
        #region PingText

        /// <summary>
        /// All four values use "N0"; an average of 26.67 is shown as "27ms".
        /// </summary>
        public string PingText
        {
            get
            {                
                return string.Format("{0}ms [ Min: {1}ms, Max: {2}ms, Avg: {3}ms ]", this.ping.ToString("N0"), this.minPing.ToString("N0"), this.maxPing.ToString("N0"), this.avgPing.ToString("N0"));                
            }
        }
        #endregion
        #region HasCashOut
        /// <summary>
        /// Raises the cash-out colours and image, which read this flag.
        /// </summary>
        public bool HasCashOut
        {
            get 
            {
                return hasCashOut;
            }
            set 
            {
                if (this.hasCashOut != value)
                {
                    this.hasCashOut = value;
                    this.OnPropertyChanged("HasCashOut");
                    this.OnPropertyChanged("CashOutValueBorderColor");
                    this.OnPropertyChanged("CashOutValueBackgroundColor");
                    this.OnPropertyChanged("CashOutValueForegroundColor");
                    this.OnPropertyChanged("CashOutButtonBorderColor");
                    this.OnPropertyChanged("CashOutButtonBackgroundColor");
                    this.OnPropertyChanged("CashOutButtonImage");
                }
            }
        }
        #endregion
        #region CashOutValueBorderColor
        /// <summary>
        /// With no matched bets the colour is fixed. Otherwise the sign of the raw, unrounded
        /// profit picks the colour.
        /// </summary>
        public string CashOutValueBorderColor
        {
            get
            {
                if (this.bets.Count == 0)
                    return "#626366";
                else if (this.profit > 0)
                    return "#22893C";
                else if (this.profit < 0)
                    return "#C41424";
                else
                    return "#1D2F65";
            }
        }
        #endregion
        #region CashOutValueBackgroundColor
        /// <summary>
        /// After the no-bets case, an unavailable cash-out gives a white background before profit
        /// is even checked.
        /// </summary>
        public string CashOutValueBackgroundColor
        {
            get
            {
                if (this.bets.Count==0)
                    return "#808284";
                else if (this.hasCashOut == false)
                    return "White";
                else if (this.profit>0)
                    return "#69BD45";
                else if (this.profit<0)
                    return "#ED1B2E";
                else
                    return "#243875";
            }
        }
        #endregion
        #region CashOutValueForegroundColor
        /// <summary>
        /// Mirrors the background. When cash-out is off, the profit colour moves to the text; when
        /// the background carries the colour, the text is white.
        /// </summary>
        public string CashOutValueForegroundColor
        {
            get
            {
                if (this.bets.Count==0)
                    return "White";
                else if (this.hasCashOut == false)
                {
                    if (this.profit > 0)
                        return "#69BD45";
                    else if (this.profit < 0)
                        return "#ED1B2E";
                    else
                        return "#243875";
                }
                else
                    return "White";
            }
        }
        #endregion
        #region CashOutButtonBorderColor
        /// <summary>
        /// Button border, background and image depend only on whether any matched bets exist and on
        /// hasCashOut, not on profit.
        /// </summary>
        public string CashOutButtonBorderColor
        {
            get
            {
                if (this.bets.Count==0 || this.hasCashOut==false)
                    return "#626366";
                else
                    return "#1D2F65";
            }
        }
        #endregion
        #region CashOutButtonBackgroundColor
        public string CashOutButtonBackgroundColor
        {
            get
            {
                if (this.bets.Count == 0 || this.hasCashOut == false)
                    return "#808284";
                else
                    return "#243875";
            }
        }
        #endregion
        #region CashOutButtonImage
        public string CashOutButtonImage
        {
            get
            {
                if (this.bets.Count == 0 || this.hasCashOut == false)
                    return "../Resources/check.png";
                else
                    return "../Resources/exagn.png";
            }
        }
        #endregion

        #region AddStake
        /// <summary>
        /// AddStake and EditStake exclude each other. Any change to one clears the other, even when
        /// the change turns it off, and both names are raised.
        /// </summary>
        public bool AddStake
        {
            get
            {
                return this.addStake;
            }
            set
            {
                if (this.addStake != value)
                {
                    this.addStake = value;
                    this.editStake = false;
                    this.OnPropertyChanged("AddStake");
                    this.OnPropertyChanged("EditStake");                    
                }
            }
        }
        #endregion
        #region EditStake
        public bool EditStake
        {
            get
            {
                return this.editStake;
            }
            set
            {
                if (this.editStake != value)
                {
                    this.editStake = value;
                    this.addStake = false;
                    this.OnPropertyChanged("AddStake");
                    this.OnPropertyChanged("EditStake"); 
                }
            }
        }
        #endregion
        #region IsMarketSelected
        /// <summary>
        /// Assigning true always takes effect. Assigning false takes full effect only when every
        /// non-removed selection is selected, which means the user is clearing a fully selected
        /// market. In either case the new value is pushed to each non-removed selection. Any other
        /// false is accepted only right after SelectionChanged set the flag, and it changes the
        /// market value alone.
        /// </summary>
        public bool IsMarketSelected
        {
            get
            {
                return this.isMarketSelected;
            }
            set
            {
                if (this.isMarketSelected != value)
                {
                    if (value || this.selections.Count(l => l.IsSelected) == this.selections.Where(l => l.Status != RunnerStatus.REMOVED).Count())
                    {
                        this.isMarketSelected = value;
                        this.OnPropertyChanged("IsMarketSelected");

                        this.isMarketSelectedFlag = false;
                        // Each assignment here can raise IsSelected on the selection, which runs
                        // SelectionChanged again for that selection.
                        foreach (Selection sel in this.selections.Where(l => l.Status != RunnerStatus.REMOVED))
                        {
                            sel.IsSelected = this.isMarketSelected;                        
                        }
                    }
                    else
                    {
                        if (this.isMarketSelectedFlag)
                        {
                            this.isMarketSelected = value;
                            this.OnPropertyChanged("IsMarketSelected");

                            this.isMarketSelectedFlag = false;
                        }
                    }
                }
            }
        }
        #endregion

        #region ObjMultiBetTypeEnum
        /// <summary>
        /// Switching mode resets oddField to 3 for BACKTHEFIELD and to 2 for any other mode,
        /// overwriting any OddField set before. The odd is assigned and raised before the mode
        /// itself is stored.
        /// </summary>
        public MultiBetTypeEnum ObjMultiBetTypeEnum
        {
            get
            {
                return this.objMultiBetTypeEnum;
            }
            set
            {
                if (this.objMultiBetTypeEnum != value)
                {
                    if (value == MultiBetTypeEnum.BACKTHEFIELD)
                    {
                        this.oddField = 3;
                        this.OnPropertyChanged("OddIndexField");
                        this.OnPropertyChanged("OddField");
                    }
                    else
                    {
                        this.oddField = 2;
                        this.OnPropertyChanged("OddIndexField");
                        this.OnPropertyChanged("OddField");
                    }

                    this.objMultiBetTypeEnum = value;
                    this.OnPropertyChanged("ObjMultiBetTypeEnum");
                }
            }
        }
        #endregion
        #region OddField
        public double OddField
        {
            get
            {
                return this.oddField;
            }
            set
            {
                if (this.oddField != value)
                {
                    this.oddField = value;
                    this.OnPropertyChanged("OddIndexField");
                    this.OnPropertyChanged("OddField");
                }
            }
        }
        #endregion
        #region HasRule

        /// <summary>
        /// Nullable, starting as null; a plain store with no notification.
        /// </summary>
        public bool? HasRule
        {
            get
            {
                return this.hasRule;
            }
            set
            {
                this.hasRule = value;
            }
        }
        #endregion

        #region IsAlertRule
        public bool IsAlertRule
        {
            get
            {
                return this.isAlertRule;
            }
            set
            {
                if (this.isAlertRule != value)
                {
                    this.isAlertRule = value;
                    this.OnPropertyChanged("IsAlertRule");
                }
            }
        }
        #endregion
        #region FavoriteIndex
        /// <summary>
        /// -1 until a selection reports IsFavorite as true.
        /// </summary>
        public int FavoriteIndex
        {
            get
            {
                return this.favoriteIndex;
            }
        }
        #endregion
        #region FavoriteOddText
        public string FavoriteOddText
        {
            get
            {
                return this.favoriteOddText;
            }
        }
        #endregion

        #region RuleReferenceMarketId
        public string RuleReferenceMarketId
        {
            get
            {
                return this.ruleReferenceMarketId;
            }
            set
            {
                this.ruleReferenceMarketId = value;
            }
        }

        #endregion

        #region HasData

        /// <summary>
        /// Also raises HasLiveInfo, whose getter returns false whatever this holds.
        /// </summary>
        public bool HasData
        {
            get
            {
                return this.hasData;
            }
            set
            {
                if (this.hasData != value)
                {
                    this.hasData = value;
                    this.OnPropertyChanged("HasData");
                    this.OnPropertyChanged("HasLiveInfo");
                }
            }
        }
        #endregion
        #region HasLiveInfo

        public bool HasLiveInfo
        {
            get
            {
                return false;
            }            
        }
        #endregion
        #region HasScore
        /// <summary>
        /// True when a score exists or when HorseLiveMax is above zero.
        /// </summary>
        public bool HasScore
        {
            get
            {
                return this.score != null || this.horseLiveMax > 0;
            }
        }
        #endregion
        #region IsHorseLive

        public bool IsHorseLive
        {
            get
            {
                return this.isHorseLive;
            }
            set
            {
                if (this.isHorseLive != value)
                {
                    this.isHorseLive = value;
                    this.OnPropertyChanged("IsHorseLive");
                    this.OnPropertyChanged("HasScore");
                }
            }
        }
        #endregion
        #region HorseLiveMax

        /// <summary>
        /// Assigning any value above 0 turns IsHorseLive on, and 0 or less turns it off. That
        /// setter raises HasScore when the flag flips.
        /// </summary>
        public int HorseLiveMax
        {
            get
            {
                return this.horseLiveMax;
            }
            set
            {
                this.horseLiveMax = value;
                this.IsHorseLive = value > 0;
                this.OnPropertyChanged("HorseLiveMax");
            }
        }
        #endregion
        #region HasRaceCard
        /// <summary>
        /// True when at least one selection carries metadata; an empty selection list gives false.
        /// </summary>
        public bool HasRaceCard
        {
            get
            {
                return this.selections.Count(l => l.Metadata != null) > 0;
            }
        }
        #endregion

        #region ZindexMarketsHighlighted
        public int ZindexMarketsHighlighted
        {
            get
            {
                return this.zindexMarketsHighlighted;
            }
            set
            {
                this.zindexMarketsHighlighted = value;
                this.OnPropertyChanged("ZindexMarketsHighlighted");
            }
        }
        #endregion
        #region HighlightHasSel1
        /// <summary>
        /// Counts ACTIVE selections. Sel2 and Sel3 need at least two and three of them.
        /// </summary>
        public bool HighlightHasSel1
        {
            get
            {
                return this.selections.Count(l => l.Status == RunnerStatus.ACTIVE) > 0;
            }
        }
        #endregion
        #region HighlightHasSel2
        public bool HighlightHasSel2
        {
            get
            {
                return this.selections.Count(l => l.Status == RunnerStatus.ACTIVE) > 1;
            }
        }
        #endregion
        #region HighlightHasSel3
        public bool HighlightHasSel3
        {
            get
            {
                return this.selections.Count(l => l.Status == RunnerStatus.ACTIVE) > 2;
            }
        }
        #endregion
        #region HighlightSel1Name
        /// <summary>
        /// Slots 1 to 3 are positions 0 to 2 among ACTIVE selections in collection order. Each call
        /// filters the collection again, so a runner changing status shifts which selection fills
        /// each slot.
        /// </summary>
        public string HighlightSel1Name
        {
            get
            {
                if (this.selections.Count(l => l.Status == RunnerStatus.ACTIVE) <= 0)
                    return string.Empty;

                return this.selections.Where(l => l.Status == RunnerStatus.ACTIVE).ToList()[0].Name;
            }
        }
        #endregion
        #region HighlightSel2Name
        public string HighlightSel2Name
        {
            get
            {
                if (this.selections.Count(l => l.Status == RunnerStatus.ACTIVE) <= 1)
                    return string.Empty;

                return this.selections.Where(l => l.Status == RunnerStatus.ACTIVE).ToList()[1].Name;
            }
        }
        #endregion
        #region HighlightSel3Name
        public string HighlightSel3Name
        {
            get
            {
                if (this.selections.Count(l => l.Status == RunnerStatus.ACTIVE) <= 2)
                    return string.Empty;

                return this.selections.Where(l => l.Status == RunnerStatus.ACTIVE).ToList()[2].Name;
            }
        }
        #endregion
        #region HighlightSel1BackOdd
        public string HighlightSel1BackOdd
        {
            get
            {
                if (this.selections.Count(l => l.Status == RunnerStatus.ACTIVE) <= 0)
                    return string.Empty;

                return this.selections.Where(l => l.Status == RunnerStatus.ACTIVE).ToList()[0].BackOddText;
            }
        }
        #endregion
        #region HighlightSel2BackOdd
        public string HighlightSel2BackOdd
        {
            get
            {
                if (this.selections.Count(l => l.Status == RunnerStatus.ACTIVE) <= 1)
                    return string.Empty;

                return this.selections.Where(l => l.Status == RunnerStatus.ACTIVE).ToList()[1].BackOddText;
            }
        }
        #endregion
        #region HighlightSel3BackOdd
        public string HighlightSel3BackOdd
        {
            get
            {
                if (this.selections.Count(l => l.Status == RunnerStatus.ACTIVE) <= 2)
                    return string.Empty;

                return this.selections.Where(l => l.Status == RunnerStatus.ACTIVE).ToList()[2].BackOddText;
            }
        }
        #endregion
        #region HighlightSel1LayOdd
        public string HighlightSel1LayOdd
        {
            get
            {
                if (this.selections.Count(l => l.Status == RunnerStatus.ACTIVE) <= 0)
                    return string.Empty;

                return this.selections.Where(l => l.Status == RunnerStatus.ACTIVE).ToList()[0].LayOddText;
            }
        }
        #endregion
        #region HighlightSel2LayOdd
        public string HighlightSel2LayOdd
        {
            get
            {
                if (this.selections.Count(l => l.Status == RunnerStatus.ACTIVE) <= 1)
                    return string.Empty;

                return this.selections.Where(l => l.Status == RunnerStatus.ACTIVE).ToList()[1].LayOddText;
            }
        }
        #endregion
        #region HighlightSel3LayOdd
        public string HighlightSel3LayOdd
        {
            get
            {
                if (this.selections.Count(l => l.Status == RunnerStatus.ACTIVE) <= 2)
                    return string.Empty;

                return this.selections.Where(l => l.Status == RunnerStatus.ACTIVE).ToList()[2].LayOddText;
            }
        }
        #endregion
        #region IsTickOfSetActive
        /// <summary>
        /// Stored flag that raises only its own name; the next three flags follow the same pattern.
        /// </summary>
        public bool IsTickOfSetActive
        {
            get
            {
                return this.isTickOfSetActive;
            }
            set
            {
                if (this.isTickOfSetActive != value)
                {
                    this.isTickOfSetActive = value;
                    this.OnPropertyChanged("IsTickOfSetActive");
                }
            }
        }
        #endregion
        #region IsStopLossActive
        public bool IsStopLossActive
        {
            get
            {
                return this.isStopLossActive;
            }
            set
            {
                if (this.isStopLossActive != value)
                {
                    this.isStopLossActive = value;
                    this.OnPropertyChanged("IsStopLossActive");
                }
            }
        }
        #endregion
        #region IsPinBetActive
        public bool IsPinBetActive
        {
            get
            {
                return this.isPinBetActive;
            }
            set
            {
                if (this.isPinBetActive != value)
                {
                    this.isPinBetActive = value;
                    this.OnPropertyChanged("IsPinBetActive");
                }
            }
        }
        #endregion
        #region IsPinMenuActive
        public bool IsPinMenuActive
        {
            get
            {
                return this.isPinMenuActive;
            }
            set
            {
                if (this.isPinMenuActive != value)
                {
                    this.isPinMenuActive = value;
                    this.OnPropertyChanged("IsPinMenuActive");
                }
            }
        }
        #endregion

        #region IsMarketTypeOdds
        /// <summary>
        /// Exact, case-sensitive match against three type codes. A null marketType throws.
        /// </summary>
        public bool IsMarketTypeOdds
        {
            get
            {
                return (this.marketType.Equals("EX_MATCH_ODDS") || this.marketType.Equals("EX_CORRECT_SCORE") || this.marketType.Equals("EX_OVER_UNDER"));
            }
        }
        #endregion

        #region IsPersistenceEnable
        /// <summary>
        /// Derived only in the Description setter.
        /// </summary>
        public bool IsPersistenceEnable
        {
            get
            {
                return this.persistenceEnable;
            }
        }
        #endregion

        #region IsBspMarket
        public bool IsBspMarket
        {
            get
            {
                return this.bspMarket;
            }
        }
        #endregion

        #region IsActive
        /// <summary>
        /// True only for OPEN; an in-play or going-live market is still OPEN underneath, so it
        /// counts as active.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return this.state == MarketStatus.OPEN;
            }
        }
        #endregion

        #region IsSoundOn
        public bool IsSoundOn
        {
            get
            {
                return this.isSoundOn;
            }
            set
            {
                if (this.isSoundOn != value)
                {
                    this.isSoundOn = value;
                    this.OnPropertyChanged("IsSoundOn");
                }
            }
        }
        #endregion

        #region IsSoundCashOutOn

        public bool IsSoundCashOutOn
        {
            get
            {
                return this.isSoundCashOutOn;
            }
            set
            {
                if (this.isSoundCashOutOn != value)
                {
                    this.isSoundCashOutOn = value;
                    this.OnPropertyChanged("IsSoundCashOutOn");
                }
            }
        }
        #endregion

        #region IsCashoutVisible
        public bool IsCashoutVisible
        {
            get
            {
                return this.isCashoutVisible;
            }
            set
            {
                if (this.isCashoutVisible != value)
                {
                    this.isCashoutVisible = value;
                    this.OnPropertyChanged("IsCashoutVisible");
                }
            }
        }
        #endregion
        #region BFDate
        /// <summary>
        /// Start date as first given to the constructor.
        /// </summary>
        public DateTime BFDate
        {
            get
            {
                return this.bfDate;
            }
        }
        #endregion
        #region RaceStatus
        public string RaceStatus
        {
            get
            {
                return this.raceStatus;
            }
            set
            {
                if (this.raceStatus != value)
                {
                    this.raceStatus = value;
                    this.OnPropertyChanged("RaceStatus");
                }
            }
        }
        #endregion

        #region OpenDate

        public DateTime OpenDate
        {
            get
            {
                return this.openDate;
            }
        }
        #endregion
        #region AllowCashOut
        public bool AllowCashOut
        {
            get
            {
                return this.allowCashOut;
            }
            set
            {
                if (this.allowCashOut != value)
                {
                    this.allowCashOut = value;
                    this.OnPropertyChanged("AllowCashOut");
                }
            }
        }
        #endregion
        #region CashOutBuffer
        public int CashOutBuffer
        {
            get
            {
                return this.cashOutBuffer;
            }
            set
            {
                if (this.cashOutBuffer != value)
                {
                    this.cashOutBuffer = value;
                    this.OnPropertyChanged("CashOutBuffer");
                }
            }
        }
        #endregion
        #region HasProfitLossPercentage
        /// <summary>
        /// Pushes the new value to each selection, then raises ProfitText and ProfitLossPercentage.
        /// </summary>
        public bool HasProfitLossPercentage
        {
            get
            {
                return this.hasProfitLossPercentage;
            }
            set
            {
                if (this.hasProfitLossPercentage != value)
                {
                    this.hasProfitLossPercentage = value;

                    foreach (Selection sel in this.selections)
                    {
                        sel.HasProfitLossPercentage = value;

                    }
                    this.OnPropertyChanged("HasProfitLossPercentage");
                    this.OnPropertyChanged("ProfitText");
                    this.OnPropertyChanged("ProfitLossPercentage");
                }
            }
        }
        #endregion
        #region ProfitLossLiability
        /// <summary>
        /// Pushes the value to each selection. SelectionChanged also assigns it through this setter
        /// when a lower selection profit appears.
        /// </summary>
        public double ProfitLossLiability
        {
            get
            {
                return this.profitLossLiability;
            }
            set
            {
                if (this.profitLossLiability != value)
                {
                    this.profitLossLiability = value;

                    foreach (Selection sel in this.selections)
                    {
                        sel.ProfitLossLiability = value;

                    }

                    this.OnPropertyChanged("ProfitLossLiability");
                    this.OnPropertyChanged("ProfitText");
                    this.OnPropertyChanged("ProfitLossPercentage");
                }
            }
        }
        #endregion

        #region HorseBarProgress
        public double HorseBarProgress
        {
            get
            {
                return this.horseBarProgress;
            }
            set
            {
                if (this.horseBarProgress != value)
                {
                    this.horseBarProgress = value;
                    this.OnPropertyChanged("HorseBarProgress");
                }
            }
        }
        #endregion
        #region HorseBarText
        public string HorseBarText
        {
            get
            {
                return this.horseBarText;
            }
            set
            {
                if (this.horseBarText != value)
                {
                    this.horseBarText = value;
                    this.OnPropertyChanged("HorseBarText");
                }
            }
        }
        #endregion
        #region HorseBarEnd
        public DateTime HorseBarEnd
        {
            get
            {
                return this.horseBarEnd;
            }
            set
            {
                this.horseBarEnd = value;
            }
        }
        #endregion

        #region IsOpen
        /// <summary>
        /// Plain store with no notification.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.isOpen;
            }
            set
            {
                this.isOpen = value;
            }
        }
        #endregion

        #region SportId
        public int SportId
        {
            get;
            set;
        }
        #endregion
        #region HasBetfairState
        public bool HasBetfairState
        {
            get
            {
                return this.hasBetfairState;
            }
            set
            {
                this.hasBetfairState = value;
            }
        }
        #endregion

        #region IsVisibleMatchedBets
        public bool IsVisibleMatchedBets
        {
            get
            {
                return this.isVisibleMatchedBets;
            }
            set
            {
                if (this.isVisibleMatchedBets != value)
                {
                    this.isVisibleMatchedBets = value;
                    this.OnPropertyChanged("IsVisibleMatchedBets");
                }
            }
        }
        #endregion
        #region IsVisibleMatchedBetsAvg
        public bool IsVisibleMatchedBetsAvg
        {
            get
            {
                return this.isVisibleMatchedBetsAvg;
            }
            set
            {
                if (this.isVisibleMatchedBetsAvg != value)
                {
                    this.isVisibleMatchedBetsAvg = value;
                    this.OnPropertyChanged("IsVisibleMatchedBetsAvg");
                }
            }
        }
        #endregion

        #region OrderBets
        /// <summary>
        /// Matched bets grouped by selection and side, filled only by OrderBetsAdd.
        /// </summary>
        public ObservableCollection<Bet> OrderBets
        {
            get
            {
                return this.orderBets;
            }
        }
        #endregion

        #region OrderBetsAdd
        /// <summary>
        /// Keeps OrderBets grouped by selection and handicap, with backs before lays inside each
        /// group and the selection name only on a group's first row. A bet goes after the last bet
        /// of the same side. If its side has no bets yet, a first back goes before the group's
        /// first lay, a first lay goes after the group's last back, and a bet for a new group is
        /// appended at the end.
        /// </summary>
        private void OrderBetsAdd(Bet bet)
        {
            Bet lastBetSide = this.orderBets.LastOrDefault(l => l.SelectionId == bet.SelectionId && l.Handicap == bet.Handicap && l.Side == bet.Side);
            Bet lastBackSide = this.orderBets.LastOrDefault(l => l.SelectionId == bet.SelectionId && l.Handicap == bet.Handicap && l.Side == OBRETIX.BetfairAPI.TO.Side.BACK);
            Bet firstLaySide = this.orderBets.FirstOrDefault(l => l.SelectionId == bet.SelectionId && l.Handicap == bet.Handicap && l.Side == OBRETIX.BetfairAPI.TO.Side.LAY);
            int index;
            if (lastBetSide != null)
                index = this.orderBets.IndexOf(lastBetSide) + 1;
            else
            {
                if (bet.Side == OBRETIX.BetfairAPI.TO.Side.BACK && firstLaySide != null)
                    index = this.orderBets.IndexOf(firstLaySide);
                else if (bet.Side == OBRETIX.BetfairAPI.TO.Side.LAY && lastBackSide != null)
                    index = this.orderBets.IndexOf(lastBackSide) + 1;
                else
                    index = this.orderBets.Count;
            }

            // A back placed in front of the group's first lay takes over the first row, so that
            // lay loses its name and first-line mark.
            if (bet.Side == OBRETIX.BetfairAPI.TO.Side.BACK && firstLaySide != null)
            {
                firstLaySide.SelNameOrderBets = string.Empty;
                firstLaySide.IsFirstLine = false;                
            }
            // The bet that starts a group takes the selection name. IsFirstLine is true unless the
            // list was empty, even when the bet is inserted at index 0.
            if (bet.Side == OBRETIX.BetfairAPI.TO.Side.BACK && lastBackSide == null)
            {
                bet.SelNameOrderBets = bet.SelectionName;
                bet.IsFirstLine = (this.orderBets.Count > 0);
            }
            else if (bet.Side == OBRETIX.BetfairAPI.TO.Side.LAY && lastBackSide == null && firstLaySide == null)
            {
                bet.SelNameOrderBets = bet.SelectionName;
                bet.IsFirstLine = (this.orderBets.Count > 0);
            }

            // Example: with [lay L] for one selection, a back B for it finds no back to follow, so
            // it goes to L's index 0. L's name and mark are cleared, and B gets the name with
            // IsFirstLine true, giving [B, L].
            lock (_lockOrderBets) { this.orderBets.Insert(index, bet); }
        }

        #endregion
        #region Estado
        /// <summary>
        /// Plain value with no notification; this class only initialises it to 0.
        /// </summary>
        public int Estado
        {
            get
            {
               return this.estado;
            }
            set
            {
                this.estado = value;
            }
        }
        #endregion
        #region ActualizaData
        public DateTime ActualizaData
        {
            get
            {
                return this.actualizaData;
            }
            set
            {
                this.actualizaData = value;
            }
        }
        #endregion
        #region SelIds
        /// <summary>
        /// Returns the live list itself, so callers change the market's own list.
        /// </summary>
        public List<long> SelIds
        {
            get
            {
                return this.selIds;
            }
        }
        #endregion

        #region HasSounded
        public bool HasSounded
        {
            get
            {
                return this.hasSounded;
            }
            set
            {
                this.hasSounded = value;
            }
        }
        #endregion

        #region Validation
        public int Validation
        {
            get
            {
                return this.validation;
            }
            set
            {
                this.validation = value;
            }
        }
        #endregion

        #region BetfairStatus
        public BetfairStatus BetfairStatus
        {
            get
            {
                return this.betfairStatus;
            }
        }
        #endregion
        #region HasCashoutFinish
        public bool HasCashoutFinish
        {
            get
            {
                return this.hasCashoutFinish;
            }
            set
            {
                this.hasCashoutFinish = value;
            }
        }
        #endregion
        #region ProfitType
        public int ProfitType
        {
            get
            {
                return profitType;
            }
            set
            {
                this.profitType = value;
            }
        }
        #endregion

        #region AllowSelectionsCashOut
        /// <summary>
        /// Always true.
        /// </summary>
        public bool AllowSelectionsCashOut
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region BetfairPLCheck
        /// <summary>
        /// A change raises BetfairProfitAndLoss, which is derived from this counter.
        /// </summary>
        public int BetfairPLCheck
        {
            get
            {
                return this.betfairPLCheck;
            }
            set
            {
                if (this.betfairPLCheck != value)
                {
                    this.betfairPLCheck = value;
                    this.OnPropertyChanged("BetfairProfitAndLoss");
                }
            }
        }
        #endregion
        #region BetfairProfitAndLoss
        /// <summary>
        /// True only once the counter exceeds 20; exactly 20 gives false.
        /// </summary>
        public bool BetfairProfitAndLoss
        {
            get
            {
                return this.betfairPLCheck>20;
            }
        }
        #endregion
        #region IsLine
        /// <summary>
        /// Needs a description whose betting type is LINE and which carries line range information.
        /// </summary>
        public bool IsLine
        {
            get
            {
                return (this.description != null && this.description.BettingType == MarketBettingType.LINE && this.description.LineRangeInfo != null);
            }
        }
        #endregion

        #region RaceType
        /// <summary>
        /// A value other than empty or "NO_VALUE" replaces the separator with hour, name and race
        /// type, for example "15:05 R1 - [X]". Empty or "NO_VALUE" leaves the existing separator
        /// alone. No notification is raised.
        /// </summary>
        public string RaceType
        {
            get
            {
                return this.raceType;
            }
            set
            {
                this.raceType = value;
                if (!string.IsNullOrEmpty(this.raceType) && !this.raceType.Equals("NO_VALUE"))
                {
                    this.separator = string.Format("{0} {1} - [{2}]", this.Hour, this.name, this.raceType);
                }
            }
        }
        #endregion
        #region CashoutDate
        public DateTime CashoutDate
        {
            get
            {
                return this.cashoutDate;
            }
            set
            {
                this.cashoutDate = value;
            }
        }
        #endregion
        #region HasBets
        /// <summary>
        /// Counts in-flight bets by ProcessingId, not matched or unmatched bets.
        /// </summary>
        public bool HasBets
        {
            get
            {
                return this.processingBets.Count > 0;
            }
        }
        #endregion
        #region ProcessingBetsCount
        public int ProcessingBetsCount
        {
            get
            {
                return this.processingBets.Count;
            }
        }

        #endregion
        #region ProcessingBetsAdd
        /// <summary>
        /// An id already in the list is ignored, so adding the same bet twice has no effect.
        /// Otherwise the id and the bet's odd are also passed to the owning selection.
        /// </summary>
        public void ProcessingBetsAdd(Bet bet)
        {
            if (!this.processingBets.Contains(bet.ProcessingId))
            {
                this.processingBets.Add(bet.ProcessingId);
                this.OnPropertyChanged("ProcessingBetsCount");
                this.OnPropertyChanged("HasBets");
                Selection sel = this.selections.FirstOrDefault(l => l.Id == bet.SelectionId);
                if (sel != null)
                    sel.ProcessingBetsAdd(bet.ProcessingId,bet.Odd);
            }
        }
        #endregion
        #region ProcessingBetsRemove
        /// <summary>
        /// Does nothing when the bet's id is not in flight, which is the usual case once a bet has
        /// already been confirmed.
        /// </summary>
        public void ProcessingBetsRemove(Bet bet)
        {
            if (this.processingBets.Contains(bet.ProcessingId))
            {
                this.processingBets.Remove(bet.ProcessingId);
                this.OnPropertyChanged("ProcessingBetsCount");
                this.OnPropertyChanged("HasBets");
                Selection sel = this.selections.FirstOrDefault(l => l.Id == bet.SelectionId);
                if (sel != null)
                    if (sel.ProcessingBetsRemove(bet.ProcessingId))
                    {
                        LadderInfo li;
                        // Only when the selection's ProcessingBetsRemove returns true is the bet's
                        // stake taken back from the ladder entry at its odd. An odd with no ladder
                        // entry is skipped.
                        if (sel.LadderData.TryGetValue(bet.Odd, out li))
                        {
                            li.ProcessingStakes -= bet.Stake;
                        }
                    }
            }
        }
        #endregion
        #region PercentagePL
        /// <summary>
        /// Pushes the mode to each selection and raises Profit and ProfitText, because ProfitText
        /// changes its formula in percentage mode.
        /// </summary>
        public bool PercentagePL
        {
            get
            {
                return this.percentagePL;
            }
            set
            {
                if (this.percentagePL != value)
                {
                    this.percentagePL = value;

                    foreach (Selection sel in this.selections)
                    {
                        sel.PercentagePL = this.percentagePL;

                    }
                    this.OnPropertyChanged("Profit");
                    this.OnPropertyChanged("ProfitText");
                }
            }
        }
        #endregion
        #region PercentagePLStake
        /// <summary>
        /// Pushes the stake to each selection. ProfitText divides by it in percentage mode, so 0
        /// there gives a non-finite result.
        /// </summary>
        public double PercentagePLStake
        {
            get
            {
                return this.percentagePLStake;
            }
            set
            {
                if (this.percentagePLStake != value)
                {
                    this.percentagePLStake = value;

                    foreach (Selection sel in this.selections)
                    {
                        sel.PercentagePLStake = this.percentagePLStake;
                    }
                    this.OnPropertyChanged("Profit");
                    this.OnPropertyChanged("ProfitText");
                }
            }
        }
        #endregion
        #endregion
    }
}
