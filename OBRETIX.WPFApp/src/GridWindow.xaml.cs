/*
 * Shows one market's selections in a data grid and turns clicks on price cells into bets. The
 * constructor only copies settings and places the window; Window_Loaded opens the market
 * asynchronously, binds it as DataContext, builds the timer, cash-out, bets, header, options and
 * confirmation user controls, and picks the visible columns from stored settings and from what the
 * selections carry. Left and right clicks build a Bet whose stake depends on StakeType, then
 * either place it at once or park it on confirmBetTimer for the confirmation control. Hovering
 * fills each selection's what-if fields and leaving the grid clears them. The window can also
 * collapse into a strip stacked beside the main window through mainWindow.HideWindows, and on
 * closing it writes its geometry, pin states and a clone of its options back into
 * wtFactory.UserOptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using WT.Util;
using OBRETIX.WPFApp.Strings;
using OBRETIX.WPFApp.UserControls;
using OBRETIX.WPFApp.Util;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using DataGridRow = System.Windows.Controls.DataGridRow;
using ListBox = System.Windows.Controls.ListBox;
using Point = System.Windows.Point;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for GridWindow.xaml
    /// </summary>
    public partial class GridWindow : BaseWindow
    {
        /// <summary>
        /// The main window
        /// </summary>
        private MainWindow mainWindow;

        /// <summary>
        /// The wt factory
        /// </summary>
        private Factory wtFactory;

        /// <summary>
        /// The market identifier
        /// </summary>
        private string marketId;

        /// <summary>
        /// The market
        /// </summary>
        private Market market;

        /// <summary>
        /// The current selection identifier
        /// </summary>
        private long currentSelectionId;

        /// <summary>
        /// The options
        /// </summary>
        private Options options;

        /// <summary>
        /// The is render
        /// </summary>
        private bool isRender;

        /// <summary>
        /// The move popup timer
        /// </summary>
        private DispatcherTimer movePopupTimer;

        /// <summary>
        /// The is open window
        /// </summary>
        private bool isOpenWindow;

        /// <summary>
        /// The top
        /// </summary>
        private double top;

        /// <summary>
        /// The left
        /// </summary>
        private double left;

        /// <summary>
        /// The width
        /// </summary>
        private double width;

        /// <summary>
        /// The height
        /// </summary>
        private double height;

        /// <summary>
        /// The confirm bet timer
        /// </summary>
        private DispatcherTimer confirmBetTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridWindow"/> class.
        /// </summary>
        /// <param name="mainWindow">The main window.</param>
        /// <param name="wtFactory">The wt factory.</param>
        /// <param name="marketId">The market identifier.</param>
        public GridWindow(MainWindow mainWindow, Factory wtFactory, string marketId)
        {
            // All construction runs in one try block, so an exception partway leaves the later
            // fields at their defaults (null timers, false flags, zero sizes). The exception is
            // only logged and the window is still returned to the caller, so later handlers must
            // cope with whatever was set before the failure.
            try
            {
                // InitializeComponent has to run first, because it assigns the named XAML elements
                // such as headerCheckBox used further down; before this call those fields are
                // null.
                InitializeComponent();

                // Seteos
                this.mainWindow = mainWindow;
                this.wtFactory = wtFactory;
                // This is the id the caller passed in and is what OpenMarket receives.
                // Window_Loaded later overwrites it with an "EventId|MarketType" key, so its
                // meaning changes once the market has loaded.
                this.marketId = marketId;

                // One-shot repositioning timer for the grid-columns popup. The column checkbox
                // handlers enable it while the popup is open, and its Tick handler disables it
                // again before it moves the popup back next to menuCheckBox. Its one-second
                // interval gives the grid time to lay out after a column is shown or hidden.
                this.movePopupTimer = new DispatcherTimer()
                {
                    Interval = new TimeSpan(0, 0, 0, 1, 0),
                    IsEnabled = false,
                };
                this.movePopupTimer.Tick += this.movePopupTimer_Tick;
                // The window works on its own clone of the shared Options, so stake mode, pins and
                // similar choices made here do not affect other windows until Window_Closing
                // writes a fresh clone back into UserOptions.Options.
                this.options = (Options)this.wtFactory.UserOptions.Options.Clone();

                // Cascades new windows. Every grid window already listed in mainWindow.GridWindows
                // shifts this one 20 px down and right from the stored position. For example, with
                // a stored Top 100 and Left 50 and two windows already open, this window opens at
                // Top 140, Left 90. Height and width are the same in both branches.
                if (this.mainWindow.GridWindows.Count > 0)
                {
                    this.Height = this.wtFactory.UserOptions.GridWindowPosition.Height;
                    this.Width = this.wtFactory.UserOptions.GridWindowPosition.Width;
                    this.Top = this.wtFactory.UserOptions.GridWindowPosition.Top + (20 * this.mainWindow.GridWindows.Count);
                    this.Left = this.wtFactory.UserOptions.GridWindowPosition.Left + (20 * this.mainWindow.GridWindows.Count);
                }
                else
                {
                    // With no other grid window open, the window takes exactly the position and
                    // size saved by the last window that closed in expanded state.
                    this.Height = this.wtFactory.UserOptions.GridWindowPosition.Height;
                    this.Width = this.wtFactory.UserOptions.GridWindowPosition.Width;
                    this.Top = this.wtFactory.UserOptions.GridWindowPosition.Top;
                    this.Left = this.wtFactory.UserOptions.GridWindowPosition.Left;
                }

                // The header toggle starts hidden. Window_Loaded shows it only for EventTypeId
                // "7", or when live scores are enabled and the market has a score, so the toggle
                // stays hidden if the market never loads.
                this.headerCheckBox.Visibility = Visibility.Hidden;
                // isOpenWindow is true while the window shows its full layout and false while it
                // is collapsed to a strip by hideWindow_MouseLeftButtonDown. Window_Closing uses
                // it to decide between saving geometry and leaving the HideWindows stack.
                this.isOpenWindow = true;

                // The interval equals the system double-click time. A first click arms the timer
                // with the pending bet. If a second click arrives within that time and
                // double-click betting is allowed, the click handlers disable the timer and place
                // the bet directly, so the confirmation never appears.
                this.confirmBetTimer = new DispatcherTimer()
                {
                    Interval = TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime),
                    IsEnabled = false
                };

                this.confirmBetTimer.Tick += this.confirmBetTimer_Tick;
            }
            catch (Exception ex)
            {
                // Every handler in this class logs the same way: the declaring type's full name, a
                // space and the method name are passed to the factory logger together with the
                // exception. Nothing is rethrown, so failures are silent to the user.
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #region Private Methods

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The loading overlay is shown and its animation restarted from zero before the await,
            // so it stays visible for as long as OpenMarket and the rest of the setup take.
            // MediaElement_MediaEnded keeps it looping.
            this.loadingGrid.Visibility = Visibility.Visible;
            this.loadingGif.Position = TimeSpan.FromSeconds(0);
            this.loadingGif.Play();

            try
            {
                // isRender stays false while the column checkboxes are initialised below. Their
                // Checked and Unchecked handlers check this flag, so setting IsChecked from the
                // saved settings does not write back into UserOptions.GridColumns or resize
                // columns. It is set to true only after setup succeeds.
                this.isRender = false;
                // A null market or one whose State is CLOSED skips the whole setup and goes to the
                // else branch, which shows a message and closes the window.
                this.market = await this.wtFactory.OpenMarket(this.marketId);
                if (this.market != null && this.market.State != MarketStatus.CLOSED)
                {
                    // The market key becomes "EventId|MarketType", for example "123|WIN". This is
                    // the same format written into the Tag of each list item in
                    // marketTypeCheckBox_Checked, so marketTypeListBox_SelectionChanged can
                    // compare a Tag with marketId, and other windows can find this one through
                    // MarketId.
                    this.marketId = this.market.EventId + "|" + this.market.MarketType;
                    // With the market as DataContext, the XAML bindings for title, selections and
                    // prices read straight from the Market object, so later updates to the market
                    // reach the grid without code here.
                    this.DataContext = this.market;
                    this.mainWindow.AddGridWindowMenuItem(this.market.Id, this.market.Name, this.market.EventName, this.market.EventTypeIcon);
                    this.Title = string.Format("{0}: {1} - {2}", Strings.Strings.Home_41, this.market.Name, this.market.EventName);
                    // These three controls are created only after the market is known, because
                    // each one takes the loaded market in its constructor. The cash-out control
                    // also gets this window's options clone and a reference back to the window.
                    this.userControlTimer.Content = new TimerUserControl(this.market, this.wtFactory);
                    this.userControlCashOut.Content = new CashOutUserControl(this.wtFactory, this.market, this.options, this);
                    this.userControlBets.Content = new BetsUserControl(this.wtFactory, this.market, this);
                    // The sub-market list for the event and its BFDate is fetched here only to
                    // derive HorseLiveMax below; the market-type dropdown loads its own list later
                    // in marketTypeCheckBox_Checked.
                    List<EventType> lstEventType = await this.wtFactory.GetSubMarkets(market.EventId, market.BFDate);
                    // HorseLiveMax is derived only when EventTypeId is "7", the market is going
                    // live but not yet in play, and the sub-market list is not null. Otherwise it
                    // keeps whatever value the Market already has.
                    if (market.EventTypeId.Equals("7") && market.IsGoingLive && !market.IsInPlay && lstEventType != null)
                    {
                        // The WIN sub-market is found by comparing the upper-cased MarketType, so
                        // "Win" or "win" also match. Only the first match is used, and its Name is
                        // the text that gets parsed.
                        EventType winEventType = lstEventType.FirstOrDefault(l => l.MarketType.ToUpper().Equals("WIN"));
                        if (winEventType != null)
                        {
                            // A name with spaces is split into words, and each word is tried in
                            // turn until one of them yields a time.
                            if (winEventType.Name.Contains(" "))
                            {
                                foreach (string item in winEventType.Name.Split(' '))
                                {
                                    // A result greater than zero from Tool.HasHorseRacingTime
                                    // means the word was recognised. The first recognised word
                                    // sets HorseLiveMax and ends the loop over words.
                                    int horseRacingTime = Tool.HasHorseRacingTime(item);
                                    if (horseRacingTime > 0)
                                    {
                                        market.HorseLiveMax = horseRacingTime;
                                        break;
                                    }
                                    else
                                    {
                                        // A word longer than three characters that ends in 'm' is
                                        // treated as a distance. Removing the 'm' must leave a
                                        // positive integer; for example "1609m" parses as 1609,
                                        // while "3m" is too short and "abcm" fails to parse.
                                        if (item.Length > 3 && item.Last().Equals('m'))
                                        {
                                            int metres = 0;
                                            if (int.TryParse(item.Replace("m", ""), out metres) && metres > 0)
                                            {
                                                // The downward search tries the distance itself and
                                                // then up to 20 metres less, 21 lookups in all. For
                                                // 1609 it tries "1609m", "1608m" and so on down to
                                                // "1589m", and stops at the first hit.
                                                for (int i = 0; i >= -20; i--)
                                                {
                                                    horseRacingTime = Tool.HasHorseRacingTime(string.Format("{0}m", (metres + i)));
                                                    if (horseRacingTime > 0)
                                                    {
                                                        market.HorseLiveMax = horseRacingTime;
                                                        break;
                                                    }
                                                }
                                                // A hit below ends the word loop. Otherwise the
                                                // upward search starts again at the distance itself
                                                // and tries up to 20 metres more, so the exact value
                                                // is looked up twice when nothing is found.
                                                if (market.HorseLiveMax > 0)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    for (int i = 0; i <= 20; i++)
                                                    {
                                                        horseRacingTime = Tool.HasHorseRacingTime(string.Format("{0}m", (metres + i)));
                                                        if (horseRacingTime > 0)
                                                        {
                                                            market.HorseLiveMax = horseRacingTime;
                                                            break;
                                                        }
                                                    }
                                                    // If neither direction found a time, the loop moves
                                                    // on to the next word, and a later word may still
                                                    // set HorseLiveMax.
                                                    if (market.HorseLiveMax > 0)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A name without spaces is first tried whole, which assigns
                                // HorseLiveMax directly and may leave it at 0.
                                market.HorseLiveMax = Tool.HasHorseRacingTime(winEventType.Name);
                                if (market.HorseLiveMax == 0)
                                {
                                    int metres = 0;
                                    // Unlike the word branch, this branch does not strip an 'm'
                                    // first, so only a name made of digits alone reaches the
                                    // search. For example "1200" tries "1200m" down to "1180m",
                                    // while "1200m" fails TryParse and leaves HorseLiveMax at 0.
                                    if (int.TryParse(winEventType.Name, out metres) && metres > 0)
                                    {
                                        for (int i = 0; i >= -20; i--)
                                        {
                                            int horseRacingTime = Tool.HasHorseRacingTime(string.Format("{0}m", (metres + i)));
                                            if (horseRacingTime > 0)
                                            {
                                                market.HorseLiveMax = horseRacingTime;
                                                break;
                                            }
                                        }
                                        // The upward pass runs only when the downward one left
                                        // HorseLiveMax at zero or below, and it also starts at the
                                        // exact distance.
                                        if (market.HorseLiveMax <= 0)
                                        {
                                            for (int i = 0; i <= 20; i++)
                                            {
                                                int horseRacingTime = Tool.HasHorseRacingTime(string.Format("{0}m", (metres + i)));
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
                    // The header control is created after HorseLiveMax has been set, so it
                    // receives the market with the derived value already in place.
                    this.userControlHeader.Content = new HeadersUserControl(wtFactory, market);
                    // Checkbox states mirror the saved column visibility by column index. Indices
                    // 0 and 3 have no checkbox here. Because isRender is still false, the Checked
                    // and Unchecked events raised by these assignments change nothing else.
                    this.numberColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[1] == Visibility.Visible;
                    this.silkColorColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[2] == Visibility.Visible;
                    this.predictionColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[4] == Visibility.Visible;
                    this.jockeyColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[5] == Visibility.Visible;
                    this.levelColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[6] == Visibility.Visible;
                    this.backOdd3ColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[7] == Visibility.Visible;
                    this.backOdd2ColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[8] == Visibility.Visible;
                    this.backOddColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[9] == Visibility.Visible;
                    this.ltpColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[10] == Visibility.Visible;
                    this.layOddColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[11] == Visibility.Visible;
                    this.layOdd2ColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[12] == Visibility.Visible;
                    this.layOdd3ColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[13] == Visibility.Visible;
                    this.matchedColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[14] == Visibility.Visible;
                    this.timeLapseColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[15] == Visibility.Visible;
                    this.ForecastColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[16] == Visibility.Visible;
                    // LINE betting markets collapse columns 4 and 6, the columns behind the
                    // prediction and level checkboxes. This overrides the saved visibility without
                    // changing the stored settings.
                    if (this.market.Description != null && this.market.Description.BettingType == MarketBettingType.LINE)
                    {
                        this.selectionsDataGrid.Columns[4].Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[6].Visibility = Visibility.Collapsed;
                    }
                    // If no selection has a Number above zero, the number column and its checkbox
                    // are hidden, so the user cannot turn on a column that would be empty.
                    if(this.market.Selections.Count(l => l.Number > 0) == 0)
                    {
                        this.numberColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[1].Visibility = Visibility.Hidden;
                    }
                    // For EventTypeId "4339" the number and time-lapse columns and their
                    // checkboxes are hidden, and column 3 is stretched to a star width so it fills
                    // the freed space. This branch takes priority over the image-based branches
                    // below.
                    if (market.EventTypeId.Equals("4339"))
                    {
                        this.numberColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[1].Visibility = Visibility.Hidden;

                        this.timeLapseColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[15].Visibility = Visibility.Hidden;

                        this.selectionsDataGrid.Columns[3].Width = new DataGridLength(100, DataGridLengthUnitType.Star);
                    }
                    else if (this.market.Selections.Count(l => !string.IsNullOrEmpty(l.ImageUrl)) == 0)
                    {
                        this.silkColorColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[2].Visibility = Visibility.Hidden;

                        this.timeLapseColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[15].Visibility = Visibility.Hidden;

                        this.selectionsDataGrid.Columns[3].Width = new DataGridLength(100, DataGridLengthUnitType.Star);
                    }
                    else if (this.wtFactory.UserOptions.GridColumns[15] == Visibility.Visible)
                    {
                        this.selectionsDataGrid.Columns[3].Width = new DataGridLength(150);
                    }

                    // Forecast and jockey columns are hidden independently whenever no selection
                    // has a non-empty value for them, whatever the saved setting says.
                    if (this.market.Selections.Count(l => !string.IsNullOrEmpty(l.ForecastOdd)) == 0)
                    {
                        this.ForecastColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[16].Visibility = Visibility.Hidden;
                    }
                    if (this.market.Selections.Count(l => !string.IsNullOrEmpty(l.JockeyName)) == 0)
                    {
                        this.jockeyColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[5].Visibility = Visibility.Hidden;
                    }

                    // The header toggle appears for EventTypeId "7" whatever the live-score
                    // setting. For other events it needs both IsLiveScoresVisible and a market
                    // that HasScore.
                    if (this.market.EventTypeId.Equals("7"))
                    {
                        this.headerCheckBox.Visibility = Visibility.Visible;
                    }
                    else if (this.wtFactory.UserOptions.IsLiveScoresVisible && this.market.HasScore)
                    {
                        this.headerCheckBox.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.headerCheckBox.Visibility = Visibility.Hidden;
                    }

                    // The options control receives the same options object this window later saves
                    // in Window_Closing. The chart refresh below and the confirmation control both
                    // depend on it existing.
                    this.userControlOptions.Content = new OptionsUserControl(this.mainWindow, this.wtFactory, this.options, this.market, this);
                    
                    // The first selection starts as the current one so the chart shows something
                    // straight away. After that, selectionsDataGrid_MouseEnter changes
                    // currentSelectionId and refreshes the chart whenever the pointer moves to
                    // another selection.
                    if (this.market.Selections != null && this.market.Selections.Count > 0)
                    {
                        this.currentSelectionId = this.market.Selections.First().Id;
                        if (this.userControlOptions.Content != null)
                        {
                            ((OptionsUserControl)this.userControlOptions.Content).RefreshChart(this.market.Selections.First().Name, this.market.Id, this.currentSelectionId, false);
                        }
                    }

                    // With a single screen, a Left beyond the work-area width means the window
                    // would open fully off-screen, so the main window's resetWindows is called.
                    // With several screens no check is made.
                    if (System.Windows.Forms.Screen.AllScreens.Count() == 1)
                    {
                        if (this.Left > SystemParameters.WorkArea.Width)
                        {
                            this.mainWindow.resetWindows();
                        }
                    }

                    // Restoring the pin states raises the pin Checked handlers when they are true,
                    // and those handlers open the matching panels as well.
                    this.pinOptionsCheckBox.IsChecked = this.options.HasMenuActive;
                    this.pinBetsCheckBox.IsChecked = this.options.HasBetsActive;

                    // The confirmation control is built with the options control, which is only
                    // available after the assignment above. confirmBetTimer_Tick and the
                    // mouse-enter and mouse-leave handlers cast this Content, so they depend on
                    // the setup having got this far.
                    this.userControlConfirmatinBet.Content = new ConfirmationBetUserControl(this.wtFactory, this.userControlOptions.Content as OptionsUserControl);
                    // From here on, column checkbox changes are real user actions and are written
                    // into UserOptions.GridColumns.
                    this.isRender = true;

                    // The multi-bet, chart and markets buttons are collapsed for LINE markets and
                    // shown for all other markets, including those with no Description.
                    this.multiBetImage.Visibility = market.Description != null && market.Description.BettingType == MarketBettingType.LINE ? Visibility.Collapsed : Visibility.Visible;
                    this.chartImage.Visibility = market.Description != null && market.Description.BettingType == MarketBettingType.LINE ? Visibility.Collapsed : Visibility.Visible;
                    this.marketsImage.Visibility = market.Description != null && market.Description.BettingType == MarketBettingType.LINE ? Visibility.Collapsed : Visibility.Visible;

                    // ShowDialog blocks until the rules window is closed, so this continuation and
                    // the hiding of the loading overlay wait for it. The dialog appears only for
                    // LINE markets and only while HideMarketLineRules is off.
                    if(market.Description != null && market.Description.BettingType == MarketBettingType.LINE && !this.wtFactory.UserOptions.HideMarketLineRules)
                    {
                        new MarketRuleWindow(this.wtFactory, market).ShowDialog();
                    }
                }
                else
                {
                    // The message goes through the main window rather than a local dialog. Closing
                    // here raises Window_Closing, which runs its usual save steps even though the
                    // market never loaded.
                    this.mainWindow.AddMessageWindow(Strings.Strings.Home_65, Strings.Strings.Home_66, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                    this.Close();
                }
            }
            catch (Exception se)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), se);
            }

            // These lines sit outside the try, so the overlay is stopped and hidden on success, on
            // the closed-market path and after a logged exception alike.
            this.loadingGif.Stop();
            this.loadingGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Handles the MediaEnded event of the MediaElement control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {                
                // Rewinding to 1 ms when the media ends makes the loading animation loop for as
                // long as the overlay is visible.
                this.loadingGif.Position = TimeSpan.FromMilliseconds(1);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }    
        }

        #region Windows Events

        /// <summary>
        /// Handles the Closing event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Geometry is saved only while the window is expanded. A collapsed window is a 640
                // x 33 strip, and saving that size would shrink the next window opened.
                if (this.isOpenWindow)
                {
                    this.wtFactory.UserOptions.GridWindowPosition.Top = this.Top;
                    this.wtFactory.UserOptions.GridWindowPosition.Left = this.Left;

                    // Top and Left are saved even when maximized, but the size is saved only in
                    // Normal or Minimized state, so a maximized window does not store the full
                    // screen size as its normal size.
                    if(this.WindowState != WindowState.Maximized)
                    {
                        this.wtFactory.UserOptions.GridWindowPosition.Height = this.ActualHeight;
                        this.wtFactory.UserOptions.GridWindowPosition.Width = this.ActualWidth;
                    }
                }
                else if (this.mainWindow.HideWindows.Contains(this))
                {
                    // A collapsed window leaves the HideWindows stack, and every strip after it
                    // moves down by 37 px, the spacing used when strips are stacked in
                    // hideWindow_MouseLeftButtonDown. For example, strips at Tops 700, 663 and
                    // 626: closing the first leaves the others at 700 and 663.
                    int index = this.mainWindow.HideWindows.IndexOf(this);
                    this.mainWindow.HideWindows.Remove(this);

                    for (int i = index; i < this.mainWindow.HideWindows.Count; i++)
                    {
                        this.mainWindow.HideWindows[i].Top = this.mainWindow.HideWindows[i].Top + 37;
                    }
                }

                // The pin states go into the options before they are cloned back, so the next
                // window opens with the same panels pinned.
                this.options.HasMenuActive = (bool)pinOptionsCheckBox.IsChecked;
                this.options.HasBetsActive = (bool)pinBetsCheckBox.IsChecked;

                // A clone is stored rather than this window's own object, so later changes
                // elsewhere to this window's options cannot reach the shared settings.
                this.wtFactory.UserOptions.Options = (Options)this.options.Clone();

                // Only the popup timer's Tick is detached here. The child controls are then given
                // a chance to clean up, each guarded by a type check so a control that was never
                // created is skipped.
                this.movePopupTimer.Tick -= this.movePopupTimer_Tick;

                if (this.userControlTimer.Content != null && this.userControlTimer.Content is UserControls.TimerUserControl)
                {
                    ((TimerUserControl)this.userControlTimer.Content).Closing();
                }

                if (this.userControlHeader.Content != null && this.userControlHeader.Content is UserControls.HeadersUserControl)
                {
                    ((HeadersUserControl)this.userControlHeader.Content).Closing();
                }

                if (this.userControlCashOut.Content != null && this.userControlCashOut.Content is UserControls.CashOutUserControl)
                {
                    ((CashOutUserControl)this.userControlCashOut.Content).Closing();
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the KeyDown event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private async void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Shortcuts are ignored entirely unless AllowShortcut is on. Lookup matches both
                // the key text and IsActive, and the first matching entry wins.
                if (this.wtFactory.UserOptions.AllowShortcut)
                {
                    ShortcutKey shortcut = null;
                    // A key name with a prefix is used only when exactly Control or exactly Shift
                    // is held, for example "Control + C". Any other combination, such as Control
                    // with Shift, or Alt, falls back to the bare key name "C".
                    if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        shortcut = this.wtFactory.UserOptions.Shortcuts.FirstOrDefault(l => l.Key == Keyboard.Modifiers.ToString() + " + " + e.Key.ToString() && l.IsActive);
                    }
                    else
                    {
                        shortcut = this.wtFactory.UserOptions.Shortcuts.FirstOrDefault(l => l.Key == e.Key.ToString() && l.IsActive);
                    }
                    if (shortcut != null)
                    {
                        switch (shortcut.Rule)
                        {
                            case ShortcutRule.CashOut:
                                {
                                    // Cash-out, next stake and previous stake are passed on to the
                                    // cash-out control, using null sender and args where a handler
                                    // is called directly. If that control is absent, the shortcut
                                    // does nothing.
                                    if (this.userControlCashOut != null && this.userControlCashOut.Content != null && this.userControlCashOut.Content is UserControls.CashOutUserControl)
                                    {
                                        ((CashOutUserControl)this.userControlCashOut.Content).cashOut_MouseLeftButtonUp(null, null);
                                    }
                                }
                                break;
                            case ShortcutRule.NextStake:
                                {
                                    if (this.userControlCashOut != null && this.userControlCashOut.Content != null && this.userControlCashOut.Content is UserControls.CashOutUserControl)
                                    {
                                        ((CashOutUserControl)this.userControlCashOut.Content).NextStake();
                                    }
                                }
                                break;
                            case ShortcutRule.PreviousStake:
                                {
                                    if (this.userControlCashOut != null && this.userControlCashOut.Content != null && this.userControlCashOut.Content is UserControls.CashOutUserControl)
                                    {
                                        ((CashOutUserControl)this.userControlCashOut.Content).PreviousStake();
                                    }
                                }
                                break;
                            case ShortcutRule.CANCEL_ALL:
                                {
                                    // Cancel shortcuts take the market's current unmatched bets,
                                    // filtered by side where needed, and await CancelBets, so the
                                    // key handler stays suspended until cancellation finishes.
                                    IEnumerable<Bet> unmatchedBets = this.market.UnmatchedBets;
                                    await this.wtFactory.CancelBets(this.market, unmatchedBets);
                                }
                                break;
                            case ShortcutRule.CANCEL_BACK:
                                {
                                    IEnumerable<Bet> unmatchedBets = this.market.UnmatchedBets.Where(l => l.Side == Side.BACK);
                                    await this.wtFactory.CancelBets(this.market, unmatchedBets);
                                }
                                break;
                            case ShortcutRule.CANCEL_LAY:
                                {
                                    IEnumerable<Bet> unmatchedBets = this.market.UnmatchedBets.Where(l => l.Side == Side.LAY);
                                    await this.wtFactory.CancelBets(this.market, unmatchedBets);
                                }
                                break;
                            case ShortcutRule.CHANGE_STAKING:
                                {
                                    // The staking shortcuts switch the options control between its
                                    // stake, liability, profit and mix modes, or move to the next
                                    // mode with CHANGE_STAKING.
                                    if (this.userControlOptions != null && this.userControlOptions.Content != null && this.userControlOptions.Content is UserControls.OptionsUserControl)
                                    {
                                        ((OptionsUserControl)this.userControlOptions.Content).SetStakingMode();
                                    }
                                }
                                break;
                            case ShortcutRule.SET_STAKING_STAKE:
                                {
                                    if (this.userControlOptions != null && this.userControlOptions.Content != null && this.userControlOptions.Content is UserControls.OptionsUserControl)
                                    {
                                        ((OptionsUserControl)this.userControlOptions.Content).SetStakingModeStake();
                                    }
                                }
                                break;
                            case ShortcutRule.SET_STAKING_LIABILITY:
                                {
                                    if (this.userControlOptions != null && this.userControlOptions.Content != null && this.userControlOptions.Content is UserControls.OptionsUserControl)
                                    {
                                        ((OptionsUserControl)this.userControlOptions.Content).SetStakingModeLiability();
                                    }
                                }
                                break;
                            case ShortcutRule.SET_STAKING_PROFIT:
                                {
                                    if (this.userControlOptions != null && this.userControlOptions.Content != null && this.userControlOptions.Content is UserControls.OptionsUserControl)
                                    {
                                        ((OptionsUserControl)this.userControlOptions.Content).SetStakingModeProfit();
                                    }
                                }
                                break;
                            case ShortcutRule.SET_STAKING_MIX:
                                {
                                    if (this.userControlOptions != null && this.userControlOptions.Content != null && this.userControlOptions.Content is UserControls.OptionsUserControl)
                                    {
                                        ((OptionsUserControl)this.userControlOptions.Content).SetStakingModeMix();
                                    }
                                }
                                break;
                            case ShortcutRule.SCREEN_CAPTURE:
                                {
                                    // The capture shortcut calls the toolbar handler directly with
                                    // null sender and args, so it follows the same
                                    // folder-or-dialog logic as clicking the button.
                                    this.screenCapture_MouseLeftButtonDown(null, null);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #region Title Toolbox

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the titlePanel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void titlePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nearly every title-bar and toolbar action first calls HideOptionsTab, which
                // closes any unpinned panel and the columns popup before the action takes effect.
                this.HideOptionsTab();

                // A double-click on a collapsed window expands it again. On an expanded window it
                // toggles maximize. Resizing is switched off while maximized, and on restore the
                // window gets a resize grip, whereas the maximize button restores plain CanResize.
                if (e.ClickCount == 2)
                {
                    if (!this.isOpenWindow)
                    {
                        this.openWindow_MouseLeftButtonDown(null, null);
                    }
                    else
                    {
                        if (this.WindowState != WindowState.Maximized)
                        {
                            this.ResizeMode = ResizeMode.NoResize;
                            this.WindowState = WindowState.Maximized;
                        }
                        else
                        {
                            this.ResizeMode = ResizeMode.CanResizeWithGrip;
                            this.WindowState = WindowState.Normal;
                        }
                    }
                }
                else
                {
                    // A single press starts the native window drag. DragMove needs the left button
                    // still down, which holds for this MouseLeftButtonDown handler.
                    this.DragMove();
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the minimize control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.HideOptionsTab();

                this.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the maximize control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void maximize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.HideOptionsTab();

                // Maximizing also sets NoResize so the maximized window cannot be resized;
                // restoring sets CanResize again.
                if (this.WindowState != WindowState.Maximized)
                {
                    this.ResizeMode = ResizeMode.NoResize;
                    this.WindowState = WindowState.Maximized;
                }
                else
                {
                    this.ResizeMode = ResizeMode.CanResize;
                    this.WindowState = WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the close control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.HideOptionsTab();

                // Close raises Window_Closing, where geometry, pins and options are saved.
                this.Close();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Pin type handler Checked event
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void pin_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.HideOptionsTab();

                // Pinning keeps the window above others and brings it forward at once. Unpinning
                // only clears Topmost.
                this.Topmost = true;
                this.Activate();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Pin type handler Unchecked event
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void pin_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.HideOptionsTab();

                this.Topmost = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the openWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        public void openWindow_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            try
            {
                // This reverses hideWindow_MouseLeftButtonDown: the size and position saved in the
                // private top, left, width and height fields are restored, Topmost is cleared, and
                // the collapsed strip is hidden.
                this.isOpenWindow = true;
                this.ResizeMode = ResizeMode.CanResize;
                this.collapsedGrid.Visibility = Visibility.Collapsed;

                this.Height = this.height;
                this.Left = this.left;
                this.Top = this.top;
                this.Width = this.width;
                this.Topmost = false;

                // The same stack removal as in Window_Closing: this strip leaves HideWindows and
                // each later strip moves down 37 px to close the gap.
                if (this.mainWindow.HideWindows.Contains(this))
                {
                    int index = this.mainWindow.HideWindows.IndexOf(this);
                    this.mainWindow.HideWindows.Remove(this);

                    for (int i = index; i < this.mainWindow.HideWindows.Count; i++)
                    {
                        this.mainWindow.HideWindows[i].Top = this.mainWindow.HideWindows[i].Top + 37;
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the hideWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        public void hideWindow_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            try
            {
                // Collapsing is turned off by openWindow_MouseLeftButtonDown. While collapsed,
                // Window_Closing does not save geometry, and a double-click on the title expands
                // the window instead of maximizing it.
                this.isOpenWindow = false;
                this.ResizeMode = ResizeMode.NoResize;

                // The full-size geometry is copied into the private fields before the window
                // shrinks, because openWindow_MouseLeftButtonDown restores it from there.
                this.top = this.Top;
                this.left = this.Left;
                this.width = this.Width;
                this.height = this.Height;
                this.collapsedGrid.Visibility = Visibility.Visible;

                // The collapsed strip is always 640 x 33, whatever the window's previous size.
                this.Height = 33;
                this.Width = 640;

                // If the main window's left edge is in the left half of the work area, the strip
                // sits 321 px to the right of that edge; otherwise it sits to the left of the main
                // window, one strip width away. For example, with a 1920 px work area and main
                // Left 100, 960 > 100 gives Left 421.
                if (SystemParameters.WorkArea.Width / 2 > this.mainWindow.Left)
                {
                    this.Left = this.mainWindow.Left + 321;
                }
                else
                {
                    this.Left = this.mainWindow.Left - this.ActualWidth;
                }

                // Strips stack upward from the main window's height, 37 px per strip already
                // listed. For example, main Height 800 with two strips already collapsed gives 800
                // - 33 - 74 = 693.
                this.Top = (this.mainWindow.Height - 33) - (this.mainWindow.HideWindows.Count * 37);
                this.Topmost = true;

                // The window is added to HideWindows only after its Top is computed, so the count
                // above does not include itself.
                this.mainWindow.HideWindows.Add(this);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #endregion

        /// <summary>
        /// Gets the market.
        /// </summary>
        /// <value>
        /// The market.
        /// </value>
        public Market Market
        {
            get
            {
                return this.market;
            }
        }

        /// <summary>
        /// Gets the market identifier.
        /// </summary>
        /// <value>
        /// The market identifier.
        /// </value>
        public string MarketId
        {
            get
            {
                // Before Window_Loaded finishes this is the id given to the constructor.
                // Afterwards it is the "EventId|MarketType" key that the market-type list and
                // other windows compare against.
                return this.marketId;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is open window.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is open window; otherwise, <c>false</c>.
        /// </value>
        public bool IsOpenWindow
        {
            get
            {
                // True while the window is expanded and false while it is collapsed to a strip. It
                // starts true in the constructor.
                return this.isOpenWindow;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Hides the options tab.
        /// </summary>
        public void HideOptionsTab()
        {
            try
            {
                // An unpinned options panel is closed, and the bets control's systemErrorPopup is
                // closed with it. The cast assumes the bets Content, if set, is a BetsUserControl.
                if (this.pinOptionsCheckBox.IsChecked == false)
                {
                    this.optionsCheckBox.IsChecked = false;
                    if (((BetsUserControl)this.userControlBets.Content) != null)
                    {
                        ((BetsUserControl)this.userControlBets.Content).systemErrorPopup.IsOpen = false;
                    }
                }
                // The bets panel closes only when not pinned. A pinned panel stays open across
                // every action that calls this method.
                if (this.pinBetsCheckBox.IsChecked == false)
                {
                    this.betsCheckBox.IsChecked = false;
                }
                // The columns popup has no field for its toggle, because menuCheckBox lives in the
                // grid's template. It is found by name in the visual tree and unchecked so its
                // state matches the closed popup.
                if (this.gridColumnsPopup.IsOpen)
                {
                    this.gridColumnsPopup.IsOpen = false;
                    CheckBox menuCheckBox = this.GetCheckBox(this.selectionsDataGrid, "menuCheckBox");
                    if (menuCheckBox != null)
                    {
                        menuCheckBox.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Updates the image options.
        /// </summary>
        /// <param name="isTickOfSetActive">if set to <c>true</c> [is tick of set active].</param>
        /// <param name="isStopLossActive">if set to <c>true</c> [is stop loss active].</param>
        public void updateImageOptions(bool isTickOfSetActive, bool isStopLossActive)
        {
            try
            {
                // The two indicator images are reached by position inside the checkbox's visual
                // tree: the first child's children 1 and 2. Reordering that template would make
                // these casts or indices fail, and the exception is only logged.
                DependencyObject child = VisualTreeHelper.GetChild(optionsCheckBox, 0);
                Image tickOfSetImage = (Image)VisualTreeHelper.GetChild(child, 1);
                Image stopLossImage = (Image)VisualTreeHelper.GetChild(child, 2);

                // Both bitmaps are rebuilt from pack URIs on every call and frozen after they are
                // assigned. Visibility then uses Hidden rather than Collapsed, so the icons keep
                // their space when off.
                var tickOfSetBitmap = new BitmapImage(new Uri("pack://application:,,,/Velnotix;component/Resources/hasTickOfSet_white.png"));
                tickOfSetImage.Source = tickOfSetBitmap;
                tickOfSetBitmap.Freeze();

                var stopLossBitmap = new BitmapImage(new Uri("pack://application:,,,/Velnotix;component/Resources/hasStopLoss_white.png"));
                stopLossImage.Source = stopLossBitmap;
                stopLossBitmap.Freeze();

                if (isTickOfSetActive)
                {
                    tickOfSetImage.Visibility = Visibility.Visible;
                }
                else
                {
                    tickOfSetImage.Visibility = Visibility.Hidden;
                }
                if (isStopLossActive)
                {
                    stopLossImage.Visibility = Visibility.Visible;
                }
                else
                {
                    stopLossImage.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Changes the type of the stake.
        /// </summary>        
        public void ChangeStakeType()
        {
            // This delegates to the cash-out control and assumes its Content is a
            // CashOutUserControl; any other content throws and is only logged.
            try
            {
                ((CashOutUserControl)this.userControlCashOut.Content).ChangeStakeType();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #region Grid Events

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the selectionsDataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void selectionsDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Closing panels and calling LostFocusStake on the cash-out control both happen
                // before the stake is read from this.options below.
                this.HideOptionsTab();

                ((CashOutUserControl)this.userControlCashOut.Content).LostFocusStake();
                // The sender is expected to be the clicked DataGridCell, so this handler must be
                // attached at cell level. A click elsewhere, or on a row whose DataContext is not
                // a Selection, does nothing.
                DataGridCell cell = sender as DataGridCell;

                if (cell != null && cell != null && cell.DataContext is Selection)
                {
                    Selection selection = (Selection)cell.DataContext;
                    // Defaults: a BACK at 1.01 with the configured stake. No bet is sent unless a
                    // matching header sets hasBet, so a click on a name or number column only
                    // closes the panels.
                    double odd = 1.01;
                    double stake = this.options.Stake;
                    bool hasBet = false;
                    bool hasTickOffSet = false;
                    Side side = Side.BACK;
                    bool hasCashout = false;

                    // The action is chosen from the column header text, so renaming a header in
                    // XAML would silently turn the click into a no-op.
                    switch (cell.Column.Header.ToString())
                    {
                        case "Level":
                            // Clicking the level cell evens up the position. A positive market
                            // profit is backed at the best back price with that profit as stake; a
                            // negative one is laid at the best lay price for its absolute value. A
                            // zero profit, or a missing price, places nothing.
                            if (this.market.Profit > 0 && selection.BackOdd.HasValue)
                            {
                                odd = selection.BackOdd.Value;
                                stake = this.market.Profit;
                                side = Side.BACK;
                                hasBet = true;
                                // hasCashout also runs the cash-out control's handler before the
                                // bet goes out. hasTickOffSet stays false, so no tick-offset or
                                // stop-loss is attached to this bet.
                                hasCashout = true;
                            }
                            else if (this.market.Profit < 0 && selection.LayOdd.HasValue)
                            {
                                odd = selection.LayOdd.Value;
                                stake = Math.Abs(this.market.Profit);
                                side = Side.LAY;
                                hasBet = true;
                                hasCashout = true;
                            }
                            break;
                        case "BackOdd3":
                            // A missing price falls back to MaxUnitValue on line markets and to
                            // 1000 on others. The existing stake comment assumes odds above 1; the
                            // fallback keeps the division defined.
                            odd = selection.BackOdd3.HasValue ? selection.BackOdd3.Value : this.market.IsLine ? this.market.Description.LineRangeInfo.MaxUnitValue : 1000;                            
                            // In PROFIT or MIX mode the back stake is chosen so the winnings
                            // equal the configured stake. For example, Stake 10 at odds 3.0 gives
                            // 10 / 2 = 5, and 5 × 2 = 10 profit. At the 1.01 floor the divisor is
                            // 0.01, so Stake 10 becomes 1000.
                            stake = this.options.StakeType == StakeTypeEnum.PROFIT || this.options.StakeType == StakeTypeEnum.MIX ? this.options.Stake / (odd - 1) : this.options.Stake;
                            side = Side.BACK;
                            hasBet = true;
                            hasTickOffSet = true;
                            break;
                        case "BackOdd2":
                            // Same rule as BackOdd3, applied to the second-best back price.
                            odd = selection.BackOdd2.HasValue ? selection.BackOdd2.Value : this.market.IsLine ? this.market.Description.LineRangeInfo.MaxUnitValue : 1000;                            
                            stake = this.options.StakeType == StakeTypeEnum.PROFIT || this.options.StakeType == StakeTypeEnum.MIX ? this.options.Stake / (odd - 1) : this.options.Stake;
                            side = Side.BACK;
                            hasBet = true;
                            hasTickOffSet = true;
                            break;
                        case "BackOdd":
                            // Same rule for the best back price. For example, under PROFIT, Stake
                            // 10 at 1.5 gives a stake of 10 / 0.5 = 20.
                            odd = selection.BackOdd.HasValue ? selection.BackOdd.Value : this.market.IsLine ? this.market.Description.LineRangeInfo.MaxUnitValue : 1000;                            
                            stake = this.options.StakeType == StakeTypeEnum.PROFIT || this.options.StakeType == StakeTypeEnum.MIX ? this.options.Stake / (odd - 1) : this.options.Stake;
                            side = Side.BACK;
                            hasBet = true;
                            hasTickOffSet = true;
                            break;
                        case "LayOdd":
                            // A missing lay price falls back to MinUnitValue on line markets and
                            // to 1.01 on others, the smallest value the back cases use as a
                            // default.
                            odd = selection.LayOdd.HasValue ? selection.LayOdd.Value : this.market.IsLine ? this.market.Description.LineRangeInfo.MinUnitValue : 1.01;
                            // In LIABILITY or MIX mode the lay stake is chosen so the liability
                            // equals the configured stake. For example, Stake 10 at odds 4.0 gives
                            // 10 / 3 = 3.33 after rounding, a liability of 3.33 × 3 = 9.99. Other
                            // modes lay the configured stake as is.
                            stake = this.options.StakeType == StakeTypeEnum.LIABILITY || this.options.StakeType == StakeTypeEnum.MIX ? this.options.Stake / (odd - 1) : this.options.Stake;                            
                            side = Side.LAY;
                            hasBet = true;
                            hasTickOffSet = true;
                            break;
                        case "LayOdd2":
                            // Same rule as LayOdd, applied to the second-best lay price.
                            odd = selection.LayOdd2.HasValue ? selection.LayOdd2.Value : this.market.IsLine ? this.market.Description.LineRangeInfo.MinUnitValue : 1.01;
                            stake = this.options.StakeType == StakeTypeEnum.LIABILITY || this.options.StakeType == StakeTypeEnum.MIX ? this.options.Stake / (odd - 1) : this.options.Stake;                            
                            side = Side.LAY;
                            hasBet = true;
                            hasTickOffSet = true;
                            break;
                        case "LayOdd3":
                            // Same rule for the third lay price.
                            odd = selection.LayOdd3.HasValue ? selection.LayOdd3.Value : this.market.IsLine ? this.market.Description.LineRangeInfo.MinUnitValue : 1.01;
                            stake = this.options.StakeType == StakeTypeEnum.LIABILITY || this.options.StakeType == StakeTypeEnum.MIX ? this.options.Stake / (odd - 1) : this.options.Stake;                            
                            side = Side.LAY;
                            hasBet = true;
                            hasTickOffSet = true;
                            break;
                        case "Chart":
                            // The chart column opens a chart for the clicked selection and places
                            // no bet.
                            this.mainWindow.OpenBetfairChartWindow(this.market, selection);
                            break;
                    }

                    if (hasBet)
                    {
                        // The stake is rounded to two decimals here, after the mode division. For
                        // example, 10 / (2.8 - 1) = 5.5556 becomes 5.56. The timestamp is the
                        // local time of the click.
                        Bet bet = new Bet(string.Empty, this.market.SportId, this.market.EventId, this.market.Id, selection.Id, selection.Name, selection.Handicap, side, odd, Math.Round(stake, 2), DateTime.Now);
                        // Automation is attached only to bets from price cells, never to an
                        // even-up bet from the level column. Each automation copies its value and
                        // its hedge and stake flags from the options at click time.
                        if (this.options.HasTickOffset && hasTickOffSet)
                        {
                            bet.TickOffset = new BetAuto(AutoTypeEnum.TickOffset, this.options.TickOffsetValue, this.options.HasTOHedge, this.options.HasTOStake);
                        }

                        if (this.options.HasStopLoss && hasTickOffSet)
                        {
                            bet.StopLoss = new BetAuto(AutoTypeEnum.StopLoss, this.options.StopLossValue, this.options.HasSLHedge, this.options.HasSLStake);
                            bet.StopLoss.Trailing = this.options.HasTrailingStop;
                        }

                        // Confirmation applies only when it is enabled and the market IsActive.
                        // Otherwise the bet is placed at once, and any cash-out still runs first.
                        if (this.options.HasConfirmationBet && this.market.IsActive)
                        {
                            // With confirmation on, an even-up click runs the cash-out control's
                            // handler before the confirmation step, whether the click is single or
                            // double.
                            if (hasCashout)
                            {
                                ((CashOutUserControl)this.userControlCashOut.Content).cashOut_MouseLeftButtonUp(null, null);
                            }
                            // A single click stores the bet and the cell's top-left screen point
                            // on the timer and starts it; confirmBetTimer_Tick opens the
                            // confirmation there after the double-click interval. A second click
                            // only bypasses confirmation when HasConfirmDoubleClickBet is on;
                            // otherwise it does nothing and the armed timer still fires.
                            if (e.ClickCount == 1)
                            {
                                this.confirmBetTimer.IsEnabled = true;
                                this.confirmBetTimer.Tag = new BetAux() { Bet = bet, Position = cell.PointToScreen(new Point(0, 0)) };
                            }
                            else if (this.wtFactory.UserOptions.HasConfirmDoubleClickBet)
                            {
                                this.confirmBetTimer.IsEnabled = false;
                                this.confirmBetTimer.Tag = null;
                                // PlaceBet's task is handed to Forget rather than awaited, so the
                                // handler returns at once.
                                this.wtFactory.PlaceBet(this.market, new List<Bet>() { bet }).Forget(); 
                            }
                        }
                        else
                        {
                            if (hasCashout)
                            {
                                ((CashOutUserControl)this.userControlCashOut.Content).cashOut_MouseLeftButtonUp(null, null);
                            }
                            this.wtFactory.PlaceBet(this.market, new List<Bet>() { bet }).Forget();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseRightButtonUp event of the selectionsDataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void selectionsDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.HideOptionsTab();

                ((CashOutUserControl)this.userControlCashOut.Content).LostFocusStake();
                DataGridCell cell = sender as DataGridCell;

                // Right-click betting needs HasMouseRightButtonBetting. Only the six price columns
                // are handled, so right-clicking level or chart does nothing.
                if (cell != null && cell != null && cell.DataContext is Selection && options.HasMouseRightButtonBetting)
                {
                    Selection selection = (Selection)cell.DataContext;
                    double odd = 1.01;
                    double stake = this.options.Stake;
                    Side side = Side.BACK;
                    bool hasReverse = false;
                    switch (cell.Column.Header.ToString())
                    {
                        // Right-click reverses the side: a back price is laid and a lay price is
                        // backed. The stake rule follows the side actually placed, so lays divide
                        // under LIABILITY or MIX and backs under PROFIT or MIX.
                        case "BackOdd3":
                            // A missing back price falls back exactly as for a left click, but the
                            // bet is a LAY, so the stake is divided under LIABILITY or MIX.
                            odd = selection.BackOdd3.HasValue ? selection.BackOdd3.Value : this.market.IsLine ? this.market.Description.LineRangeInfo.MaxUnitValue : 1000;                                                       
                            stake = this.options.StakeType == StakeTypeEnum.LIABILITY || this.options.StakeType == StakeTypeEnum.MIX ? this.options.Stake / (odd - 1) : this.options.Stake;                            
                            side = Side.LAY;
                            hasReverse = true;
                            break;
                        case "BackOdd2":
                            odd = selection.BackOdd2.HasValue ? selection.BackOdd2.Value : this.market.IsLine ? this.market.Description.LineRangeInfo.MaxUnitValue : 1000;                            
                            stake = this.options.StakeType == StakeTypeEnum.LIABILITY || this.options.StakeType == StakeTypeEnum.MIX ? this.options.Stake / (odd - 1) : this.options.Stake;                            
                            side = Side.LAY;
                            hasReverse = true;
                            break;
                        case "BackOdd":
                            odd = selection.BackOdd.HasValue ? selection.BackOdd.Value : this.market.IsLine ? this.market.Description.LineRangeInfo.MaxUnitValue : 1000;
                            stake = this.options.StakeType == StakeTypeEnum.LIABILITY || this.options.StakeType == StakeTypeEnum.MIX ? this.options.Stake / (odd - 1) : this.options.Stake;
                            side = Side.LAY;
                            hasReverse = true;
                            break;
                        case "LayOdd":
                            // A lay-price cell becomes a BACK here, with the stake divided under
                            // PROFIT or MIX. For example, Stake 10 at 4.0 under PROFIT gives 3.33.
                            odd = selection.LayOdd.HasValue ? selection.LayOdd.Value : this.market.IsLine ? this.market.Description.LineRangeInfo.MinUnitValue : 1.01;
                            stake = this.options.StakeType == StakeTypeEnum.PROFIT || this.options.StakeType == StakeTypeEnum.MIX ? this.options.Stake / (odd - 1) : this.options.Stake;
                            side = Side.BACK;
                            hasReverse = true;
                            break;
                        case "LayOdd2":
                            odd = selection.LayOdd2.HasValue ? selection.LayOdd2.Value : this.market.IsLine ? this.market.Description.LineRangeInfo.MinUnitValue : 1.01;
                            stake = this.options.StakeType == StakeTypeEnum.PROFIT || this.options.StakeType == StakeTypeEnum.MIX ? this.options.Stake / (odd - 1) : this.options.Stake;
                            side = Side.BACK;
                            hasReverse = true;
                            break;
                        case "LayOdd3":
                            odd = selection.LayOdd3.HasValue ? selection.LayOdd3.Value : this.market.IsLine ? this.market.Description.LineRangeInfo.MinUnitValue : 1.01;
                            stake = this.options.StakeType == StakeTypeEnum.PROFIT || this.options.StakeType == StakeTypeEnum.MIX ? this.options.Stake / (odd - 1) : this.options.Stake;
                            side = Side.BACK;
                            hasReverse = true;
                            break;
                    }

                    if (hasReverse)
                    {
                        // This Bet is built without the click timestamp that the left-click
                        // handler passes in.
                        Bet bet = new Bet(string.Empty, this.market.SportId, this.market.EventId, this.market.Id, selection.Id, selection.Name, selection.Handicap, side, odd, Math.Round(stake, 2));
                        // Unlike the left click, every reversed bet gets tick offset and stop loss
                        // whenever they are enabled, since every case here is a price cell.
                        if (this.options.HasTickOffset)
                        {
                            bet.TickOffset = new BetAuto(AutoTypeEnum.TickOffset, this.options.TickOffsetValue, this.options.HasTOHedge, this.options.HasTOStake);
                        }

                        if (this.options.HasStopLoss)
                        {
                            bet.StopLoss = new BetAuto(AutoTypeEnum.StopLoss, this.options.StopLossValue, this.options.HasSLHedge, this.options.HasSLStake);
                            bet.StopLoss.Trailing = this.options.HasTrailingStop;
                        }

                        // The confirmation and double-click logic is the same as for the left
                        // click, except that no cash-out step runs first.
                        if (this.options.HasConfirmationBet && this.market.IsActive)
                        {
                            if (e.ClickCount == 1)
                            {
                                this.confirmBetTimer.IsEnabled = true;
                                this.confirmBetTimer.Tag = new BetAux() { Bet = bet, Position = cell.PointToScreen(new Point(0, 0)) };
                            }
                            else if (this.wtFactory.UserOptions.HasConfirmDoubleClickBet)
                            {
                                this.confirmBetTimer.IsEnabled = false;
                                this.confirmBetTimer.Tag = null;
                                this.wtFactory.PlaceBet(this.market, new List<Bet>() { bet }).Forget();
                            }
                        }
                        else
                        {
                            this.wtFactory.PlaceBet(this.market, new List<Bet>() { bet }).Forget();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseEnter event of the selectionsDataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void selectionsDataGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // What-if previews run only while the market IsActive and no confirmation is open.
                // While a confirmation is showing, the values computed for its bet are left as
                // they are.
                if (this.market.IsActive && !((ConfirmationBetUserControl)this.userControlConfirmatinBet.Content).IsOpen)
                {
                    // The cell is taken from e.Source rather than the sender, so the event reaches
                    // this handler from any cell the pointer enters.
                    DataGridCell cell = e.Source as DataGridCell;
                    if (cell != null && cell.DataContext is Selection && this.market.Selections != null && this.market.Selections.Count > 0)
                    {
                        // Line markets get neither chart refreshes nor what-if figures.
                        if(this.market.Description == null || this.market.Description.BettingType != MarketBettingType.LINE)
                        {
                            Selection selection = (Selection)cell.DataContext;

                            // The chart is reloaded only when the pointer moves to another
                            // selection, not on each cell of the same row.
                            if (selection.Id != this.currentSelectionId)
                            {
                                this.currentSelectionId = selection.Id;
                                if (this.userControlOptions.Content != null)
                                {
                                    ((OptionsUserControl)this.userControlOptions.Content).RefreshChart(selection.Name, this.market.Id, this.currentSelectionId, false);
                                }
                            }
                            // Calcula el beneficio y si no queda registrado o tiene mas beneficio muestra perdida el menor.
                            double? changeOdd = null;                            
                            double stake = options.Stake;
                            Side side = Side.BACK;
                            switch (cell.Column.Header.ToString())
                            {
                                case "Level":
                                    // Hovering the level cell previews evening up: the hovered
                                    // selection shows its Level as profit, and in a single-winner
                                    // market every other selection shows zero. In multi-winner
                                    // markets the other rows keep their previous what-if values.
                                    foreach (Selection item in this.market.Selections)
                                    {
                                        if(item.Id == selection.Id && item.Handicap == selection.Handicap)
                                        {
                                            item.WhatIfProfit = item.Level;
                                            item.WhatIfProfitLose = 0;
                                            item.ShowWhatIf = true;
                                        }
                                        else if(market.NumberWinners == 1)
                                        {
                                            item.WhatIfProfit = 0;
                                            item.WhatIfProfitLose = 0;
                                            item.ShowWhatIf = true;
                                        }
                                    }

                                    // The shared liability is the lowest value across both what-if
                                    // fields of all selections. For example, profits {5, 0, 0} and
                                    // if-lose values {0, 0, 0} give 0, which every row then
                                    // receives.
                                    double minProfit = market.Selections.Min(l => l.WhatIfProfit);
                                    double minProfitLose = minProfit > market.Selections.Min(l => l.WhatIfProfitLose) ? market.Selections.Min(l => l.WhatIfProfitLose) : minProfit;
                                    foreach (Selection item in this.market.Selections)
                                    {
                                        item.WhatIfProfitLossLiability = minProfitLose;
                                    }
                                    break;
                                case "BackOdd3":
                                    // A missing price leaves changeOdd null, and the preview is
                                    // skipped entirely. Unlike the click handlers, there is no
                                    // fallback price.
                                    changeOdd = selection.BackOdd3;
                                    // The hover stake uses the same rule as the click handler:
                                    // under PROFIT or MIX a back of Stake 10 at 3.0 previews a
                                    // stake of 5.
                                    stake = changeOdd.HasValue && (options.StakeType == StakeTypeEnum.PROFIT || options.StakeType == StakeTypeEnum.MIX) ? options.Stake / (changeOdd.Value - 1) : options.Stake;
                                    side = Side.BACK;
                                    break;
                                case "BackOdd2":
                                    changeOdd = selection.BackOdd2;
                                    stake = changeOdd.HasValue && (options.StakeType == StakeTypeEnum.PROFIT || options.StakeType == StakeTypeEnum.MIX) ? options.Stake / (changeOdd.Value - 1) : options.Stake;
                                    side = Side.BACK;
                                    break;
                                case "BackOdd":
                                    changeOdd = selection.BackOdd;
                                    stake = changeOdd.HasValue && (options.StakeType == StakeTypeEnum.PROFIT || options.StakeType == StakeTypeEnum.MIX) ? options.Stake / (changeOdd.Value - 1) : options.Stake;
                                    side = Side.BACK;
                                    break;
                                case "LayOdd":
                                    changeOdd = selection.LayOdd;
                                    // Under LIABILITY or MIX a lay of Stake 10 at 4.0 previews a
                                    // stake of about 3.33.
                                    stake = changeOdd.HasValue && (options.StakeType == StakeTypeEnum.LIABILITY || options.StakeType == StakeTypeEnum.MIX) ? options.Stake / (changeOdd.Value - 1) : options.Stake;
                                    side = Side.LAY;
                                    break;
                                case "LayOdd2":
                                    changeOdd = selection.LayOdd2;
                                    stake = changeOdd.HasValue && (options.StakeType == StakeTypeEnum.LIABILITY || options.StakeType == StakeTypeEnum.MIX) ? options.Stake / (changeOdd.Value - 1) : options.Stake;
                                    side = Side.LAY;
                                    break;
                                case "LayOdd3":
                                    changeOdd = selection.LayOdd3;
                                    stake = changeOdd.HasValue && (options.StakeType == StakeTypeEnum.LIABILITY || options.StakeType == StakeTypeEnum.MIX) ? options.Stake / (changeOdd.Value - 1) : options.Stake;
                                    side = Side.LAY;
                                    break;
                            }

                            // Preview arithmetic for a BACK: the hovered selection gains (odd - 1)
                            // × stake on Profit and loses the stake on ProfitIfLose; in a
                            // single-winner market each other selection loses the stake on both. A
                            // LAY flips every sign. For example, Stake 10 at 3.0 from zero gives
                            // +20 / -10 on the hovered row and -10 on the others.
                            if (changeOdd.HasValue)
                            {
                                foreach (Selection item in this.market.Selections)
                                {
                                    if (item.Id == selection.Id && item.Handicap == selection.Handicap)
                                    {
                                        double mult = (changeOdd.Value - 1) * stake;
                                        item.WhatIfProfit = item.Profit + (side == Side.BACK ? mult : -mult);
                                        item.WhatIfProfitLose = item.ProfitIfLose + (side == Side.BACK ? -stake : stake);
                                        item.ShowWhatIf = true;
                                    }
                                    else if (market.NumberWinners == 1)
                                    {
                                        item.WhatIfProfit = item.Profit + (side == Side.BACK ? -stake : stake);
                                        item.WhatIfProfitLose = item.ProfitIfLose + (side == Side.BACK ? -stake : stake);
                                        item.ShowWhatIf = true;
                                    }
                                }

                                // The same minimum rule as for the level cell sets one shared
                                // WhatIfProfitLossLiability on every selection.
                                double minProfit = market.Selections.Min(l => l.WhatIfProfit);
                                double minProfitLose = minProfit > market.Selections.Min(l => l.WhatIfProfitLose) ? market.Selections.Min(l => l.WhatIfProfitLose) : minProfit;
                                foreach (Selection item in this.market.Selections)
                                {
                                    item.WhatIfProfitLossLiability = minProfitLose;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeave event of the selectionsDataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void selectionsDataGrid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // The what-if fields are cleared only when no confirmation is open, so the preview
                // for the bet being confirmed stays visible even after the pointer leaves the
                // grid.
                if (!((ConfirmationBetUserControl)this.userControlConfirmatinBet.Content).IsOpen)
                {
                    foreach (Selection item in this.market.Selections)
                    {
                        item.ShowWhatIf = false;
                        item.WhatIfProfit = 0;
                        item.WhatIfProfitLose = 0;
                        item.WhatIfProfitLossLiability = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the selectionsDataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void selectionsDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.HideOptionsTab();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #endregion

        #region Header Events

        /// <summary>
        /// Handles the SelectionChanged event of the marketTypeListBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void marketTypeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.HideOptionsTab();

                // The selected item's Tag holds an "EventId|MarketType" key. Picking the market
                // already shown, or the null selection caused by the reset at the end of this
                // method, does nothing.
                ListBoxItem item = (ListBoxItem)this.marketTypeListBox.SelectedItem;
                if (item != null && item.Tag.ToString() != this.marketId)
                {
                    this.marketTypeCheckBox.IsChecked = false;

                    // The geometry is captured before any Close, so in "same window" mode the new
                    // window can open exactly where this one was.
                    WindowPosition sourcePosition = new WindowPosition(this.Height, this.Width, this.Top, this.Left);
                    // The live mouse state, not the event, decides which rule applies. If the
                    // pressed button matches neither configured option, nothing opens, but the
                    // selection is still cleared below.
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        // In "another window" mode, existing grid, ladder, multi-bet and chart
                        // windows are searched in that order for a loaded Market with this key.
                        // The first hit is restored from minimized and activated; only if none
                        // exists is a new grid window opened, with no position given.
                        if (this.wtFactory.UserOptions.Options.WindowMarketInAnotherWindow == MouseClickEnum.MOUSE_LEFT_BUTTON)
                        {
                            if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                GridWindow window = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                LadderWindow window = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                MultiBetWindow window = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                ChartWindow window = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else
                            {
                                this.mainWindow.OpenGridWindow(item.Tag.ToString(), this.wtFactory.UserOptions.Options.WindowMarketActive, null);
                            }

                            e.Handled = true;
                        }
                        else if (this.wtFactory.UserOptions.Options.WindowMarketInSameWindow == MouseClickEnum.MOUSE_LEFT_BUTTON)
                        {
                            if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                GridWindow window = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                LadderWindow window = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                MultiBetWindow window = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                ChartWindow window = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else
                            {
                                this.mainWindow.OpenGridWindow(item.Tag.ToString(), true, sourcePosition);
                            }

                            this.Close();
                            e.Handled = true;
                        }
                    }
                    else if (Mouse.RightButton == MouseButtonState.Pressed)
                    {
                        if (this.wtFactory.UserOptions.Options.WindowMarketInAnotherWindow == MouseClickEnum.MOUSE_RIGHT_BUTTON)
                        {
                            if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                GridWindow window = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                LadderWindow window = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                MultiBetWindow window = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                ChartWindow window = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else
                            {
                                this.mainWindow.OpenGridWindow(item.Tag.ToString(), this.wtFactory.UserOptions.Options.WindowMarketActive, null);
                            }

                            e.Handled = true;
                        }
                        else if (this.wtFactory.UserOptions.Options.WindowMarketInSameWindow == MouseClickEnum.MOUSE_RIGHT_BUTTON)
                        {
                            if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                GridWindow window = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                LadderWindow window = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                MultiBetWindow window = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                ChartWindow window = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                                window.Activate();
                            }
                            else
                            {
                                this.mainWindow.OpenGridWindow(item.Tag.ToString(), true, sourcePosition);
                            }

                            this.Close();
                            e.Handled = true;
                        }
                    }
                    // Clearing the selection lets the same entry be picked again. The
                    // SelectionChanged this raises has a null item and is ignored by the check
                    // above.
                    this.marketTypeListBox.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the BaseWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void BaseWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // On top of HideOptionsTab, the columns popup is closed and its toggle unchecked
                // unconditionally, so any click on the window dismisses it.
                this.HideOptionsTab();

                this.gridColumnsPopup.IsOpen = false;
                CheckBox menuCheckBox = this.GetCheckBox(this.selectionsDataGrid, "menuCheckBox");
                if (menuCheckBox != null)
                {
                    menuCheckBox.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the userControlHeader control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void userControlHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.HideOptionsTab();
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the userControlCashOut control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void userControlCashOut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.HideOptionsTab();
        }

        /// <summary>
        /// Handles the Checked event of the marketTypeCheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void marketTypeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.HideOptionsTab();

                // While the list loads, a single placeholder item with Tag "-1" is shown. If
                // GetSubMarkets returns null, the placeholder stays as the only entry.
                this.marketTypeListBox.Items.Clear();
                ListBoxItem item = new ListBoxItem();
                item.Content = Strings.Strings.Main_20;
                item.Tag = "-1";
                this.marketTypeListBox.Items.Add(item);

                // The sub-market date is BFDate only for EventTypeId "7" or "4339"; other events
                // pass DateTime.MinValue.
                DateTime date = market.EventTypeId.Equals("7") || market.EventTypeId.Equals("4339") ? market.BFDate : DateTime.MinValue;
                List<EventType> lstSubMarket = await this.wtFactory.GetSubMarkets(this.market.EventId, date);

                if (lstSubMarket != null)
                {
                    this.marketTypeListBox.Items.Clear();
                    // Entries are sorted by name and tagged with the same "EventId|MarketType" key
                    // that Window_Loaded stores in marketId. The entry whose Id equals the current
                    // market's Id is shown as selected.
                    foreach (EventType evType in lstSubMarket.OrderBy(l => l.Name))
                    {
                        item = new ListBoxItem();
                        item.Content = evType.Name;
                        item.Tag = evType.EventId + "|" + evType.MarketType;
                        if (evType.Id == this.market.Id)
                        {
                            item.IsSelected = true;
                        }
                        this.marketTypeListBox.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the Checked event of the betsCheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        private void betsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.HideOptionsTab();
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the openMarket control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void openMarket_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing happens before a market has loaded. The clicked image's Tag names the
                // kind of window to show: GRID, LADDER, MULTIBET, CHART or MARKETS.
                if (this.market != null)
                {
                    // Taken from this window before any close, so a "same window" open takes its
                    // geometry.
                    WindowPosition sourcePosition = new WindowPosition(this.Height, this.Width, this.Top, this.Left);

                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        if (this.wtFactory.UserOptions.Options.ViewMarketInAnotherWindow == MouseClickEnum.MOUSE_LEFT_BUTTON)
                        {
                            // Existing windows are matched by the loaded market's Id, not by the
                            // MarketId key, except MARKETS windows, which match on EventId. A
                            // matching window is restored from minimized and activated rather than
                            // opened twice.
                            switch (((System.Windows.Controls.Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        GridWindow window = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        // In "another window" mode a new window opens with the
                                        // ViewMarketActive setting and no position, so it uses its
                                        // own default placement.
                                        this.mainWindow.OpenGridWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "LADDER":
                                    if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        LadderWindow window = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenLadderWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "MULTIBET":
                                    if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        MultiBetWindow window = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMultiBetWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "CHART":
                                    if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        ChartWindow window = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenChartWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "MARKETS":
                                    if (this.mainWindow.MarketsWindows.Count(l => l.EventId == this.market.EventId) > 0)
                                    {
                                        MarketsWindow window = this.mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == this.market.EventId);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMarketsWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                            }
                            e.Handled = true;
                        }
                        else if (this.wtFactory.UserOptions.Options.ViewMarketInSameWindow == MouseClickEnum.MOUSE_LEFT_BUTTON)
                        {
                            // "Same window" mode first closes this window, then shows the target
                            // at its geometry.
                            this.Close();
                            // This runs after Close, using this.market and the captured
                            // sourcePosition, so the new window takes this window's place.
                            switch (((System.Windows.Controls.Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        GridWindow window = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenGridWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, sourcePosition);
                                    }
                                    break;
                                case "LADDER":
                                    if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        LadderWindow window = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenLadderWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, sourcePosition);
                                    }
                                    break;
                                case "MULTIBET":
                                    if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        MultiBetWindow window = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMultiBetWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, sourcePosition);
                                    }
                                    break;
                                case "CHART":
                                    if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        ChartWindow window = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenChartWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, sourcePosition);
                                    }
                                    break;
                                case "MARKETS":
                                    if (this.mainWindow.MarketsWindows.Count(l => l.EventId == this.market.EventId) > 0)
                                    {
                                        MarketsWindow window = this.mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == this.market.EventId);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMarketsWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, sourcePosition);
                                    }
                                    break;
                            }
                            e.Handled = true;
                        }
                    }
                    else if (e.RightButton == MouseButtonState.Pressed)
                    {
                        // On a right-press, the home window's context search box is turned off
                        // before any window is opened.
                        if (this.mainWindow.HomeWindow != null)
                        {
                            this.mainWindow.HomeWindow.ShowContextSearchBox = false;
                        }

                        // The right-button branches repeat the left-button logic, switched by the
                        // right-button settings.
                        if (this.wtFactory.UserOptions.Options.ViewMarketInAnotherWindow == MouseClickEnum.MOUSE_RIGHT_BUTTON)
                        {
                            switch (((System.Windows.Controls.Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        GridWindow window = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenGridWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "LADDER":
                                    if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        LadderWindow window = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenLadderWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "MULTIBET":
                                    if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        MultiBetWindow window = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMultiBetWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "CHART":
                                    if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        ChartWindow window = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenChartWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "MARKETS":
                                    if (this.mainWindow.MarketsWindows.Count(l => l.EventId == this.market.EventId) > 0)
                                    {
                                        MarketsWindow window = this.mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == this.market.EventId);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMarketsWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                            }
                            e.Handled = true;
                        }
                        else if (this.wtFactory.UserOptions.Options.ViewMarketInSameWindow == MouseClickEnum.MOUSE_RIGHT_BUTTON)
                        {
                            this.Close();
                            switch (((System.Windows.Controls.Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        GridWindow window = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenGridWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, sourcePosition);
                                    }
                                    break;
                                case "LADDER":
                                    if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        LadderWindow window = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenLadderWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, sourcePosition);
                                    }
                                    break;
                                case "MULTIBET":
                                    if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        MultiBetWindow window = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMultiBetWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, sourcePosition);
                                    }
                                    break;
                                case "CHART":
                                    if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        ChartWindow window = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenChartWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, sourcePosition);
                                    }
                                    break;
                                case "MARKETS":
                                    if (this.mainWindow.MarketsWindows.Count(l => l.EventId == this.market.EventId) > 0)
                                    {
                                        MarketsWindow window = this.mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == this.market.EventId);
                                        if (window.WindowState == WindowState.Minimized)
                                        {
                                            window.WindowState = WindowState.Normal;
                                        }
                                        window.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMarketsWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, sourcePosition);
                                    }
                                    break;
                            }
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the video control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void video_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled is set before the call, so the press does not also reach the window-level
            // mouse handlers even if opening the video fails.
            e.Handled = true;

            try
            {
                this.mainWindow.OpenVideoWindow(this.market);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the Checked event of the pinBetsCheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void pinBetsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pinning also opens the pinned panel and closes the columns popup. Unpinning has
                // no handler here; the panel stays open until the next HideOptionsTab.
                this.betsCheckBox.IsChecked = true;
                if (this.gridColumnsPopup.IsOpen)
                {
                    this.gridColumnsPopup.IsOpen = false;
                    CheckBox menuCheckBox = this.GetCheckBox(this.selectionsDataGrid, "menuCheckBox");
                    if (menuCheckBox != null)
                    {
                        menuCheckBox.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the Checked event of the pinOptionsCheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void pinOptionsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pinning the options panel opens it and closes the columns popup, in the same way
                // as the bets pin.
                this.optionsCheckBox.IsChecked = true;
                if (this.gridColumnsPopup.IsOpen)
                {
                    this.gridColumnsPopup.IsOpen = false;
                    CheckBox menuCheckBox = this.GetCheckBox(this.selectionsDataGrid, "menuCheckBox");
                    if (menuCheckBox != null)
                    {
                        menuCheckBox.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the SelectionsDataGrid control.        
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void selectionsDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The stored visibility and display order are applied to every stored index, so
                // GridColumns and GridColumnsOrder must not list more entries than the grid has
                // columns. An out-of-range index throws and is logged, leaving the rest unapplied.
                for (int i = 0; i < this.wtFactory.UserOptions.GridColumns.Count; i++)
                {
                    this.selectionsDataGrid.Columns[i].Visibility = this.wtFactory.UserOptions.GridColumns[i];
                    this.selectionsDataGrid.Columns[i].DisplayIndex = this.wtFactory.UserOptions.GridColumnsOrder[i];
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the ColumnReordered event of the selectionsDataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DataGridColumnEventArgs"/> instance containing the event data.</param>
        private void selectionsDataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                DataGrid dataGrid = (DataGrid)sender;
                // After a drag, each column's current DisplayIndex is stored under its declaration
                // index. For example, dragging column 9 to display slot 7 stores order[9] = 7 and
                // shifts columns 7 and 8 to 8 and 9.
                for (int i = 0; i < this.wtFactory.UserOptions.GridColumnsOrder.Count; i++)
                {
                    this.wtFactory.UserOptions.GridColumnsOrder[i] = dataGrid.Columns[i].DisplayIndex;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the Checked event of the menu control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void menu_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The popup is anchored to the toggle's screen position, moved 142 px to the left,
                // and opened there.
                Point position = ((CheckBox)sender).PointToScreen(new Point(0, 0));
                this.gridColumnsPopup.HorizontalOffset = position.X - 142;
                this.gridColumnsPopup.VerticalOffset = position.Y;
                this.gridColumnsPopup.IsOpen = true;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the Unchecked event of the menu control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void menu_Unchecked(object sender, RoutedEventArgs e)
        {
            this.gridColumnsPopup.IsOpen = false;
        }

        /// <summary>
        /// Handles the Checked event of the column control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void columnCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checkbox Tag holds the column index, matching the indices used for
                // UserOptions.GridColumns. The change is written to the shared settings, so later
                // windows and resets start from it.
                if (this.isRender)
                {
                    int index = Convert.ToInt32(((CheckBox)sender).Tag);
                    this.wtFactory.UserOptions.GridColumns[index] = Visibility.Visible;
                    this.selectionsDataGrid.Columns[index].Visibility = this.wtFactory.UserOptions.GridColumns[index];

                    // While the popup is open, the one-shot timer is started so the popup is moved
                    // back next to menuCheckBox after the grid has had time to lay out again.
                    if (this.gridColumnsPopup.IsOpen)
                    {
                        this.movePopupTimer.IsEnabled = true;
                    }

                    // Showing column 15 fixes column 3 at 150 px; hiding it (in the Unchecked
                    // handler) returns column 3 to a star width. This is the same rule
                    // Window_Loaded applies.
                    if (index.Equals(15))
                    {
                        this.selectionsDataGrid.Columns[3].Width = new DataGridLength(150);
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the Unchecked event of the column control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void columnCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.isRender)
                {
                    int index = Convert.ToInt32(((CheckBox)sender).Tag);
                    // Unchecking writes Hidden rather than Collapsed; this value is also what gets
                    // saved and restored by selectionsDataGrid_Loaded.
                    this.wtFactory.UserOptions.GridColumns[index] = Visibility.Hidden;
                    this.selectionsDataGrid.Columns[index].Visibility = this.wtFactory.UserOptions.GridColumns[index];

                    if (this.gridColumnsPopup.IsOpen)
                    {
                        this.movePopupTimer.IsEnabled = true;
                    }

                    if (index.Equals(15))
                    {
                        this.selectionsDataGrid.Columns[3].Width = new DataGridLength(100, DataGridLengthUnitType.Star);
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Gets the menu.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private CheckBox GetCheckBox(DependencyObject reference, string name)
        {
            // Depth-first search over the visual tree. It returns the first CheckBox with the
            // given Name and null if none is found, so elements that have not been created yet
            // cannot be found.
            for (int index = 0; index < VisualTreeHelper.GetChildrenCount(reference); index++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(reference, index);

                var checkBoxChild = child as CheckBox;
                if (checkBoxChild != null && checkBoxChild.Name == name)
                {
                    return checkBoxChild;
                }

                checkBoxChild = this.GetCheckBox(child, name);
                if (checkBoxChild != null)
                {
                    return checkBoxChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Handles the Tick event of the movePopupTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void movePopupTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is one-shot: it disables itself and moves the popup to the toggle's
                // current position, or leaves it in place if the toggle cannot be found.
                this.movePopupTimer.IsEnabled = false;
                CheckBox menuCheckBox = this.GetCheckBox(this.selectionsDataGrid, "menuCheckBox");
                if (menuCheckBox != null)
                {
                    Point position = menuCheckBox.PointToScreen(new Point(0, 0));
                    this.gridColumnsPopup.HorizontalOffset = position.X - 142;
                    this.gridColumnsPopup.VerticalOffset = position.Y;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the resetColumns control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void resetColumns_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The reset restores 17 entries: all visible except indices 15 and 16, in
                // declaration order 0 to 16. It runs only after setup finished, since it relies on
                // the market.
                if (this.isRender)
                {
                    this.wtFactory.UserOptions.GridColumns = new List<Visibility>() { // Columns
                                                                        Visibility.Visible, Visibility.Visible, Visibility.Visible, Visibility.Visible, Visibility.Visible, Visibility.Visible, Visibility.Visible,
                     // Backs
                                                                        Visibility.Visible, Visibility.Visible, Visibility.Visible,
                    // Ltp
                                                                        Visibility.Visible,
                    // Lays
                                                                        Visibility.Visible, Visibility.Visible, Visibility.Visible,                     
                    // Others
                                                                        Visibility.Visible, Visibility.Hidden, Visibility.Hidden
                                                             };

                    this.wtFactory.UserOptions.GridColumnsOrder = new List<int>() { // Columns
                                                                        0, 1, 2, 3, 4, 5, 6,
                    // Backs
                                                                        7, 8, 9,
                    // Ltp
                                                                        10,
                    // Lays
                                                                        11, 12, 13,
                    // Others
                                                                        14, 15, 16
                                                             };

                    for (int i = 0; i < this.wtFactory.UserOptions.GridColumns.Count; i++)
                    {
                        this.selectionsDataGrid.Columns[i].Visibility = this.wtFactory.UserOptions.GridColumns[i];
                        this.selectionsDataGrid.Columns[i].DisplayIndex = this.wtFactory.UserOptions.GridColumnsOrder[i];
                    }

                    // Because isRender is already true, these assignments raise the column
                    // handlers, which write the same values back and may start the popup timer.
                    // Unchecking time lapse also sets column 3 back to a star width.
                    this.numberColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[1] == Visibility.Visible;
                    this.silkColorColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[2] == Visibility.Visible;
                    this.predictionColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[4] == Visibility.Visible;
                    this.jockeyColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[5] == Visibility.Visible;
                    this.levelColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[6] == Visibility.Visible;
                    this.backOdd3ColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[7] == Visibility.Visible;
                    this.backOdd2ColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[8] == Visibility.Visible;
                    this.backOddColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[9] == Visibility.Visible;
                    this.ltpColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[10] == Visibility.Visible;
                    this.layOddColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[11] == Visibility.Visible;
                    this.layOdd2ColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[12] == Visibility.Visible;
                    this.layOdd3ColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[13] == Visibility.Visible;
                    this.matchedColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[14] == Visibility.Visible;
                    this.timeLapseColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[15] == Visibility.Visible;
                    this.ForecastColumnCheckBox.IsChecked = this.wtFactory.UserOptions.GridColumns[16] == Visibility.Visible;

                    // The market-specific hiding from Window_Loaded is applied again on top of the
                    // defaults, so columns with no data stay hidden after a reset.
                    if (this.market.Description != null && this.market.Description.BettingType == MarketBettingType.LINE)
                    {
                        this.selectionsDataGrid.Columns[4].Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[6].Visibility = Visibility.Collapsed;
                    }
                    
                    if (this.market.Selections.Count(l => l.Number > 0) == 0)
                    {
                        this.numberColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[1].Visibility = Visibility.Hidden;
                    }

                    // Unlike Window_Loaded, the "4339" branch here also needs exactly six ACTIVE
                    // selections. Any other count falls through to the ImageUrl check.
                    if (market.EventTypeId.Equals("4339") && this.market.Selections.Count(l => l.Status == RunnerStatus.ACTIVE) == 6)
                    {
                        this.numberColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[1].Visibility = Visibility.Hidden;

                        this.timeLapseColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[15].Visibility = Visibility.Hidden;

                        this.selectionsDataGrid.Columns[3].Width = new DataGridLength(100, DataGridLengthUnitType.Star);
                    }
                    else if (this.market.Selections.Count(l => !string.IsNullOrEmpty(l.ImageUrl)) == 0)
                    {
                        this.silkColorColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[2].Visibility = Visibility.Hidden;

                        this.timeLapseColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[15].Visibility = Visibility.Hidden;

                        this.selectionsDataGrid.Columns[3].Width = new DataGridLength(100, DataGridLengthUnitType.Star);
                    }
                    else if (this.wtFactory.UserOptions.GridColumns[15] == Visibility.Visible)
                    {
                        this.selectionsDataGrid.Columns[3].Width = new DataGridLength(150);
                    }

                    if (this.market.Selections.Count(l => !string.IsNullOrEmpty(l.ForecastOdd)) == 0)
                    {
                        this.ForecastColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[16].Visibility = Visibility.Hidden;
                    }
                    if (this.market.Selections.Count(l => !string.IsNullOrEmpty(l.JockeyName)) == 0)
                    {
                        this.jockeyColumnCheckBox.Visibility = Visibility.Collapsed;
                        this.selectionsDataGrid.Columns[5].Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseDown event of the title control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The title's mouse-down args are raised again on popupThumb, whose DragDelta
                // handler below moves the popup.
                this.popupThumb.RaiseEvent(e);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the DragDelta event of the popupThumb control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> instance containing the event data.</param>
        private void popupThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                // The popup is moved by adding each drag delta to its offsets, so it follows the
                // pointer relative to where the drag started.
                this.gridColumnsPopup.HorizontalOffset += e.HorizontalChange;
                this.gridColumnsPopup.VerticalOffset += e.VerticalChange;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the popupClose control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void popupClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The close button, like window deactivation and toolbar clicks, both closes the
                // popup and unchecks menuCheckBox so the toggle does not stay checked with the
                // popup closed.
                this.gridColumnsPopup.IsOpen = false;
                CheckBox menuCheckBox = this.GetCheckBox(this.selectionsDataGrid, "menuCheckBox");
                if (menuCheckBox != null)
                {
                    menuCheckBox.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the LocationChanged event of the BaseWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void BaseWindow_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                // WPF popups do not follow their owner when it moves, so the bets control
                // recalculates its popup position on every window move.
                if (this.userControlBets.Content != null)
                {
                    ((BetsUserControl)this.userControlBets.Content).calculatePositionPopUp(this);
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the Deactivated event of the BaseWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void BaseWindow_Deactivated(object sender, EventArgs e)
        {
            try
            {
                // The columns popup is its own top-level window, so it is closed whenever this
                // window loses activation; otherwise it would stay over other applications.
                this.gridColumnsPopup.IsOpen = false;

                CheckBox menuCheckBox = this.GetCheckBox(this.selectionsDataGrid, "menuCheckBox");
                if (menuCheckBox != null)
                {
                    menuCheckBox.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the betsButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void betsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opening the bets or options panel closes the columns popup first, so the two
                // never overlap.
                if (this.gridColumnsPopup.IsOpen)
                {
                    this.gridColumnsPopup.IsOpen = false;
                    CheckBox menuCheckBox = this.GetCheckBox(this.selectionsDataGrid, "menuCheckBox");
                    if (menuCheckBox != null)
                    {
                        menuCheckBox.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the optionsButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void optionsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.gridColumnsPopup.IsOpen)
                {
                    this.gridColumnsPopup.IsOpen = false;
                    CheckBox menuCheckBox = this.GetCheckBox(this.selectionsDataGrid, "menuCheckBox");
                    if (menuCheckBox != null)
                    {
                        menuCheckBox.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the screenCapture control.  
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void screenCapture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The screen area under the window is captured, with Left, Top, Width and Height
                // converted to whole numbers. The bitmap is disposed by the using block whichever
                // save path is taken.
                using (System.Drawing.Bitmap bitmap = OBRETIX.WPFApp.Util.ScreenCapture.CaptureScreen(new System.Drawing.Rectangle(Convert.ToInt32(this.Left), Convert.ToInt32(this.Top), Convert.ToInt32(this.Width), Convert.ToInt32(this.Height))))
                {
                    System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog();
                    saveDialog.Filter = "Png Image|*.png";
                    saveDialog.Title = "Save an Image File";
                    // The file name combines a fixed prefix with the date as yyyy-MM-dd and the
                    // time as HHmmss, so captures sort by time and only clash within the same
                    // second.
                    saveDialog.FileName = string.Format("Evvotro_{0}_{1}", DateTime.Now.ToString("yyyy-MM-dd"), DateTime.Now.ToString("HHmmss"));
                    // A non-empty default folder that exists receives the PNG directly, with
                    // ".png" appended and no dialog. Otherwise the dialog is shown and its chosen
                    // path is used.
                    if (this.wtFactory.UserOptions.DefaultPrintScreenFolder != null && this.wtFactory.UserOptions.DefaultPrintScreenFolder != string.Empty && Directory.Exists(this.wtFactory.UserOptions.DefaultPrintScreenFolder))
                    {
                        bitmap.Save(this.wtFactory.UserOptions.DefaultPrintScreenFolder + "\\" + saveDialog.FileName + ".png", System.Drawing.Imaging.ImageFormat.Png); 
                    }
                    else if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        bitmap.Save(saveDialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }

            // Handled is set outside the try, so it runs after a logged capture failure too.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the logs control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void logs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.mainWindow.OpenLogsWindow(3);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the Tick event of the confirmBetTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void confirmBetTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer fires only once per arm. A null Tag means a double-click already
                // placed the bet. Otherwise the stored bet and screen point go to the confirmation
                // control together with this market.
                this.confirmBetTimer.IsEnabled = false;
                if (this.confirmBetTimer.Tag != null)
                {
                    BetAux betAux = (BetAux)this.confirmBetTimer.Tag; 
                    ((ConfirmationBetUserControl)this.userControlConfirmatinBet.Content).SetBet(this.market, betAux.Bet, betAux.Position);
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }        

        #endregion

        #endregion        

        #endregion
    }
}
