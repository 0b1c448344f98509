/*
 * Plots one selection's Wom value as a rolling line sampled every 500 ms, drawn in a single
 * default gray, and mirrors its WomText and WomColor in a label. Loaded creates the collection,
 * sets the colour and starts the timer. Each tick updates the label, appends the current value
 * under a running key and scrolls the x axis. A left-click on the menu image opens its context
 * menu with the image's DataContext, and Close stops the timer and clears the points.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using System.Collections.Generic;

namespace OBRETIX.WPFApp.UserControls.Charts
{
    /// <summary>
    /// Logica di interazione per UCWom.xaml
    /// </summary>
    public partial class UCWom : UserControl
    {
        Factory wtFactory;
        Selection sel;
        bool hasHeader;
        /// <summary>
        /// Key of the next point. Loaded resets it to 1, and each tick increases it by one and uses
        /// it as the x axis maximum.
        /// </summary>
        int womId;
        ObservableCollection<KeyValuePair<int, double>> wom;
        DispatcherTimer refreshChartTimer;

        public UCWom(Factory wtFactory, Selection sel, bool hasHeader)
        {
            InitializeComponent();
            this.wtFactory = wtFactory;
            this.sel = sel;
            this.hasHeader = hasHeader;
            this.womId = 0;

            this.refreshChartTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500), IsEnabled = false };
            this.refreshChartTimer.Tick += new EventHandler(this.RefreshChartTimer_Tick);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.chartGrid.RowDefinitions[0].Height = new GridLength(hasHeader ? 25 : 0);

                this.wom = new ObservableCollection<KeyValuePair<int, double>>();
                this.womPlot.DataContext = wom;

                IList<Color> colors = new List<Color>
                {
                    Colors.Gray,
                };

                this.womPlot.DefaultColors = colors;

                this.womId = 1;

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
                // The count is checked before the add, so the series settles at 101 points.
                if (this.wom.Count > 100)
                {
                    this.wom.RemoveAt(0);
                }

                womLabel.Content = sel.WomText;
                // WomColor is converted to a brush on every tick. If the conversion throws, the
                // catch logs it and this tick adds no point, because the add comes after.
                womLabel.Foreground = (Brush)new BrushConverter().ConvertFrom(sel.WomColor);

                wom.Add(new KeyValuePair<int, double>(womId, sel.Wom));
                this.womAxisX.Minimum = this.womAxisX.Minimum + 1;
                this.womAxisX.Maximum = womId;
                womId++;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens the image's context menu on a left-click, giving it the image's DataContext first,
        /// and marks the event handled so parent handlers don't also react.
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
        /// Loaded has run.
        /// </summary>
        public void Close()
        {
            try
            {
                this.refreshChartTimer.IsEnabled = false;
                if (this.wom != null)
                {
                    this.wom.Clear();
                }
            }
            catch (Exception e)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), e);
            }
        }
    }
}
