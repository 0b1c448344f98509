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
        private bool isTrainingMode;
        private bool isLiveScoreActive;
        private bool isBetfairErrorsVisible;
        private bool isHighlightMarketsVisible;
        private bool percentagePL;
        private double percentagePLStake;
        private int cashOutBuffer;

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

        public bool IsTrainingMode
        {
            get { return isTrainingMode; }
            set { isTrainingMode = value; OnPropertyChanged("IsTrainingMode"); }
        }

        public bool IsLiveScoreActive
        {
            get { return isLiveScoreActive; }
            set { isLiveScoreActive = value; OnPropertyChanged("IsLiveScoreActive"); }
        }

        public bool IsBetfairErrorsVisible
        {
            get { return isBetfairErrorsVisible; }
            set { isBetfairErrorsVisible = value; OnPropertyChanged("IsBetfairErrorsVisible"); }
        }

        public bool IsHighlightMarketsVisible
        {
            get { return isHighlightMarketsVisible; }
            set { isHighlightMarketsVisible = value; OnPropertyChanged("IsHighlightMarketsVisible"); }
        }

        /// <summary>
        /// Shows profit and loss as a percentage of PercentagePLStake.
        /// </summary>
        public bool PercentagePL
        {
            get { return percentagePL; }
            set { percentagePL = value; OnPropertyChanged("PercentagePL"); }
        }

        public double PercentagePLStake
        {
            get { return percentagePLStake; }
            set { percentagePLStake = value; OnPropertyChanged("PercentagePLStake"); }
        }

        /// <summary>
        /// The amount a cash out keeps back from the hedge.
        /// </summary>
        public int CashOutBuffer
        {
            get { return cashOutBuffer; }
            set { cashOutBuffer = value; OnPropertyChanged("CashOutBuffer"); }
        }
    }
}
