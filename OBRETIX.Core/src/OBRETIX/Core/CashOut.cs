using System.Collections.ObjectModel;
using System.ComponentModel;
using OBRETIX.Core.TO;

namespace OBRETIX.Core
{
    /// <summary>
    /// The main window's cash-out panel: the markets with a position that can be cashed out, the
    /// ones the user locked out of a total cash out, and the tree of open orders. The flags follow
    /// the user's options and the session.
    /// </summary>
    public class CashOut : INotifyPropertyChanged
    {
        private bool isBetfairErrorsVisible;
        private bool isHighlightMarketsVisible;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public CashOut()
        {
            Markets = new ObservableCollection<Market>();
            LockedMarkets = new ObservableCollection<Market>();
            Orders = new ObservableCollection<TO.Order.Event>();
        }

        public ObservableCollection<Market> Markets { get; }

        public ObservableCollection<Market> LockedMarkets { get; }

        public ObservableCollection<TO.Order.Event> Orders { get; }

        /// <summary>
        /// Moves the market out of the total cash out, into the locked list.
        /// </summary>
        public void MarketLocked(Market market)
        {
            if (Markets.Remove(market))
                LockedMarkets.Add(market);
        }

        public void MarketUnlocked(Market market)
        {
            if (LockedMarkets.Remove(market))
                Markets.Add(market);
        }

        public bool IsTrainingMode { get; set; }

        /// <summary>
        /// While set, the scores job follows the live-score feed.
        /// </summary>
        public bool IsLiveScoreActive { get; set; }

        /// <summary>
        /// The main window shows the exchange errors while this is set.
        /// </summary>
        public bool IsBetfairErrorsVisible
        {
            get { return isBetfairErrorsVisible; }
            set { isBetfairErrorsVisible = value; OnPropertyChanged("IsBetfairErrorsVisible"); }
        }

        /// <summary>
        /// The home window shows the highlighted markets' pager while this is set.
        /// </summary>
        public bool IsHighlightMarketsVisible
        {
            get { return isHighlightMarketsVisible; }
            set { isHighlightMarketsVisible = value; OnPropertyChanged("IsHighlightMarketsVisible"); }
        }

        /// <summary>
        /// Shows profit and loss as a percentage of PercentagePLStake.
        /// </summary>
        public bool PercentagePL { get; set; }

        public double PercentagePLStake { get; set; }

        /// <summary>
        /// How many ticks past the best price a cash out's bets go (UserOptions.CashOutBuffer).
        /// </summary>
        public int CashOutBuffer { get; set; }
    }
}
