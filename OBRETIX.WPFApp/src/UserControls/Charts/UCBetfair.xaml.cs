using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using OBRETIX.Core;
using OBRETIX.Core.TO;

namespace OBRETIX.WPFApp.UserControls.Charts
{
    /// <summary>
    /// The exchange chart of a runner: its traded price over the whole life of the market, one
    /// point per pip.
    /// </summary>
    public partial class UCBetfair : UserControl
    {
        Factory wtFactory;
        Market market;
        Selection sel;
        bool hasHeader;
        DateTime lastPipDate;
        ObservableCollection<Pip> pips;
        DispatcherTimer refreshChartTimer;

        public UCBetfair(Factory wtFactory, Market market, Selection sel, bool hasHeader)
        {
            InitializeComponent();
            this.wtFactory = wtFactory;
            this.market = market;
            this.sel = sel;
            this.hasHeader = hasHeader;

            // Enabled only in Loaded, once the collection is bound.
            this.refreshChartTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(1000), IsEnabled = false };
            this.refreshChartTimer.Tick += new EventHandler(this.RefreshChartTimer_Tick);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.chartGrid.RowDefinitions[0].Height = new GridLength(hasHeader ? 25 : 0);

                this.pips = new ObservableCollection<Pip>();
                this.betfairPlot.DataContext = pips;
                this.lastPipDate = DateTime.MinValue;

                this.refreshChartTimer.IsEnabled = true;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void RefreshChartTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The feed keeps adding pips, so a copy is read. Only the pips later than the last
                // one charted are added, so each is charted once.
                foreach (var p in sel.Pips.ToList().Where(l => l.Date > lastPipDate))
                {
                    pips.Add(p);
                    lastPipDate = p.Date;
                }

                lastPriceLabel.Content = string.Format("{0}: {1}", market.Name, sel.LastPriceMatchedText);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        public void Close()
        {
            try
            {
                // The timer stops before the clear, and pips is null if Close runs before Loaded.
                this.refreshChartTimer.IsEnabled = false;
                if (this.pips != null)
                {
                    this.pips.Clear();
                }
            }
            catch (Exception e)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), e);
            }
        }
    }
}
