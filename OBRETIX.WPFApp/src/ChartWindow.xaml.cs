/*
 * Runs one market's chart window. The constructor restores the saved geometry and prepares two
 * timers. Window_Loaded awaits the market, picks a starting selection, builds the side controls
 * and the chart model, then starts a one-shot refresh timer that re-arms itself five seconds after
 * each UI-thread refresh. Clicks on the back and lay borders and on ladder cells turn the stake
 * settings into a bet, placed at once or held for a confirmation popup by a timer as long as the
 * system double-click time. Hovering those targets fills each selection's what-if profit fields,
 * and leaving clears them. The window keeps a private clone of the user options, shared with its
 * controls and written back on closing, and uses the owning main window's window lists to reuse or
 * open other market views and to stack collapsed strips.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using OBRETIX.Core.TO;

namespace OBRETIX.WPFApp
{
    public partial class ChartWindow : WT.Util.BaseWindow
    {
        /// <summary>
        /// Owner window whose lists (ChartWindows, HideWindows, GridWindows, LadderWindows,
        /// MultiBetWindows, MarketsWindows) this window reads and edits, and through which other
        /// windows are opened.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Source of market data, user options, bet placement and cancellation, and the logger used
        /// by the catch blocks in this class.
        /// </summary>
        private OBRETIX.Core.Factory wtFactory;
        /// <summary>
        /// Starts as the id handed to the constructor. Once the market loads it becomes
        /// "EventId|MarketType", the same shape as the Tag of each market-type list item, so
        /// marketTypeListBox_SelectionChanged and other windows' lookups through MarketId compare
        /// like with like.
        /// </summary>
        private string marketId;
        /// <summary>
        /// Null until OpenMarket completes in Window_Loaded; handlers that run before then and
        /// dereference it throw and only log.
        /// </summary>
        private OBRETIX.Core.TO.Market market;
        /// <summary>
        /// Selection that the ladder and the bet buttons act on. Whenever it is replaced,
        /// HasLadderActive is cleared on the old one and set on the new one, and the model is
        /// pointed at it.
        /// </summary>
        private OBRETIX.Core.TO.Selection selection;
        /// <summary>
        /// Private clone of the user options, taken in the constructor. Stake, staking mode and pin
        /// changes stay in this window until Window_Closing clones them back into the user options.
        /// </summary>
        private OBRETIX.Core.TO.Options options;
        /// <summary>
        /// Chart model used as DataContext. It stays null when the market has no selections, so the
        /// chart-type, zoom, fit and interval handlers test it before use.
        /// </summary>
        private ChartWindowModel model;
        /// <summary>
        /// Gray guide lines at 80 and 20 on the RSI plotter, built once in Window_Loaded.
        /// </summary>
        private HorizontalLine rsi80LevelLine;
        private HorizontalLine rsi20LevelLine;

        /// <summary>
        /// One-shot thread-pool timer that drives chart refreshes. It is created disarmed and fired
        /// once with no delay at the end of Window_Loaded. Each callback disarms it before the
        /// refresh and re-arms it for 5000 ms afterwards, so refreshes do not overlap.
        /// </summary>
        private Timer refreshChartTimer;
        /// <summary>
        /// Dispatcher of the thread that built the window, captured in the constructor.
        /// RefreshChartCallback runs on a thread-pool thread and uses it to reach the controls.
        /// </summary>
        private Dispatcher currentDispatcher;
        /// <summary>
        /// True while the window shows its full content; false while hideWindow_MouseLeftButtonDown
        /// has collapsed it into a strip. Window_Closing uses it to choose between saving geometry
        /// and removing the strip from HideWindows.
        /// </summary>
        private bool isOpenWindow;
        /// <summary>
        /// Full-size geometry, saved at collapse time and put back by
        /// openWindow_MouseLeftButtonDown.
        /// </summary>
        private double top;
        private double left;
        private double width;
        private double height;

        /// <summary>
        /// Delay between a first click on a bet target and the confirmation popup, equal to the
        /// system double-click time. The pending bet and its screen point ride in Tag. A second
        /// click that arrives first can switch the timer off and place the bet directly.
        /// </summary>
        private DispatcherTimer confirmBetTimer;

        /// <summary>
        /// Restores size and position from the saved chart-window geometry, clones the options and
        /// sets up both timers without starting either. Market data is fetched only later, in
        /// Window_Loaded. A failure here is logged and leaves the window partly built.
        /// </summary>
        public ChartWindow(MainWindow mainWindow, OBRETIX.Core.Factory wtFactory, string marketId)
        {
            try
            {
                InitializeComponent();

                this.mainWindow = mainWindow;
                this.wtFactory = wtFactory;
                this.marketId = marketId;

                // The clone keeps edits made in this window away from the shared user options, and
                // from other open windows, until closing.
                options = (OBRETIX.Core.TO.Options)wtFactory.UserOptions.Options.Clone();

                // Cascades new windows: each chart window already open pushes this one 20 units
                // right and 20 units down from the saved position. Example: with two open and a
                // saved Top of 100, Top becomes 140.
                if (this.mainWindow.ChartWindows.Count > 0)
                {
                    Height = wtFactory.UserOptions.ChartWindowPosition.Height;
                    Width = wtFactory.UserOptions.ChartWindowPosition.Width;
                    Top = wtFactory.UserOptions.ChartWindowPosition.Top + (20 * this.mainWindow.ChartWindows.Count);
                    Left = wtFactory.UserOptions.ChartWindowPosition.Left + (20 * this.mainWindow.ChartWindows.Count);
                }
                else
                {
                    Height = wtFactory.UserOptions.ChartWindowPosition.Height;
                    Width = wtFactory.UserOptions.ChartWindowPosition.Width;
                    Top = wtFactory.UserOptions.ChartWindowPosition.Top;
                    Left = wtFactory.UserOptions.ChartWindowPosition.Left;
                }
                // Hidden until Window_Loaded knows the market and decides whether the header
                // toggle applies.
                headerCheckBox.Visibility = Visibility.Hidden;

                currentDispatcher = Dispatcher.CurrentDispatcher;

                // Both the due time and the period are Timeout.Infinite, so the timer exists but
                // does not fire until Window_Loaded calls Change.
                refreshChartTimer = new Timer(new TimerCallback(RefreshChartCallback), null, Timeout.Infinite, Timeout.Infinite);

                isOpenWindow = true;

                confirmBetTimer = new DispatcherTimer();
                // SystemInformation.DoubleClickTime is in milliseconds, so a second click inside
                // that span counts as a double click.
                confirmBetTimer.Interval = TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime);
                confirmBetTimer.IsEnabled = false;
                confirmBetTimer.Tick += new EventHandler(confirmBetTimer_Tick);
            }
            catch (Exception exc)
            {
                // Catch blocks throughout the class log the failure as the declaring type's full
                // name, a space and the method name, together with the exception, and then carry
                // on, so the error does not reach the caller.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        #region Window Events

        /// <summary>
        /// Shows the loading overlay and awaits the market. If the market exists and is not CLOSED,
        /// it builds the child controls, the model, the selection list, axis labels, stake presets
        /// and RSI guides, then starts the refresh timer. Otherwise it shows a message and closes.
        /// The overlay is hidden after the try block, so it goes away on success, on failure and
        /// after a logged exception alike.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            loadingGrid.Visibility = Visibility.Visible;
            // The animation is rewound to the start each time it is shown; MediaElement_MediaEnded
            // keeps it looping.
            loadingGif.Position = TimeSpan.FromSeconds(0);
            loadingGif.Play();
            try
            {
                // Awaited on the UI thread, so the window stays responsive and the rest of this
                // method resumes on the same thread once the market arrives.
                market = await wtFactory.OpenMarket(marketId);
                if (market != null && market.State != OBRETIX.BetfairAPI.TO.MarketStatus.CLOSED)
                {
                    // From here on, marketId holds the event-and-type key rather than the id used
                    // to open the market.
                    marketId = market.EventId + "|" + market.MarketType;
                    userControlTimer.Content = new UserControls.TimerUserControl(market, wtFactory);
                    userControlCashOut.Content = new UserControls.CashOutUserControl(wtFactory, market, options, this);
                    userControlBets.Content = new UserControls.BetsUserControl(wtFactory, market, this);

                    // Registers the window in the main window's menu under the market's id, name,
                    // event name and icon.
                    mainWindow.AddChartWindowMenuItem(market.Id, market.Name, market.EventName, market.EventTypeIcon);
                    Title = string.Format("{0}: {1} - {2}", OBRETIX.WPFApp.Strings.Strings.Home_44, market.Name, market.EventName);
                    // The submarket list is only needed for the race-time lookup below; it may be
                    // null, which that block checks.
                    List<OBRETIX.Core.TO.EventType> subMarkets = await wtFactory.GetSubMarkets(market.EventId, market.BFDate);

                    if (market.Selections != null && market.Selections.Count > 0)
                    {
                        // false sorts before true, so OrderByDescending on HasBets puts selections
                        // with bets first, and ThenBy picks the lowest Order among them. Example:
                        // A (Order 1, no bets) and B (Order 3, has bets) give B.
                        selection = market.Selections.OrderByDescending(l => l.HasBets).ThenBy(l => l.Order).First();
                        // Seeds the selection's stake from the options; the stake preset block
                        // further down may replace both.
                        selection.Stake = options.Stake;
                        selection.HasLadderActive = true;

                        // The model receives the window, the market, the starting selection and
                        // the factory; DataContext is set only after the selection list is filled.
                        model = new ChartWindowModel(this, market, selection, wtFactory);
                        selectionsListBox.Items.Clear();
                        // Each list item carries the selection Id in Tag, which
                        // selectionsListBox_SelectionChanged maps back by comparing string forms.
                        // Only the starting selection's item is marked selected.
                        foreach (OBRETIX.Core.TO.Selection s in market.Selections)
                        {
                            ListBoxItem item = new ListBoxItem();
                            item.Content = s.Name;
                            item.Tag = s.Id;
                            if (s.Id == selection.Id)
                            {
                                item.IsSelected = true;
                            }
                            selectionsListBox.Items.Add(item);
                        }
                        DataContext = model;
                    }

                    // The race-time lookup runs only for event type "7", when the market is going
                    // live but not yet in play and submarkets were fetched. It sets
                    // market.HorseLiveMax from the name of the first submarket whose type is WIN,
                    // ignoring case.
                    if (market.EventTypeId == "7" && market.IsGoingLive && !market.IsInPlay && subMarkets != null)
                    {
                        OBRETIX.Core.TO.EventType winMarket = subMarkets.FirstOrDefault(l => l.MarketType.ToUpper().Equals("WIN"));
                        if (winMarket != null)
                        {
                            // A name with spaces is split into words and scanned in order, and the
                            // first word that yields a time wins. A word that yields none is tried
                            // as a distance if it is longer than three characters and ends in 'm'.
                            if (winMarket.Name.Contains(" "))
                            {
                                foreach (string ev in winMarket.Name.Split(' '))
                                {
                                    // Each whole word is tried first, before any distance parsing.
                                    int horseRacingTime = OBRETIX.Core.TO.Tool.HasHorseRacingTime(ev);
                                    if (horseRacingTime > 0)
                                    {
                                        market.HorseLiveMax = horseRacingTime;
                                        break;
                                    }
                                    else if (ev.Length > 3 && ev.Last().Equals('m'))
                                    {
                                        // Replace strips every 'm', so "1600m" parses as 1600. A
                                        // word with other letters, such as "10f2m", fails TryParse
                                        // and is skipped.
                                        int metres = 0;
                                        if (int.TryParse(ev.Replace("m", ""), out metres) && metres > 0)
                                        {
                                            // The downward scan tries metres, metres-1, … metres-20
                                            // as "<n>m" and takes the first recognised one.
                                            // Example: for 125 it tries 125m down to 105m.
                                            for (int i = 0; i >= -20; i--)
                                            {
                                                horseRacingTime = OBRETIX.Core.TO.Tool.HasHorseRacingTime(metres + i + "m");
                                                if (horseRacingTime > 0)
                                                {
                                                    market.HorseLiveMax = horseRacingTime;
                                                    break;
                                                }
                                            }

                                            // This break leaves the word loop, ending the scan
                                            // once the downward search has set a time.
                                            if (market.HorseLiveMax > 0)
                                                break;

                                            // The upward scan runs only if the downward one found
                                            // nothing. It tries metres through metres+20 and takes
                                            // the first recognised one.
                                            for (int i = 0; i <= 20; i++)
                                            {
                                                horseRacingTime = OBRETIX.Core.TO.Tool.HasHorseRacingTime(metres + i + "m");
                                                if (horseRacingTime > 0)
                                                {
                                                    market.HorseLiveMax = horseRacingTime;
                                                    break;
                                                }
                                            }

                                            // Leaves the word loop after an upward hit; with no
                                            // hit, the scan moves on to the next word.
                                            if (market.HorseLiveMax > 0)
                                                break;

                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A name without spaces is tried whole first; a result of zero
                                // lets the distance fallback run.
                                market.HorseLiveMax = OBRETIX.Core.TO.Tool.HasHorseRacingTime(winMarket.Name);

                                if (market.HorseLiveMax == 0)
                                {
                                    int metres = 0;
                                    // Here the name must be a bare integer; no 'm' is stripped, so
                                    // a name like "1600m" fails TryParse and HorseLiveMax stays 0.
                                    // Example: "1600" tries 1600m down to 1580m, then 1600m up to
                                    // 1620m.
                                    if (int.TryParse(winMarket.Name, out metres) && metres > 0)
                                    {
                                        for (int i = 0; i >= -20; i--)
                                        {
                                            int horseRacingTime = OBRETIX.Core.TO.Tool.HasHorseRacingTime(metres + i + "m");
                                            if (horseRacingTime > 0)
                                            {
                                                market.HorseLiveMax = horseRacingTime;
                                                break;
                                            }
                                        }

                                        // The upward scan runs only when the downward scan found
                                        // nothing.
                                        if (market.HorseLiveMax <= 0)
                                        {
                                            for (int i = 0; i <= 20; i++)
                                            {
                                                int horseRacingTime = OBRETIX.Core.TO.Tool.HasHorseRacingTime(metres + i + "m");
                                                if (horseRacingTime > 0)
                                                {
                                                    market.HorseLiveMax = horseRacingTime;
                                                    break;
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }

                    // The header control is built for every loaded market; only the visibility of
                    // its toggle depends on the market.
                    userControlHeader.Content = new UserControls.HeadersUserControl(wtFactory, market);
                    // Event type "7" always gets the header toggle. Other markets get it only when
                    // live scores are switched on and the market has a score.
                    if (market.EventTypeId == "7")
                    {
                        headerCheckBox.Visibility = Visibility.Visible;
                    }
                    else if (wtFactory.UserOptions.IsLiveScoresVisible && market.HasScore)
                    {
                        headerCheckBox.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        headerCheckBox.Visibility = Visibility.Hidden;
                    }

                    // The options control gets the main window, the shared options clone, the
                    // market and this window. The confirmation control, the refresh callback and
                    // the shortcuts all cast userControlOptions.Content back to this type.
                    userControlOptions.Content = new UserControls.OptionsUserControl(mainWindow, wtFactory, options, market, this);

                    // With one screen, a saved Left beyond the work area's width would put the
                    // window off screen, so the main window resets the window positions. With more
                    // screens such positions can be valid, and they are left alone.
                    if (System.Windows.Forms.Screen.AllScreens.Count() == 1)
                    {
                        if (Left > SystemParameters.WorkArea.Width)
                        {
                            mainWindow.resetWindows();
                        }
                    }

                    // Restoring the pins can raise their Checked handlers, which open the options
                    // and bets panels.
                    pinOptionsCheckBox.IsChecked = options.HasMenuActive;
                    pinBetsCheckBox.IsChecked = options.HasBetsActive;

                    // The candlestick axis plots positions in the odds list held by Tool, so each
                    // tick value is truncated to an index and shown as that entry's odds text.
                    // Example: a tick at 12.7 shows entry 12. A tick outside the list throws
                    // inside the try and is shown as an empty label.
                    candlestickVerticalAxis.LabelProvider.CustomFormatter = (tickInfo) =>
                    {
                        string odd = string.Empty;
                        try
                        {
                            odd = OBRETIX.Core.TO.Tool.OddText(OBRETIX.Core.TO.Tool.BetfairOdds[(int)tickInfo.Tick]);
                        }
                        catch { }

                        return odd;
                    };

                    // Same index-to-odds labelling for the indicator axis.
                    indicatorVerticalAxis.LabelProvider.CustomFormatter = (tickInfo) =>
                    {
                        string odd = string.Empty;
                        try
                        {
                            odd = OBRETIX.Core.TO.Tool.OddText(OBRETIX.Core.TO.Tool.BetfairOdds[(int)tickInfo.Tick]);
                        }
                        catch { }

                        return odd;
                    };

                    stakesListBox.Tag = market.NumberWinners;
                    // The stake row is 80 units high when preset stakes are allowed and 40
                    // otherwise.
                    contentGrid.RowDefinitions[2].Height = new GridLength(wtFactory.UserOptions.AllowLadderStakes ? 80 : 40);
                    // Presets are shown in ascending order; if the window's stake is not one of
                    // them, the smallest preset becomes the stake. Example: presets {10, 2, 5}
                    // with a stake of 4 give [2, 5, 10] and index -1, so the stake becomes 2 and
                    // the first item is selected. Matching uses exact double equality.
                    if (wtFactory.UserOptions.AllowLadderStakes && wtFactory.UserOptions.LadderStakes.Count > 0)
                    {
                        stakesListBox.ItemsSource = wtFactory.UserOptions.LadderStakes.OrderBy(l => l);
                        int index = wtFactory.UserOptions.LadderStakes.OrderBy(l => l).ToList().IndexOf(options.Stake);
                        if (index < 0)
                        {
                            options.Stake = wtFactory.UserOptions.LadderStakes.OrderBy(l => l).First();
                            selection.Stake = options.Stake;
                            // Setting SelectedIndex raises stakesListBox_SelectionChanged, which
                            // also writes the stake and the text box when the list's DataContext
                            // is a Selection.
                            stakesListBox.SelectedIndex = 0;
                        }
                        else
                        {
                            stakesListBox.SelectedIndex = index;
                        }
                    }

                    // The confirmation control takes the options control built above, so this line
                    // depends on that control already existing.
                    userControlConfirmatinBet.Content = new UserControls.ConfirmationBetUserControl(wtFactory, (UserControls.OptionsUserControl)userControlOptions.Content);

                    // Added to the RSI plotter's children once per load; they stay there for the
                    // window's life.
                    rsi80LevelLine = new HorizontalLine(80);
                    rsi80LevelLine.Stroke = Brushes.Gray;
                    rsi80LevelLine.StrokeThickness = 0.5;
                    rsiPlotter.Children.Add(rsi80LevelLine);

                    rsi20LevelLine = new HorizontalLine(20);
                    rsi20LevelLine.Stroke = Brushes.Gray;
                    rsi20LevelLine.StrokeThickness = 0.5;
                    rsiPlotter.Children.Add(rsi20LevelLine);

                    // A due time of 0 fires the first refresh right away; every later one is
                    // scheduled by the callback itself.
                    refreshChartTimer.Change(0, Timeout.Infinite);
                }
                else
                {
                    // A missing or CLOSED market shows a message and closes the window.
                    // Window_Closing then runs with model still null and the child control
                    // contents empty.
                    mainWindow.AddMessageWindow(OBRETIX.WPFApp.Strings.Strings.Home_65, OBRETIX.WPFApp.Strings.Strings.Home_66, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                    Close();
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
            // Runs after the try/catch, so the overlay is hidden in every case, including after
            // Close.
            loadingGif.Stop();
            loadingGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Loops the loading animation: when the media reaches its end, the position is set back to
        /// 1 ms so the animation starts over.
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                loadingGif.Position = TimeSpan.FromMilliseconds(1);
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Persists the window geometry and options, tells the timer, header and cash-out
        /// controls to close, and stops the chart refreshes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Geometry is saved only for a full-size window; a collapsed strip would otherwise
                // store its 640 by 33 size and its strip position.
                if (isOpenWindow)
                {
                    wtFactory.UserOptions.ChartWindowPosition.Top = Top;
                    wtFactory.UserOptions.ChartWindowPosition.Left = Left;
                    // Top and Left are saved even when the window is maximized, but the size only
                    // when it is not, so closing maximized keeps the last normal size.
                    if (WindowState != System.Windows.WindowState.Maximized)
                    {
                        wtFactory.UserOptions.ChartWindowPosition.Height = ActualHeight;
                        wtFactory.UserOptions.ChartWindowPosition.Width = ActualWidth;
                    }
                }
                else if (mainWindow.HideWindows.Contains(this))
                {
                    // Removing a collapsed strip moves every later strip down by 37 to close the
                    // gap. Example: strips at index 0, 1 and 2 with Tops T, T-37 and T-74;
                    // removing index 1 moves the former index 2 to T-37.
                    int index = mainWindow.HideWindows.IndexOf(this);
                    mainWindow.HideWindows.Remove(this);
                    for (int i = index; i < mainWindow.HideWindows.Count; i++)
                    {
                        mainWindow.HideWindows[i].Top = mainWindow.HideWindows[i].Top + 37;
                    }
                }

                // The pin states go into the options before the clone, so the next window opened
                // starts with the same panels pinned.
                options.HasMenuActive = pinOptionsCheckBox.IsChecked.Value;
                options.HasBetsActive = pinBetsCheckBox.IsChecked.Value;
                wtFactory.UserOptions.Options = (OBRETIX.Core.TO.Options)options.Clone();


                // Each child control that exists gets its Closing call. Controls that were never
                // built, as when the market was closed, are skipped by the type checks.
                if (userControlTimer.Content != null && userControlTimer.Content is UserControls.TimerUserControl)
                {
                    ((UserControls.TimerUserControl)userControlTimer.Content).Closing();
                }

                if (userControlHeader.Content != null && userControlHeader.Content is UserControls.HeadersUserControl)
                {
                    ((UserControls.HeadersUserControl)userControlHeader.Content).Closing();
                }

                if (userControlCashOut.Content != null && userControlCashOut.Content is UserControls.CashOutUserControl)
                {
                    ((UserControls.CashOutUserControl)userControlCashOut.Content).Closing();
                }

                // A refresh in flight then re-arms nothing.
                refreshChartTimer.Dispose();
                // The model is closed last, after the refresh timer is disposed.
                if (model != null)
                {
                    model.Closing();
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }


        /// <summary>
        /// Keeps the bets control's popup placed relative to the window as it moves; the content is
        /// cast without a type check.
        /// </summary>
        private void BaseWindow_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                if (userControlBets.Content != null)
                {
                    ((UserControls.BetsUserControl)userControlBets.Content).calculatePositionPopUp(this);
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Maps a key press to a user shortcut when shortcuts are allowed, then runs that
        /// shortcut's action on the cash-out control, the options control or the market. The method
        /// is async void, and failures from the awaited cancellations land in its catch.
        /// </summary>
        private async void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (wtFactory.UserOptions.AllowShortcut)
                {
                    OBRETIX.Core.TO.ShortcutKey shortcut = null;
                    // Only a lone Control or a lone Shift builds a combined key such as "Control +
                    // C". Any other modifier mix, Ctrl+Shift for instance, falls through to a
                    // lookup by the key name alone and so can match a plain-key shortcut.
                    if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        shortcut = wtFactory.UserOptions.Shortcuts.FirstOrDefault(l => l.Key == Keyboard.Modifiers.ToString() + " + " + e.Key.ToString() && l.IsActive);
                    }
                    else
                    {
                        shortcut = wtFactory.UserOptions.Shortcuts.FirstOrDefault(l => l.Key == e.Key.ToString() && l.IsActive);
                    }

                    // The first active entry whose key string matches is used; an unmatched key
                    // does nothing.
                    if (shortcut != null)
                    {
                        switch (shortcut.Rule)
                        {
                            case OBRETIX.Core.TO.ShortcutRule.CashOut:
                                if (userControlCashOut != null && userControlCashOut.Content != null && userControlCashOut.Content is UserControls.CashOutUserControl)
                                {
                                    ((UserControls.CashOutUserControl)userControlCashOut.Content).cashOut_MouseLeftButtonUp(null, null);
                                }
                                break;
                            case OBRETIX.Core.TO.ShortcutRule.NextStake:
                                if (userControlCashOut != null && userControlCashOut.Content != null && userControlCashOut.Content is UserControls.CashOutUserControl)
                                {
                                    ((UserControls.CashOutUserControl)userControlCashOut.Content).NextStake();
                                }
                                break;
                            case OBRETIX.Core.TO.ShortcutRule.PreviousStake:
                                if (userControlCashOut != null && userControlCashOut.Content != null && userControlCashOut.Content is UserControls.CashOutUserControl)
                                {
                                    ((UserControls.CashOutUserControl)userControlCashOut.Content).PreviousStake();
                                }
                                break;
                            case OBRETIX.Core.TO.ShortcutRule.CANCEL_ALL:
                                // Cancels every unmatched bet on the market through the factory
                                // and waits for that before the handler returns.
                                IEnumerable<OBRETIX.Core.TO.Bet> all = market.UnmatchedBets;
                                await wtFactory.CancelBets(market, all);
                                break;
                            case OBRETIX.Core.TO.ShortcutRule.CANCEL_BACK:
                                // Filters unmatched bets by side; the LAY case below mirrors this
                                // for lay bets.
                                IEnumerable<OBRETIX.Core.TO.Bet> cancelBack = market.UnmatchedBets.Where(l => l.Side == OBRETIX.BetfairAPI.TO.Side.BACK);
                                await wtFactory.CancelBets(market, cancelBack);
                                break;
                            case OBRETIX.Core.TO.ShortcutRule.CANCEL_LAY:
                                IEnumerable<OBRETIX.Core.TO.Bet> cancelLay = market.UnmatchedBets.Where(l => l.Side == OBRETIX.BetfairAPI.TO.Side.LAY);
                                await wtFactory.CancelBets(market, cancelLay);
                                break;
                            case OBRETIX.Core.TO.ShortcutRule.CHANGE_STAKING:
                                // The staking shortcuts go to the options control, which switches
                                // the staking mode.
                                if (userControlOptions != null &&
                                    userControlOptions.Content != null &&
                                    userControlOptions.Content is UserControls.OptionsUserControl)
                                {
                                    ((UserControls.OptionsUserControl)userControlOptions.Content).SetStakingMode();
                                }
                                break;
                            case OBRETIX.Core.TO.ShortcutRule.SET_STAKING_STAKE:
                                if (userControlOptions != null &&
                                    userControlOptions.Content != null &&
                                    userControlOptions.Content is UserControls.OptionsUserControl)
                                {
                                    ((UserControls.OptionsUserControl)userControlOptions.Content).SetStakingModeStake();
                                }
                                break;
                            case OBRETIX.Core.TO.ShortcutRule.SET_STAKING_LIABILITY:
                                if (userControlOptions != null &&
                                    userControlOptions.Content != null &&
                                    userControlOptions.Content is UserControls.OptionsUserControl)
                                {
                                    ((UserControls.OptionsUserControl)userControlOptions.Content).SetStakingModeLiability();
                                }
                                break;
                            case OBRETIX.Core.TO.ShortcutRule.SET_STAKING_PROFIT:
                                if (userControlOptions != null &&
                                    userControlOptions.Content != null &&
                                    userControlOptions.Content is UserControls.OptionsUserControl)
                                {
                                    ((UserControls.OptionsUserControl)userControlOptions.Content).SetStakingModeProfit();
                                }
                                break;
                            case OBRETIX.Core.TO.ShortcutRule.SET_STAKING_MIX:
                                if (userControlOptions != null &&
                                    userControlOptions.Content != null &&
                                    userControlOptions.Content is UserControls.OptionsUserControl)
                                {
                                    ((UserControls.OptionsUserControl)userControlOptions.Content).SetStakingModeMix();
                                }
                                break;
                            case OBRETIX.Core.TO.ShortcutRule.SCREEN_CAPTURE:
                                // Reuses the capture handler, passing no sender or event args.
                                this.screenCapture_MouseLeftButtonDown(null, null);
                                break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        #endregion

        #region Custom Title Bar Events

        /// <summary>
        /// A double click on the title bar reopens a collapsed strip or toggles maximized; a single
        /// click drags the window.
        /// </summary>
        private void titlePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    if (!isOpenWindow)
                    {
                        this.openWindow_MouseLeftButtonDown(null, null);
                    }
                    else if (WindowState != System.Windows.WindowState.Maximized)
                    {
                        // Resizing is turned off while maximized, and the grip comes back on
                        // restore.
                        ResizeMode = System.Windows.ResizeMode.NoResize;
                        WindowState = System.Windows.WindowState.Maximized;
                    }
                    else
                    {
                        ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
                        WindowState = System.Windows.WindowState.Normal;
                    }
                }
                else
                {
                    // DragMove needs the left button to be down, which holds inside this
                    // button-down handler.
                    DragMove();
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        private void minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                WindowState = System.Windows.WindowState.Minimized;
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Maximize button: the same toggle as the title double click, except that restoring sets
        /// CanResize without the grip.
        /// </summary>
        private void maximize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (WindowState != System.Windows.WindowState.Maximized)
                {
                    ResizeMode = System.Windows.ResizeMode.NoResize;
                    WindowState = System.Windows.WindowState.Maximized;
                }
                else
                {
                    ResizeMode = System.Windows.ResizeMode.CanResize;
                    WindowState = System.Windows.WindowState.Normal;
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Pinning keeps the window above others and brings it forward; unpinning only drops
        /// Topmost.
        /// </summary>
        private void pin_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                Topmost = true;
                Activate();
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        private void pin_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                Topmost = false;
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Reverses hideWindow_MouseLeftButtonDown. It restores the saved geometry, hides the strip
        /// content, drops Topmost and removes this window from HideWindows, moving every later
        /// strip down by 37 to close the gap.
        /// </summary>
        public void openWindow_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            try
            {
                isOpenWindow = true;
                ResizeMode = System.Windows.ResizeMode.CanResize;
                collapsedGrid.Visibility = Visibility.Collapsed;
                Height = height;
                Left = left;
                Top = top;
                Width = width;
                Topmost = false;
                if (mainWindow.HideWindows.Contains(this))
                {
                    int index = mainWindow.HideWindows.IndexOf(this);
                    mainWindow.HideWindows.Remove(this);
                    for (int i = index; i < mainWindow.HideWindows.Count; i++)
                    {
                        mainWindow.HideWindows[i].Top = mainWindow.HideWindows[i].Top + 37;
                    }
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Collapses the window into a 640 by 33 topmost strip beside the main window, stacked
        /// above earlier strips. The full geometry is saved first for
        /// openWindow_MouseLeftButtonDown.
        /// </summary>
        public void hideWindow_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            try
            {
                isOpenWindow = false;
                ResizeMode = System.Windows.ResizeMode.NoResize;
                // Saved before the size changes below, so the full-size values are kept.
                top = Top;
                left = Left;
                width = Width;
                height = Height;
                collapsedGrid.Visibility = Visibility.Visible;
                Height = 33;
                Width = 640;
                // If the main window's left edge lies in the left half of the work area, the strip
                // goes to its right at Left + 321; otherwise it sits just left of the main window,
                // offset by this window's ActualWidth.
                if ((SystemParameters.WorkArea.Width / 2) > mainWindow.Left)
                {
                    Left = mainWindow.Left + 321;
                }
                else
                {
                    Left = mainWindow.Left - this.ActualWidth;
                }
                // Strips stack upward from the main window's height, 37 apart. Example: a main
                // window height of 800 with two strips already stacked gives 767 - 74 = 693.
                Top = (mainWindow.Height - 33) - (mainWindow.HideWindows.Count * 37);
                Topmost = true;
                // Added last, so the count used above leaves out this window.
                mainWindow.HideWindows.Add(this);
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Null until the market has loaded; the main window's lookups skip windows with a null
        /// Market.
        /// </summary>
        public OBRETIX.Core.TO.Market Market
        {
            get { return market; }
        }

        /// <summary>
        /// Before loading, this is the id the window was opened with; afterwards it is
        /// "EventId|MarketType".
        /// </summary>
        public string MarketId
        {
            get
            {
                return marketId;
            }
        }

        /// <summary>
        /// False while the window is collapsed into a strip.
        /// </summary>
        public bool IsOpenWindow
        {
            get { return isOpenWindow; }
        }

        #endregion
        #region CashOutUserControl

        /// <summary>
        /// Closes the options and bets panels unless they are pinned. Most click handlers call it
        /// first, so a click anywhere else dismisses unpinned panels. Closing the options panel
        /// also closes the bets control's system error popup.
        /// </summary>
        public void HideOptionsTab()
        {
            if (pinOptionsCheckBox.IsChecked == false)
            {
                optionsCheckBox.IsChecked = false;

                // The bets control content is cast without a type check.
                if (userControlBets != null && userControlBets.Content != null)
                {
                    ((UserControls.BetsUserControl)userControlBets.Content).systemErrorPopup.IsOpen = false;
                }
            }
            if (pinBetsCheckBox.IsChecked == false)
            {
                betsCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Shows or hides two status icons inside the options toggle by walking its visual tree. It
        /// takes the toggle's first child, then that child's children at indexes 1 and 2 as images,
        /// so a template with another layout throws and only logs.
        /// </summary>
        public void updateImageOptions(bool isTickOfSetActive, bool isStopLossActive)
        {
            try
            {
                DependencyObject popContent = VisualTreeHelper.GetChild(optionsCheckBox, 0);

                Image tickOfSetImg = (Image)VisualTreeHelper.GetChild(popContent, 1);
                Image stopLossImg = (Image)VisualTreeHelper.GetChild(popContent, 2);
                // Both bitmaps are loaded from the application's pack resources on every call and
                // frozen once assigned, which makes them read-only.
                BitmapImage tickOfSet = new BitmapImage(new Uri("pack://application:,,,/Velnotix;component/Resources/hasTickOfSet_white.png"));
                tickOfSetImg.Source = tickOfSet;
                tickOfSet.Freeze();
                BitmapImage stopLoss = new BitmapImage(new Uri("pack://application:,,,/Velnotix;component/Resources/hasStopLoss_white.png"));
                stopLossImg.Source = stopLoss;
                stopLoss.Freeze();

                if (isTickOfSetActive)
                {
                    tickOfSetImg.Visibility = Visibility.Visible;
                }
                else
                {
                    tickOfSetImg.Visibility = Visibility.Hidden;
                }

                if (isStopLossActive)
                {
                    stopLossImg.Visibility = Visibility.Visible;
                }
                else
                {
                    stopLossImg.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// `ladderDataGrid.Tag` carries the staking mode as an index: STAKE 0, LIABILITY 1, PROFIT
        /// 2, MIX 3, and any other value 4.
        /// </summary>
        public void ChangeStakeType()
        {
            try
            {
                ((UserControls.CashOutUserControl)userControlCashOut.Content).ChangeStakeType();

                ladderDataGrid.Tag = options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.STAKE ? 0 :
                    options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.LIABILITY ? 1 :
                    options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.PROFIT ? 2 :
                    options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.MIX ? 3 :
                    4;
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Public route for switching the active selection, with the same steps as a pick in the
        /// selection list. It moves the HasLadderActive flag and repoints the model, but leaves the
        /// list's highlighted item unchanged.
        /// </summary>
        public void SelectSelection(OBRETIX.Core.TO.Selection sel)
        {
            try
            {
                selection.HasLadderActive = false;
                selection = sel;
                selection.HasLadderActive = true;
                model.Selection = sel;
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Handles a pick in the market-type list; choosing the current market does nothing.
        /// Otherwise the list closes, and the mouse button held down, checked against the buttons
        /// the user options assign to "another window" and "same window", decides the result. An
        /// open view of that market is restored and activated, or a new chart window opens. The
        /// "same window" path also closes this one.
        /// </summary>
        private void marketTypeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                HideOptionsTab();
                ListBoxItem item = (ListBoxItem)marketTypeListBox.SelectedItem;
                // Item Tags are "EventId|MarketType", the form marketId holds after loading, so
                // the current market's entry compares equal and is ignored.
                if (item != null && item.Tag.ToString() != marketId)
                {
                    marketTypeCheckBox.IsChecked = false;
                    // Captured before any Close, so a replacement chart window can take this
                    // window's place.
                    OBRETIX.Core.TO.WindowPosition windowPos = new OBRETIX.Core.TO.WindowPosition(Height, Width, Top, Left);
                    // The button state is read from the global Mouse at event time. A
                    // keyboard-driven pick has neither button down, so it only clears the list
                    // selection below.
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        if (wtFactory.UserOptions.Options.WindowMarketInAnotherWindow == OBRETIX.Core.TO.MouseClickEnum.MOUSE_LEFT_BUTTON)
                        {
                            // Existing windows are searched in a fixed order (grid, ladder,
                            // multi-bet, then chart windows), matching MarketId. The first hit is
                            // restored if minimized and then activated, so no second view of the
                            // same market opens.
                            if (mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                GridWindow window = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                LadderWindow window = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                MultiBetWindow window = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                ChartWindow window = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else
                            {
                                // The new window opens with the user's activation setting and no
                                // position, so it gets default placement.
                                mainWindow.OpenChartWindow(item.Tag.ToString(), wtFactory.UserOptions.Options.WindowMarketActive, null);
                            }
                            e.Handled = true;
                        }
                        else if (wtFactory.UserOptions.Options.WindowMarketInSameWindow == OBRETIX.Core.TO.MouseClickEnum.MOUSE_LEFT_BUTTON)
                        {
                            if (mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                GridWindow window = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                LadderWindow window = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                MultiBetWindow window = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                ChartWindow window = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else
                            {
                                // The replacement opens activated at this window's position, and
                                // this window closes right after.
                                mainWindow.OpenChartWindow(item.Tag.ToString(), true, windowPos);
                            }
                            Close();
                            e.Handled = true;
                        }
                    }
                    else if (Mouse.RightButton == MouseButtonState.Pressed)
                    {
                        if (wtFactory.UserOptions.Options.WindowMarketInAnotherWindow == OBRETIX.Core.TO.MouseClickEnum.MOUSE_RIGHT_BUTTON)
                        {
                            if (mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                GridWindow window = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                LadderWindow window = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                MultiBetWindow window = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                ChartWindow window = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else
                            {
                                mainWindow.OpenChartWindow(item.Tag.ToString(), wtFactory.UserOptions.Options.WindowMarketActive, null);
                            }
                            e.Handled = true;
                        }
                        else if (wtFactory.UserOptions.Options.WindowMarketInSameWindow == OBRETIX.Core.TO.MouseClickEnum.MOUSE_RIGHT_BUTTON)
                        {
                            if (mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                GridWindow window = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                LadderWindow window = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                MultiBetWindow window = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                ChartWindow window = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else
                            {
                                mainWindow.OpenChartWindow(item.Tag.ToString(), true, windowPos);
                            }
                            Close();
                            e.Handled = true;
                        }
                    }
                    // Clearing the selection lets the same entry be picked again later; the
                    // SelectionChanged this raises has a null item and is skipped.
                    marketTypeListBox.SelectedItem = null;
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Opens another view of this market (grid, ladder, multi-bet, chart or event markets),
        /// chosen by the clicked image's Tag. The mouse button and the user options select "another
        /// window", which keeps this one, or "same window", which closes this one first and opens
        /// the new view at its position. An open view is restored and activated instead of opening
        /// a second.
        /// </summary>
        private void openMarket_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (market != null)
                {
                    // Taken before Close, so the replacement can reuse this window's geometry.
                    OBRETIX.Core.TO.WindowPosition windowPos = new OBRETIX.Core.TO.WindowPosition(this.Height, this.Width, this.Top, this.Left);

                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        if (wtFactory.UserOptions.Options.ViewMarketInAnotherWindow == OBRETIX.Core.TO.MouseClickEnum.MOUSE_LEFT_BUTTON)
                        {
                            // Tags other than the five listed fall through with no action, though
                            // the event is still marked handled.
                            switch (((Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        GridWindow window = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenGridWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "LADDER":
                                    if (mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        LadderWindow window = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenLadderWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "MULTIBET":
                                    if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        MultiBetWindow window = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenMultiBetWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "CHART":
                                    if (mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        ChartWindow window = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenChartWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                // The markets view is matched by EventId instead of market Id.
                                case "MARKETS":
                                    if (mainWindow.MarketsWindows.Count(l => l.EventId == market.EventId) > 0)
                                    {
                                        MarketsWindow window = mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == market.EventId);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenMarketsWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                            }
                            e.Handled = true;
                        }
                        else if (wtFactory.UserOptions.Options.ViewMarketInSameWindow == OBRETIX.Core.TO.MouseClickEnum.MOUSE_LEFT_BUTTON)
                        {
                            // Close runs before the switch. The market field is still set, so the
                            // lookups and opens below work from it.
                            this.Close();
                            switch (((Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        GridWindow window = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenGridWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPos);
                                    }
                                    break;
                                case "LADDER":
                                    if (mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        LadderWindow window = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenLadderWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPos);
                                    }
                                    break;
                                case "MULTIBET":
                                    if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        MultiBetWindow window = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenMultiBetWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPos);
                                    }
                                    break;
                                case "CHART":
                                    if (mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        ChartWindow window = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenChartWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPos);
                                    }
                                    break;
                                case "MARKETS":
                                    if (mainWindow.MarketsWindows.Count(l => l.EventId == market.EventId) > 0)
                                    {
                                        MarketsWindow window = mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == market.EventId);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenMarketsWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPos);
                                    }
                                    break;
                            }
                            e.Handled = true;
                        }
                    }
                    else if (e.RightButton == MouseButtonState.Pressed)
                    {
                        // A right click first turns off the home window's context search box, if a
                        // home window exists.
                        if (mainWindow.HomeWindow != null)
                        {
                            mainWindow.HomeWindow.ShowContextSearchBox = false;
                        }
                        if (wtFactory.UserOptions.Options.ViewMarketInAnotherWindow == OBRETIX.Core.TO.MouseClickEnum.MOUSE_RIGHT_BUTTON)
                        {
                            switch (((Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        GridWindow window = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenGridWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "LADDER":
                                    if (mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        LadderWindow window = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenLadderWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "MULTIBET":
                                    if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        MultiBetWindow window = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenMultiBetWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;

                                case "CHART":
                                    if (mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        ChartWindow window = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenChartWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "MARKETS":
                                    if (mainWindow.MarketsWindows.Count(l => l.EventId == market.EventId) > 0)
                                    {
                                        MarketsWindow window = mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == market.EventId);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenMarketsWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                            }
                            e.Handled = true;
                        }
                        else if (wtFactory.UserOptions.Options.ViewMarketInSameWindow == OBRETIX.Core.TO.MouseClickEnum.MOUSE_RIGHT_BUTTON)
                        {
                            this.Close();
                            switch (((Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        GridWindow window = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenGridWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPos);
                                    }
                                    break;
                                case "LADDER":
                                    if (mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        LadderWindow window = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenLadderWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPos);
                                    }
                                    break;
                                case "MULTIBET":
                                    if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        MultiBetWindow window = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenMultiBetWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPos);
                                    }
                                    break;
                                case "CHART":
                                    if (mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        ChartWindow window = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenChartWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPos);
                                    }
                                    break;

                                case "MARKETS":
                                    if (mainWindow.MarketsWindows.Count(l => l.EventId == market.EventId) > 0)
                                    {
                                        MarketsWindow window = mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == market.EventId);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenMarketsWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPos);
                                    }
                                    break;
                            }
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }
        #endregion
        #region MainMenuUserControl

        /// <summary>
        /// The radio button's Tag is passed on as the chart type name; the model exists only for
        /// markets with selections, hence the null test.
        /// </summary>
        private void chartTypeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            HideOptionsTab();
            if (model != null)
            {
                model.ChartType = ((RadioButton)sender).Tag.ToString();
            }
        }

        private void zoomLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideOptionsTab();
            if (model != null)
            {
                // Tag "+" zooms by +1; any other tag zooms by -1.
                model.ChartZoom = ((Label)sender).Tag.ToString().Equals("+") ? 1 : -1;
            }
        }

        private void chartFitRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            HideOptionsTab();
            if (model != null)
            {
                model.ChartFit = ((RadioButton)sender).Tag.ToString();
            }
        }

        private void chartIntervalRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            HideOptionsTab();
            if (model != null)
            {
                model.ChartInterval = ((RadioButton)sender).Tag.ToString();
            }
        }

        /// <summary>
        /// Strips the plotter's built-in context menu down to its first item: count is one less
        /// than the item total, and index 1 is removed that many times. Example: 5 items lose 4,
        /// leaving only the item at index 0.
        /// </summary>
        private void candlestickPlotter_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                HideOptionsTab();
                int count = candlestickPlotter.DefaultContextMenu.StaticMenuItems.Count - 1;
                for (int i = 0; i < count; i++)
                {
                    candlestickPlotter.DefaultContextMenu.StaticMenuItems.RemoveAt(1);
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Maps the indicator check box Tag to the matching model flag; an unknown or missing Tag
        /// changes nothing. The unchecked handler below clears the same flags.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            HideOptionsTab();
            if (((CheckBox)sender).Tag != null)
            {
                switch (((CheckBox)sender).Tag.ToString())
                {
                    case "VOL":
                        model.HasVolume = true;
                        break;
                    case "MA":
                        model.MovingAverage = true;
                        break;
                    case "EMA":
                        model.HasEMA = true;
                        break;
                    case "BB":
                        model.BollingerBands = true;
                        break;
                    case "RSI":
                        model.HasRIS = true;
                        break;
                    case "MACD":
                        model.HasMACD = true;
                        break;
                    default:
                        break;
                }
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            HideOptionsTab();
            if (((CheckBox)sender).Tag != null)
            {
                switch (((CheckBox)sender).Tag.ToString())
                {
                    case "VOL":
                        model.HasVolume = false;
                        break;
                    case "MA":
                        model.MovingAverage = false;
                        break;
                    case "EMA":
                        model.HasEMA = false;
                        break;
                    case "BB":
                        model.BollingerBands = false;
                        break;
                    case "RSI":
                        model.HasRIS = false;
                        break;
                    case "MACD":
                        model.HasMACD = false;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Places a back bet on the active selection at its best back price, or at 1000.0 when
        /// there is none. The bet is sent at once unless confirmation is on and the market is
        /// active. In that case a single click starts the confirmation delay. A double click places
        /// the bet directly when double-click betting is allowed; otherwise the pending popup still
        /// appears.
        /// </summary>
        private void backBetBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideOptionsTab();
                double odd = selection.BackOdd.HasValue ? selection.BackOdd.Value : 1000.0;
                // Stake rules, checked in order. With a net stake selected and NetStakeSide < 0,
                // the absolute net stake is used. PROFIT and MIX treat the amount as the wanted
                // profit and divide it by (odd - 1). Otherwise the amount is the stake. Example: a
                // profit of 10 at odds 3.0 gives a stake of 10 / 2 = 5.
                double stake = selection.NetStakeSelected && selection.NetStakeSide < 0 ? Math.Abs(selection.NetStake) :
                    options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.PROFIT || options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.MIX ? selection.Stake / (odd - 1) : selection.Stake;
                OBRETIX.BetfairAPI.TO.Side side = OBRETIX.BetfairAPI.TO.Side.BACK;

                // An empty id marks a new bet, and the stake is rounded to two decimals. Example:
                // PROFIT mode with 10 at 4.0 gives 3.333…, sent as 3.33.
                OBRETIX.Core.TO.Bet newBet = new OBRETIX.Core.TO.Bet(string.Empty, market.SportId, market.EventId, market.Id, selection.Id, selection.Name, selection.Handicap, side, odd, Math.Round(stake, 2), DateTime.Now);
                // Tick offset and stop loss settings are copied from the options onto this bet;
                // the stop loss also takes the trailing flag.
                if (options.HasTickOffset)
                {
                    newBet.TickOffset = new OBRETIX.Core.TO.BetAuto(OBRETIX.Core.TO.AutoTypeEnum.TickOffset, options.TickOffsetValue, options.HasTOHedge, options.HasTOStake);
                }
                if (options.HasStopLoss)
                {
                    newBet.StopLoss = new OBRETIX.Core.TO.BetAuto(OBRETIX.Core.TO.AutoTypeEnum.StopLoss, options.StopLossValue, options.HasSLHedge, options.HasSLStake);
                    newBet.StopLoss.Trailing = options.HasTrailingStop;
                }
                // With confirmation on but the market inactive, the else branch places the bet
                // straight away.
                if (options.HasConfirmationBet && market.IsActive)
                {
                    // A first click stores the bet and the border's top-left screen point and
                    // starts the timer. If no second click comes in time, confirmBetTimer_Tick
                    // shows the popup at that point.
                    if (e.ClickCount == 1)
                    {
                        confirmBetTimer.IsEnabled = true;
                        confirmBetTimer.Tag = new UserControls.BetAux()
                        {
                            Bet = newBet,
                            Position = ((Border)sender).PointToScreen(new Point(0, 0))
                        };
                    }
                    else if (wtFactory.UserOptions.HasConfirmDoubleClickBet)
                    {
                        confirmBetTimer.IsEnabled = false;
                        confirmBetTimer.Tag = null;
                        // The placement task is not awaited, so the click handler returns at once.
                        wtFactory.PlaceBet(market, new List<OBRETIX.Core.TO.Bet>() { newBet }).Forget();
                    }
                }
                else
                {
                    wtFactory.PlaceBet(market, new List<OBRETIX.Core.TO.Bet>() { newBet }).Forget();
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Mirror of the back handler for lay bets. With no lay price the odds default to 1.01,
        /// where a liability-based stake becomes 100 times the entered amount.
        /// </summary>
        private void layBetBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideOptionsTab();
                double odd = selection.LayOdd.HasValue ? selection.LayOdd.Value : 1.01;
                // Stake rules, checked in order. With a net stake selected and NetStakeSide > 0,
                // the absolute net stake is used. LIABILITY and MIX treat the amount as the
                // wanted liability and divide it by (odd - 1). Otherwise the amount is the stake.
                // Example: a liability of 10 at odds 3.0 gives a lay stake of 5. At 1.01 the same
                // 10 gives 1000.
                double stake = selection.NetStakeSelected && selection.NetStakeSide > 0 ? Math.Abs(selection.NetStake) :
                    options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.LIABILITY || options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.MIX ? selection.Stake / (odd - 1) : selection.Stake;
                OBRETIX.BetfairAPI.TO.Side side = OBRETIX.BetfairAPI.TO.Side.LAY;

                // Same bet construction as the back handler, with LAY as the side.
                OBRETIX.Core.TO.Bet newBet = new OBRETIX.Core.TO.Bet(string.Empty, market.SportId, market.EventId, market.Id, selection.Id, selection.Name, selection.Handicap, side, odd, Math.Round(stake, 2), DateTime.Now);
                if (options.HasTickOffset)
                {
                    newBet.TickOffset = new OBRETIX.Core.TO.BetAuto(OBRETIX.Core.TO.AutoTypeEnum.TickOffset, options.TickOffsetValue, options.HasTOHedge, options.HasTOStake);
                }
                if (options.HasStopLoss)
                {
                    newBet.StopLoss = new OBRETIX.Core.TO.BetAuto(OBRETIX.Core.TO.AutoTypeEnum.StopLoss, options.StopLossValue, options.HasSLHedge, options.HasSLStake);
                    newBet.StopLoss.Trailing = options.HasTrailingStop;
                }

                // Same confirmation rules as the back handler.
                if (options.HasConfirmationBet && market.IsActive)
                {
                    if (e.ClickCount == 1)
                    {
                        confirmBetTimer.IsEnabled = true;
                        confirmBetTimer.Tag = new UserControls.BetAux()
                        {
                            Bet = newBet,
                            Position = ((Border)sender).PointToScreen(new Point(0, 0))
                        };
                    }
                    else if (wtFactory.UserOptions.HasConfirmDoubleClickBet)
                    {
                        confirmBetTimer.IsEnabled = false;
                        confirmBetTimer.Tag = null;
                        wtFactory.PlaceBet(market, new List<OBRETIX.Core.TO.Bet>() { newBet }).Forget();
                    }
                }
                else
                {
                    wtFactory.PlaceBet(market, new List<OBRETIX.Core.TO.Bet>() { newBet }).Forget();
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        private void BaseWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideOptionsTab();
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Fills the market-type list each time it opens. A single loading item with Tag "-1" shows
        /// while the event's submarkets are fetched. The results then replace it, sorted by name,
        /// with the current market selected. A null result leaves the loading item in place.
        /// </summary>
        private async void marketTypeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                HideOptionsTab();
                marketTypeListBox.Items.Clear();
                ListBoxItem listLoad = new ListBoxItem();
                listLoad.Content = Strings.Strings.Main_20;
                listLoad.Tag = "-1";
                marketTypeListBox.Items.Add(listLoad);

                // Only event types "7" and "4339" pass the market's date to the lookup; others
                // pass DateTime.MinValue.
                DateTime date = market.EventTypeId.Equals("7") || market.EventTypeId.Equals("4339") ? market.BFDate : DateTime.MinValue;
                List<OBRETIX.Core.TO.EventType> subMarkets = await wtFactory.GetSubMarkets(market.EventId, date);
                if (subMarkets != null)
                {
                    marketTypeListBox.Items.Clear();
                    // Tags use "EventId|MarketType", which marketTypeListBox_SelectionChanged
                    // compares with marketId.
                    foreach (OBRETIX.Core.TO.EventType eventType in subMarkets.OrderBy(l => l.Name))
                    {
                        ListBoxItem item = new ListBoxItem();
                        item.Content = eventType.Name;
                        item.Tag = eventType.EventId + "|" + eventType.MarketType;
                        if (eventType.Id == market.Id)
                        {
                            item.IsSelected = true;
                        }
                        marketTypeListBox.Items.Add(item);
                    }
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        private void marketTypeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                HideOptionsTab();
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        private void userControlCashOut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideOptionsTab();
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        private void candlestickPlotter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideOptionsTab();
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }

        }
        /// <summary>
        /// Opens a video window for this market.
        /// </summary>
        private void video_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                mainWindow.OpenVideoWindow(market);
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        private void userControlHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideOptionsTab();
        }

        /// <summary>
        /// Pinning a panel also opens it.
        /// </summary>
        private void pinBetsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            betsCheckBox.IsChecked = true;
        }

        private void pinOptionsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            optionsCheckBox.IsChecked = true;
        }

        /// <summary>
        /// Scrolls the ladder so the last matched price sits mid-view. After a one-second wait, it
        /// finds the ScrollViewer on the dispatcher as the first child of the grid's Border. It
        /// scrolls to the price's row index in Tool's inverted odds list, minus half the viewport
        /// height, truncated. Example: row 150 with a 21-row viewport scrolls to 140. With no last
        /// matched price it does nothing.
        /// </summary>
        public async Task CenterLadder()
        {
            try
            {
                // The delay runs before the grid's visual tree is read.
                await Task.Delay(1000);
                Action action = delegate ()
                {
                    try
                    {
                        // Any failure inside the action, such as a missing template part, is
                        // swallowed without logging.
                        Border border = VisualTreeHelper.GetChild(ladderDataGrid, 0) as Border;
                        if (border != null)
                        {
                            ScrollViewer sv = VisualTreeHelper.GetChild(border, 0) as ScrollViewer;
                            if (sv != null)
                            {
                                if (selection.LastPriceMatched.HasValue)
                                {
                                    double index = OBRETIX.Core.TO.Tool.InvertedBetfairOdds.IndexOf(selection.LastPriceMatched.Value) - Math.Truncate(sv.ViewportHeight / 2);
                                    sv.ScrollToVerticalOffset(index);
                                }
                            }
                        }
                    }
                    catch { }
                };
                // BeginInvoke queues the action on the window's dispatcher; awaiting it returns
                // once the action has run.
                await Dispatcher.BeginInvoke(action);
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Clicking the label closes the interface panel.
        /// </summary>
        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            interfaceCheckBox.IsChecked = false;
        }

        /// <summary>
        /// Each time the interface panel opens, the ladder is recentred after the delay.
        /// </summary>
        private void interfaceCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CenterLadder().Forget();
        }

        /// <summary>
        /// Toggles net-stake mode. While it is on, a back uses the absolute net stake when
        /// NetStakeSide is below zero, and a lay uses it when NetStakeSide is above zero; otherwise
        /// the normal stake rules apply.
        /// </summary>
        private void netStake_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                selection.NetStakeSelected = !selection.NetStakeSelected;
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Applies a preset stake picked from the list, but only when an item is selected and the
        /// list's DataContext is a Selection. Items are doubles taken from LadderStakes. The text
        /// box shows two decimals for a fractional stake and none for a whole one: 2.5 shows "2.50"
        /// and 10 shows "10".
        /// </summary>
        private void stakesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ListBox listBox = (ListBox)sender;
                if (listBox != null && listBox.SelectedIndex > -1 && listBox.DataContext != null && listBox.DataContext is OBRETIX.Core.TO.Selection)
                {
                    options.Stake = (double)listBox.SelectedItem;
                    selection.Stake = options.Stake;
                    // N formats use the current culture's separators, so 1000 shows as "1,000"
                    // under English settings.
                    stakeTextBox.Text = options.Stake.ToString(options.Stake - Math.Truncate(options.Stake) != 0 ? "N2" : "N0");
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Clears the box on focus, so a new stake can be typed from scratch.
        /// </summary>
        private void stakeTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBox listBox = (TextBox)sender;
                listBox.Text = string.Empty;
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// On leaving the box, any text that fails to parse or differs from the current stake is
        /// replaced by the current stake, so a typed value only sticks after Return. Example:
        /// typing 7 and tabbing away puts the old stake back.
        /// </summary>
        private void stakeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBox listBox = (TextBox)sender;
                double stake = 0;
                // Commas become dots before an invariant parse, so "2,5" reads as 2.5, while
                // "1,000" turns into "1.000" and reads as 1.
                if (!double.TryParse(listBox.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out stake))
                {
                    listBox.Text = options.Stake.ToString(options.Stake - Math.Truncate(options.Stake) != 0 ? "N2" : "N0");
                }
                else if (stake != options.Stake)
                {
                    listBox.Text = options.Stake.ToString(options.Stake - Math.Truncate(options.Stake) != 0 ? "N2" : "N0");
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Return commits a typed stake. A value equal to a preset selects that preset, whose
        /// handler then sets the stake; any other value becomes the stake directly and clears the
        /// preset selection. Unparseable text reverts to the current stake. Focus then moves on,
        /// and the LostFocus handler rewrites the text in the standard format.
        /// </summary>
        private void stakeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                TextBox listBox = (TextBox)sender;
                if (e.Key == Key.Return)
                {
                    double stake = 0;
                    if (double.TryParse(listBox.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out stake))
                    {
                        // Preset matching uses the same ascending order as the list's items, so
                        // the index lines up with SelectedIndex.
                        int itemIndex = wtFactory.UserOptions.LadderStakes.OrderBy(l => l).ToList().IndexOf(stake);
                        if (itemIndex < 0)
                        {
                            options.Stake = stake;
                            selection.Stake = options.Stake;
                            // Index -1 raises SelectionChanged, which the SelectedIndex > -1 check
                            // skips, so the stake set here stands.
                            stakesListBox.SelectedIndex = -1;
                        }
                        else
                        {
                            stakesListBox.SelectedIndex = itemIndex;
                        }
                    }
                    else
                    {
                        listBox.Text = options.Stake.ToString(options.Stake - Math.Truncate(options.Stake) != 0 ? "N2" : "N0");
                    }
                    listBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Opens the separate chart window for the market and the active selection.
        /// </summary>
        private void chartCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mainWindow.OpenBetfairChartWindow(market, selection);
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Switches the active selection to the one picked in the list, matching Tag to
        /// Selection.Id by string form; an unknown id changes nothing.
        /// </summary>
        private void selectionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                HideOptionsTab();
                ListBoxItem item = (ListBoxItem)selectionsListBox.SelectedItem;
                if (item != null)
                {
                    OBRETIX.Core.TO.Selection sel = market.Selections.FirstOrDefault(l => l.Id.ToString() == item.Tag.ToString());
                    if (sel != null)
                    {
                        selection.HasLadderActive = false;
                        selection = sel;
                        selection.HasLadderActive = true;
                        model.Selection = sel;
                    }
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        private void selectionsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                HideOptionsTab();
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Previews the result of a back or lay on the active selection while the pointer is over a
        /// bet border. The stake comes from options.Stake, divided by odds - 1 for PROFIT or MIX on
        /// a back and for LIABILITY or MIX on a lay, without net-stake mode. Nothing is shown when
        /// that side has no price.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                double? odd = null;
                double stake = 0;
                OBRETIX.BetfairAPI.TO.Side side = OBRETIX.BetfairAPI.TO.Side.BACK;
                // Any Tag other than "BACK" is taken as lay.
                if (((Border)sender).Tag.ToString().Equals("BACK"))
                {
                    odd = selection.BackOdd;
                    stake = (options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.PROFIT || options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.MIX) && odd.HasValue ? options.Stake / (odd.Value - 1) : options.Stake;
                    side = OBRETIX.BetfairAPI.TO.Side.BACK;
                }
                else
                {
                    odd = selection.LayOdd;
                    stake = (options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.LIABILITY || options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.MIX) && odd.HasValue ? options.Stake / (odd.Value - 1) : options.Stake;
                    side = OBRETIX.BetfairAPI.TO.Side.LAY;
                }

                if (odd.HasValue && market.Selections != null && market.Selections.Count > 0)
                {
                    foreach (OBRETIX.Core.TO.Selection s in market.Selections)
                    {
                        // On a back, the active selection gains (odds - 1) * stake if it wins and
                        // loses the stake if it loses; a lay reverses both signs. Example: a back
                        // of 10 at 3.0 from zero gives WhatIfProfit 20 and WhatIfProfitLose -10.
                        if (s.Id == selection.Id && s.Handicap == selection.Handicap)
                        {
                            double valueProfit = ((odd.Value - 1) * stake);
                            s.WhatIfProfit = s.Profit + (side == OBRETIX.BetfairAPI.TO.Side.BACK ? valueProfit : -valueProfit);
                            s.WhatIfProfitLose = s.ProfitIfLose + (side == OBRETIX.BetfairAPI.TO.Side.BACK ? -stake : stake);
                            s.ShowWhatIf = true;
                        }
                        else if (market.NumberWinners == 1)
                        {
                            // In a single-winner market, each other selection's figures move by
                            // the stake: minus for a back, plus for a lay. Example: that same back
                            // of 10 gives every other selection a WhatIfProfit of -10. In
                            // multi-winner markets the other selections keep their previous
                            // values.
                            s.WhatIfProfit = s.Profit + (side == OBRETIX.BetfairAPI.TO.Side.BACK ? -stake : stake);
                            s.WhatIfProfitLose = s.ProfitIfLose + (side == OBRETIX.BetfairAPI.TO.Side.BACK ? -stake : stake);
                            s.ShowWhatIf = true;
                        }
                    }

                    // The lowest figure across all selections' WhatIfProfit and WhatIfProfitLose
                    // is stored on every selection as the shared liability. Example: values 20,
                    // -10 and -10 give -10.
                    double minLiability = market.Selections.Min(l => l.WhatIfProfit);
                    minLiability = minLiability > market.Selections.Min(l => l.WhatIfProfitLose) ? market.Selections.Min(l => l.WhatIfProfitLose) : minLiability;
                    foreach (OBRETIX.Core.TO.Selection s in market.Selections)
                    {
                        s.WhatIfProfitLossLiability = minLiability;
                    }
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Clears every selection's preview fields and hides the preview.
        /// </summary>
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                foreach (OBRETIX.Core.TO.Selection s in market.Selections)
                {
                    s.ShowWhatIf = false;
                    s.WhatIfProfit = 0;
                    s.WhatIfProfitLose = 0;
                    s.WhatIfProfitLossLiability = 0;
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Handles a click on a ladder cell; the sender is the cell, and its DataContext is a
        /// LadderInfo row. The column header decides the action: Back or InvertedBack places a back
        /// at the row's odds, Odd recentres the ladder, and Lay or InvertedLay places a lay. Stakes
        /// and confirmation follow the same rules as the back and lay borders, using the row's odds
        /// instead of the best price.
        /// </summary>
        private void ladderDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideOptionsTab();
                DataGridCell dataGridCell = (DataGridCell)sender;
                if (dataGridCell != null && dataGridCell.DataContext is OBRETIX.Core.TO.LadderInfo)
                {
                    OBRETIX.Core.TO.LadderInfo ladderInfo = (OBRETIX.Core.TO.LadderInfo)dataGridCell.DataContext;
                    switch (dataGridCell.Column.Header.ToString())
                    {
                        case "Back":
                        case "InvertedBack":

                            // Example: PROFIT mode with a stake of 10 on a row at 1.5 gives 10 /
                            // 0.5 = 20.
                            double backStake = selection.NetStakeSelected && selection.NetStakeSide < 0 ? Math.Abs(selection.NetStake) :
                                options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.PROFIT || options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.MIX ? selection.Stake / (ladderInfo.Odd - 1) : selection.Stake;

                            OBRETIX.Core.TO.Bet backBet = new OBRETIX.Core.TO.Bet(string.Empty, market.SportId, market.EventId, market.Id, selection.Id, selection.Name,
                                selection.Handicap, OBRETIX.BetfairAPI.TO.Side.BACK, ladderInfo.Odd, Math.Round(backStake, 2), DateTime.Now);

                            if (options.HasTickOffset)
                            {
                                backBet.TickOffset = new OBRETIX.Core.TO.BetAuto(OBRETIX.Core.TO.AutoTypeEnum.TickOffset, options.TickOffsetValue, options.HasTOHedge, options.HasTOStake);
                            }
                            if (options.HasStopLoss)
                            {
                                backBet.StopLoss = new OBRETIX.Core.TO.BetAuto(OBRETIX.Core.TO.AutoTypeEnum.StopLoss, options.StopLossValue, options.HasSLHedge, options.HasSLStake);
                                backBet.StopLoss.Trailing = options.HasTrailingStop;
                            }

                            if (options.HasConfirmationBet && market.IsActive)
                            {
                                // The popup anchors at the clicked cell's top-left screen point.
                                if (e.ClickCount == 1)
                                {
                                    confirmBetTimer.IsEnabled = true;
                                    confirmBetTimer.Tag = new UserControls.BetAux()
                                    {
                                        Bet = backBet,
                                        Position = dataGridCell.PointToScreen(new Point(0, 0))
                                    };
                                }
                                else if (wtFactory.UserOptions.HasConfirmDoubleClickBet)
                                {
                                    confirmBetTimer.IsEnabled = false;
                                    confirmBetTimer.Tag = null;
                                    wtFactory.PlaceBet(market, new List<OBRETIX.Core.TO.Bet>() { backBet }).Forget();
                                }
                            }
                            else
                            {
                                wtFactory.PlaceBet(market, new List<OBRETIX.Core.TO.Bet>() { backBet }).Forget();
                            }
                            break;
                        case "Odd":
                            this.CenterLadder().Forget();
                            break;
                        case "Lay":
                        case "InvertedLay":
                            // Example: LIABILITY mode with 10 on a row at 6.0 gives a lay stake of
                            // 2.
                            double layStake = selection.NetStakeSelected && selection.NetStakeSide > 0 ? Math.Abs(selection.NetStake) :
                                options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.LIABILITY || options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.MIX ? selection.Stake / (ladderInfo.Odd - 1) : selection.Stake;
                            OBRETIX.Core.TO.Bet layBet = new OBRETIX.Core.TO.Bet(string.Empty, market.SportId, market.EventId, market.Id, selection.Id, selection.Name,
                                selection.Handicap, OBRETIX.BetfairAPI.TO.Side.LAY, ladderInfo.Odd, Math.Round(layStake, 2), DateTime.Now);

                            if (options.HasTickOffset)
                            {
                                layBet.TickOffset = new OBRETIX.Core.TO.BetAuto(OBRETIX.Core.TO.AutoTypeEnum.TickOffset, options.TickOffsetValue, options.HasTOHedge, options.HasTOStake);
                            }
                            if (options.HasStopLoss)
                            {
                                layBet.StopLoss = new OBRETIX.Core.TO.BetAuto(OBRETIX.Core.TO.AutoTypeEnum.StopLoss, options.StopLossValue, options.HasSLHedge, options.HasSLStake);
                                layBet.StopLoss.Trailing = options.HasTrailingStop;
                            }

                            if (options.HasConfirmationBet && market.IsActive)
                            {
                                if (e.ClickCount == 1)
                                {
                                    confirmBetTimer.IsEnabled = true;
                                    confirmBetTimer.Tag = new UserControls.BetAux()
                                    {
                                        Bet = layBet,
                                        Position = dataGridCell.PointToScreen(new Point(0, 0))
                                    };
                                }
                                else if (wtFactory.UserOptions.HasConfirmDoubleClickBet)
                                {
                                    confirmBetTimer.IsEnabled = false;
                                    confirmBetTimer.Tag = null;
                                    wtFactory.PlaceBet(market, new List<OBRETIX.Core.TO.Bet>() { layBet }).Forget();
                                }
                            }
                            else
                            {
                                wtFactory.PlaceBet(market, new List<OBRETIX.Core.TO.Bet>() { layBet }).Forget();
                            }
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Previews a bet at the hovered ladder row, as Border_MouseEnter does for the borders, but
        /// using selection.Stake, net-stake mode and the row's odds. It does nothing while the
        /// market is inactive.
        /// </summary>
        private void ladderDataGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (!market.IsActive)
                {
                    return;
                }
                DataGridCell dataGridCell = (DataGridCell)sender;
                if (dataGridCell != null && dataGridCell.DataContext != null && dataGridCell.DataContext is OBRETIX.Core.TO.LadderInfo &&
                    market.Selections != null && market.Selections.Count > 0)
                {
                    double odd = ((OBRETIX.Core.TO.LadderInfo)dataGridCell.DataContext).Odd;

                    // Columns other than Back and Lay keep these defaults, so hovering the Odd
                    // column previews a back at selection.Stake.
                    double stake = selection.Stake;
                    OBRETIX.BetfairAPI.TO.Side side = OBRETIX.BetfairAPI.TO.Side.BACK;

                    switch (dataGridCell.Column.Header.ToString())
                    {
                        case "Back":
                        case "InvertedBack":

                            stake = selection.NetStakeSelected && selection.NetStakeSide < 0 ? Math.Abs(selection.NetStake) :
                                options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.PROFIT || options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.MIX ? selection.Stake / (odd - 1) : selection.Stake;

                            side = OBRETIX.BetfairAPI.TO.Side.BACK;
                            break;
                        case "Lay":
                        case "InvertedLay":

                            stake = selection.NetStakeSelected && selection.NetStakeSide > 0 ? Math.Abs(selection.NetStake) :
                                options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.LIABILITY || options.StakeType == OBRETIX.Core.TO.StakeTypeEnum.MIX ? selection.Stake / (odd - 1) : selection.Stake;

                            side = OBRETIX.BetfairAPI.TO.Side.LAY;
                            break;
                    }

                    foreach (OBRETIX.Core.TO.Selection s in market.Selections)
                    {
                        if (s.Id == selection.Id && s.Handicap == selection.Handicap)
                        {
                            double valueProfit = (((double)odd - 1) * stake);
                            s.WhatIfProfit = s.Profit + (side == OBRETIX.BetfairAPI.TO.Side.BACK ? valueProfit : -valueProfit);
                            s.WhatIfProfitLose = s.ProfitIfLose + (side == OBRETIX.BetfairAPI.TO.Side.BACK ? -stake : stake);
                            s.ShowWhatIf = true;
                        }
                        else if (market.NumberWinners == 1)
                        {
                            s.WhatIfProfit = s.Profit + (side == OBRETIX.BetfairAPI.TO.Side.BACK ? -stake : stake);
                            s.WhatIfProfitLose = s.ProfitIfLose + (side == OBRETIX.BetfairAPI.TO.Side.BACK ? -stake : stake);
                            s.ShowWhatIf = true;
                        }
                    }
                    double minLiability = market.Selections.Min(l => l.WhatIfProfit);
                    minLiability = minLiability > market.Selections.Min(l => l.WhatIfProfitLose) ? market.Selections.Min(l => l.WhatIfProfitLose) : minLiability;
                    foreach (OBRETIX.Core.TO.Selection s in market.Selections)
                    {
                        s.WhatIfProfitLossLiability = minLiability;
                    }
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Clears the preview when the pointer leaves a ladder cell.
        /// </summary>
        private void ladderDataGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                foreach (OBRETIX.Core.TO.Selection s in market.Selections)
                {
                    s.ShowWhatIf = false;
                    s.WhatIfProfit = 0;
                    s.WhatIfProfitLose = 0;
                    s.WhatIfProfitLossLiability = 0;
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread each time the refresh timer fires. It disarms the timer,
        /// asks the options control on the UI thread to redraw the chart for the active selection,
        /// waits for that to finish, then re-arms the timer for 5000 ms. Each refresh therefore
        /// starts five seconds after the previous one ends.
        /// </summary>
        private async void RefreshChartCallback(object state)
        {
            // Disarming first keeps a slow refresh from being overlapped by the next tick.
            refreshChartTimer.Change(Timeout.Infinite, Timeout.Infinite);
            await currentDispatcher.BeginInvoke(new Action(
                delegate
                {
                    try
                    {
                        // No refresh happens when there is no active selection or the options
                        // control was never built; the timer is still re-armed afterwards.
                        if (selection != null && userControlOptions.Content != null)
                        {
                            ((UserControls.OptionsUserControl)userControlOptions.Content).RefreshChart(selection.Name, market.Id, selection.Id, false);
                        }
                    }
                    catch (Exception exc)
                    {
                        wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
                    }
                }));
            refreshChartTimer.Change(5000, Timeout.Infinite);
        }

        /// <summary>
        /// Saves a PNG of the screen area covered by this window. If a default folder is set and
        /// exists, the file goes there under a generated name; otherwise a save dialog asks for the
        /// path. The event is marked handled at the end.
        /// </summary>
        private void screenCapture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The window's Left, Top, Width and Height are converted to whole numbers and
                // captured from the screen, so anything overlapping the window appears in the
                // image.
                using (System.Drawing.Bitmap bitmap = Util.ScreenCapture.CaptureScreen(new System.Drawing.Rectangle(Convert.ToInt32(Left), Convert.ToInt32(Top), Convert.ToInt32(Width), Convert.ToInt32(Height))))
                {
                    try
                    {
                        System.Windows.Forms.SaveFileDialog svf = new System.Windows.Forms.SaveFileDialog();
                        svf.Filter = "Png Image|*.png";
                        svf.Title = "Save an Image File";
                        // The generated name joins a fixed prefix, the date as yyyy-MM-dd and the
                        // time as HHmmss, separated by underscores.
                        svf.FileName = string.Format("Evvotro_{0}_{1}", DateTime.Now.ToString("yyyy-MM-dd"), DateTime.Now.ToString("HHmmss"));

                        if (wtFactory.UserOptions.DefaultPrintScreenFolder != null && wtFactory.UserOptions.DefaultPrintScreenFolder != string.Empty && Directory.Exists(wtFactory.UserOptions.DefaultPrintScreenFolder))
                        {
                            // The folder and the file name are joined with a backslash, and ".png"
                            // is appended.
                            bitmap.Save(wtFactory.UserOptions.DefaultPrintScreenFolder + @"\" + svf.FileName + ".png", ImageFormat.Png);
                        }
                        else if (svf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            bitmap.Save(svf.FileName, ImageFormat.Png);
                        }
                    }
                    catch (Exception exc)
                    {
                        wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
                    }
                    finally
                    {
                        if (bitmap != null)
                        {
                            bitmap.Dispose();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Marking wheel events handled in the preview stage stops the plotter from zooming on the
        /// wheel; zoom goes through the zoom labels instead.
        /// </summary>
        private void candlestickPlotter_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        private void logs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                mainWindow.OpenLogsWindow(3);
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }
        #endregion

        #region ConfirmationBet
        /// <summary>
        /// Fires once the double-click time has passed after a single click on a bet target. It
        /// disarms itself, which makes it one-shot, and hands the stored bet and screen point to
        /// the confirmation control's popup. A double click that places the bet directly switches
        /// the timer off first, so this does not run for that bet.
        /// </summary>
        void confirmBetTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                confirmBetTimer.IsEnabled = false;
                if (confirmBetTimer.Tag != null)
                {
                    UserControls.BetAux item = (UserControls.BetAux)confirmBetTimer.Tag;
                    ((UserControls.ConfirmationBetUserControl)userControlConfirmatinBet.Content).SetBet(market, item.Bet, item.Position);
                }
            }
            catch (Exception exc)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exc);
            }
        }
        #endregion
    }
}
