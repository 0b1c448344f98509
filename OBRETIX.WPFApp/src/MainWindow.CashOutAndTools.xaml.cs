/*
 * Event handlers for the main window's cash-out panel, market tree, search box and toolbar icons.
 * Cash-out clicks read the Market bound to the clicked element and pass it to wtFactory, which
 * places cash-outs, locks or unlocks markets and cancels bets. Clicks on markets either bring an
 * already open window for that market to the front or open a new one of the type chosen in the
 * user options. The settings and home windows are single instances kept in fields: each handler
 * creates the window only when its field is null, and the window's Closed handler sets the field
 * back to null. Every handler catches its own exceptions and passes them to the logger with the
 * class and method name, so a click that fails does not reach the dispatcher.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using WT.Util;
using OBRETIX.WPFApp.Strings;
using OBRETIX.WPFApp.Util;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using Button = System.Windows.Forms.Button;
using System.Reflection;

namespace OBRETIX.WPFApp
{
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Cashes out every market in the cash-out list at once.
        /// </summary>
        private void cashOutTotal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // PlaceCashOut is not awaited, so the loop starts each market's cash-out without
                // waiting for the one before. An exception thrown synchronously by one call ends
                // the loop and skips the markets after it.
                foreach (Market m in wtFactory.CashOut.Markets)
                {
                    wtFactory.PlaceCashOut(m).Forget();
                }
            }
            catch (Exception ex)
            {
                // Log key is the declaring type's full name and the method name, joined by a
                // space. Every handler in this file builds it the same way.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Cashes out the single market whose list row holds the click.
        /// </summary>
        private void cashOutMarket_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The click can land on any element inside the row template, so the code walks up
                // the visual tree to the ListBoxItem and uses its DataContext. Clicks outside a
                // Market row do nothing.
                if (ToolBox.GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(ListBoxItem)) is ListBoxItem item && item.DataContext is Market)
                {
                    Market market = (Market)item.DataContext;
                    wtFactory.PlaceCashOut(market).Forget();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
            // This runs outside the try, so the event is marked handled even when the cash-out
            // call throws. That keeps the click from also reaching the list box's own row handler,
            // which opens or activates a window for the market.
            e.Handled = true;
        }

        /// <summary>
        /// The lock icon's DataContext is the row's Market, and clicking it asks the cash-out
        /// service to lock that market.
        /// </summary>
        private void cashOutMarketVisible_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The `is Market` test is also false for null, so the separate null check adds
                // nothing. Any other DataContext is ignored.
                if (sender is Image && ((Image)sender).DataContext != null && ((Image)sender).DataContext is Market)
                {
                    Market market = (Market)((Image)sender).DataContext;
                    wtFactory.CashOut.MarketLocked(market);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
            
        }

        /// <summary>
        /// Counterpart of the lock handler: clicking the locked icon hands the row's Market back to
        /// the cash-out service as unlocked.
        /// </summary>
        private void lockedCOMarketVisible_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is Image && ((Image)sender).DataContext != null && ((Image)sender).DataContext is Market)
                {
                    Market market = (Market)((Image)sender).DataContext;
                    wtFactory.CashOut.MarketUnlocked(market);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
           
        }

        /// <summary>
        /// Clicking a cash-out row focuses a window already showing that market, or opens one if
        /// none exists.
        /// </summary>
        private void cashOutMarketsListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (ToolBox.GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(ListBoxItem)) is ListBoxItem item && item.DataContext is Market)
                {
                    Market market = (Market)item.DataContext;
                    //event selected
                    if (gridWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                    {
                        // Count above was greater than zero, so FirstOrDefault finds a window
                        // here, and it is the first match in list order.
                        GridWindow window = gridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();

                        //Restore down if window is minimized.
                        if (window.WindowState == WindowState.Minimized)
                        {
                            window.WindowState = WindowState.Normal;
                        }

                        //Brings the window to the front of the screen.
                        window.Activate();
                    }
                    else if (ladderWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                    {
                        LadderWindow window = ladderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();

                        //Restore down if window is minimized.
                        if (window.WindowState == WindowState.Minimized)
                        {
                            window.WindowState = WindowState.Normal;
                        }

                        //Brings the window to the front of the screen.
                        window.Activate();
                    }
                    else if (multiBetWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                    {
                        MultiBetWindow window = multiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();

                        //Restore down if window is minimized.
                        if (window.WindowState == WindowState.Minimized)
                        {
                            window.WindowState = WindowState.Normal;
                        }

                        //Brings the window to the front of the screen.
                        window.Activate();
                    }
                    else if (chartWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                    {
                        ChartWindow window = chartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();

                        //Restore down if window is minimized.
                        if (window.WindowState == WindowState.Minimized)
                        {
                            window.WindowState = WindowState.Normal;
                        }

                        //Brings the window to the front of the screen.
                        window.Activate();
                    }
                    else if (marketsWindows.Count(l => l.EventId == market.EventId) > 0)
                    {
                        MarketsWindow window = marketsWindows.Where(l => l.EventId == market.EventId).FirstOrDefault();

                        //Restore down if window is minimized.
                        if (window.WindowState == WindowState.Minimized)
                        {
                            window.WindowState = WindowState.Normal;
                        }

                        //Brings the window to the front of the screen.
                        window.Activate();

                    }
                    else
                    {
                        // No window shows the market, so a new one is opened in the interface type
                        // from the user options. Here the Markets choice opens a MarketsWindow for
                        // the whole Market. Any enum value not listed opens nothing.
                        switch (wtFactory.UserOptions.InterfaceSelected)
                        {
                            case InterfacesEnum.Ladder:
                                OpenLadderWindow(market.Id, true, null);
                                break;

                            case InterfacesEnum.Grid:
                                OpenGridWindow(market.Id, true, null);
                                break;

                            case InterfacesEnum.Markets:
                                OpenMarketsWindow(market);
                                break;

                            case InterfacesEnum.MULTIBET:
                                OpenMultiBetWindow(market.Id, true, null);
                                break;

                            case InterfacesEnum.CHART:
                                OpenChartWindow(market.Id, true, null);
                                break;
                        }
                    }
                }

                // Inside the try, so an exception leaves the event unhandled.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
           
        }

        /// <summary>
        /// Clicking the details icon shows or hides the matched bets under a cash-out row and swaps
        /// the icon.
        /// </summary>
        private void ViewMatchedBetsCashOutMarketsListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The cast runs before any type check, so a sender that is not an Image throws and
                // is logged.
                if (((Image)sender).DataContext != null && ((Image)sender).DataContext is Market)
                {
                    Market market = (Market)((Image)sender).DataContext;
                    market.IsVisibleMatchedBets = !market.IsVisibleMatchedBets;
                    // Hiding matched bets also hides their average, so the average can never stay
                    // visible after a collapse. Showing them again leaves the average off until it
                    // is turned on.
                    if (!market.IsVisibleMatchedBets)
                    {
                        market.IsVisibleMatchedBetsAvg = false;
                    }
                    // The icon follows the new state: less_details while the bets are shown,
                    // more_details while they are hidden.
                    if (market.IsVisibleMatchedBets)
                    {
                        BitmapImage bi3 = new BitmapImage(new Uri("pack://application:,,,/Velnotix;component/Resources/less_details.png"));
                        ((Image)sender).Source = bi3;
                    }
                    else
                    {
                        BitmapImage bi3 = new BitmapImage(new Uri("pack://application:,,,/Velnotix;component/Resources/more_details.png"));
                        ((Image)sender).Source = bi3;
                    }
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same toggle as the icon handler, started from the row's text instead of the icon. The
        /// icon has to be found inside the row before it can be updated.
        /// </summary>
        private void ViewMatchedBetsCashOutMarketsListBoxTxt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (ToolBox.GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(ListBoxItem)) is ListBoxItem item && item.DataContext is Market)
                {
                    // Looks up the child Image named moreDetailsImage inside the row. If the
                    // template has no such image, the market state still toggles but no icon
                    // changes.
                    Image img = ToolBox.FindChild<Image>(item, "moreDetailsImage");
                    Market market = (Market)item.DataContext;
                    market.IsVisibleMatchedBets = !market.IsVisibleMatchedBets;
                    if (!market.IsVisibleMatchedBets)
                    {
                        market.IsVisibleMatchedBetsAvg = false;
                    }
                    if (img != null)
                    {
                        if (market.IsVisibleMatchedBets)
                        {
                            BitmapImage bi3 = new BitmapImage(new Uri("pack://application:,,,/Velnotix;component/Resources/less_details.png"));
                            img.Source = bi3;
                        }
                        else
                        {
                            BitmapImage bi3 = new BitmapImage(new Uri("pack://application:,,,/Velnotix;component/Resources/more_details.png"));
                            img.Source = bi3;
                        }
                    }

                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Turns the average-odds display on or off for the clicked row. It does not check or
        /// change IsVisibleMatchedBets.
        /// </summary>
        private void avgOddViewMatchedBetsCashOutMarketsListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (ToolBox.GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(ListBoxItem)) is ListBoxItem item && item.DataContext is Market)
                {
                    Market market = (Market)item.DataContext;
                    market.IsVisibleMatchedBetsAvg = !market.IsVisibleMatchedBetsAvg;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// A preview (tunneling) handler, so it runs before the tree item's own click handling. The
        /// home window's interface options menu is hidden on every click in the tree.
        /// </summary>
        private void treeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (homeWindow != null)
                {
                    homeWindow.HideInterfaceOptions();
                }

                if (sender is TreeViewItem && ((TreeViewItem)sender).DataContext is TreeItem)
                {
                    TreeItem item = (TreeItem)((TreeViewItem)sender).DataContext;
                    // Only unlocked items whose Type is exactly "MARKET" open a window. Locked
                    // markets and non-market nodes such as events are ignored here.
                    if (!item.IsLocked && item.Type == "MARKET")
                    {
                        switch (wtFactory.UserOptions.InterfaceSelected)
                        {
                            case InterfacesEnum.Ladder:
                                OpenLadderWindow(item.Id, true, null);
                                break;

                            // In the tree, the Markets interface choice opens a grid window for
                            // the market, unlike the cash-out list, which opens a MarketsWindow.
                            case InterfacesEnum.Grid:
                            case InterfacesEnum.Markets:
                                OpenGridWindow(item.Id, true, null);
                                break;

                            case InterfacesEnum.MULTIBET:
                                OpenMultiBetWindow(item.Id, true, null);
                                break;
                            case InterfacesEnum.CHART:
                                OpenChartWindow(item.Id, true, null);
                                break;
                        }
                    }
                }
                else if (sender is TreeViewItem && ((TreeViewItem)sender).DataContext is EventTypeFavorite)
                {
                    EventTypeFavorite item = (EventTypeFavorite)((TreeViewItem)sender).DataContext;
                    if (item.Children != null)
                    {
                        var count = item.Children.Count;
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Clears the search box and hides the cancel icon, then moves keyboard focus to the market
        /// tree.
        /// </summary>
        private void cancelSearchImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                searchTextBox.Text = string.Empty;
                cancelSearchImage.Visibility = Visibility.Hidden;
                marketsTreeView.Focus();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens the settings window, or brings it forward if it is already open.
        /// </summary>
        private void settings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (homeWindow != null)
                {
                    homeWindow.HideInterfaceOptions();
                }

                CloseWindows();
                // settingsWindow is null only before the first open or after the window has
                // closed, so at most one settings window exists at a time.
                if (settingsWindow == null)
                {
                    MenuItem item = null;
                    // The Windows menu item for settings is the one whose Tag is "2". It is
                    // checked while the window is open. Tag.ToString() is called on every MenuItem
                    // until the match is found.
                    foreach (object menu in windowsImage.ContextMenu.Items)
                    {
                        if (menu is MenuItem && ((MenuItem)menu).Tag.ToString() == "2")
                        {
                            item = (MenuItem)menu;
                            break;
                        }
                    }

                    //Create its instance
                    settingsWindow = new SettingsWindow(this,wtFactory);
                    //Event Handler to handle when window is closed##
                    settingsWindow.Closed += (s, ev) =>
                    {
                        try
                        {
                            //## Let us know that there is no instance..
                            settingsWindow = null;

                            //item can be null when is combined windows...
                            if (item != null)
                            {
                                item.IsChecked = false;
                            }
                        }
                        catch { }
                    };
                    // Show is not modal, so the handler returns at once and the menu item is
                    // checked right after the window appears.
                    settingsWindow.Show();
                    item.IsChecked = true;
                }
                else
                {
                    //Restore down if window is minimized.
                    if (settingsWindow.WindowState == WindowState.Minimized)
                    {
                        settingsWindow.WindowState = WindowState.Normal;
                    }

                    //Brings the window to the front of the screen.
                    settingsWindow.Activate();
                }


            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens an external web page in the default browser.
        /// </summary>
        private void accountDetails_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (homeWindow != null)
                {
                    homeWindow.HideInterfaceOptions();
                }

                // UseShellExecute is set to true so the OS shell opens the address. Without it,
                // .NET Core and later try to run the address as an executable, and that fails.
                Process.Start(new ProcessStartInfo("http://www.betfair.com") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Hides the home window's interface options and then opens the logs window.
        /// </summary>
        private void logger_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (homeWindow != null)
                {
                    homeWindow.HideInterfaceOptions();
                }

                OpenLogsWindow(0);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens the home window, or restores it if it already exists, and hides the toolbar icon
        /// that opens it.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (homeWindow == null)
                {
                    MenuItem item = null;
                    // The Windows menu item with Tag "0" stands for the home window. It is checked
                    // here and unchecked when the window closes.
                    foreach (object menu in windowsImage.ContextMenu.Items)
                    {
                        if (menu is MenuItem && ((MenuItem)menu).Tag.ToString() == "0")
                        {
                            item = (MenuItem)menu;
                            break;
                        }
                    }

                    if (item != null)
                    {
                        item.IsChecked = true;
                    }

                    homeWindow = new HomeWindow(this, wtFactory);
                    //Event Handler to handle when window is closed##
                    homeWindow.Closed += (s, ev) =>
                    {
                        try
                        {
                            //## Let us know that there is no instance..
                            homeWindow = null;

                            //item can be null when is combined windows...
                            if (item != null)
                            {
                                item.IsChecked = false;
                            }
                        }
                        catch { }
                    };
                    homeWindow.Show();

                    // When the grouped-windows menu item is checked, the windows are tiled across
                    // the screen work area in 320-pixel columns. Example: with a work area 1920
                    // wide, this window and the home window are each 1920 - 640 = 1280 wide. This
                    // window sits at x 0, the home window at x 320, and the tool window at x 1600
                    // with width 320.
                    if (itemGroupWindow.IsChecked)
                    {
                        if (toolWindow != null)
                        {
                            Height = SystemParameters.WorkArea.Height;
                            Width = SystemParameters.WorkArea.Width - 320 - 320;
                            Top = 0;
                            Left = 0;
                            WindowState = WindowState.Normal;

                            if (homeWindow != null)
                            {
                                homeWindow.Height = SystemParameters.WorkArea.Height;
                                homeWindow.Width = SystemParameters.WorkArea.Width - 320 - 320;
                                homeWindow.Top = 0;
                                homeWindow.Left = 320;
                                homeWindow.WindowState = WindowState.Normal;
                                // IsSnap is set on each window placed by this layout.
                                homeWindow.IsSnap = true;

                                toolWindow.Height = SystemParameters.WorkArea.Height;
                                toolWindow.Width = 320;
                                toolWindow.Top = 0;
                                toolWindow.Left = SystemParameters.WorkArea.Width - 320;
                                toolWindow.WindowState = WindowState.Normal;
                                toolWindow.IsSnap = true;
                            }
                        }
                        else
                        {
                            Height = SystemParameters.WorkArea.Height;
                            Width = SystemParameters.WorkArea.Width - 320 - 320;
                            Top = 0;
                            Left = 0;
                            WindowState = WindowState.Normal;

                            homeWindow.Height = SystemParameters.WorkArea.Height;
                            homeWindow.Width = SystemParameters.WorkArea.Width - 320 - 320;
                            homeWindow.Top = 0;
                            homeWindow.Left = 320;
                            homeWindow.WindowState = WindowState.Normal;
                            homeWindow.IsSnap = true;
                        }
                    }
                }

                // Runs for both a new and an existing home window. Show plus WindowState Normal
                // brings back a hidden or minimized one.
                homeWindow.Show();
                homeWindow.WindowState = WindowState.Normal;
                imgHomeWindow.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Logs out after a Yes/No confirmation, and only while a session is active.
        /// </summary>
        private void logout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Set first, so the click counts as handled even if the confirmation or the logout
                // throws.
                e.Handled = true;

                if (homeWindow != null)
                {
                    homeWindow.HideInterfaceOptions();
                }

                if (isLoggedIn)
                {
                    // GetValueOrDefault turns a null dialog result into false, so only an explicit
                    // yes logs out.
                    if (AddMessageWindow(Strings.Strings.Msg_18, Strings.Strings.Msg_19, MessageBoxButtons.YesNo).GetValueOrDefault())
                    {
                        Logout(false);
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Expands or collapses the tree item under the clicked text, but only while
        /// isFirstTimeSearch is true.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isFirstTimeSearch)
                {
                    if (ToolBox.GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(TreeViewItem)) is TreeViewItem item)
                    {
                        item.IsExpanded = !item.IsExpanded;
                    }
                }
                // Cleared after every click, so only the first click after the flag is set toggles
                // the item. Later clicks are left to the tree's normal behaviour.
                isFirstTimeSearch = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Cancels every bet the user has selected in the cash-out orders, one market at a time.
        /// </summary>
        private async void removeBets_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Market ids and bet ids are all collected before the first await, so the loops
                // over the order collections finish before any cancellation starts.
                List<MarketUtil> l = new List<MarketUtil>();

                foreach (Core.TO.Order.Event ev in wtFactory.CashOut.Orders)
                {
                    foreach (Core.TO.Order.Market m in ev.Markets)
                    {
                        // An order may repeat a BetId, so the list keeps each id once per market.
                        // A market with no selected orders still gets an entry with an empty list.
                        List<string> listBetIds = new List<string>();
                        foreach (Core.TO.Order.Order o in m.Orders.Where(order => order.Selected))
                        {
                            if (!listBetIds.Contains(o.BetId))
                            {
                                listBetIds.Add(o.BetId);
                            }
                        }
                        l.Add(new MarketUtil()
                        {
                            MarketId = m.Id,
                            BetIds = listBetIds
                        });
                    }
                }


                // Cancellations run one after another, each awaited before the next market starts.
                // An exception stops the rest and is logged below. Because the method is async
                // void, the catch is the only place its errors are handled.
                foreach (MarketUtil m in l)
                {
                    await wtFactory.CancelBets(m.MarketId, m.BetIds);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
