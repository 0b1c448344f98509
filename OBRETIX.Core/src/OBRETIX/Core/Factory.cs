using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using OBRETIX.BetfairAPI;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core.Services;
using OBRETIX.Core.TO;

namespace OBRETIX.Core
{
    public delegate void SessionLostEventHandler(object sender);

    /// <summary>
    /// The program's core: the session with the exchange, the markets, filters and alerts the
    /// windows show, the orders and cash out, and the user's settings. Every window holds the one
    /// MainWindow creates.
    /// </summary>
    public partial class Factory
    {
        private readonly ExchangeClient exchange;
        private readonly ServicesClient services;

        /// <summary>
        /// Raised when the keep-alive finds the session gone.
        /// </summary>
        public event SessionLostEventHandler OnSessionLost;

        /// <summary>
        /// Raised with the sound the settings chose for an event (Play); the main window plays it.
        /// </summary>
        public event Action<Sound> OnSound;

        /// <summary>
        /// The options restored from the settings, or the defaults when there are none.
        /// </summary>
        public Factory(string lang, UserOptions options, string flags, string appKey)
        {
            exchange = new ExchangeClient(appKey);
            services = new ServicesClient();

            UserOptions = options ?? new UserOptions();
            Logger = new Logger();
            BetfairStatus = new TO.APIStatus.BetfairStatus();
            CashOut = new CashOut();

            EventTypes = new ObservableCollection<EventType>();
            FavEventTypes = new ObservableCollection<EventTypeFavorite>();
            ListEventTypesTemp = new ObservableCollection<EventTypeFavorite>();
            ListEventTypesFavorites = new ObservableCollection<EventTypeFavorite>();
            ListShortcutTemp = new List<ShortcutKey>();
            ListSoundsTemp = new List<Sound>();

            AllMarkets = new ConcurrentDictionary<string, Market>();
            HighlightMarkets = new ObservableCollection<MarketInfo>();
            LstAlertEvents = new ObservableCollection<Market>();
            LstAlertEvents.CollectionChanged += (sender, e) => { if (e.NewItems != null) Play(SoundRule.AlertInPlay); };
            SearchFilter = new Filter { Name = "Search", IsSearchFilter = true };
            RecentFilter = new Filter();
            ScheduleBets = new List<Bet>();
            Scores = new ObservableCollection<Score>();
            StartOrders();
        }

        public UserOptions UserOptions { get; set; }

        public Logger Logger { get; }

        /// <summary>
        /// Has the event's sound played, when sounds are on (UserOptions.AllowSounds) and the
        /// event's sound is active.
        /// </summary>
        private void Play(SoundRule rule)
        {
            var sound = UserOptions.Sounds.FirstOrDefault(l => l.Rule == rule && l.IsActive);
            if (UserOptions.AllowSounds && sound != null)
                OnSound?.Invoke(sound);
        }

        #region Session

        public BetfairUser BetfairUser { get; set; }

        /// <summary>
        /// The exchange's token of the session, which the account window's web page signs in with.
        /// </summary>
        public string SessionToken
        {
            get { return exchange.SessionToken; }
        }

        public TO.APIStatus.BetfairStatus BetfairStatus { get; }

        /// <summary>
        /// The version text LoginWindow shows.
        /// </summary>
        public string ActualVersion { get; set; }

        /// <summary>
        /// Set when the session was ended by the exchange, so the next sign-in forces a new one.
        /// </summary>
        public bool ForceLogout { get; set; }

        public string VendorClientId { get; set; }

        /// <summary>
        /// True when the user has no licence and may only trade in practice mode.
        /// </summary>
        public bool PracticeModeExclusive { get; set; }

        #endregion

        #region Markets

        public ObservableCollection<EventType> EventTypes { get; }

        /// <summary>
        /// The favourite sports of the main window's tree, in the user's order.
        /// </summary>
        public ObservableCollection<EventTypeFavorite> FavEventTypes { get; }

        /// <summary>
        /// Every sport, as the settings window's favourites list edits them.
        /// </summary>
        public ObservableCollection<EventTypeFavorite> ListEventTypesTemp { get; }

        public ObservableCollection<EventTypeFavorite> ListEventTypesFavorites { get; }

        /// <summary>
        /// The markets built by id; those whose IsOpen is set keep their prices refreshed.
        /// </summary>
        public IDictionary<string, Market> AllMarkets { get; }

        public ObservableCollection<MarketInfo> HighlightMarkets { get; }

        /// <summary>
        /// The markets that met an alert.
        /// </summary>
        public ObservableCollection<Market> LstAlertEvents { get; }

        /// <summary>
        /// The home window's search results tab.
        /// </summary>
        public Filter SearchFilter { get; }

        /// <summary>
        /// The markets the user opened last.
        /// </summary>
        public Filter RecentFilter { get; }

        public ObservableCollection<Score> Scores { get; }

        #endregion

        #region Filters

        public void RemoveFilterMarkets(Filter filter)
        {
            filter.Markets.Clear();
        }

        #endregion

        #region Orders

        public CashOut CashOut { get; }

        /// <summary>
        /// The bets waiting for their entry price (market demand).
        /// </summary>
        public List<Bet> ScheduleBets { get; }

        #endregion

        #region Settings

        public List<ShortcutKey> ListShortcutTemp { get; set; }

        public List<Sound> ListSoundsTemp { get; set; }

        #endregion
    }
}
