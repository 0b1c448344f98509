using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using OBRETIX.Core;
using OBRETIX.Core.TO;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// The clock of a market or event window: the time left to the start ("-01:05:30") and, once
    /// in play, the time since the start ("+00:12:04"). A race with a known expected time
    /// (HorseLiveMax, in seconds) also shows how much of it has run.
    /// </summary>
    public partial class TimerUserControl : UserControl
    {
        private Factory wtFactory;
        private Market market;
        private BetfairEvent betfairEvent;
        private DispatcherTimer timer;

        public TimerUserControl(Market market, Factory wtFactory)
            : this(wtFactory, market, null)
        {
        }

        public TimerUserControl(BetfairEvent betfairEvent, Factory wtFactory)
            : this(wtFactory, null, betfairEvent)
        {
        }

        private TimerUserControl(Factory wtFactory, Market market, BetfairEvent betfairEvent)
        {
            try
            {
                InitializeComponent();

                this.wtFactory = wtFactory;
                this.market = market;
                this.betfairEvent = betfairEvent;

                timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                timer.Tick += timer_Tick;
                timer_Tick(null, null);
                timer.Start();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                DateTime startDate = market != null ? market.StartDate : betfairEvent.StartDate;
                bool isInPlay = market != null ? market.IsInPlay : betfairEvent.IsInPlay;
                // An event's race time is kept on its most matched market, where MarketsWindow
                // writes it.
                Market raceMarket = market ?? betfairEvent.Markets.OrderByDescending(l => l.TotalMatched).FirstOrDefault();

                TimeSpan elapsed = DateTime.Now - startDate;
                TimeSpan shown = elapsed.Duration();
                timeTextBlock.Text = string.Format("{0}{1:00}:{2:00}:{3:00}", elapsed < TimeSpan.Zero ? "-" : "+", (int)shown.TotalHours, shown.Minutes, shown.Seconds);

                if (isInPlay && raceMarket != null && raceMarket.HorseLiveMax > 0)
                {
                    raceProgressBar.Maximum = raceMarket.HorseLiveMax;
                    raceProgressBar.Value = Math.Min(Math.Max(elapsed.TotalSeconds, 0), raceMarket.HorseLiveMax);
                    raceProgressBar.Visibility = Visibility.Visible;
                }
                else
                {
                    raceProgressBar.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Stops the clock; the owning window calls this when it closes.
        /// </summary>
        public void Closing()
        {
            timer.Stop();
            timer.Tick -= timer_Tick;
        }
    }
}
