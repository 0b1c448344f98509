/*
 * Shows one highlighted market card and opens that market in the user's preferred trading window
 * when its bet button is clicked. The highlight is tracked by the ZindexMarketsHighlighted flag on
 * the factory's HighlightMarkets list, where the value 1 marks the current item. The constructor
 * moves that flag to the entry at the given index and binds the data context, and the click
 * handler opens whichever entry carries the flag at click time.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using OBRETIX.Core.TO;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Lógica interna para HighlightMarketsUserControl.xaml
    /// </summary>
    public partial class HighlightMarketsUserControl : UserControl
    {
        Core.Factory wtFactory = null;
        MainWindow mainWindow = null;
        /// <summary>
        /// Position in wtFactory.HighlightMarkets whose entry receives the highlight flag at
        /// construction.
        /// </summary>
        int index = 0;
        public HighlightMarketsUserControl(Core.Factory wtFactory, MainWindow mainWindow, int index)
        {
            InitializeComponent();
            this.wtFactory = wtFactory;
            this.mainWindow = mainWindow;
            this.index = index;

            this.DataContext = drawNewMarket(this.index);
        }

        /// <summary>
        /// Clears the flag on the item currently marked 1, sets it on the item at index, and
        /// returns the item that had been marked. If no item is marked, nothing changes and null is
        /// returned; an out-of-range index throws after the old flag is cleared, which is logged
        /// and yields null.
        /// </summary>
        private MarketInfo drawNewMarket(int index)
        {
            try
            {
                MarketInfo highlighted = this.wtFactory.HighlightMarkets.FirstOrDefault(l => l.ZindexMarketsHighlighted == 1);
                if (highlighted != null)
                {
                    highlighted.ZindexMarketsHighlighted = 0;
                    this.wtFactory.HighlightMarkets[index].ZindexMarketsHighlighted = 1;
                    return highlighted;
                }
                return null;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
                return null;
            }
        }

        /// <summary>
        /// Hides the home window's interface options first, then opens the flagged market in the
        /// window type chosen in user options. The Markets view is keyed by event id and date, the
        /// others by market id, and unlisted interface values open nothing.
        /// </summary>
        private void betNowBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.mainWindow.HomeWindow.HideInterfaceOptions();

                MarketInfo info = this.wtFactory.HighlightMarkets.FirstOrDefault(l => l.ZindexMarketsHighlighted == 1);
                if (info != null)
                {
                    switch (this.wtFactory.UserOptions.InterfaceSelected)
                    {
                        case InterfacesEnum.Ladder:
                            this.mainWindow.OpenLadderWindow(info.Id, true, null);
                            break;
                        case InterfacesEnum.Grid:
                            this.mainWindow.OpenGridWindow(info.Id, true, null);
                            break;
                        case InterfacesEnum.Markets:
                            this.mainWindow.OpenMarketsWindow(info.EventId, info.BFDate, true, null);
                            break;
                        case InterfacesEnum.MULTIBET:
                            this.mainWindow.OpenMultiBetWindow(info.Id, true, null);
                            break;
                        case InterfacesEnum.CHART:
                            this.mainWindow.OpenChartWindow(info.Id, true, null);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Any click on the card closes the home window's interface options, when a home window
        /// exists.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.mainWindow.HomeWindow != null)
                    this.mainWindow.HomeWindow.HideInterfaceOptions();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
