/*
 * Charts, for one selection, the amounts matched on the back and lay sides every 500 ms, plus a
 * running 10-point average of each. A label shows the change in total matched volume since the
 * previous tick. Loaded creates the point collection, sets two default series colours, records the
 * starting total and starts the timer. Each tick reads the selection, appends one LineData point
 * and then zeroes the selection's last-matched fields, so the selection's state is shared with
 * whatever fills those fields. Close stops the timer and clears the points.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using System.Collections.Generic;

namespace OBRETIX.WPFApp.UserControls.Charts
{
    /// <summary>
    /// Logica di interazione per UCMatched.xaml
    /// </summary>
    public partial class UCMatched : UserControl
    {
        Factory wtFactory;
        Selection sel;
        bool hasHeader;
        int id;
        ObservableCollection<KeyValuePair<int, LineData>> chartData;
        DispatcherTimer refreshChartTimer;
        /// <summary>
        /// Holds the total matched at the previous tick. It is -1 until Loaded seeds it with the
        /// current total, so the first delta covers only the first interval.
        /// </summary>
        double lastVolume;

        public UCMatched(Factory wtFactory, Selection sel, bool hasHeader)
        {
            InitializeComponent();
            this.wtFactory = wtFactory;
            this.sel = sel;
            this.hasHeader = hasHeader;
            this.id = 1;
            this.lastVolume = -1;
            this.refreshChartTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500), IsEnabled = false };
            this.refreshChartTimer.Tick += new EventHandler(this.RefreshChartTimer_Tick);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.chartGrid.RowDefinitions[0].Height = new GridLength(hasHeader ? 25 : 0);
                this.chartData = new ObservableCollection<KeyValuePair<int, LineData>>();
                this.matchedPlot.DataContext = chartData;

                IList<Color> colors = new List<Color>
                {
                    (Color)ColorConverter.ConvertFromString("#78B6E3"),
                    (Color)ColorConverter.ConvertFromString("#F498AA")
                };

                this.matchedPlot.DefaultColors = colors;

                this.id = 1;
                this.lastVolume = sel.TotalAmountMatched;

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
                // The count is checked before the add, so the chart settles at 51 points.
                if (this.chartData.Count > 50)
                {
                    this.chartData.RemoveAt(0);
                }

                double deltaVolume = sel.TotalAmountMatched - lastVolume;
                lastVolume = sel.TotalAmountMatched;

                // Below 1000 the full N0 text is shown. Otherwise the last four characters are
                // cut: with a comma group separator, 12345 formats as "12,345", which leaves "12"
                // and is shown as "12 K".
                lastVolumeLabel.Content = deltaVolume < 1000 ? deltaVolume.ToString("N0") : deltaVolume.ToString("N0").Substring(0, deltaVolume.ToString("N0").Length - 4) + " K";

                LineData data = new LineData();

                data.Value1 = sel.LastAmoutMatchedBack;
                data.Value2 = sel.LastAmoutMatchedLay;
                data.Value3 = 0;
                data.Value4 = 0;

                // The averages use the 10 points stored before this one, and only once more than
                // 10 exist. With 11 stored, Skip(1) keeps the last 10 and their sum is divided by
                // 10. Until then Value3 and Value4 stay 0.
                if (this.chartData.Count > 10)
                {
                    data.Value3 = chartData.Skip(chartData.Count - 10).Sum(l => l.Value.Value1) / 10;
                    data.Value4 = chartData.Skip(chartData.Count - 10).Sum(l => l.Value.Value2) / 10;
                }

                chartData.Add(new KeyValuePair<int, LineData>(id, data));
                // Zeroed after sampling, so the next point holds only what these fields gather
                // between ticks.
                sel.LastAmoutMatchedBack = 0;
                sel.LastAmoutMatchedLay = 0;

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
        /// Stops sampling and clears the points. The null check covers a Close that comes before
        /// Loaded has run.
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
}
