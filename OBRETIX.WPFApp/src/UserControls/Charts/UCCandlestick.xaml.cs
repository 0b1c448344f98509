using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using OBRETIX.Core.TO.Chart;

namespace OBRETIX.WPFApp.UserControls.Charts
{
    /// <summary>
    /// The candles of a runner, built from its pips: the high, the low and the close of each.
    /// </summary>
    public partial class UCCandlestick : UserControl
    {
        Factory wtFactory;
        Selection sel;
        bool hasHeader;
        DateTime lastPipDate;
        DateTime nextCandleDate;
        Candlestick candle;
        ObservableCollection<Candlestick> candles;
        DispatcherTimer refreshChartTimer;

        public UCCandlestick(Factory wtFactory, Selection sel, bool hasHeader)
        {
            InitializeComponent();
            this.wtFactory = wtFactory;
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

                this.candles = new ObservableCollection<Candlestick>();
                this.candlestickPlot.DataContext = candles;

                // High and low in green and red, the close in grey.
                this.candlestickPlot.DefaultColors = new List<Color> { Colors.SeaGreen, Colors.IndianRed, Colors.Gray };

                this.lastPipDate = DateTime.MinValue;
                this.nextCandleDate = DateTime.MinValue;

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
                // As in ChartWindowModel, a candle spans the timeframe (LadderCandlestickTimeframe,
                // in milliseconds) from its own first pip and opens at the previous close. Each
                // pip is taken once, from a copy, since the feed keeps adding pips.
                foreach (var p in sel.Pips.ToList().Where(l => l.Date > lastPipDate))
                {
                    if (p.Date > nextCandleDate)
                    {
                        candle = new Candlestick(p.Date, candles.Count > 0 ? candles.Last().Close : p.Odd);
                        nextCandleDate = p.Date.AddMilliseconds(wtFactory.UserOptions.LadderCandlestickTimeframe);

                        // At most 51 candles after the add.
                        if (candles.Count > 50)
                        {
                            candles.RemoveAt(0);
                        }

                        candles.Add(candle);
                    }

                    candle.CloseOdd = p.Odd;
                    lastPipDate = p.Date;
                }

                // The newest candle changes in place, which the collection does not report.
                this.candlestickPlot.InvalidateVisual();
                lastCloseLabel.Content = candle != null ? Tool.OddText(candle.Close) : string.Empty;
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
                // The timer stops before the clear, and candles is null if Close runs before
                // Loaded.
                this.refreshChartTimer.IsEnabled = false;
                if (this.candles != null)
                {
                    this.candles.Clear();
                }
            }
            catch (Exception e)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), e);
            }
        }
    }
}
