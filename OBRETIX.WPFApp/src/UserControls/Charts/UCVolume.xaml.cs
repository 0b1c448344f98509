/*
 * Plots, for one selection, how much total matched volume was added in each 500 ms interval, as a
 * rolling series that settles at 51 points, and shows the latest increment in a label. Loaded
 * makes the volume grid visible, creates the collection, seeds the previous total from the
 * selection and starts the timer. Each tick computes the difference, appends it under a running
 * key and scrolls the x axis. A left-click on the menu image opens its context menu, and Close
 * stops the timer and clears the points.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using OBRETIX.Core;
using OBRETIX.Core.TO;

namespace OBRETIX.WPFApp.UserControls.Charts
{
    /// <summary>
    /// Logica di interazione per UCVolume.xaml
    /// </summary>
    public partial class UCVolume : UserControl
    {
        Factory wtFactory;
        Selection sel;
        bool hasHeader;
        int volumeId;
        /// <summary>
        /// Holds the previous tick's total, seeded by Loaded, so each point is an increment and not
        /// a running total.
        /// </summary>
        double lastVolume;
        ObservableCollection<KeyValuePair<int, double>> volume;
        DispatcherTimer refreshChartTimer;

        public UCVolume(Factory wtFactory, Selection sel, bool hasHeader)
        {
            InitializeComponent();
            this.wtFactory = wtFactory;
            this.sel = sel;
            this.hasHeader = hasHeader;
            this.volumeId = 0;
            this.lastVolume = -1;

            this.refreshChartTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500), IsEnabled = false };
            this.refreshChartTimer.Tick += new EventHandler(this.RefreshChartTimer_Tick);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.chartGrid.RowDefinitions[0].Height = new GridLength(hasHeader ? 25 : 0);
                this.volumeGrid.Visibility = Visibility.Visible;

                this.volume = new ObservableCollection<KeyValuePair<int, double>>();
                this.volumePlot.DataContext = volume;

                this.volumeId = 1;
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
                if (this.volume.Count > 50)
                {
                    this.volume.RemoveAt(0);
                }

                // Takes the difference from the last tick: totals of 5000 then 5750 give 750. The
                // current total then becomes the baseline for the next tick.
                double deltaVolume = sel.TotalAmountMatched - lastVolume;
                lastVolume = sel.TotalAmountMatched;

                // Below 1000 the full N0 text is shown. Otherwise the last four characters are
                // cut, which with a one-character group separator removes the final group and its
                // separator, so 1,234,567 becomes "1,234 K".
                lastVolumeLabel.Content = deltaVolume < 1000 ? deltaVolume.ToString("N0") : deltaVolume.ToString("N0").Substring(0, deltaVolume.ToString("N0").Length - 4) + " K";

                volume.Add(new KeyValuePair<int, double>(volumeId, deltaVolume));
                this.volumeAxisX.Minimum = this.volumeAxisX.Minimum + 1;
                this.volumeAxisX.Maximum = volumeId;
                volumeId++;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens the image's context menu on a left-click, giving it the image's DataContext first.
        /// Marking the event handled keeps it from reaching parent handlers.
        /// </summary>
        private void Menu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image label = sender as Image;
            label.ContextMenu.DataContext = label.DataContext;
            label.ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Stops sampling and clears the points. The null check covers a Close that comes before
        /// Loaded has created the collection.
        /// </summary>
        public void Close()
        {
            try
            {
                this.refreshChartTimer.IsEnabled = false;
                if (this.volume != null)
                {
                    this.volume.Clear();
                }
            }
            catch (Exception e)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), e);
            }
        }
    }
}
