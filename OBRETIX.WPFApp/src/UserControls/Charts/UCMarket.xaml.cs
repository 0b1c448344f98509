/*
 * Plots a rolling line chart of each active selection's AvgOdd in a market, with one series per
 * active selection. Loaded builds the series and a shared ObservableCollection, then starts a 500
 * ms DispatcherTimer. Every tick appends one LineData point holding all active selections' values
 * under a running id, and scrolls the x axis. The timer must not tick before Loaded, because the
 * tick reads the collection that Loaded creates. Close stops the timer and empties the collection,
 * and every handler logs its failures through the factory's logger instead of throwing.
 */
using System;
using System.Collections.Generic;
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
    /// Logica di interazione per UCMarket.xaml
    /// </summary>
    public partial class UCMarket : UserControl
    {
        Factory wtFactory;
        Market market;
        /// <summary>
        /// Decides in Loaded whether the first grid row is shown at height 25 or collapsed to 0.
        /// </summary>
        bool hasHeader;
        /// <summary>
        /// Key of the next point. It restarts at 1 in Loaded and grows by one per tick, so it also
        /// drives the x axis maximum.
        /// </summary>
        int id;
        /// <summary>
        /// Holds one entry per tick: Key is the x value and Value holds one y per active selection.
        /// Every series binds to this same collection.
        /// </summary>
        ObservableCollection<KeyValuePair<int, LineData>> chartData;
        /// <summary>
        /// Created disabled. Only Loaded enables it, once the collection exists, and Close disables
        /// it again.
        /// </summary>
        DispatcherTimer refreshChartTimer;

        public UCMarket(Factory wtFactory, Market market, bool hasHeader)
        {
            InitializeComponent();
            this.wtFactory = wtFactory;
            this.market = market;
            this.hasHeader = hasHeader;
            this.id = 1;
            this.refreshChartTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500), IsEnabled = false };
            this.refreshChartTimer.Tick += new EventHandler(this.RefreshChartTimer_Tick);
        }

        /// <summary>
        /// Rebuilds the chart from scratch on each load, with a new collection, id back to 1 and
        /// all series removed, so a reloaded control starts empty instead of stacking duplicate
        /// series.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.chartGrid.RowDefinitions[0].Height = new GridLength(hasHeader ? 25 : 0);
                this.chartData = new ObservableCollection<KeyValuePair<int, LineData>>();
                this.marketPlot.DataContext = chartData;
                this.id = 1;
                this.marketPlot.Series.Clear();

                int index = 0;

                // Series are created in the order the active selections are enumerated, so the nth
                // active selection gets index n and reads property Value<n> of each point.
                foreach (var s in market.Selections.Where(l => l.Status == OBRETIX.BetfairAPI.TO.RunnerStatus.ACTIVE))
                {
                    index++;
                    var lineSerie = new OxyPlot.Wpf.LineSeries();

                    lineSerie.Title = s.NameNumberText;
                    lineSerie.DataFieldX = "Key";
                    // Sets the binding path into each pair: "Key" gives x, and for index 3
                    // "Value.Value3" reads LineData.Value3 from the pair's Value. LineData defines
                    // Value1 through Value30.
                    lineSerie.DataFieldY = "Value.Value" + index.ToString();
                    lineSerie.ItemsSource = chartData;
                    lineSerie.StrokeThickness = 1;

                    this.marketPlot.Series.Add(lineSerie);
                }

                // Enabled last, so no tick can run before the collection and series exist.
                this.refreshChartTimer.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Logs the declaring type's full name and this method's name with the exception,
                // and swallows it. If the failure happened before the timer was enabled, the timer
                // stays off.
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Samples every active selection once and appends the result as a single point.
        /// </summary>
        private void RefreshChartTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The count is checked before the add, so the collection settles at 101 points: at
                // 101 one point is removed, and the new one brings it back to 101.
                if (this.chartData.Count > 100)
                {
                    this.chartData.RemoveAt(0);
                }

                LineData data = new LineData();

                int index = 0;

                // Uses the same filter and order as Loaded, so each value lands in the series
                // built for its position. If the active set or its order changes after Loaded, the
                // positions shift with it.
                foreach (var s in market.Selections.Where(l => l.Status == OBRETIX.BetfairAPI.TO.RunnerStatus.ACTIVE))
                {
                    index++;

                    // A position above 30 matches no case, and its value is not stored. Any
                    // LineData property not set on this tick keeps the double default of 0.
                    switch (index)
                    {
                        case 1:
                            data.Value1 = s.AvgOdd;
                            break;
                        case 2:
                            data.Value2 = s.AvgOdd;
                            break;
                        case 3:
                            data.Value3 = s.AvgOdd;
                            break;
                        case 4:
                            data.Value4 = s.AvgOdd;
                            break;
                        case 5:
                            data.Value5 = s.AvgOdd;
                            break;
                        case 6:
                            data.Value6 = s.AvgOdd;
                            break;
                        case 7:
                            data.Value7 = s.AvgOdd;
                            break;
                        case 8:
                            data.Value8 = s.AvgOdd;
                            break;
                        case 9:
                            data.Value9 = s.AvgOdd;
                            break;
                        case 10:
                            data.Value10 = s.AvgOdd;
                            break;
                        case 11:
                            data.Value11 = s.AvgOdd;
                            break;
                        case 12:
                            data.Value12 = s.AvgOdd;
                            break;
                        case 13:
                            data.Value13 = s.AvgOdd;
                            break;
                        case 14:
                            data.Value14 = s.AvgOdd;
                            break;
                        case 15:
                            data.Value15 = s.AvgOdd;
                            break;
                        case 16:
                            data.Value16 = s.AvgOdd;
                            break;
                        case 17:
                            data.Value17 = s.AvgOdd;
                            break;
                        case 18:
                            data.Value18 = s.AvgOdd;
                            break;
                        case 19:
                            data.Value19 = s.AvgOdd;
                            break;
                        case 20:
                            data.Value20 = s.AvgOdd;
                            break;
                        case 21:
                            data.Value21 = s.AvgOdd;
                            break;
                        case 22:
                            data.Value22 = s.AvgOdd;
                            break;
                        case 23:
                            data.Value23 = s.AvgOdd;
                            break;
                        case 24:
                            data.Value24 = s.AvgOdd;
                            break;
                        case 25:
                            data.Value25 = s.AvgOdd;
                            break;
                        case 26:
                            data.Value26 = s.AvgOdd;
                            break;
                        case 27:
                            data.Value27 = s.AvgOdd;
                            break;
                        case 28:
                            data.Value28 = s.AvgOdd;
                            break;
                        case 29:
                            data.Value29 = s.AvgOdd;
                            break;
                        case 30:
                            data.Value30 = s.AvgOdd;
                            break;
                    }
                }

                chartData.Add(new KeyValuePair<int, LineData>(id, data));
                // Shifts the visible range by one per tick and pins the right edge to the newest
                // key. For example, after the tick that adds key 7 the maximum is 7, and the
                // minimum has risen by 7 from its starting value.
                this.xAxis.Minimum = this.xAxis.Minimum + 1;
                this.xAxis.Maximum = id;
                id++;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Stops sampling and drops the stored points. The null check covers a Close that comes
        /// before Loaded has created the collection. Only Loaded turns the timer back on.
        /// </summary>
        public void Close()
        {
            try
            {
                this.refreshChartTimer.IsEnabled = false;
                if (this.chartData != null)
                {
                    this.chartData.Clear();
                }
            }
            catch (Exception e)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), e);
            }
        }
    }

    /// <summary>
    /// Holds one chart point's y values, with one property per series position. Series reach these
    /// properties by name through "Value.Value&lt;n&gt;" binding paths.
    /// </summary>
    public class LineData
    {
        public double Value1 { get; set; }
        public double Value2 { get; set; }
        public double Value3 { get; set; }
        public double Value4 { get; set; }
        public double Value5 { get; set; }
        public double Value6 { get; set; }
        public double Value7 { get; set; }
        public double Value8 { get; set; }
        public double Value9 { get; set; }
        public double Value10 { get; set; }
        public double Value11 { get; set; }
        public double Value12 { get; set; }
        public double Value13 { get; set; }
        public double Value14 { get; set; }
        public double Value15 { get; set; }
        public double Value16 { get; set; }
        public double Value17 { get; set; }
        public double Value18 { get; set; }
        public double Value19 { get; set; }
        public double Value20 { get; set; }
        public double Value21 { get; set; }
        public double Value22 { get; set; }
        public double Value23 { get; set; }
        public double Value24 { get; set; }
        public double Value25 { get; set; }
        public double Value26 { get; set; }
        public double Value27 { get; set; }
        public double Value28 { get; set; }
        public double Value29 { get; set; }
        public double Value30 { get; set; }
    }
}
