/*
 * Manages the secondary windows that MainWindow opens for a market, and the context menu of
 * windowsImage that lists them. Each Open*Window method inserts a tagged MenuItem at the top of
 * that menu, shows the window, applies an optional saved position and adds the window to a
 * per-kind list. The window's Closed handler undoes those steps and, for the kinds bound to a
 * market, calls CloseMarket. The matching Add*WindowMenuItem methods later find the entry by its
 * tag and fill in its header and icon. The file also resets the window layout, shows message
 * dialogs and the logs window, and reads browser details from the registry, logging most failures
 * through wtFactory.Logger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using OBRETIX.Core;
using OBRETIX.Core.TO;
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
        /// Finds the grid window's menu entry, tagged "g_" plus the market id, and gives it its
        /// full header and icon once the market's name and icon are known. If no entry carries that
        /// tag, nothing changes. For market id "E1|T1" the entry looked for is tagged "g_E1|T1".
        /// </summary>
        public void AddGridWindowMenuItem(string marketId, string name, string market, string marketIcon)
        {
            try
            {
                MenuItem menuItem = null;

                // Separators and untagged items are skipped by the type and null checks. The scan
                // stops at the first match, so if two entries share a tag only the one nearest the
                // top is updated.
                foreach (var mi in windowsImage.ContextMenu.Items)
                {
                    if (mi is MenuItem && ((MenuItem)mi).Tag != null && ((MenuItem)mi).Tag.ToString() == "g_" + marketId)
                    {
                        menuItem = (MenuItem)mi; break;
                    }
                }

                if (menuItem != null)
                {
                    // The header reads "label: name - market", with the label taken from the
                    // localized string table.
                    menuItem.Header = string.Format("{0}: {1} - {2}", Strings.Strings.Home_41, name, market);
                    // marketIcon is a path inside the application's resource assembly, resolved
                    // through a WPF pack URI. A bad path throws here and lands in the catch after
                    // the header has already been changed.
                    var sImage = new BitmapImage(new Uri(string.Format("pack://application:,,,/Velnotix;component/{0}", marketIcon)));
                    menuItem.Icon = new Image { Source = sImage, Height = 15, Width = 15 };
                    // Freezing makes the bitmap read-only, so WPF can skip change tracking and
                    // share it across threads.
                    sImage.Freeze();
                }
            }
            catch (Exception ex)
            {
                // The log key is the declaring type's full name plus the method name, both read by
                // reflection. The exception is logged and swallowed, so the caller never sees it.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Builds the market id as EventId, "|" and MarketType, so EventId "E1" with MarketType
        /// "T1" gives "E1|T1". The window opens activated and at its default placement.
        /// </summary>
        public void OpenMultiBetWindow(Market market)
        {
            OpenMultiBetWindow(market.EventId + "|" + market.MarketType, true, null);
        }

        /// <summary>
        /// Uses the same "EventId|MarketType" id but lets the caller choose the activation flag and
        /// pass a saved position.
        /// </summary>
        public void OpenMultiBetWindow(Market market, bool isActivated, WindowPosition windowPosition)
        {
            OpenMultiBetWindow(market.EventId + "|" + market.MarketType, isActivated, windowPosition);
        }

        public void OpenMultiBetWindow(string marketId, bool isActivated, WindowPosition windowPosition)
        {
            try
            {
                // A top entry tagged "0" means no per-market window is listed yet, so one
                // separator is inserted above it. After this, the top entry is always a per-market
                // entry, so later opens add no further separators.
                MenuItem mnuWindow = windowsImage.ContextMenu.Items.GetItemAt(0) as MenuItem;

                if (mnuWindow != null && mnuWindow.Tag.ToString().Equals("0"))
                    windowsImage.ContextMenu.Items.Insert(0, new Separator());

                MenuItem w = new MenuItem();
                // The header starts as the bare label. AddMultiBetWindowMenuItem completes it
                // later with the name, market and icon, finding the entry through the tag set
                // below.
                w.Header = Strings.Strings.Home_43;
                w.Tag = "m_" + marketId;
                w.IsCheckable = false;
                w.Click += MenuItem_Click;
                windowsImage.ContextMenu.Items.Insert(0, w);

                MultiBetWindow multiBetWindow = new MultiBetWindow(this, wtFactory, marketId);
                // The handler undoes the open: it removes the menu entry, drops the separator if
                // no per-market entry remains, removes the window from the list and releases the
                // market. Any exception is swallowed, so closing the window never fails from here.
                multiBetWindow.Closed += (s, ev) =>
                {
                    try
                    {
                        windowsImage.ContextMenu.Items.Remove(w);

                        object topItem = windowsImage.ContextMenu.Items.GetItemAt(0);
                        // New entries always go above the separator. A separator at the top after
                        // the removal therefore means this was the last per-market entry.
                        if (topItem is Separator)
                        {
                            windowsImage.ContextMenu.Items.Remove(topItem);
                        }

                        multiBetWindows.Remove(multiBetWindow);

                        // CloseMarket receives the window's own Market property, not the marketId
                        // string it was opened with.
                        CloseMarket(multiBetWindow.Market);
                        multiBetWindow = null;
                    }
                    catch { }
                };

                // The window is shown first and then moved, so a saved position takes effect after
                // its default placement.
                multiBetWindow.Show();
                multiBetWindow.ShowActivated = isActivated;

                // With a null windowPosition the window keeps the size and placement WPF gives it.
                if (windowPosition != null)
                {
                    multiBetWindow.Top = windowPosition.Top;
                    multiBetWindow.Left = windowPosition.Left;
                    multiBetWindow.Height = windowPosition.Height;
                    multiBetWindow.Width = windowPosition.Width;
                }
                // This list is what resetWindows walks and what the MultiBetWindows property
                // exposes.
                multiBetWindows.Add(multiBetWindow);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Completes the multi-bet entry tagged "m_" plus the market id, in the same way
        /// AddGridWindowMenuItem does for "g_" entries.
        /// </summary>
        public void AddMultiBetWindowMenuItem(string marketId, string name, string market, string marketIcon)
        {
            try
            {
                MenuItem menuItem = null;

                foreach(var mi in windowsImage.ContextMenu.Items)
                {
                    if(mi is MenuItem && ((MenuItem)mi).Tag != null && ((MenuItem)mi).Tag.ToString() == "m_" + marketId)
                    {
                        menuItem = (MenuItem)mi; break;
                    }
                }    
                
                if(menuItem != null)
                {
                    menuItem.Header = string.Format("{0}: {1} - {2}", Strings.Strings.Home_43, name, market);
                    var sImage = new BitmapImage(new Uri(string.Format("pack://application:,,,/Velnotix;component/{0}", marketIcon)));
                    menuItem.Icon = new Image { Source = sImage, Height = 15, Width = 15 };
                    sImage.Freeze();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens a ladder window activated and at its default placement, for the
        /// "EventId|MarketType" id of the market.
        /// </summary>
        public void OpenLadderWindow(Market market)
        {
            OpenLadderWindow(market.EventId + "|" + market.MarketType, true, null);
        }

        public void OpenLadderWindow(Market market, bool isActivated, WindowPosition windowPosition)
        {
            OpenLadderWindow(market.EventId + "|" + market.MarketType, isActivated, windowPosition);
        }

        /// <summary>
        /// Follows the same menu, close and position steps as the multi-bet path, with tag prefix
        /// "l_", its own label and the list ladderWindows.
        /// </summary>
        public void OpenLadderWindow(string marketId, bool isActivated, WindowPosition windowPosition)
        {
            try
            {
                MenuItem mnuWindow = windowsImage.ContextMenu.Items.GetItemAt(0) as MenuItem;

                if (mnuWindow != null && mnuWindow.Tag.ToString().Equals("0"))
                    windowsImage.ContextMenu.Items.Insert(0, new Separator());

                MenuItem w = new MenuItem();
                w.Header = Strings.Strings.Home_42;
                w.Tag = "l_" + marketId;
                w.IsCheckable = false;
                w.Click += MenuItem_Click;
                windowsImage.ContextMenu.Items.Insert(0, w);

                LadderWindow ladderWindow = new LadderWindow(this, wtFactory, marketId);
                ladderWindow.Closed += (s, ev) =>
                {
                    try
                    {
                        windowsImage.ContextMenu.Items.Remove(w);

                        object topItem = windowsImage.ContextMenu.Items.GetItemAt(0);
                        if (topItem is Separator)
                        {
                            windowsImage.ContextMenu.Items.Remove(topItem);
                        }

                        ladderWindows.Remove(ladderWindow);

                        // The ladder window's Market is released through CloseMarket, as for
                        // multi-bet windows.
                        CloseMarket(ladderWindow.Market);
                        ladderWindow = null;
                    }
                    catch { }
                };

                ladderWindow.Show();
                ladderWindow.ShowActivated = isActivated;

                if (windowPosition != null)
                {
                    ladderWindow.Top = windowPosition.Top;
                    ladderWindow.Left = windowPosition.Left;
                    ladderWindow.Height = windowPosition.Height;
                    ladderWindow.Width = windowPosition.Width;
                }
                ladderWindows.Add(ladderWindow);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Completes the ladder entry tagged "l_" plus the market id, if one exists.
        /// </summary>
        public void AddLadderWindowMenuItem(string marketId, string name, string market, string marketIcon)
        {
            try
            {
                MenuItem menuItem = null;

                foreach (var mi in windowsImage.ContextMenu.Items)
                {
                    if (mi is MenuItem && ((MenuItem)mi).Tag != null && ((MenuItem)mi).Tag.ToString() == "l_" + marketId)
                    {
                        menuItem = (MenuItem)mi; break;
                    }
                }

                if (menuItem != null)
                {
                    menuItem.Header = string.Format("{0}: {1} - {2}", Strings.Strings.Home_42, name, market);
                    var sImage = new BitmapImage(new Uri(string.Format("pack://application:,,,/Velnotix;component/{0}", marketIcon)));
                    menuItem.Icon = new Image { Source = sImage, Height = 15, Width = 15 };
                    sImage.Freeze();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens a chart window activated and at its default placement, for the
        /// "EventId|MarketType" id of the market.
        /// </summary>
        public void OpenChartWindow(Market market)
        {
            OpenChartWindow(market.EventId + "|" + market.MarketType, true, null);
        }
        public void OpenChartWindow(Market market, bool isActivated, WindowPosition windowPosition)
        {
            OpenChartWindow(market.EventId + "|" + market.MarketType, isActivated, windowPosition);
        }
        /// <summary>
        /// Follows the same steps as the multi-bet path, with tag prefix "c_", its own label and
        /// the list chartWindows.
        /// </summary>
        public void OpenChartWindow(string marketId, bool isActivated, WindowPosition windowPosition)
        {
            try
            {
                MenuItem mnuWindow = windowsImage.ContextMenu.Items.GetItemAt(0) as MenuItem;

                if (mnuWindow != null && mnuWindow.Tag.ToString().Equals("0"))
                    windowsImage.ContextMenu.Items.Insert(0, new Separator());

                MenuItem w = new MenuItem();
                w.Header = Strings.Strings.Home_44;
                w.Tag = "c_" + marketId;
                w.IsCheckable = false;
                w.Click += MenuItem_Click;
                windowsImage.ContextMenu.Items.Insert(0, w);

                ChartWindow chartWindow = new ChartWindow(this, wtFactory, marketId);
                chartWindow.Closed += (s, ev) =>
                {
                    try
                    {
                        windowsImage.ContextMenu.Items.Remove(w);
                        object topItem = windowsImage.ContextMenu.Items.GetItemAt(0);
                        if (topItem is Separator)
                        {
                            windowsImage.ContextMenu.Items.Remove(topItem);
                        }

                        chartWindows.Remove(chartWindow);

                        CloseMarket(chartWindow.Market);
                        chartWindow = null;
                    }
                    catch { }
                };

                chartWindow.Show();
                chartWindow.ShowActivated = isActivated;

                if (windowPosition != null)
                {
                    chartWindow.Top = windowPosition.Top;
                    chartWindow.Left = windowPosition.Left;
                    chartWindow.Height = windowPosition.Height;
                    chartWindow.Width = windowPosition.Width;
                }
                chartWindows.Add(chartWindow);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Completes the chart entry tagged "c_" plus the market id, if one exists.
        /// </summary>
        public void AddChartWindowMenuItem(string marketId, string name, string market, string marketIcon)
        {
            try
            {
                MenuItem menuItem = null;

                foreach (var mi in windowsImage.ContextMenu.Items)
                {
                    if (mi is MenuItem && ((MenuItem)mi).Tag != null && ((MenuItem)mi).Tag.ToString() == "c_" + marketId)
                    {
                        menuItem = (MenuItem)mi; break;
                    }
                }

                if (menuItem != null)
                {
                    menuItem.Header = string.Format("{0}: {1} - {2}", Strings.Strings.Home_44, name, market);
                    var sImage = new BitmapImage(new Uri(string.Format("pack://application:,,,/Velnotix;component/{0}", marketIcon)));
                    menuItem.Icon = new Image { Source = sImage, Height = 15, Width = 15 };
                    sImage.Freeze();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same menu and close handling as OpenMultiBetWindow, with tag prefix "v_" plus the market
        /// id and list videoWindows.
        /// </summary>
        public void OpenVideoWindow(Market market)
        {
            try
            {
                MenuItem mnuWindow = windowsImage.ContextMenu.Items.GetItemAt(0) as MenuItem;

                if (mnuWindow != null && mnuWindow.Tag.ToString().Equals("0"))
                    windowsImage.ContextMenu.Items.Insert(0, new Separator());

                MenuItem w = new MenuItem();
                // The header is complete at open from the market's Name and EventName, so no later
                // Add method is needed for video entries.
                w.Header = string.Format("{0}: {1} - {2}", Strings.Strings.Home_50, market.Name, market.EventName);
                // The tag uses market.Id, not the "EventId|MarketType" form used by the ladder,
                // chart and multi-bet entries.
                w.Tag = "v_" + market.Id;
                w.IsCheckable = false;
                w.Click += MenuItem_Click;
                windowsImage.ContextMenu.Items.Insert(0, w);

                VideoWindow videoWindow = new VideoWindow(this, wtFactory, market);
                videoWindow.Closed += (s, ev) =>
                {
                    try
                    {
                        windowsImage.ContextMenu.Items.Remove(w);

                        object topItem = windowsImage.ContextMenu.Items.GetItemAt(0);
                        if (topItem is Separator)
                        {
                            windowsImage.ContextMenu.Items.Remove(topItem);
                        }

                        // This handler does not call CloseMarket.
                        videoWindows.Remove(videoWindow);
                        videoWindow = null;
                    }
                    catch { }
                };

                // No saved position or activation flag applies here, so the window keeps WPF's
                // default placement.
                videoWindow.Show();
                videoWindows.Add(videoWindow);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Sends a HEAD request and reports true only when a response arrives without an exception.
        /// With the standard HTTP handler, an error status such as 404 or a timeout raises a
        /// WebException, which gives false.
        /// </summary>
        public async Task<bool> URLExists(string url)
        {
            bool result = true;

            // WebRequest.Create is outside the try. A malformed URL or an unsupported scheme
            // therefore faults the returned task instead of giving false.
            WebRequest webRequest = WebRequest.Create(url);
            webRequest.Timeout = 1200; // miliseconds
            // HEAD asks only for headers, so the check does not download the resource body.
            webRequest.Method = "HEAD";

            try
            {
                await webRequest.GetResponseAsync();
            }
            catch
            {
                // Every kind of failure maps to false, without any distinction between the causes.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Reads the per-user ProgId chosen for http links and maps it to a display name by
        /// case-insensitive substring match. If the key or value is missing, or no name matches,
        /// the initial fallback name is returned.
        /// </summary>
        private static string GetDefaultBrowser()
        {
            string browser = "Internet Explorer";

            using (Microsoft.Win32.RegistryKey userChoiceKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
            {
                if (userChoiceKey != null)
                {
                    object progIdValue = userChoiceKey.GetValue("Progid");
                    if (progIdValue != null)
                    {
                        // The checks run in a fixed order and the first substring that matches
                        // wins.
                        if (progIdValue.ToString().ToLower().Contains("chrome"))
                            browser = "Chrome";
                        else if (progIdValue.ToString().ToLower().Contains("firefox"))
                            browser = "Firefox";
                        else if (progIdValue.ToString().ToLower().Contains("safari"))
                            browser = "Safari";
                        else if (progIdValue.ToString().ToLower().Contains("opera"))
                            browser = "Opera";
                    }
                }
            }
            return browser;
        }

        /// <summary>
        /// Lists the browsers registered under StartMenuInternet in HKLM. Each entry gets a name,
        /// an executable path, an icon path and a file version.
        /// </summary>
        public static List<Browser> GetBrowsers()
        {
            Microsoft.Win32.RegistryKey browserKeys;
            // The WOW6432Node key is tried first, and the plain SOFTWARE path is used only when
            // that key does not exist.
            browserKeys = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet");
            if (browserKeys == null) browserKeys = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");

            string[] browserNames = browserKeys.GetSubKeyNames();
            List<Browser> browsers = new List<Browser>();
            for (int i = 0; i < browserNames.Length; i++)
            {
                Browser browser = new Browser();
                Microsoft.Win32.RegistryKey browserKey = browserKeys.OpenSubKey(browserNames[i]);
                // GetValue(null) reads the key's default value, which holds the display name.
                browser.Name = (string)browserKey.GetValue(null);
                Microsoft.Win32.RegistryKey browserKeyPath = browserKey.OpenSubKey(@"shell\open\command");
                // The command line of the open verb is used as the executable path after
                // StripQuotes.
                browser.Path = browserKeyPath.GetValue(null).ToString().StripQuotes();
                Microsoft.Win32.RegistryKey browserKeyIcon = browserKey.OpenSubKey(@"DefaultIcon");
                browser.IconPath = browserKeyIcon.GetValue(null).ToString().StripQuotes();
                browsers.Add(browser);
                // The version comes from the file's version resource at Path; "unknown" is used
                // only when Path is null.
                if (browser.Path != null)
                {
                    var fileVersionInfo = FileVersionInfo.GetVersionInfo(browser.Path);
                    browser.Version = fileVersionInfo.FileVersion;
                }
                else
                {
                    browser.Version = "unknown";
                }
            }
            return browsers;
        }

        /// <summary>
        /// Uses type 0 as the default for the chart window.
        /// </summary>
        public void OpenBetfairChartWindow(Market market, Selection sel)
        {
            OpenBetfairChartWindow(market, sel, 0);
        }
        public void OpenBetfairChartWindow(Market market, Selection sel, int type)
        {
            try
            {
                MenuItem mnuWindow = windowsImage.ContextMenu.Items.GetItemAt(0) as MenuItem;

                if (mnuWindow != null && mnuWindow.Tag.ToString().Equals("0"))
                    windowsImage.ContextMenu.Items.Insert(0, new Separator());

                MenuItem w = new MenuItem();
                // The header is built at once from a fixed label and the selection name, not the
                // market name.
                w.Header = string.Format("{0}: {1}", "BFCHART", sel.Name);
                // The tag is "h_" plus market.Id. The icon is set here from market.EventTypeIcon,
                // so this entry needs no later update.
                w.Tag = "h_" + market.Id;
                w.IsCheckable = false;
                var sImage = new BitmapImage(new Uri(string.Format("pack://application:,,,/Velnotix;component/{0}", market.EventTypeIcon)));
                w.Icon = new Image { Source = sImage, Height = 15, Width = 15 };
                sImage.Freeze();
                w.Click += MenuItem_Click;
                windowsImage.ContextMenu.Items.Insert(0, w);

                BetfairChartWindow betfairChartWindow = new BetfairChartWindow(this, wtFactory, market, sel, type);
                // This handler also does not call CloseMarket.
                betfairChartWindow.Closed += (s, ev) =>
                {
                    try
                    {
                        windowsImage.ContextMenu.Items.Remove(w);

                        object topItem = windowsImage.ContextMenu.Items.GetItemAt(0);
                        if (topItem is Separator)
                        {
                            windowsImage.ContextMenu.Items.Remove(topItem);
                        }

                        betfairChartWindows.Remove(betfairChartWindow);
                        betfairChartWindow = null;
                    }
                    catch { }
                };

                betfairChartWindow.Show();

                betfairChartWindows.Add(betfairChartWindow);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Builds a MessageWindow, tracks it in messageWindows while it is open and shows it
        /// modally. For Yes/No style buttons it returns the user's choice. The optional url, folder
        /// and runReg values are passed straight to the window.
        /// </summary>
        public bool? AddMessageWindow(string message, string title, System.Windows.Forms.MessageBoxButtons buttons, string url="", string folder="", bool runReg=false)
        {
            try
            {
                MessageWindow msg = new MessageWindow(wtFactory, message, title, buttons, url, folder, runReg);

                // Closing removes the dialog from messageWindows, so the list holds only dialogs
                // that are still open.
                msg.Closed += (s, ev) =>
                {
                    try
                    {
                        messageWindows.Remove(msg);
                        msg = null;
                    }
                    catch { }
                };

                messageWindows.Add(msg);

                // OK shows the dialog and then falls through to the final return null. YesNo and
                // YesNoCancel return true only when DialogResult is true; false, or a null result
                // from a cancelled dialog, gives false.
                switch (buttons)
                {
                    case System.Windows.Forms.MessageBoxButtons.OK:
                        msg.ShowDialog();
                        break;
                    case System.Windows.Forms.MessageBoxButtons.YesNo:
                    case System.Windows.Forms.MessageBoxButtons.YesNoCancel:
                        bool? dialogResult = msg.ShowDialog();
                        if (dialogResult != null && dialogResult.Value)
                            return true;
                        else
                            return false;
                    // Any other button set returns null without showing the window.
                    default:
                        return null;

                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }

            // This is reached after an OK dialog or after a logged exception. Either way the
            // caller gets null.
            return null;
        }

        /// <summary>
        /// Lays out the fixed windows and sends every tracked child window back to the top-left
        /// corner at a standard size. It then resets the window options the user saved.
        /// </summary>
        public void resetWindows()
        {
            try
            {
                // When grouped windows are enabled, GroupWindows does the main, home and tool
                // layout. Otherwise the fixed sizes below apply. The child windows are reset in
                // both cases.
                if (wtFactory.UserOptions.HasGroupWindows)
                {
                    GroupWindows();
                }
                else
                {

                    if (this != null)
                    {
                        this.Height = SystemParameters.WorkArea.Height;
                        // Two 321-pixel strips are kept free. On a work area 1920 wide, the main
                        // and home windows get width 1278, the home window starts at 321 and the
                        // tool window fills 1600 to 1920.
                        this.Width = SystemParameters.WorkArea.Width - 321 - 321;
                        this.Top = 0;
                        this.Left = 0;
                        // Setting Normal un-maximizes the window so that the size and position
                        // above take effect.
                        this.WindowState = WindowState.Normal;
                    }

                    if (homeWindow != null)
                    {
                        homeWindow.Height = SystemParameters.WorkArea.Height;
                        homeWindow.Width = SystemParameters.WorkArea.Width - 321 - 321;
                        homeWindow.Top = 0;
                        homeWindow.Left = 321;
                        homeWindow.WindowState = WindowState.Normal;
                    }

                    if (toolWindow != null)
                    {
                        toolWindow.Height = SystemParameters.WorkArea.Height;
                        toolWindow.Width = 320;
                        toolWindow.Top = 0;
                        toolWindow.Left = SystemParameters.WorkArea.Width - 320;
                        toolWindow.WindowState = WindowState.Normal;
                    }
                }

                // Grid, ladder, markets, multi-bet and chart windows all become 940 by 640 at
                // (0,0), so they stack on top of each other.
                foreach (GridWindow grid in gridWindows)
                {
                    grid.Height = 640;
                    grid.Width = 940;
                    grid.Top = 0;
                    grid.Left = 0;
                }

                foreach (LadderWindow ladder in ladderWindows)
                {
                    ladder.Height = 640;
                    ladder.Width = 940;
                    ladder.Top = 0;
                    ladder.Left = 0;
                }

                foreach (MarketsWindow mk in marketsWindows)
                {
                    mk.Height = 640;
                    mk.Width = 940;
                    mk.Top = 0;
                    mk.Left = 0;
                }

                foreach (MultiBetWindow multi in multiBetWindows)
                {
                    multi.Height = 640;
                    multi.Width = 940;
                    multi.Top = 0;
                    multi.Left = 0;
                }

                foreach (ChartWindow chart in chartWindows)
                {
                    chart.Height = 640;
                    chart.Width = 940;
                    chart.Top = 0;
                    chart.Left = 0;
                }

                // Video windows get their own smaller size of 521 by 520.
                foreach (VideoWindow video in videoWindows)
                {
                    video.Height = 520;
                    video.Width = 521;
                    video.Top = 0;
                    video.Left = 0;
                }

                // The saved window options are reset after the windows are moved.
                wtFactory.UserOptions.ResetWindows();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// The home window reference can be replaced from outside. HomeWindow_Closed clears it when
        /// that window closes.
        /// </summary>
        public HomeWindow HomeWindow
        {
            get { return homeWindow; }
            set { homeWindow = value; }
        }

        public ToolWindow ToolWindow
        {
            get { return toolWindow; }
            set { toolWindow = value; }
        }

        /// <summary>
        /// Only the button's visibility changes. The menu entry tagged "0" is left as it is.
        /// </summary>
        public void HideButtonHomeWindow()
        {
            try
            {
                imgHomeWindow.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Shows the home button again and unchecks the menu entry tagged "0", which keeps the
        /// button and the menu in step.
        /// </summary>
        public void ShowButtonHomeWindow()
        {
            try
            {
                imgHomeWindow.Visibility = Visibility.Visible;

                MenuItem menuItem = null;

                foreach (var mi in windowsImage.ContextMenu.Items)
                {
                    if (mi is MenuItem && ((MenuItem)mi).Tag != null && ((MenuItem)mi).Tag.ToString() == "0")
                    {
                        menuItem = (MenuItem)mi; break;
                    }
                }

                if (menuItem != null)
                {
                    menuItem.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Only unchecks the menu entry tagged "1". No button visibility changes here.
        /// </summary>
        public void ShowButtonToolWindow()
        {
            try
            {
                MenuItem menuItem = null;

                foreach (var mi in windowsImage.ContextMenu.Items)
                {
                    if (mi is MenuItem && ((MenuItem)mi).Tag != null && ((MenuItem)mi).Tag.ToString() == "1")
                    {
                        menuItem = (MenuItem)mi; break;
                    }
                }

                if (menuItem != null)
                {
                    menuItem.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// These properties return the tracking lists themselves. Anything a caller adds or removes
        /// changes what resetWindows and the close handlers see.
        /// </summary>
        public List<MarketsWindow> MarketsWindows
        {
            get { return marketsWindows; }
        }

        public List<GridWindow> GridWindows
        {
            get { return gridWindows; }
        }

        public List<LadderWindow> LadderWindows
        {
            get { return ladderWindows; }
        }

        public List<MultiBetWindow> MultiBetWindows
        {
            get { return multiBetWindows; }
        }

        public List<ChartWindow> ChartWindows
        {
            get { return chartWindows; }
        }

        public List<VideoWindow> VideoWindows
        {
            get { return videoWindows; }
        }

        public SettingsWindow SettingsWindow
        {
            get { return settingsWindow; }
        }

        /// <summary>
        /// Returns the hideWindows list itself, not a copy.
        /// </summary>
        public List<Window> HideWindows
        {
            get { return hideWindows; }
        }

        /// <summary>
        /// Opens the logs window on the given tab, or brings the open one forward.
        /// </summary>
        public void OpenLogsWindow(int selectedTabIndex)
        {
            try
            {
                // The error flag is cleared each time the window is requested, whether it is newly
                // opened or only brought forward.
                wtFactory.Logger.HasError = false;
                if (logsWindow == null)
                {
                    // Only one logs window exists at a time. Subwindow_Closed nulls the field on
                    // close, so the next call creates a new window.
                    logsWindow = new LogsWindow(this, wtFactory, selectedTabIndex);
                    logsWindow.Closed += Subwindow_Closed;
                    logsWindow.Show();
                }
                else
                {
                    // A minimized window is restored first, because Activate alone would leave it
                    // minimized. In this branch selectedTabIndex is ignored.
                    if (logsWindow.WindowState == WindowState.Minimized)
                    {
                        logsWindow.WindowState = WindowState.Normal;
                    }
                    logsWindow.Activate();
                }
            }
            catch { }      
        }

        /// <summary>
        /// Forgets the settings, account details or logs window that closed and unchecks its entry
        /// ("2", "3" or "4") in the window menu.
        /// </summary>
        private void Subwindow_Closed(object sender, EventArgs e)
        {
            // Any sender other than the settings or account details window is treated as the logs
            // window and mapped to tag "4".
            string tag = sender == settingsWindow ? "2" : sender == accountDetailsWindow ? "3" : "4";
            // Clearing the field lets the matching Open method create a fresh window next time.
            if (sender == settingsWindow) settingsWindow = null;
            if (sender == accountDetailsWindow) accountDetailsWindow = null;
            if (sender == logsWindow) logsWindow = null;

            // The loop does not break, so every entry carrying the tag is unchecked.
            foreach (var mi in windowsImage.ContextMenu.Items)
            {
                if (mi is MenuItem && ((MenuItem)mi).Tag != null && ((MenuItem)mi).Tag.ToString() == tag)
                {
                    ((MenuItem)mi).IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Only the reference is cleared. The home button and its menu entry are left as they are.
        /// </summary>
        private void HomeWindow_Closed(object sender, EventArgs e)
        {
            homeWindow = null;
        }

        private void ToolWindow_Closed(object sender, EventArgs e)
        {
            toolWindow = null;
            // Closing the tool window also unchecks its menu entry, tagged "1", through
            // ShowButtonToolWindow.
            ShowButtonToolWindow();
        }
    }
}
