/*
 * Handles the main window's mouse and selection events and opens or reuses the per-market child
 * windows: grid, ladder, multi-bet, chart and event markets windows. When a market is picked from
 * an order icon or from the recent-markets list, the open-window lists are searched in a fixed
 * order and the first match is brought forward; otherwise a new window of the kind chosen in the
 * user options is opened. Each Open method puts a tagged entry at the top of windowsImage's
 * context menu, creates the window and hooks its Closed event to undo that registration and close
 * the market. It then shows the window, applies an optional saved position and adds it to its
 * list. Other handlers switch panels, save a PNG capture of this window, refresh recent markets
 * and snap the home and tool windows beside this one, and failures are logged through
 * wtFactory.Logger rather than propagated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using OBRETIX.Core.TO.Order;
using WT.Util;
using OBRETIX.WPFApp.Strings;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Click on a market icon in the orders list. Only a sender whose DataContext is an
        /// Order.Market is acted on; for anything else the method returns without marking the event
        /// handled.
        /// </summary>
        private void orderMarket_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Image im = (Image)sender;
                if (im != null && im.DataContext is OBRETIX.Core.TO.Order.Market)
                {
                    var market = (OBRETIX.Core.TO.Order.Market)im.DataContext;
                    // Finds the cash-out order whose Markets collection contains this market. Its
                    // Id is the event key used to look up a markets window, and its Id and
                    // StartDate are passed when a new markets window is opened.
                    var eventBetfair = wtFactory.CashOut.Orders.FirstOrDefault(l => l.Markets.Contains(market));

                    // Lookup order is grid, ladder, multi-bet, chart, then markets window. The
                    // first kind that has a window for this market id wins, so a market open in
                    // both a grid and a ladder brings only the grid forward.
                    if (gridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                    {
                        var winGrid = gridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                        // Activate does not restore a minimized window, so its state is set back
                        // to Normal before activating; the same step repeats in each branch below.
                        if (winGrid.WindowState == WindowState.Minimized)
                        {
                            winGrid.WindowState = WindowState.Normal;
                        }
                        winGrid.Activate();
                    }
                    else if (ladderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                    {
                        var winLadder = ladderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                        if (winLadder.WindowState == WindowState.Minimized)
                        {
                            winLadder.WindowState = WindowState.Normal;

                        }
                        winLadder.Activate();
                    }
                    else if (multiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                    {
                        var winMultiBet = multiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                        if (winMultiBet.WindowState == WindowState.Minimized)
                        {
                            winMultiBet.WindowState = WindowState.Normal;

                        }
                        winMultiBet.Activate();
                    }

                    else if (chartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                    {
                        var winChart = chartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                        if (winChart.WindowState == WindowState.Minimized)
                        {
                            winChart.WindowState = WindowState.Normal;

                        }
                        winChart.Activate();
                    }
                    else if (marketsWindows.Where(l => l.EventId == eventBetfair.Id).Count() > 0)
                    {
                        var winMarket = marketsWindows.Where(l => l.EventId == eventBetfair.Id).FirstOrDefault();
                        if (winMarket.WindowState == WindowState.Minimized)
                        {
                            winMarket.WindowState = WindowState.Normal;

                        }
                        winMarket.Activate();
                    }
                    else
                    {
                        // No open window matched, so the interface chosen in the user options
                        // decides which kind to open. Each is activated and gets a null position,
                        // keeping its default placement; an enum value not listed here opens
                        // nothing.
                        switch (wtFactory.UserOptions.InterfaceSelected)
                        {
                            case InterfacesEnum.Ladder:

                                OpenLadderWindow(market.Id, true, null);
                                break;
                            case InterfacesEnum.Grid:

                                OpenGridWindow(market.Id, true, null);
                                break;
                            case InterfacesEnum.Markets:

                                // A markets window covers the whole event, so it is opened with
                                // the order's Id and StartDate rather than the market id.
                                OpenMarketsWindow(eventBetfair.Id, eventBetfair.StartDate, true, null);
                                break;
                            case InterfacesEnum.MULTIBET:
                                OpenMultiBetWindow(market.Id, true, null);
                                break;
                            case InterfacesEnum.CHART:
                                OpenChartWindow(market.Id, true, null);

                                break;
                        }
                    }
                    // Marked handled only when a market was processed, which stops the click
                    // routing on to parent elements.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // The log entry names the reflected type's full name and this method's name; the
                // exception is swallowed so the UI event handler returns normally. Every handler
                // in this class logs the same way.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private async void refresh_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }




        /// <summary>
        /// Toggling Topmost on and then off raises a window above other applications without
        /// leaving it pinned on top. The home and tool windows are raised first and this window
        /// last, so this one ends in front.
        /// </summary>
        private void BaseWindow_Activated(object sender, EventArgs e)
        {
            try
            {
                if (homeWindow != null)
                {
                    homeWindow.Topmost = true;
                    homeWindow.Topmost = false;
                }
                if (toolWindow != null)
                {
                    toolWindow.Topmost = true;
                    toolWindow.Topmost = false;
                }
                if (this != null)
                {
                    Topmost = true;
                    Topmost = false;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }



        private void closeErrorBetfair_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clears the shared CashOut error-visibility flag; TextBlock_MouseLeftButtonDown_1
                // clears the same flag from a second element.
                wtFactory.CashOut.IsBetfairErrorsVisible = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void TextBlock_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                wtFactory.CashOut.IsBetfairErrorsVisible = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void closeVendorIdChck_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Swaps which of the two user panels is visible;
                // vendorClientIdChck_MouseLeftButtonDown does the reverse. Hidden keeps each
                // panel's layout space reserved, unlike Collapsed.
                gridUserVenderApi.Visibility = Visibility.Hidden;
                gridUser.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void vendorClientIdChck_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                gridUserVenderApi.Visibility = Visibility.Visible;
                gridUser.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private async void imgRefreshMarket_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The loading overlay is shown and its animation rewound to position zero so it starts
            // from the first frame each time.
            loadingGrid.Visibility = Visibility.Visible;
            loadingGif.Position = TimeSpan.FromSeconds(0);
            loadingGif.Play();
            try
            {
                // Clears the search text and hides the cancel icon beside it.
                searchTextBox.Text = string.Empty;
                cancelSearchImage.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
            // Placed after the try/catch so the overlay is stopped and hidden even when clearing
            // the search throws.
            loadingGif.Stop();
            loadingGrid.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Screen Capture
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void screenCapture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //ScreenCapture
            try
            {
                // Declared outside the inner try so the finally block can dispose the bitmap
                // whether saving succeeds, fails or the dialog is cancelled.
                System.Drawing.Bitmap screenshot = null;
                try
                {
                    // Window bounds are doubles; Convert.ToInt32 rounds to the nearest integer
                    // with halves going to even, so a Left of 100.5 becomes 100 and 101.5 becomes
                    // 102 in the capture rectangle.
                    int left = Convert.ToInt32(Left);
                    int top = Convert.ToInt32(Top);
                    int width = Convert.ToInt32(Width);
                    int height = Convert.ToInt32(Height);

                    screenshot = Util.ScreenCapture.CaptureScreen(new System.Drawing.Rectangle(left, top, width, height));
                    var savefiledialog = new System.Windows.Forms.SaveFileDialog();
                    savefiledialog.Filter = "Png Image|*.png";
                    savefiledialog.Title = "Save an Image File";
                    // Default name is a fixed prefix, the date as yyyy-MM-dd and the time as
                    // HHmmss. DateTime.Now is read separately for each part.
                    savefiledialog.FileName = string.Format("Evvotro_{0}_{1}", DateTime.Now.ToString("yyyy-MM-dd"), DateTime.Now.ToString("HHmmss"));
                    // With a configured folder that exists, the PNG is written there directly with
                    // ".png" appended and no dialog appears; otherwise the user picks a path in
                    // the save dialog, and Cancel saves nothing.
                    if (wtFactory.UserOptions.DefaultPrintScreenFolder != null
                        && wtFactory.UserOptions.DefaultPrintScreenFolder != string.Empty
                        && Directory.Exists(wtFactory.UserOptions.DefaultPrintScreenFolder))
                    {

                        screenshot.Save(wtFactory.UserOptions.DefaultPrintScreenFolder + "\\" + savefiledialog.FileName + ".png", System.Drawing.Imaging.ImageFormat.Png);
                    }
                    else
                    {
                        if (savefiledialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {

                            screenshot.Save(savefiledialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
                        }
                    }
                }
                catch (Exception ex)
                {
                    wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
                }
                finally
                {
                    // Releases the GDI+ bitmap on every path once it has been created.
                    if (screenshot != null)
                    {
                        screenshot.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);

            }
            // Set even after a logged failure, so the click never routes further.
            e.Handled = true;
        }

        private void expireTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // UseShellExecute lets the shell open the address with the default handler; on .NET
            // Core and later it defaults to false, and starting a URL then fails.
            Process.Start(new ProcessStartInfo("https://www.store.example/store") { UseShellExecute = true });
        }

        private void logs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                OpenLogsWindow(3);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// Choosing a recent market opens or reuses its window. The selection is reset to -1
        /// afterwards so the same entry can be chosen again; that reset raises this handler once
        /// more, and the -1 check returns at once.
        /// </summary>
        private void RecentMarkets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (recentMarketsListBox.SelectedIndex != -1)
                {

                    // The ListBox index is used as a position into wtFactory.RecentFilter.Markets
                    // through ElementAt, so the list and that collection must stay in the same
                    // order.
                    if (((ListBox)sender).DataContext != null && wtFactory.RecentFilter.Markets.Count > 0
                        && wtFactory.RecentFilter.Markets.ElementAt(recentMarketsListBox.SelectedIndex) != null
                        && wtFactory.RecentFilter.Markets.ElementAt(recentMarketsListBox.SelectedIndex) != null)
                    {

                        var market = wtFactory.RecentFilter.Markets.ElementAt(recentMarketsListBox.SelectedIndex);
                        // Only markets not in CLOSED status are opened; for a closed one a message
                        // window is shown instead.
                        if (market.Status != MarketStatus.CLOSED)
                        {
                            // Same lookup order as orderMarket_MouseLeftButtonDown, read through
                            // the GridWindows, LadderWindows and related properties; the markets
                            // window is matched on the market's own EventId.
                            if (GridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                            {
                                var winGrid = GridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                if (winGrid.WindowState == WindowState.Minimized)
                                {
                                    winGrid.WindowState = WindowState.Normal;
                                }
                                winGrid.Activate();
                            }
                            else if (LadderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                            {
                                var winLadder = LadderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                if (winLadder.WindowState == WindowState.Minimized)
                                {
                                    winLadder.WindowState = WindowState.Normal;

                                }
                                winLadder.Activate();
                            }
                            else if (MultiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                            {
                                var winMultiBet = MultiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                if (winMultiBet.WindowState == WindowState.Minimized)
                                {
                                    winMultiBet.WindowState = WindowState.Normal;

                                }
                                winMultiBet.Activate();
                            }
                            else if (ChartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                            {
                                var winChart = ChartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                if (winChart.WindowState == WindowState.Minimized)
                                {
                                    winChart.WindowState = WindowState.Normal;

                                }
                                winChart.Activate();
                            }
                            else if (MarketsWindows.Where(l => l.EventId == market.EventId).Count() > 0)
                            {
                                var winMarket = MarketsWindows.Where(l => l.EventId == market.EventId).FirstOrDefault();
                                if (winMarket.WindowState == WindowState.Minimized)
                                {
                                    winMarket.WindowState = WindowState.Normal;
                                }
                                winMarket.Activate();
                            }
                            else
                            {
                                switch (wtFactory.UserOptions.InterfaceSelected)
                                {
                                    case InterfacesEnum.Ladder:

                                        OpenLadderWindow(market.Id, true, null);
                                        break;
                                    case InterfacesEnum.Grid:

                                        OpenGridWindow(market.Id, true, null);
                                        break;
                                    case InterfacesEnum.Markets:

                                        // The recent market carries its own EventId and BFDate, so
                                        // no order lookup is needed to open its markets window.
                                        OpenMarketsWindow(market.EventId, market.BFDate, true, null);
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
                        else
                        {
                            // Shows a message with an OK button when the chosen market is closed.
                            AddMessageWindow(Strings.Strings.Home_65, Strings.Strings.Home_66, System.Windows.Forms.MessageBoxButtons.OK);
                        }

                    }
                    // Runs whether or not a window was opened, clearing the highlight in the list.
                    recentMarketsListBox.SelectedIndex = -1;



                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void ImgRefresRecentMarket_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Refreshing is left entirely to wtFactory.
                wtFactory.RefreshRecentMarkets();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Snaps the group to the current screen's working area: this window on the left at full
        /// maxHeight, the home window to its right filling the rest of maxWidth, and the tool
        /// window to the right of that. Example: maxWidth 1920, this Width 300, tool Width 400
        /// gives a home Width of 1920 - (300 + 400) = 1220, a home Left of screen left + 300 and a
        /// tool Left of screen left + 1520.
        /// </summary>
        public void GroupWindows()
        {
            try
            {
                var currentScreen = Util.WindowHelpers.CurrentScreen(this);
                Height = maxHeight;
                Top = currentScreen.WorkingArea.Top;
                Left = currentScreen.WorkingArea.Left;

                // This window's caption buttons are collapsed while the group is snapped.
                pinWindow.Visibility = Visibility.Collapsed;
                MinimizeWindow.Visibility = Visibility.Collapsed;
                MaximizeWindow.Visibility = Visibility.Collapsed;
                closeWindow.Visibility = Visibility.Collapsed;


                if (homeWindow != null)
                {
                    // CanMinimize removes the resize border, so the snapped sizes set here can't
                    // be dragged; IsSnap is set on each grouped window.
                    homeWindow.ResizeMode = ResizeMode.CanMinimize;
                    homeWindow.IsSnap = true;
                    homeWindow.Top = Top;
                    homeWindow.Left = Left + Width;


                    homeWindow.Height = Height;

                    // Returns the window to Normal so the bounds set above apply even if it was
                    // minimized or maximized.
                    homeWindow.WindowState = WindowState.Normal;

                    if (toolWindow != null)
                        homeWindow.Width = maxWidth - (Width + toolWindow.Width);
                    else
                        homeWindow.Width = maxWidth - Width;

                    // The home window's caption buttons are collapsed only when a tool window also
                    // exists.
                    if (toolWindow != null)
                    {
                        homeWindow.pinWindow.Visibility = Visibility.Collapsed;
                        homeWindow.MinimizeWindow.Visibility = Visibility.Collapsed;
                        homeWindow.MaximizeWindow.Visibility = Visibility.Collapsed;
                        homeWindow.closeWindowIcon.Visibility = Visibility.Collapsed;
                    }

                }

                if (toolWindow != null)
                {
                    toolWindow.pinWindow.Visibility = Visibility.Collapsed;
                    toolWindow.ResizeMode = ResizeMode.CanMinimize;
                    toolWindow.IsSnap = true;
                    toolWindow.Top = Top;
                    // The tool window's Left uses the home Width computed above, so the home
                    // window must be sized first.
                    if (homeWindow != null)
                        toolWindow.Left = Left + Width + homeWindow.Width;
                    else
                        toolWindow.Left = Left + Width;


                    toolWindow.Height = Height;

                    toolWindow.WindowState = WindowState.Normal;
                }
                // This window also loses its resize border, matching the other grouped windows.
                ResizeMode = ResizeMode.CanMinimize;





            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Both Market-based overloads read the market's EventId and BFDate and delegate to the
        /// string overload; this one opens the window activated and with no saved position.
        /// </summary>
        public void OpenMarketsWindow(OBRETIX.Core.TO.Market market)
        {
            OpenMarketsWindow(market.EventId, market.BFDate, true, null);

        }
        public void OpenMarketsWindow(OBRETIX.Core.TO.Market market, bool isActivated, WindowPosition windowPosition)
        {
            OpenMarketsWindow(market.EventId, market.BFDate, isActivated, windowPosition);

        }

        /// <summary>
        /// Registers a context-menu entry tagged "e_" plus the event id, then creates and shows the
        /// window; the entry is removed again when the window closes.
        /// </summary>
        public void OpenMarketsWindow(string eventId, DateTime startDate, bool isActivated, WindowPosition windowPosition)
        {
            try
            {
                var firstMenu = windowsImage.ContextMenu.Items.GetItemAt(0);

                // A first item tagged "0" means no window entries sit above it yet, so a separator
                // is inserted to divide window entries from the items below.
                if (firstMenu is MenuItem && ((MenuItem)firstMenu).Tag.ToString().Equals("0"))
                {
                    windowsImage.ContextMenu.Items.Insert(0, new Separator());
                }

                MenuItem menu = new MenuItem();
                menu.Header = Strings.Strings.Home_45;
                // The tag prefix and event id let AddMarketsWindowMenuItem find this entry later.
                menu.Tag = "e_" + eventId;
                menu.IsCheckable = false;
                menu.Click += MenuItem_Click;
                windowsImage.ContextMenu.Items.Insert(0, menu);

                var marketsWindow = new MarketsWindow(this, wtFactory, eventId, startDate);

                // Closed handler: drops the window from the list, closes each market of its event
                // and clears that collection, then removes the menu entry and the separator if it
                // is now first, which means no window entries remain. Any exception in here is
                // swallowed.
                marketsWindow.Closed += (s, ev) =>
                {
                    try
                    {

                        marketsWindows.Remove(marketsWindow);
                        if (marketsWindow.BetfairEvent != null)
                        {
                            foreach (var item in marketsWindow.BetfairEvent.Markets)
                            {
                                CloseMarket(item);
                            }
                            marketsWindow.BetfairEvent.Markets.Clear();
                        }

                        marketsWindow = null;
                        windowsImage.ContextMenu.Items.Remove(menu);
                        var obj = windowsImage.ContextMenu.Items.GetItemAt(0);

                        if (obj is Separator)
                        {
                            windowsImage.ContextMenu.Items.Remove(obj);
                        }
                    }
                    catch { }
                };
                marketsWindow.Show();
                marketsWindow.ShowActivated = isActivated;

                // A saved position replaces the placement set by Show; null leaves that placement
                // as it is.
                if (windowPosition != null)
                {
                    marketsWindow.Top = windowPosition.Top;
                    marketsWindow.Left = windowPosition.Left;
                    marketsWindow.Height = windowPosition.Height;
                    marketsWindow.Width = windowPosition.Width;
                }
                // Added to the list last, so the reuse lookups in the click handlers find it only
                // after it has been shown.
                marketsWindows.Add(marketsWindow);



            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Updates the markets-window entry whose tag is "e_" plus marketId: the header becomes the
        /// label, a colon and the name, and the icon becomes a 15 by 15 image from marketIcon. With
        /// no matching entry nothing changes.
        /// </summary>
        public void AddMarketsWindowMenuItem(string marketId, string name, string marketIcon)
        {
            try
            {
                MenuItem menu = null;
                foreach (var obj in windowsImage.ContextMenu.Items)
                {
                    if (obj is MenuItem && ((MenuItem)obj).Tag != null && ((MenuItem)obj).Tag.ToString() == "e_" + marketId)
                    {
                        menu = (MenuItem)obj;
                        break;
                    }
                }

                if (menu != null)
                {
                    menu.Header = $"{Strings.Strings.Home_45}: {name}";
                    // The icon path is resolved inside the Velnotix component assembly through a
                    // pack URI.
                    BitmapImage btmapImage2 = new BitmapImage(new Uri(string.Format("pack://application:,,,/Velnotix;component/{0}", marketIcon)));
                    menu.Icon = new Image { Source = btmapImage2, Height = 15, Width = 15 };
                    // Freezing makes the bitmap read-only, which lets WPF skip change tracking and
                    // share it across threads.
                    btmapImage2.Freeze();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }

        }
        /// <summary>
        /// These overloads build the id from EventId, "|" and MarketType, so a grid window opened
        /// from a Core.TO.Market is keyed by event and market type rather than by a market id.
        /// </summary>
        public void OpenGridWindow(OBRETIX.Core.TO.Market market)
        {
            OpenGridWindow(market.EventId + "|" + market.MarketType, true, null);
        }
        public void OpenGridWindow(OBRETIX.Core.TO.Market market, bool isActivated, WindowPosition windowPoisition)
        {
            OpenGridWindow(market.EventId + "|" + market.MarketType, isActivated, windowPoisition);
        }
        /// <summary>
        /// Same flow as the string OpenMarketsWindow, with tag prefix "g_". Its Closed handler
        /// removes the menu entry and any leading separator first, then drops the window from
        /// gridWindows and calls CloseMarket on its Market.
        /// </summary>
        public void OpenGridWindow(string marketId, bool isActivated, WindowPosition windowPosition)
        {
            MenuItem menu;
            GridWindow gridWindow;
            try
            {
                var firstMenu = windowsImage.ContextMenu.Items.GetItemAt(0);

                if (firstMenu is MenuItem && ((MenuItem)firstMenu).Tag.ToString().Equals("0"))
                {
                    windowsImage.ContextMenu.Items.Insert(0, new Separator());
                }

                menu = new MenuItem();
                menu.Header = Strings.Strings.Home_41;
                menu.Tag = "g_" + marketId;
                menu.IsCheckable = false;
                menu.Click += MenuItem_Click;
                windowsImage.ContextMenu.Items.Insert(0, menu);

                gridWindow = new GridWindow(this, wtFactory, marketId);

                gridWindow.Closed += (s, ev) =>
                {
                    try
                    {
                        windowsImage.ContextMenu.Items.Remove(menu);
                        var obj = windowsImage.ContextMenu.Items.GetItemAt(0);

                        if (obj is Separator)
                        {
                            windowsImage.ContextMenu.Items.Remove(obj);
                        }
                        gridWindows.Remove(gridWindow);
                        CloseMarket(gridWindow.Market);
                        gridWindow = null;
                    }
                    catch { }
                };
                gridWindow.Show();
                gridWindow.ShowActivated = isActivated;

                if (windowPosition != null)
                {
                    gridWindow.Top = windowPosition.Top;
                    gridWindow.Left = windowPosition.Left;
                    gridWindow.Height = windowPosition.Height;
                    gridWindow.Width = windowPosition.Width;
                }
                gridWindows.Add(gridWindow);


            }
            catch (Exception ex)
            {
                // A failure anywhere before the final Add leaves the window out of gridWindows, so
                // later lookups won't reuse it.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
