using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.Core.TO
{
    /// <summary>
    /// A markets filter, an alert (IsAlert, with Conditions) or the search results, shown as a
    /// tab of the home window. The tab's looks (name, colours, shadows, z-index, alert flag) raise
    /// PropertyChanged; the settings are read when the filter is refreshed.
    /// </summary>
    public class Filter : INotifyPropertyChanged
    {
        private string name;
        private bool isFirstItem;
        private bool isLastItem;
        private bool hasAlert;
        private int zIndex;
        private bool hasLeftShadow;
        private bool hasRightShadow;
        private string colorFilterSelected;
        private string colorAlertSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Filter()
        {
            Competitions = new List<EventType>();
            Conditions = new ObservableCollection<Condition>();
            Markets = new ObservableCollection<MarketInfo>();
            AlertEvents = new ObservableCollection<MarketInfo>();
            NumMarkets = 50;
            OddsWidth = 270;
        }

        public Filter(string name, EventType eventType, List<EventType> competitions, string marketType, int indexOdd1, int indexOdd2, int indexOdd3,
            OddsVisibility oddsVisibility, MatchedRange matchedRange, MarketVisibility marketVisibility, bool isFirstItem, bool isLastItem,
            bool isAlert, bool volumeOrder) : this()
        {
            this.name = name;
            EventType = eventType;
            Competitions = competitions;
            MarketType = marketType;
            IndexOdd1 = indexOdd1;
            IndexOdd2 = indexOdd2;
            IndexOdd3 = indexOdd3;
            OddsVisibility = oddsVisibility;
            MatchedRange = matchedRange;
            MarketVisibility = marketVisibility;
            this.isFirstItem = isFirstItem;
            this.isLastItem = isLastItem;
            IsAlert = isAlert;
            VolumeOrder = volumeOrder;
        }

        /// <summary>
        /// The types of a sport's main market: the match odds, or the win market of a race.
        /// </summary>
        public static readonly List<string> MainMarketTypes = new List<string> { "MATCH_ODDS", "WIN" };

        /// <summary>
        /// What the exchange is asked for: the sport, the competitions, the market types (those an
        /// alert's conditions are judged on; a filter's "MATCH_ODDS" reads as the sport's main
        /// market; the search chooses its own), in play or not, and the search text.
        /// </summary>
        public MarketFilter ToMarketFilter()
        {
            return new MarketFilter
            {
                TextQuery = IsSearchFilter ? SearchQuery : null,
                EventTypeIds = EventType != null ? new List<string> { EventType.Id } : null,
                CompetitionIds = Competitions != null && Competitions.Count > 0 ? Competitions.Select(l => l.Id).ToList() : null,
                MarketTypeCodes = IsAlert ? Conditions.Select(l => l.WatchedType).Distinct().ToList()
                    : !IsSearchFilter && !string.IsNullOrEmpty(MarketType) ? (MarketType == "MATCH_ODDS" ? MainMarketTypes : new List<string> { MarketType }) : null,
                InPlayOnly = MarketVisibility == MarketVisibility.ALL ? (bool?)null : MarketVisibility == MarketVisibility.INPLAY
            };
        }

        /// <summary>
        /// Whether a market the exchange gave for the filter is kept: its matched amount lies in
        /// the matched range and, for an alert, one of the conditions watches its type.
        /// </summary>
        public bool Keeps(MarketCatalogue market)
        {
            return (MatchedRange == null || (market.TotalMatched >= MatchedRange.Min && market.TotalMatched <= MatchedRange.Max))
                && (!IsAlert || Conditions.Any(l => l.Watches(market)));
        }

        /// <summary>
        /// Whether the market meets this alert, given its event's markets with their prices: each
        /// condition that watches the market's type holds on the market itself, and each other one
        /// on the event's market of the type it watches. In racing the event is the meeting, so
        /// each race is judged on its own.
        /// </summary>
        public bool IsMetBy(MarketCatalogue market, List<MarketCatalogue> markets, List<MarketBook> books, Score score)
        {
            return IsAlert && Conditions.Count > 0
                && Conditions.All(c => (c.Watches(market) ? new List<MarketCatalogue> { market } : markets).Any(m => c.Watches(m) && books.Any(l => l.MarketId == m.MarketId && c.Holds(m, l, score))));
        }

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        public EventType EventType { get; set; }

        public string EventTypeId => EventType?.Id;

        public string EventTypeName => EventType?.Name;

        public List<EventType> Competitions { get; set; }

        public string MarketType { get; set; }

        /// <summary>
        /// The selections whose prices the odds column shows; a negative index shows none.
        /// </summary>
        public int IndexOdd1 { get; set; }

        public int IndexOdd2 { get; set; }

        public int IndexOdd3 { get; set; }

        public OddsVisibility OddsVisibility { get; set; }

        public MatchedRange MatchedRange { get; set; }

        public MarketVisibility MarketVisibility { get; set; }

        /// <summary>
        /// Orders the markets by matched volume instead of by start time.
        /// </summary>
        public bool VolumeOrder { get; set; }

        public bool IsAlert { get; set; }

        /// <summary>
        /// An alert made in the simple (soccer) editor rather than the advanced one.
        /// </summary>
        public bool IsSimpleAlert { get; set; }

        public bool IsEditable { get; set; }

        public bool IsSearchFilter { get; set; }

        public string SearchQuery { get; set; }

        public ObservableCollection<Condition> Conditions { get; set; }

        public ObservableCollection<MarketInfo> Markets { get; set; }

        /// <summary>
        /// The markets that met the alert's conditions.
        /// </summary>
        public ObservableCollection<MarketInfo> AlertEvents { get; set; }

        /// <summary>
        /// How many markets the last refresh asked for.
        /// </summary>
        public int NumMarkets { get; set; }

        public double OddsWidth { get; set; }

        /// <summary>
        /// The position among the open tabs when the settings were saved.
        /// </summary>
        public int Order { get; set; }

        public bool IsFirstItem
        {
            get { return isFirstItem; }
            set { isFirstItem = value; OnPropertyChanged("IsFirstItem"); }
        }

        public bool IsLastItem
        {
            get { return isLastItem; }
            set { isLastItem = value; OnPropertyChanged("IsLastItem"); }
        }

        /// <summary>
        /// Set when a market met the alert since the tab was last seen.
        /// </summary>
        public bool HasAlert
        {
            get { return hasAlert; }
            set { hasAlert = value; OnPropertyChanged("HasAlert"); }
        }

        public int ZIndex
        {
            get { return zIndex; }
            set { zIndex = value; OnPropertyChanged("ZIndex"); }
        }

        public bool HasLeftShadow
        {
            get { return hasLeftShadow; }
            set { hasLeftShadow = value; OnPropertyChanged("HasLeftShadow"); }
        }

        public bool HasRightShadow
        {
            get { return hasRightShadow; }
            set { hasRightShadow = value; OnPropertyChanged("HasRightShadow"); }
        }

        public string ColorFilterSelected
        {
            get { return colorFilterSelected; }
            set { colorFilterSelected = value; OnPropertyChanged("ColorFilterSelected"); }
        }

        public string ColorAlertSelected
        {
            get { return colorAlertSelected; }
            set { colorAlertSelected = value; OnPropertyChanged("ColorAlertSelected"); }
        }
    }
}
