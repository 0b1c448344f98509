/*
 * Binds a header view to a single market. The market is either passed in directly or picked from
 * an event as the one with the highest TotalMatched. The two short constructors both chain into
 * the three-argument one, which chooses the market.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Logique d'interaction pour HeadersUserControl.xaml
    /// </summary>
    public partial class HeadersUserControl : UserControl
    {
        #region Attributs
        private OBRETIX.Core.Factory wtFactory;
        private OBRETIX.Core.TO.BetfairEvent betfairEvent;
        private OBRETIX.Core.TO.Market market;
        #endregion

        #region Constructeur
        public HeadersUserControl(OBRETIX.Core.Factory wtFactory, OBRETIX.Core.TO.BetfairEvent betfairEvent)
            : this(wtFactory, betfairEvent, null)
        {
        }

        public HeadersUserControl(OBRETIX.Core.Factory wtFactory, OBRETIX.Core.TO.Market market)
            : this(wtFactory, null, market)
        {
        }

        public HeadersUserControl(OBRETIX.Core.Factory wtFactory, OBRETIX.Core.TO.BetfairEvent betfairEvent, OBRETIX.Core.TO.Market market)
        {
            var startTime = DateTime.Now;

            try
            {
                this.InitializeComponent();
                this.wtFactory = wtFactory;
                this.betfairEvent = betfairEvent;
                this.market = market;

                // An event with markets takes priority over the market argument. For example,
                // markets with TotalMatched 10 and 25 give the 25 one, and ties keep the first in
                // list order. If the event has no markets, the market argument is used. If both
                // are null, DataContext is never set.
                if (this.betfairEvent != null && this.betfairEvent.Markets != null && this.betfairEvent.Markets.Count() > 0)
                {
                    this.market = this.betfairEvent.Markets.OrderByDescending(l => l.TotalMatched).First();
                    this.DataContext = this.market;
                }
                else if (this.market != null)
                {
                    this.DataContext = this.market;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Evenements
        public void Closing()
        {
        }
        #endregion
    }
}
