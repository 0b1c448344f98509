/*
 * Handles the main window's menu clicks and its practice-mode checkbox. MenuItem_Click reads each
 * item's Tag and picks an action: toggling the home and tool side windows (optionally laid out
 * beside the main window in 320-pixel columns); opening or closing the settings, account details
 * and logs windows; reopening, hiding or cascading the child window lists; resetting filters or
 * alerts after a confirmation; launching a web page; grouping windows; or bringing one tagged
 * window forward. The handlers share the window fields and the wtFactory.UserOptions flags that
 * record which side windows are open and whether they are grouped. Exceptions in either handler
 * are logged and swallowed.
 */
using OpenQA.Selenium;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using OBRETIX.Core;
using WT.Util;
using OBRETIX.WPFApp.Strings;
using CheckBox = System.Windows.Controls.CheckBox;
using Control = System.Windows.Controls.Control;
using DataGrid = System.Windows.Controls.DataGrid;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using TextBox = System.Windows.Controls.TextBox;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// The Tag string drives everything. A sender that is not a MenuItem gives a null item, and
        /// a null Tag makes ToString throw. Either case ends in the catch block below, so every
        /// menu item wired here must carry a Tag.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;

                // Tags "0" to "11" are fixed commands. Any other string reaches the default
                // branch, which treats it as a prefix plus an identifier.
                switch (item.Tag.ToString())
                {
                    case "0":

                        // IsChecked is read as the state the user now wants: checked opens or
                        // shows the home window, unchecked closes it.
                        if (item.IsChecked)
                        {
                            // Layout is applied only when a new home window is built. A home
                            // window that already exists is just shown again further down, keeping
                            // its current position.
                            if (this.homeWindow == null)
                            {
                                homeWindow = new HomeWindow(this, wtFactory);
                                this.homeWindow.Closed += this.HomeWindow_Closed;

                                // With grouping on, the work area is split into columns. On a
                                // 1920-pixel-wide area, the main window gets width 1920 - 640 =
                                // 1280 at left 0, the home window width 1280 at left 320, and the
                                // tool window (if present) width 320 at left 1920 - 320 = 1600.
                                // All three take the full work-area height at top 0.
                                if (itemGroupWindow.IsChecked)
                                {
                                    if (this.toolWindow != null)
                                    {
                                        this.Height = SystemParameters.WorkArea.Height;
                                        this.Width = SystemParameters.WorkArea.Width - 320 - 320;
                                        this.Top = 0;
                                        this.Left = 0;
                                        this.WindowState = WindowState.Normal;

                                        if (this.homeWindow != null)
                                        {
                                            this.homeWindow.Height = SystemParameters.WorkArea.Height;
                                            this.homeWindow.Width = SystemParameters.WorkArea.Width - 320 - 320;
                                            this.homeWindow.Top = 0;
                                            this.homeWindow.Left = 320;
                                            this.homeWindow.WindowState = WindowState.Normal;

                                            // IsSnap marks the window as part of the grouped
                                            // layout; ungrouping and closing the tool window set
                                            // it back to false.
                                            this.homeWindow.IsSnap = true;

                                            this.toolWindow.Height = SystemParameters.WorkArea.Height;
                                            this.toolWindow.Width = 320;
                                            this.toolWindow.Top = 0;
                                            this.toolWindow.Left = SystemParameters.WorkArea.Width - 320;
                                            this.toolWindow.WindowState = WindowState.Normal;

                                            this.toolWindow.IsSnap = true;
                                        }
                                    }
                                    else
                                    {
                                        // No tool window exists yet, so only the main and home
                                        // windows are placed, with the same widths and offsets as
                                        // the three-column case.
                                        this.Height = SystemParameters.WorkArea.Height;
                                        this.Width = SystemParameters.WorkArea.Width - 320 - 320;
                                        this.Top = 0;
                                        this.Left = 0;
                                        this.WindowState = WindowState.Normal;

                                        if (this.homeWindow != null)
                                        {
                                            this.homeWindow.Height = SystemParameters.WorkArea.Height;
                                            this.homeWindow.Width = SystemParameters.WorkArea.Width - 320 - 320;
                                            this.homeWindow.Top = 0;
                                            this.homeWindow.Left = 320;
                                            this.homeWindow.WindowState = WindowState.Normal;

                                            this.homeWindow.IsSnap = true;
                                        }
                                    }
                                }
                            }

                            // Show runs on every checked click, whether the window is new or
                            // reused. A minimized window is then restored, the imgHomeWindow
                            // indicator is made visible and the window is activated.
                            this.homeWindow.Show();
                            if (this.homeWindow?.WindowState == WindowState.Minimized)
                            {
                                homeWindow.WindowState = WindowState.Normal;
                                this.imgHomeWindow.Visibility = Visibility.Visible;
                                this.homeWindow.Activate();
                            }

                            // The open state is stored in the user options so it can be read back
                            // elsewhere.
                            wtFactory.UserOptions.IsOpenHomeWindow = true;
                        }
                        else
                        {
                            if (this.homeWindow != null)
                            {
                                // The home window's own closeWindow routine runs before the WPF
                                // Close, which also raises the HomeWindow_Closed handler attached
                                // at creation.
                                homeWindow.closeWindow();

                                homeWindow.Close();

                                // The option flag is cleared only when a home window existed;
                                // unchecking with no window changes nothing.
                                wtFactory.UserOptions.IsOpenHomeWindow = false;
                            }
                        }

                        break;
                    case "1":

                        // Same pattern as tag "0", applied to the tool window, with the extra rule
                        // that closing it ends grouping.
                        if (item.IsChecked)
                        {
                            if (this.toolWindow == null)
                            {
                                toolWindow = new ToolWindow(wtFactory, this);
                                this.toolWindow.Closed += this.ToolWindow_Closed;

                                // When the home window is already open, the full three-column
                                // layout is applied again. The home window's pin, maximize,
                                // minimize and close controls are also collapsed, so it can't be
                                // moved out of the group from its own caption.
                                if (itemGroupWindow.IsChecked)
                                {
                                    if (this.homeWindow != null)
                                    {
                                        this.Height = SystemParameters.WorkArea.Height;
                                        this.Width = SystemParameters.WorkArea.Width - 320 - 320;
                                        this.Top = 0;
                                        this.Left = 0;
                                        this.WindowState = WindowState.Normal;

                                        this.homeWindow.Height = SystemParameters.WorkArea.Height;
                                        this.homeWindow.Width = SystemParameters.WorkArea.Width - 320 - 320;
                                        this.homeWindow.Top = 0;
                                        this.homeWindow.Left = 320;
                                        this.homeWindow.WindowState = WindowState.Normal;

                                        this.homeWindow.IsSnap = true;

                                        this.homeWindow.pinWindow.Visibility = Visibility.Collapsed;
                                        this.homeWindow.MaximizeWindow.Visibility = Visibility.Collapsed;
                                        this.homeWindow.MinimizeWindow.Visibility = Visibility.Collapsed;
                                        this.homeWindow.closeWindowIcon.Visibility = Visibility.Collapsed;

                                        this.toolWindow.Height = SystemParameters.WorkArea.Height;
                                        this.toolWindow.Width = 320;
                                        this.toolWindow.Top = 0;
                                        this.toolWindow.Left = SystemParameters.WorkArea.Width - 320;
                                        this.toolWindow.WindowState = WindowState.Normal;

                                        this.toolWindow.IsSnap = true;
                                    }
                                    else
                                    {
                                        // Without a home window, the tool column is placed at left
                                        // 320, not at the right edge. On a 1920-pixel area the
                                        // main window spans 0 to 1280 and the tool window 320 to
                                        // 640.
                                        this.Height = SystemParameters.WorkArea.Height;
                                        this.Width = SystemParameters.WorkArea.Width - 320 - 320;
                                        this.Top = 0;
                                        this.Left = 0;
                                        this.WindowState = WindowState.Normal;

                                        this.toolWindow.Height = SystemParameters.WorkArea.Height;
                                        this.toolWindow.Width = 320;
                                        this.toolWindow.Top = 0;
                                        this.toolWindow.Left = 320;
                                        this.toolWindow.WindowState = WindowState.Normal;

                                        this.toolWindow.IsSnap = true;
                                    }
                                }
                            }

                            // The tool window is forced to Normal after every Show, so a minimized
                            // one comes back, unlike the home window, which is only restored when
                            // it was minimized.
                            this.toolWindow.Show();
                            this.toolWindow.WindowState = WindowState.Normal;
                            wtFactory.UserOptions.IsOpenLiveScoresWindow = true;
                        }
                        else
                        {
                            if (this.toolWindow != null)
                            {
                                // Closing the tool window breaks the group. The group menu check
                                // and the HasGroupWindows option are cleared, the main window's
                                // caption controls return and it becomes resizable again. Without
                                // this the main window would stay at CanMinimize with hidden
                                // controls.
                                this.toolWindow.Close();
                                itemGroupWindow.IsChecked = false;
                                wtFactory.UserOptions.HasGroupWindows = false;
                                pinWindow.Visibility = Visibility.Visible;
                                MinimizeWindow.Visibility = Visibility.Visible;
                                MaximizeWindow.Visibility = Visibility.Visible;
                                closeWindow.Visibility = Visibility.Visible;
                                this.ResizeMode = ResizeMode.CanResize;

                                // A remaining home window is unsnapped and given back its caption
                                // controls and resizing, matching the ungroup branch of tag "11".
                                if (this.homeWindow != null)
                                {
                                    this.homeWindow.IsSnap = false;
                                    this.homeWindow.pinWindow.Visibility = Visibility.Visible;
                                    this.homeWindow.MinimizeWindow.Visibility = Visibility.Visible;
                                    this.homeWindow.MaximizeWindow.Visibility = Visibility.Visible;
                                    this.homeWindow.closeWindowIcon.Visibility = Visibility.Visible;
                                    this.homeWindow.ResizeMode = ResizeMode.CanResize;
                                }

                                // The tool window's open state is stored under
                                // IsOpenLiveScoresWindow.
                                wtFactory.UserOptions.IsOpenLiveScoresWindow = false;
                            }
                        }

                        break;
                    case "2":

                        if (item.IsChecked)
                        {
                            // CloseWindows runs before a new settings window is built. Every
                            // checked click creates a fresh window and replaces the previous
                            // reference.
                            this.CloseWindows();
                            settingsWindow = new SettingsWindow(this, this.wtFactory);
                            this.settingsWindow.Closed += Subwindow_Closed;
                            this.settingsWindow.Show();
                        }
                        else
                        {
                            // The null-conditional call makes unchecking a no-op when no settings
                            // window was ever created.
                            settingsWindow?.Close();
                        }

                        break;
                    case "3":

                        if (item.IsChecked)
                        {
                            // Each checked click builds a new account details window.
                            // Subwindow_Closed is the shared close handler for the settings and
                            // account windows.
                            accountDetailsWindow = new AccountDetailsWindow(wtFactory);
                            this.accountDetailsWindow.Closed += Subwindow_Closed;
                            this.accountDetailsWindow.Show();
                        }
                        else
                        {
                            this.accountDetailsWindow?.Close();
                        }
                        break;
                    case "4":

                        if (item.IsChecked)
                        {
                            // Opening the logs window is left to OpenLogsWindow; this branch only
                            // forwards the check state.
                            this.OpenLogsWindow(0);
                        }
                        else
                        {
                            this.logsWindow?.Close();
                        }
                        break;
                    case "5":

                        // Tag "5" reopens every hidden window in the markets, grid, ladder,
                        // multi-bet and chart lists. It calls each window's own open handler with
                        // null sender and args, so those handlers must not rely on their
                        // arguments. resetWindows then runs once all lists are done.
                        this.marketsWindows.ForEach(el =>
                        {
                            if (!el.IsOpenWindow)
                                el.openWindow_MouseLeftButtonDown(null, null);
                        });

                        this.gridWindows.ForEach(el =>
                        {
                            if (!el.IsOpenWindow)
                                el.openWindow_MouseLeftButtonDown(null, null);
                        });

                        this.ladderWindows.ForEach(el =>
                        {
                            if (!el.IsOpenWindow)
                                el.openWindow_MouseLeftButtonDown(null, null);
                        });

                        this.multiBetWindows.ForEach(el =>
                        {
                            if (!el.IsOpenWindow)
                                el.openWindow_MouseLeftButtonDown(null, null);
                        });

                        this.chartWindows.ForEach(el =>
                        {
                            if (!el.IsOpenWindow)
                                el.openWindow_MouseLeftButtonDown(null, null);
                        });

                        resetWindows();

                        break;
                    case "6":

                        // AddMessageWindow returns a nullable bool. GetValueOrDefault makes a
                        // dismissed dialog (null) count as No, so filters are reset only on an
                        // explicit Yes.
                        var marketsFilterUpdatesStatus = AddMessageWindow(Strings.Strings.UC_144, Strings.Strings.Msg_10, MessageBoxButtons.YesNo).GetValueOrDefault();
                        if (marketsFilterUpdatesStatus)
                        {
                            wtFactory.UserOptions.ResetFilters();
                            // After the reset the home window's markets tab control returns to its
                            // first tab. This goes through the HomeWindow property, not the
                            // homeWindow field used above.
                            this.HomeWindow.marketsTabControl.SelectedIndex = 0;
                        }

                        break;
                    case "7":

                        // Same confirmation flow as tag "6", but it resets alerts instead of
                        // filters.
                        var alertsUpdatesStatus = AddMessageWindow(Strings.Strings.UC_145, Strings.Strings.Msg_10, MessageBoxButtons.YesNo).GetValueOrDefault();
                        if (alertsUpdatesStatus)
                        {
                            wtFactory.UserOptions.ResetAlerts();
                            this.HomeWindow.marketsTabControl.SelectedIndex = 0;
                        }

                        break;
                    case "8":

                        // The cascade offsets start at 0 and grow before each window is placed, so
                        // the first window lands at (30, 30). With two markets windows and one
                        // grid window they land at 30, 60 and 90. The offsets keep growing across
                        // all lists and are not wrapped to the screen.
                        double cascadeLeft = 0;
                        double cascadeTop = 0;

                        this.marketsWindows.ForEach(el =>
                        {
                            if (!el.IsOpenWindow)
                                el.openWindow_MouseLeftButtonDown(null, null);

                            // Activate after each move brings the window forward, so windows
                            // placed later end up on top of earlier ones; list order therefore
                            // decides the stacking.
                            cascadeLeft += 30;
                            cascadeTop += 30;

                            el.Left = cascadeLeft;
                            el.Top = cascadeTop;

                            el.Activate();
                        });

                        this.gridWindows.ForEach(el =>
                        {
                            if (!el.IsOpenWindow)
                                el.openWindow_MouseLeftButtonDown(null, null);

                            cascadeLeft += 30;
                            cascadeTop += 30;

                            el.Left = cascadeLeft;
                            el.Top = cascadeTop;

                            el.Activate();
                        });

                        this.ladderWindows.ForEach(el =>
                        {
                            if (!el.IsOpenWindow)
                                el.openWindow_MouseLeftButtonDown(null, null);

                            cascadeLeft += 30;
                            cascadeTop += 30;

                            el.Left = cascadeLeft;
                            el.Top = cascadeTop;

                            el.Activate();
                        });

                        this.multiBetWindows.ForEach(el =>
                        {
                            if (!el.IsOpenWindow)
                                el.openWindow_MouseLeftButtonDown(null, null);

                            cascadeLeft += 30;
                            cascadeTop += 30;

                            el.Left = cascadeLeft;
                            el.Top = cascadeTop;

                            el.Activate();
                        });

                        this.chartWindows.ForEach(el =>
                        {
                            if (!el.IsOpenWindow)
                                el.openWindow_MouseLeftButtonDown(null, null);

                            cascadeLeft += 30;
                            cascadeTop += 30;

                            el.Left = cascadeLeft;
                            el.Top = cascadeTop;

                            el.Activate();
                        });

                        // Video, message and exchange chart windows are only moved and activated;
                        // unlike the five lists above, they have no open handler called first.
                        this.videoWindows.ForEach(el =>
                        {
                            cascadeLeft += 30;
                            cascadeTop += 30;

                            el.Left = cascadeLeft;
                            el.Top = cascadeTop;

                            el.Activate();
                        });

                        this.messageWindows.ForEach(el =>
                        {
                            cascadeLeft += 30;
                            cascadeTop += 30;

                            el.Left = cascadeLeft;
                            el.Top = cascadeTop;

                            el.Activate();
                        });

                        this.betfairChartWindows.ForEach(el =>
                        {
                            cascadeLeft += 30;
                            cascadeTop += 30;

                            el.Left = cascadeLeft;
                            el.Top = cascadeTop;

                            el.Activate();
                        });

                        // The single settings, logs and account windows join the cascade only when
                        // their fields are set, continuing the same offsets.
                        if (this.settingsWindow != null)
                        {
                            cascadeLeft += 30;
                            cascadeTop += 30;

                            this.settingsWindow.Left = cascadeLeft;
                            this.settingsWindow.Top = cascadeTop;

                            this.settingsWindow.Activate();
                        }

                        if (this.logsWindow != null)
                        {
                            cascadeLeft += 30;
                            cascadeTop += 30;

                            this.logsWindow.Left = cascadeLeft;
                            this.logsWindow.Top = cascadeTop;

                            this.logsWindow.Activate();
                        }

                        if (this.accountDetailsWindow != null)
                        {
                            // Account details steps by 40 instead of 30. If the window before it
                            // sat at 90, it lands at 130.
                            cascadeLeft += 40;
                            cascadeTop += 40;

                            this.accountDetailsWindow.Left = cascadeLeft;
                            this.accountDetailsWindow.Top = cascadeTop;

                            this.accountDetailsWindow.Activate();
                        }

                        break;
                    case "9":

                        // Tag "9" mirrors tag "5": only windows currently open in the same five
                        // lists are hidden, through their own hide handler. Video, message and
                        // exchange chart windows are left as they are.
                        this.marketsWindows.ForEach(el =>
                        {
                            if (el.IsOpenWindow)
                                el.hideWindow_MouseLeftButtonDown(null, null);
                        });

                        this.gridWindows.ForEach(el =>
                        {
                            if (el.IsOpenWindow)
                                el.hideWindow_MouseLeftButtonDown(null, null);
                        });

                        this.ladderWindows.ForEach(el =>
                        {
                            if (el.IsOpenWindow)
                                el.hideWindow_MouseLeftButtonDown(null, null);
                        });

                        this.multiBetWindows.ForEach(el =>
                        {
                            if (el.IsOpenWindow)
                                el.hideWindow_MouseLeftButtonDown(null, null);
                        });

                        this.chartWindows.ForEach(el =>
                        {
                            if (el.IsOpenWindow)
                                el.hideWindow_MouseLeftButtonDown(null, null);
                        });

                        break;
                    case "10":
                        // UseShellExecute = true hands the URL to the shell, which opens it in the
                        // default browser. Without it Process.Start would try to run the URL as an
                        // executable and fail.
                        Process.Start(new ProcessStartInfo("https://www.shop-site.example/store") { UseShellExecute = true });
                        break;
                    case "11":
                        // The option copies the group item's check state, but grouping needs at
                        // least one side window. If neither exists, the option and the check are
                        // both forced back to false, and the else branch below restores the normal
                        // controls.
                        wtFactory.UserOptions.HasGroupWindows = itemGroupWindow.IsChecked;
                        if (homeWindow == null && toolWindow == null)
                        {
                            wtFactory.UserOptions.HasGroupWindows = false;
                            itemGroupWindow.IsChecked = false;
                        }
                        if (wtFactory.UserOptions.HasGroupWindows)
                        {
                            // GroupWindows runs first, and then the caption controls and resize
                            // modes are adjusted for whichever side windows exist.
                            GroupWindows();
                            if (homeWindow != null && toolWindow != null)
                            {
                                // With both side windows present, the home window loses all
                                // caption controls and the tool window its pin. CanMinimize on all
                                // three lets them be minimized but not resized or maximized, which
                                // keeps the column layout intact.
                                this.homeWindow.pinWindow.Visibility = Visibility.Collapsed;
                                this.homeWindow.MinimizeWindow.Visibility = Visibility.Collapsed;
                                this.homeWindow.MaximizeWindow.Visibility = Visibility.Collapsed;
                                this.homeWindow.closeWindowIcon.Visibility = Visibility.Collapsed;
                                this.toolWindow.pinWindow.Visibility = Visibility.Collapsed;

                                this.ResizeMode = ResizeMode.CanMinimize;
                                this.homeWindow.ResizeMode = ResizeMode.CanMinimize;
                                this.toolWindow.ResizeMode = ResizeMode.CanMinimize;

                                this.WindowState = WindowState.Normal;
                                this.homeWindow.WindowState = WindowState.Normal;
                                this.toolWindow.WindowState = WindowState.Normal;
                            }
                            else
                            {
                                // With only one side window, that window loses its pin and is
                                // locked to CanMinimize; the home window keeps its minimize,
                                // maximize and close controls in this case.
                                if (toolWindow != null)
                                {
                                    toolWindow.pinWindow.Visibility = Visibility.Collapsed;
                                    this.toolWindow.WindowState = WindowState.Normal;
                                    this.toolWindow.ResizeMode = ResizeMode.CanMinimize;
                                }
                                else if (homeWindow != null)
                                {
                                    homeWindow.pinWindow.Visibility = Visibility.Collapsed;
                                    this.homeWindow.WindowState = WindowState.Normal;
                                    this.homeWindow.ResizeMode = ResizeMode.CanMinimize;
                                }

                                this.WindowState = WindowState.Normal;
                                this.ResizeMode = ResizeMode.CanMinimize;
                            }
                        }
                        else
                        {
                            // Ungrouping restores the main window's caption controls and resizing,
                            // then unsnaps whichever side windows exist so they can be moved and
                            // resized on their own again.
                            pinWindow.Visibility = Visibility.Visible;
                            MinimizeWindow.Visibility = Visibility.Visible;
                            MaximizeWindow.Visibility = Visibility.Visible;
                            closeWindow.Visibility = Visibility.Visible;
                            this.ResizeMode = ResizeMode.CanResize;

                            if (toolWindow != null)
                            {
                                toolWindow.pinWindow.Visibility = Visibility.Visible;
                                toolWindow.IsSnap = false;
                                this.toolWindow.ResizeMode = ResizeMode.CanResize;
                            }

                            if (this.homeWindow != null)
                            {
                                this.homeWindow.IsSnap = false;
                                this.homeWindow.pinWindow.Visibility = Visibility.Visible;
                                this.homeWindow.MinimizeWindow.Visibility = Visibility.Visible;
                                this.homeWindow.MaximizeWindow.Visibility = Visibility.Visible;
                                this.homeWindow.closeWindowIcon.Visibility = Visibility.Visible;
                                this.homeWindow.ResizeMode = ResizeMode.CanResize;
                            }
                        }
                        break;
                    default:
                        // Prefixed tags bring one window forward. e_ matches a markets window by
                        // EventId. l_, m_, c_ and g_ match ladder, multi-bet, chart and grid
                        // windows by MarketId or their market's Id, v_ and h_ video and exchange
                        // chart windows by their market's Id. IndexOf(...) == 0
                        // means the tag starts with the prefix.
                        if (item.Tag.ToString().IndexOf("e_") == 0)
                        {
                            // Replace removes every occurrence of the prefix, not just the leading
                            // one. A tag "e_12e_3" gives the id "123", so ids that contain the
                            // prefix text themselves don't survive unchanged.
                            string eventId = item.Tag.ToString().Replace("e_", string.Empty);

                            // FirstOrDefault takes the first window with that EventId; when none
                            // matches, the click does nothing.
                            MarketsWindow marketsWindow = this.marketsWindows.FirstOrDefault(el => el.EventId == eventId);
                            if (marketsWindow != null)
                            {
                                // Activate is called before the state check, and a minimized
                                // window is then set to Normal so it actually appears.
                                marketsWindow.Activate();

                                if (marketsWindow.WindowState == WindowState.Minimized)
                                {
                                    marketsWindow.WindowState = WindowState.Normal;
                                }
                            }
                        }
                        else if (item.Tag.ToString().IndexOf("l_") == 0)
                        {
                            string marketId = item.Tag.ToString().Replace("l_", string.Empty);

                            // A ladder window matches on its own MarketId or on its Market's Id.
                            // The null check on Market keeps windows without a loaded market from
                            // throwing during the search.
                            LadderWindow ladderWindow = this.ladderWindows.FirstOrDefault(el => el.MarketId == marketId || (el.Market != null && el.Market.Id == marketId));
                            if (ladderWindow != null)
                            {
                                ladderWindow.Activate();

                                if (ladderWindow.WindowState == WindowState.Minimized)
                                {
                                    ladderWindow.WindowState = WindowState.Normal;
                                }
                            }
                        }
                        else if (item.Tag.ToString().IndexOf("m_") == 0)
                        {
                            string marketId = item.Tag.ToString().Replace("m_", string.Empty);

                            MultiBetWindow multiBetWindow = this.multiBetWindows.FirstOrDefault(el => el.MarketId == marketId || (el.Market != null && el.Market.Id == marketId));
                            if (multiBetWindow != null)
                            {
                                multiBetWindow.Activate();

                                if (multiBetWindow.WindowState == WindowState.Minimized)
                                {
                                    multiBetWindow.WindowState = WindowState.Normal;
                                }
                            }
                        }
                        else if (item.Tag.ToString().IndexOf("c_") == 0)
                        {
                            string marketId = item.Tag.ToString().Replace("c_", string.Empty);

                            ChartWindow chartWindow = this.chartWindows.FirstOrDefault(el => el.MarketId == marketId || (el.Market != null && el.Market.Id == marketId));
                            if (chartWindow != null)
                            {
                                chartWindow.Activate();

                                if (chartWindow.WindowState == WindowState.Minimized)
                                {
                                    chartWindow.WindowState = WindowState.Normal;
                                }
                            }
                        }
                        else if (item.Tag.ToString().IndexOf("g_") == 0)
                        {
                            string marketId = item.Tag.ToString().Replace("g_", string.Empty);

                            GridWindow gridWindow = this.gridWindows.FirstOrDefault(el => el.MarketId == marketId || (el.Market != null && el.Market.Id == marketId));
                            if (gridWindow != null)
                            {
                                gridWindow.Activate();

                                if (gridWindow.WindowState == WindowState.Minimized)
                                {
                                    gridWindow.WindowState = WindowState.Normal;
                                }
                            }
                        }
                        else if (item.Tag.ToString().IndexOf("v_") == 0)
                        {
                            string marketId = item.Tag.ToString().Replace("v_", string.Empty);

                            // Video and exchange chart windows are matched only through Market.Id,
                            // read without a null check, so each of these windows is expected to
                            // carry a Market. A null Market throws here and is caught and logged
                            // below.
                            VideoWindow videoWindow = this.videoWindows.FirstOrDefault(el => el.Market.Id == marketId);
                            if (videoWindow != null)
                            {
                                videoWindow.Activate();

                                if (videoWindow.WindowState == WindowState.Minimized)
                                {
                                    videoWindow.WindowState = WindowState.Normal;
                                }
                            }
                        }
                        else if (item.Tag.ToString().IndexOf("h_") == 0)
                        {
                            string marketId = item.Tag.ToString().Replace("h_", string.Empty);

                            BetfairChartWindow betfairChartWindow = this.betfairChartWindows.FirstOrDefault(el => el.Market.Id == marketId);
                            if (betfairChartWindow != null)
                            {
                                betfairChartWindow.Activate();

                                if (betfairChartWindow.WindowState == WindowState.Minimized)
                                {
                                    betfairChartWindow.WindowState = WindowState.Normal;
                                }
                            }
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // The log key is the declaring type's full name plus the method name, found
                // through reflection. The exception is swallowed, so any windows already moved or
                // opened before the failure stay that way.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// PreviewMouseLeftButtonDown fires before the checkbox toggles, so IsChecked still holds
        /// the state from before the click. e.Handled is not set, so the click goes on to the
        /// checkbox after this handler returns.
        /// </summary>
        private void praticeModeCheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.homeWindow != null)
                {
                    // The home window's interface options are hidden before the confirmation
                    // dialog is shown.
                    this.homeWindow.HideInterfaceOptions();
                }

                // GetValueOrDefault treats an indeterminate (null) check state as unchecked.
                // Checked means practice mode is on now, so this branch confirms leaving it.
                if (this.praticeModeCheckBox.IsChecked.GetValueOrDefault())
                {
                    var result = this.AddMessageWindow(string.Format(Strings.Strings.Msg_16, Environment.NewLine), Strings.Strings.Msg_10, MessageBoxButtons.YesNo).GetValueOrDefault();
                    if (result)
                    {
                        // The flag is set before Logout(false) so that the logout path sees the
                        // new mode. A dismissed or No answer leaves both the flag and the session
                        // unchanged.
                        this.isPracticeModeActive = false;
                        this.Logout(false);
                    }
                }
                else
                {
                    // The message text is built from Msg_17 with Environment.NewLine filled into
                    // its format placeholder, the same way Msg_16 is used above.
                    var result = this.AddMessageWindow(string.Format(Strings.Strings.Msg_17, Environment.NewLine), Strings.Strings.Msg_10, MessageBoxButtons.YesNo).GetValueOrDefault();
                    if (result)
                    {
                        // A confirmed switch into practice mode sets the flag to true and logs
                        // out, mirroring the branch above.
                        this.isPracticeModeActive = true;
                        this.Logout(false);
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
