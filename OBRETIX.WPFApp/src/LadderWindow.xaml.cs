/*
 * Shows one market as a window of price ladders: one LadderUserControl per active selection in
 * laddersGrid, each followed by an 8-pixel GridSplitter, plus timer, header, cash-out, options and
 * bet-confirmation controls. The constructor only sizes and places the window from the shared
 * UserOptions. Window_Loaded opens the market through the Factory, builds the controls and ladders
 * and sets the DataContext; selectionChanged then adds or removes ladders whenever a selection's
 * HasLadderActive flag flips. While open, the window works on a cloned Options copy and also
 * writes directly to the shared UserOptions; Window_Closing writes the copy, the bounds and the
 * active ladder indexes back and tells each child control to close. The other handlers collapse
 * the window into MainWindow.HideWindows, open or focus other views of the market, edit or cancel
 * unmatched bets, and capture the window to a PNG file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using OBRETIX.WPFApp.Strings;
using OBRETIX.WPFApp.UserControls;
using OBRETIX.BetfairAPI.TO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Globalization;
using OBRETIX.WPFApp.Util;
using System.IO;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Lógica de interacción para LadderWindow.xaml
    /// </summary>
    public partial class LadderWindow : WT.Util.BaseWindow
    {
        #region Private Fields

        /// <summary>
        /// Owner window. It holds the lists of open grid, ladder, multi-bet, chart, markets and
        /// hidden windows that this class searches and changes, and the calls that open new ones.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Gives access to the shared UserOptions, the logger, and the calls that open markets,
        /// fetch sub-markets, and place or cancel bets.
        /// </summary>
        private Factory wtFactory;
        /// <summary>
        /// Holds the id passed to the constructor until Window_Loaded replaces it with EventId +
        /// "|" + MarketType. That is the same form as the market list box tags and the value other
        /// windows compare through MarketId.
        /// </summary>
        private string marketId;
        /// <summary>
        /// Null until OpenMarket returns in Window_Loaded. Handlers that read it without a check
        /// rely on load having completed.
        /// </summary>
        private Market market;
        /// <summary>
        /// Working copy cloned from UserOptions.Options, so changes made in this window stay local
        /// until Window_Closing clones it back into the shared options.
        /// </summary>
        private Options options;
        /// <summary>
        /// Set true only at the end of a successful load and false again when closing begins.
        /// AddColumn, RemoveColumns and ResetLadders do nothing while it is false.
        /// </summary>
        private bool isRender;
        /// <summary>
        /// Unmatched bet chosen in the bets popup for editing. Set by
        /// unmatchedBetsEditDataGrid_MouseLeftButtonDown and read by
        /// editBetConfirm_MouseLeftButtonUp.
        /// </summary>
        private Bet currentBet;
        private List<DataGrid> dataGrids;
        /// <summary>
        /// Ladders currently shown. Each ladder's Tag is its GridSplitter and that splitter's Tag
        /// is the ladder, so either can be found from the other.
        /// </summary>
        private List<LadderUserControl> ladderUcs;
        /// <summary>
        /// Row of currentBet in the bets popup grid. popupBetsThumb_DragDelta uses it to keep the
        /// edit popup level with that row.
        /// </summary>
        private int currentBetIndex;
        /// <summary>
        /// False while the window is collapsed to the hidden bar. It decides what Window_Closing
        /// saves and what a double click on the title does.
        /// </summary>
        private bool isOpenWindow;
        /// <summary>
        /// Bounds saved by hideWindow_MouseLeftButtonDown just before collapsing, and put back by
        /// openWindow_MouseLeftButtonDown.
        /// </summary>
        private double top;
        private double left;
        private double width;
        private double height;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Only sizes and places the window; the market itself is opened later in Window_Loaded.
        /// Any exception is logged and swallowed, so a window whose setup failed part way can still
        /// be shown.
        /// </summary>
        public LadderWindow(MainWindow mainWindow, Factory wtFactory, string marketId)
        {
            try
            {
                InitializeComponent();
                this.mainWindow = mainWindow;
                this.wtFactory = wtFactory;
                this.marketId = marketId;
                // Cloned so that option changes made in this window do not reach the shared
                // options until it closes.
                options = (Options)this.wtFactory.UserOptions.Options.Clone();
                if (this.mainWindow.LadderWindows.Count > 0)
                {
                    Height = this.wtFactory.UserOptions.LadderWindowPosition.Height;
                    Width = this.wtFactory.UserOptions.LadderWindowPosition.Width;
                    // Each new ladder window is offset 20 pixels right and down for every ladder
                    // window already listed, so they cascade. With 2 listed and a saved Top of
                    // 100, this one opens at Top 140.
                    Top = this.wtFactory.UserOptions.LadderWindowPosition.Top + (20 * this.mainWindow.LadderWindows.Count);
                    Left = this.wtFactory.UserOptions.LadderWindowPosition.Left + (20 * this.mainWindow.LadderWindows.Count);
                }
                else
                {
                    // The first ladder window opens exactly at the saved position and size.
                    Height = this.wtFactory.UserOptions.LadderWindowPosition.Height;
                    Width = this.wtFactory.UserOptions.LadderWindowPosition.Width;
                    Top = this.wtFactory.UserOptions.LadderWindowPosition.Top;
                    Left = this.wtFactory.UserOptions.LadderWindowPosition.Left;
                }
                // Hidden until Window_Loaded decides whether this market shows it.
                headerCheckBox.Visibility = Visibility.Hidden;
                // A new window starts in the open state, not collapsed.
                isOpenWindow = true;
            }
            catch (Exception ex)
            {
                // The log entry is tagged with the declaring type's full name and the method name,
                // both read by reflection. Every handler below logs the same way.
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Null until load finishes. The searches of MainWindow's window lists check it for null
        /// before using the window's market.
        /// </summary>
        public Market Market
        {
            get { return market; }
        }

        /// <summary>
        /// After load this returns the composite EventId|MarketType value, not the id the window
        /// was created with.
        /// </summary>
        public string MarketId
        {
            get { return marketId; }
        }

        public MainWindow MainWindow
        {
            get { return mainWindow; }
        }

        public bool IsOpenWindow
        {
            get { return isOpenWindow; }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Runs once when the window loads. It shows the looping loading animation, opens the
        /// market, and builds all child controls and ladders. The animation is hidden at the end
        /// whatever the outcome, because the last two lines sit outside the try.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            loadingGrid.Visibility = Visibility.Visible;
            // Rewinds to the start so the animation plays from its beginning each load.
            loadingGif.Position = TimeSpan.FromSeconds(0);
            loadingGif.Play();
            try
            {
                // Keeps column edits from reaching ladders while they are still being built.
                isRender = false;
                // The await resumes on the UI thread, so the code below can touch controls
                // directly.
                market = await wtFactory.OpenMarket(marketId);
                // A null or CLOSED market takes the else branch, which shows a message and closes
                // the window.
                if (market != null && !market.State.Equals(MarketStatus.CLOSED))
                {
                    // Rewritten so that comparisons with marketTypeListBox tags and with other
                    // windows' MarketId use the same EventId|MarketType form.
                    marketId = market.EventId + "|" + market.MarketType;
                    // Two separate timer controls are created for the same market, one for each
                    // timer host in the layout.
                    userControlTimer.Content = new TimerUserControl(market, wtFactory);
                    userControlTimer2.Content = new TimerUserControl(market, wtFactory);
                    userControlCashOut.Content = new CashOutUserControl(wtFactory, market, options, this);
                    ((CashOutUserControl)userControlCashOut.Content).mainGrid.Tag = this.mainGrid.Tag;
                    // Header row height is 30 when IsLadderFull is set, otherwise 60 for Tag "0"
                    // and 90 for Tag "1". Window_SizeChanged and ladderFull_MouseLeftButtonDown
                    // compute the same values.
                    mainGrid.RowDefinitions[0].Height = new GridLength(wtFactory.UserOptions.IsLadderFull ? 30 : (mainGrid.Tag.Equals("0") ? 60 : 90));
                    // Stake row height is 0 when IsLadderFull is set, 38 for Tag "0" or when
                    // AllowLadderStakes is on, and 76 otherwise. For example, a narrow window (Tag
                    // "1") with ladder stakes off gets 76.
                    mainGrid.RowDefinitions[3].Height = new GridLength(wtFactory.UserOptions.IsLadderFull ? 0 : (mainGrid.Tag.Equals("0") || wtFactory.UserOptions.AllowLadderStakes ? 38 : 76));
                    // The left margin of the stake title is 8 only when the market has a HomeTeam
                    // value, otherwise 0.
                    titleStakePanel.Margin = new Thickness(string.IsNullOrEmpty(market.HomeTeam) ? 0 : 8, 0, 30, 0);
                    // Adds an entry for this window to the main window's menu, keyed by the
                    // market's Id.
                    mainWindow.AddLadderWindowMenuItem(market.Id, market.Name, market.EventName, market.EventTypeIcon);
                    Title = string.Format("{0}: {1} - {2}", Strings.Strings.Home_42, market.Name, market.EventName);
                    // Sub-markets of the event are fetched only for the race-time lookup further
                    // down. The result may be null, which skips that lookup.
                    var subMarkets = await wtFactory.GetSubMarkets(market.EventId, market.BFDate);
                    LadderUserControl ladderUc;
                    ladderUcs = new List<LadderUserControl>();
                    // With no selections, no ladders and no trailing star column are created.
                    if (market.Selections != null)
                    {
                        bool hasLadderActive = false;
                        for (int i = 0; i < market.Selections.Count; i++)
                        {
                            var eventSelection = market.Selections[i];
                            // LadderSelector holds the indexes of selections that had ladders when
                            // a ladder window last closed, so the same positions are switched on
                            // here.
                            if (wtFactory.UserOptions.LadderSelector.Contains(i))
                            {
                                eventSelection.HasLadderActive = true;
                            }
                            // Cleared so that selectionChanged treats later HasLadderActive
                            // changes as requests to add or remove a ladder.
                            eventSelection.ManualActivate = false;
                            if (eventSelection.HasLadderActive)
                            {
                                // Each ladder gets a column of LadderWidth pixels followed by an
                                // 8-pixel splitter column. With two active selections, the ladders
                                // sit in columns 0 and 2 and the splitters in 1 and 3.
                                ladderUc = new LadderUserControl(this, wtFactory, market, eventSelection, options);
                                ladderUcs.Add(ladderUc);
                                laddersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(wtFactory.UserOptions.LadderWidth) });
                                laddersGrid.Children.Add(ladderUc);
                                Grid.SetColumn(ladderUc, laddersGrid.ColumnDefinitions.Count - 1);

                                laddersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
                                GridSplitter gridSplitter = new GridSplitter();
                                gridSplitter.HorizontalAlignment = HorizontalAlignment.Stretch;
                                gridSplitter.Width = 8;
                                // The splitter and the ladder point at each other through Tag.
                                // Splitter_DragCompleted finds the ladder from the splitter, and
                                // selectionChanged finds the splitter from the ladder.
                                gridSplitter.Tag = ladderUc;
                                // Every splitter shares one drag handler, which spreads the
                                // dragged width to all ladders.
                                gridSplitter.DragCompleted += Splitter_DragCompleted;
                                laddersGrid.Children.Add(gridSplitter);
                                Grid.SetColumn(gridSplitter, laddersGrid.ColumnDefinitions.Count - 1);

                                ladderUc.Tag = gridSplitter;
                                // Records that at least one ladder was built, so the fallback
                                // below is skipped.
                                hasLadderActive = true;
                            }
                            // Subscribed for every selection, active or not, and removed again in
                            // Window_Closing.
                            eventSelection.PropertyChanged += selectionChanged;
                            // The persistence flags for lay, back and all are set together from
                            // the options' PersistenceType. Every selection starts with the
                            // options' default stake.
                            eventSelection.IsPersistLay = eventSelection.IsPersistBack = eventSelection.IsPersistAll = options.PersistenceType.Equals(PersistenceType.PERSIST);
                            eventSelection.Stake = options.Stake;
                        }
                        // When no saved index matched, the first three selections (or fewer, if
                        // there are fewer) are switched on. This loop creates no ladder itself; it
                        // only sets HasLadderActive after the handler above has been attached.
                        if (!hasLadderActive)
                        {
                            for (int i = 0; i < market.Selections.Count && i < 3; i++)
                            {
                                market.Selections[i].HasLadderActive = true;
                            }
                        }
                        // A trailing star column takes the leftover width, so the ladder and
                        // splitter columns keep their fixed widths.
                        laddersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        // UpdateUI runs only after every ladder has been placed in the grid.
                        foreach (var l in ladderUcs)
                        {
                            l.UpdateUI();
                        }
                    }
                    // The race-time lookup runs only for event type "7" markets that are going in
                    // play but are not in play yet, and only when sub-markets were fetched.
                    if (market.EventTypeId == "7" && market.IsGoingLive && !market.IsInPlay && subMarkets != null)
                    {
                        // Takes the first sub-market whose type, in upper case, equals WIN.
                        var winMarket = subMarkets.FirstOrDefault(l => l.MarketType.ToUpper().Equals("WIN"));
                        if (winMarket != null)
                        {
                            // A name with spaces is scanned word by word. The first word that
                            // gives a positive HasHorseRacingTime result sets HorseLiveMax and
                            // ends the scan.
                            if (winMarket.Name.Contains(" "))
                            {
                                var nameParts = winMarket.Name.Split(' ');
                                foreach (var n in nameParts)
                                {
                                    int horseRacingTime = n.HasHorseRacingTime();
                                    if (horseRacingTime > 0)
                                    {
                                        market.HorseLiveMax = horseRacingTime;
                                        break;
                                    }
                                    // Words longer than 3 characters that end in 'm' are read as a
                                    // number of metres. For example, "1609m" parses to 1609 once
                                    // every 'm' is removed.
                                    if (n.Length > 3 && n.Last().Equals('m'))
                                    {
                                        int metres = 0;
                                        if (int.TryParse(n.Replace("m", ""), out metres) && metres > 0)
                                        {
                                            // Searches downward first. For 1609 it tries "1609m",
                                            // "1608m" and so on down to "1589m"; the "0m" format
                                            // writes the number followed by a literal m.
                                            for (int i = 0; i >= -20; i--)
                                            {
                                                horseRacingTime = (metres + i).ToString("0m").HasHorseRacingTime();
                                                if (horseRacingTime > 0)
                                                {
                                                    market.HorseLiveMax = horseRacingTime;
                                                    break;
                                                }
                                            }
                                            // Leaves the word loop as soon as the downward search
                                            // has found a time.
                                            if (market.HorseLiveMax > 0)
                                            {
                                                break;
                                            }
                                            // Then searches upward from the same value to metres +
                                            // 20; the starting value is tried again.
                                            for (int i = 0; i <= 20; i++)
                                            {
                                                horseRacingTime = (metres + i).ToString("0m").HasHorseRacingTime();
                                                if (horseRacingTime > 0)
                                                {
                                                    market.HorseLiveMax = horseRacingTime;
                                                    break;
                                                }
                                            }
                                            // Leaves the word loop once the upward search has
                                            // found a time; otherwise the next word is tried.
                                            if (market.HorseLiveMax > 0)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A name with no spaces is first tried as a whole.
                                market.HorseLiveMax = winMarket.Name.HasHorseRacingTime();
                                if (market.HorseLiveMax.Equals(0))
                                {
                                    int metres = 0;
                                    // Here the metre search runs only when the whole name parses
                                    // as a positive integer. A name such as "1609m" does not parse
                                    // and leaves HorseLiveMax at 0.
                                    if (int.TryParse(winMarket.Name, out metres) && metres > 0)
                                    {
                                        for (int i = 0; i >= -20; i--)
                                        {
                                            int horseRacingTime = (metres + i).ToString("0m").HasHorseRacingTime();
                                            if (horseRacingTime > 0)
                                            {
                                                market.HorseLiveMax = horseRacingTime;
                                                break;
                                            }
                                        }
                                        // The upward search runs only if the downward one found
                                        // nothing.
                                        if (market.HorseLiveMax <= 0)
                                        {
                                            for (int i = 0; i <= 20; i++)
                                            {
                                                int horseRacingTime = (metres + i).ToString("0m").HasHorseRacingTime();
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
                    // The header is created after HorseLiveMax is set, so it gets a market that
                    // already holds the looked-up value.
                    userControlHeader.Content = new HeadersUserControl(wtFactory, market);
                    dataGrids = new List<DataGrid>();
                    // Stake-adding and stake-editing modes are switched off on every load.
                    market.AddStake = false;
                    market.EditStake = false;
                    // From here on, column edits are applied.
                    isRender = true;
                    // XAML bindings resolve against the market from this point.
                    DataContext = market;
                    // The header check box is shown for event type "7" markets. For other markets
                    // it is shown only when live scores are enabled and the market has a score.
                    if (market.EventTypeId.Equals("7"))
                        headerCheckBox.Visibility = Visibility.Visible;
                    else if (wtFactory.UserOptions.IsLiveScoresVisible && market.HasScore)
                        headerCheckBox.Visibility = Visibility.Visible;
                    else
                        headerCheckBox.Visibility = Visibility.Hidden;
                    // The options control gets this window's option copy, so staking changes made
                    // in it stay local until closing.
                    userControlOptions.Content = new OptionsUserControl(mainWindow, wtFactory, options, market, this);
                    // On a single monitor, a window whose Left is beyond the work area's width is
                    // off screen, so the main window resets the window positions.
                    if (System.Windows.Forms.Screen.AllScreens.Count() == 1)
                    {
                        if (Left > SystemParameters.WorkArea.Width)
                            mainWindow.resetWindows();
                    }
                    // For LINE betting markets the multi-bet, chart and markets buttons are
                    // collapsed. When Description is null they stay visible.
                    multiBetImage.Visibility = market.Description != null && market.Description.BettingType.Equals(MarketBettingType.LINE) ? Visibility.Collapsed : Visibility.Visible;
                    chartImage.Visibility = market.Description != null && market.Description.BettingType.Equals(MarketBettingType.LINE) ? Visibility.Collapsed : Visibility.Visible;
                    marketsImage.Visibility = market.Description != null && market.Description.BettingType.Equals(MarketBettingType.LINE) ? Visibility.Collapsed : Visibility.Visible;
                    // The options tab's pin state comes from the window's option copy.
                    pinOptionsCheckBox.IsChecked = options.HasMenuActive;
                    // The confirmation control is given the options control created above, so it
                    // has to be created after it.
                    userControlConfirmatinBet.Content = new ConfirmationBetUserControl(wtFactory, (OptionsUserControl)userControlOptions.Content);
                    // Awaiting the dispatcher operation holds the rest of this method until the
                    // queued action has run at ContextIdle priority, after pending layout work.
                    await Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Disable SizeToContent, so the size of the window is now locked
                        SizeToContent = SizeToContent.Manual;
                    }), DispatcherPriority.ContextIdle, null);
                    // For LINE markets the rules dialog is modal, unless HideMarketLineRules is
                    // set. The loading overlay stays up until the dialog is closed, because the
                    // lines that hide it come after this call.
                    if (market.Description != null && market.Description.BettingType.Equals(MarketBettingType.LINE) && !wtFactory.UserOptions.HideMarketLineRules)
                    {
                        new MarketRuleWindow(wtFactory, market).ShowDialog();
                    }
                }
                else
                {
                    // Reports that the market could not be opened and closes at once; the lines
                    // after the catch still run.
                    mainWindow.AddMessageWindow(Strings.Strings.Home_65, Strings.Strings.Home_66, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                    Close();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
            // Outside the try, so the animation stops and the overlay hides even after a failure.
            loadingGif.Stop();
            loadingGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Handles PropertyChanged from every selection of the market. It acts only on
        /// HasLadderActive changes where ManualActivate is false: a ladder is added or removed,
        /// then every column is rebuilt.
        /// </summary>
        private void selectionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                Selection sel = (Selection)sender;
                if (e.PropertyName.Equals("HasLadderActive") && !sel.ManualActivate)
                {
                    // The selection's stake goes back to the window default whether the ladder is
                    // being shown or hidden.
                    sel.Stake = options.Stake;
                    if (sel.HasLadderActive)
                    {
                        // Prevents a second ladder when the flag is raised again for a selection
                        // that already has one.
                        if (ladderUcs.Count(l => l.Selection == sel) == 0)
                        {
                            var ladderUc = new LadderUserControl(this, wtFactory, market, sel, options);
                            ladderUcs.Add(ladderUc);
                            // Built with the same column pair as in Window_Loaded; the column
                            // indexes are set again by the rebuild below.
                            laddersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(wtFactory.UserOptions.LadderWidth) });
                            laddersGrid.Children.Add(ladderUc);
                            Grid.SetColumn(ladderUc, laddersGrid.ColumnDefinitions.Count - 1);

                            laddersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
                            GridSplitter gridSplitter = new GridSplitter();
                            gridSplitter.HorizontalAlignment = HorizontalAlignment.Stretch;
                            gridSplitter.Width = 8;
                            gridSplitter.Tag = ladderUc;
                            gridSplitter.DragCompleted += Splitter_DragCompleted;
                            laddersGrid.Children.Add(gridSplitter);
                            Grid.SetColumn(gridSplitter, laddersGrid.ColumnDefinitions.Count - 1);

                            ladderUc.Tag = gridSplitter;
                        }
                    }
                    else
                    {
                        // Removing a ladder also removes its splitter, found through the ladder's
                        // Tag. A selection that has no ladder is ignored.
                        var ladderUc = ladderUcs.FirstOrDefault(l => l.Selection == sel);
                        if (ladderUc != null)
                        {
                            laddersGrid.Children.Remove((GridSplitter)ladderUc.Tag);
                            laddersGrid.Children.Remove(ladderUc);
                            ladderUcs.Remove(ladderUc);
                        }
                    }
                    // All column definitions are rebuilt from ladderUcs so that a removed ladder
                    // leaves no gap. After removing the middle of three ladders, the other two
                    // move to columns 0 and 2, with splitters in 1 and 3 and the star column at 4.
                    laddersGrid.ColumnDefinitions.Clear();
                    foreach (var l in ladderUcs)
                    {
                        // Every ladder column is set back to LadderWidth and placed in ladderUcs
                        // order, which replaces any order set by OrderLaddersAsc or
                        // OrderLaddersDesc.
                        laddersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(wtFactory.UserOptions.LadderWidth) });
                        Grid.SetColumn(l, laddersGrid.ColumnDefinitions.Count - 1);
                        laddersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
                        Grid.SetColumn((GridSplitter)l.Tag, laddersGrid.ColumnDefinitions.Count - 1);
                    }

                    // The trailing star column is added again last, after all the pairs.
                    laddersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    foreach (var l in ladderUcs)
                    {
                        l.UpdateUI();
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Rewinds the loading animation when it ends, so it loops until Window_Loaded stops it.
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                loadingGif.Position = TimeSpan.FromMilliseconds(1);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Saves state back to the shared options and releases the child controls before the window
        /// closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Bounds are saved only while the window is open, so a collapsed bar's size and
                // stacked position are never stored as the ladder window position.
                if (isOpenWindow)
                {
                    wtFactory.UserOptions.LadderWindowPosition.Top = Top;
                    wtFactory.UserOptions.LadderWindowPosition.Left = Left;
                    // Size is not saved while maximized, so the last normal size is kept.
                    if (WindowState != WindowState.Maximized)
                    {
                        wtFactory.UserOptions.LadderWindowPosition.Height = this.ActualHeight;
                        wtFactory.UserOptions.LadderWindowPosition.Width = this.ActualWidth;
                    }
                }
                else
                {
                    // A collapsed window leaves the hidden stack. Each window stacked after it
                    // moves down 37 pixels, the same step used when stacking.
                    if (mainWindow.HideWindows.Contains(this))
                    {
                        int index = mainWindow.HideWindows.IndexOf(this);
                        mainWindow.HideWindows.Remove(this);
                        for (int i = index; i < mainWindow.HideWindows.Count; i++)
                        {
                            mainWindow.HideWindows[i].Top += 37;
                        }
                    }
                }
                // The local option copy, including the pin state, replaces the shared options.
                // When several ladder windows close, the last one to close decides the stored
                // values.
                options.HasMenuActive = pinOptionsCheckBox.IsChecked.Value;
                wtFactory.UserOptions.Options = (Options)options.Clone();
                // Stops column edits from reaching ladders during teardown.
                isRender = false;
                if (market != null && market.Selections != null)
                {
                    // Unsubscribing stops selections that outlive this window from calling back
                    // into its handler.
                    foreach (var selection in market.Selections)
                    {
                        selection.PropertyChanged -= selectionChanged;
                    }
                    // Each hosted control is told to close only if it was actually created during
                    // load.
                    if (userControlTimer.Content != null && userControlTimer.Content is TimerUserControl)
                    {
                        ((TimerUserControl)userControlTimer.Content).Closing();
                    }
                    if (userControlTimer2.Content != null && userControlTimer2.Content is TimerUserControl)
                    {
                        ((TimerUserControl)userControlTimer2.Content).Closing();
                    }
                    if (userControlHeader.Content != null && userControlHeader.Content is HeadersUserControl)
                    {
                        ((HeadersUserControl)userControlHeader.Content).Closing();
                    }
                    if (userControlCashOut.Content != null && userControlCashOut.Content is CashOutUserControl)
                    {
                        ((CashOutUserControl)userControlCashOut.Content).Closing();
                    }
                    // ladderUcs is null if load never reached the selection loop.
                    if (ladderUcs != null)
                    {
                        foreach (var l in ladderUcs)
                        {
                            l.Closing();
                        }
                        // Cleared after every ladder has been closed.
                        ladderUcs.Clear();
                    }
                    // Rebuilds LadderSelector as the indexes of the selections that have active
                    // ladders.
                    var ladderSelector = new List<int>();
                    for (int i = 0; i < market.Selections.Count; i++)
                    {
                        if (market.Selections[i].HasLadderActive)
                        {
                            ladderSelector.Add(i);
                        }
                    }
                    // Saved entries at positions beyond this market's selection count are carried
                    // over by position. For example, saved [0,1,2,3,4,5] with three selections,
                    // only index 1 active, gives [1], then entries 3 to 5 are appended: [1,3,4,5].
                    if (market.Selections.Count < wtFactory.UserOptions.LadderSelector.Count)
                    {
                        for (int i = market.Selections.Count; i < wtFactory.UserOptions.LadderSelector.Count; i++)
                        {
                            ladderSelector.Add(wtFactory.UserOptions.LadderSelector[i]);
                        }
                    }
                    // Read by the next ladder window's Window_Loaded to pick which selections
                    // start with ladders.
                    wtFactory.UserOptions.LadderSelector = ladderSelector;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Looks up a shortcut for the pressed key and runs its rule. Nothing happens unless
        /// AllowShortcut is set.
        /// </summary>
        private async void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (wtFactory.UserOptions.AllowShortcut)
                {
                    ShortcutKey shortcut = null;
                    // With exactly Control or exactly Shift held, the key is matched as "Control +
                    // X" or "Shift + X". Any other modifier state, including both together or Alt,
                    // is matched by the bare key name. The first active shortcut with that text is
                    // used.
                    if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                        shortcut = wtFactory.UserOptions.Shortcuts.FirstOrDefault(l => l.Key == (Keyboard.Modifiers.ToString() + " + " + e.Key.ToString()) && l.IsActive);
                    else
                        shortcut = wtFactory.UserOptions.Shortcuts.FirstOrDefault(l => l.Key == e.Key.ToString() && l.IsActive);
                    // A key with no active shortcut does nothing.
                    if (shortcut != null)
                    {
                        switch (shortcut.Rule)
                        {
                            case ShortcutRule.CENTER_LADDER:
                                if (ladderUcs != null && ladderUcs.Count > 0)
                                {
                                    foreach (var l in ladderUcs)
                                    {
                                        // Centering is started for each ladder without waiting for
                                        // it to finish.
                                        l.CenterLadder().Forget();
                                    }
                                }
                                break;

                            case ShortcutRule.CashOut:
                                // Cash-out and stake stepping go to the cash-out control, and the
                                // staking-mode rules below go to the options control, each only if
                                // that control exists.
                                if (userControlCashOut != null && userControlCashOut.Content != null && userControlCashOut.Content is CashOutUserControl)
                                {
                                    ((CashOutUserControl)userControlCashOut.Content).cashOut_MouseLeftButtonUp(null, null);
                                }
                                break;

                            case ShortcutRule.NextStake:
                                if (userControlCashOut != null && userControlCashOut.Content != null && userControlCashOut.Content is CashOutUserControl)
                                {
                                    ((CashOutUserControl)userControlCashOut.Content).NextStake();
                                }
                                break;

                            case ShortcutRule.PreviousStake:
                                if (userControlCashOut != null && userControlCashOut.Content != null && userControlCashOut.Content is CashOutUserControl)
                                {
                                    ((CashOutUserControl)userControlCashOut.Content).PreviousStake();
                                }
                                break;

                            case ShortcutRule.CANCEL_ALL:
                                // CANCEL_ALL passes the market's unmatched-bet collection itself.
                                // The BACK and LAY cases pass deferred LINQ filters that are
                                // enumerated when CancelBets reads them.
                                var unmatchedBets0 = market.UnmatchedBets;
                                await wtFactory.CancelBets(market, unmatchedBets0);
                                break;

                            case ShortcutRule.CANCEL_BACK:
                                var unmatchedBets1 = market.UnmatchedBets.Where(l => l.Side.Equals(Side.BACK));
                                await wtFactory.CancelBets(market, unmatchedBets1);
                                break;

                            case ShortcutRule.CANCEL_LAY:
                                var unmatchedBets2 = market.UnmatchedBets.Where(l => l.Side.Equals(Side.LAY));
                                await wtFactory.CancelBets(market, unmatchedBets2);
                                break;

                            case ShortcutRule.CHANGE_STAKING:
                                if (userControlOptions != null && userControlOptions.Content != null && userControlOptions.Content is OptionsUserControl)
                                {
                                    ((OptionsUserControl)userControlOptions.Content).SetStakingMode();
                                }
                                break;

                            case ShortcutRule.SET_STAKING_STAKE:
                                if (userControlOptions != null && userControlOptions.Content != null && userControlOptions.Content is OptionsUserControl)
                                {
                                    ((OptionsUserControl)userControlOptions.Content).SetStakingModeStake();
                                }
                                break;

                            case ShortcutRule.SET_STAKING_LIABILITY:
                                if (userControlOptions != null && userControlOptions.Content != null && userControlOptions.Content is OptionsUserControl)
                                {
                                    ((OptionsUserControl)userControlOptions.Content).SetStakingModeLiability();
                                }
                                break;

                            case ShortcutRule.SET_STAKING_PROFIT:
                                if (userControlOptions != null && userControlOptions.Content != null && userControlOptions.Content is OptionsUserControl)
                                {
                                    ((OptionsUserControl)userControlOptions.Content).SetStakingModeProfit();
                                }
                                break;

                            case ShortcutRule.SET_STAKING_MIX:
                                if (userControlOptions != null && userControlOptions.Content != null && userControlOptions.Content is OptionsUserControl)
                                {
                                    ((OptionsUserControl)userControlOptions.Content).SetStakingModeMix();
                                }
                                break;

                            case ShortcutRule.SCREEN_CAPTURE:
                                // Called with a null sender and null event arguments.
                                screenCapture_MouseLeftButtonDown(null, null);
                                break;

                            case ShortcutRule.ORDER_LADDERS_ASC:
                                // The ordering methods move only the ladder controls between
                                // columns.
                                OrderLaddersAsc();
                                break;

                            case ShortcutRule.ORDER_LADDERS_DESC:
                                OrderLaddersDesc();
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// A double click restores a collapsed window or toggles maximize. A single press starts
        /// dragging the window.
        /// </summary>
        private void titlePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    if (!isOpenWindow)
                    {
                        // A collapsed window is restored with null arguments, which
                        // openWindow_MouseLeftButtonDown does not read.
                        openWindow_MouseLeftButtonDown(null, null);
                    }
                    else
                    {
                        if (WindowState != WindowState.Maximized)
                        {
                            // Maximizing switches resizing off. Restoring from here switches the
                            // resize grip on, whereas maximize_MouseLeftButtonDown restores plain
                            // CanResize.
                            ResizeMode = ResizeMode.NoResize;
                            WindowState = WindowState.Maximized;
                        }
                        else
                        {
                            ResizeMode = ResizeMode.CanResizeWithGrip;
                            WindowState = WindowState.Normal;
                        }
                    }
                }
                else
                {
                    // DragMove needs the left button held down, which this handler's event
                    // supplies.
                    this.DragMove();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// The same toggle as the title double click, but restoring sets CanResize.
        /// </summary>
        private void maximize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (WindowState != WindowState.Maximized)
                {
                    ResizeMode = ResizeMode.NoResize;
                    WindowState = WindowState.Maximized;
                }
                else
                {
                    ResizeMode = ResizeMode.CanResize;
                    WindowState = WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Pinning keeps the window above others and brings it to the front.
        /// </summary>
        private void pin_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                Topmost = true;
                Activate();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void pin_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                Topmost = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Restores a collapsed window to the bounds saved by hideWindow_MouseLeftButtonDown and
        /// takes it out of the main window's hidden stack. It is public and is also called with
        /// null arguments from the title double click.
        /// </summary>
        public void openWindow_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            try
            {
                isOpenWindow = true;
                // Resizing is switched back on because collapsing turned it off.
                ResizeMode = ResizeMode.CanResize;
                // Hides the bar content that collapsing showed.
                collapsedGrid.Visibility = Visibility.Collapsed;
                this.Height = height;
                this.Left = left;
                this.Top = top;
                this.Width = width;
                // Topmost is cleared because the collapsed bar was made topmost. A pin set earlier
                // through pin_Checked is not applied again.
                this.Topmost = false;
                if (mainWindow.HideWindows.Contains(this))
                {
                    int index = mainWindow.HideWindows.IndexOf(this);
                    mainWindow.HideWindows.Remove(this);
                    // Windows stacked after this one move down 37 pixels each, toward the bottom
                    // of the stack.
                    for (int i = index; i < mainWindow.HideWindows.Count; i++)
                    {
                        mainWindow.HideWindows[i].Top += 37;
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Collapses the window into a 640 by 33 bar placed beside the main window and records it
        /// in HideWindows.
        /// </summary>
        public void hideWindow_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            try
            {
                isOpenWindow = false;
                ResizeMode = ResizeMode.NoResize;
                // Bounds are saved before the size changes, so openWindow_MouseLeftButtonDown can
                // restore them.
                top = this.Top;
                left = this.Left;
                width = this.Width;
                height = this.Height;

                // The collapsed grid is what the bar shows.
                collapsedGrid.Visibility = Visibility.Visible;
                this.Height = 33;
                this.Width = 640;
                // If the main window's left edge is in the left half of the work area, the bar
                // goes 321 pixels to the right of that edge. Otherwise it is placed to the left of
                // the main window by this window's ActualWidth.
                if (SystemParameters.WorkArea.Width / 2 > mainWindow.Left)
                {
                    this.Left = mainWindow.Left + 321;
                }
                else
                {
                    this.Left = mainWindow.Left - ActualWidth;
                }
                // Bars stack upward 37 pixels apart, starting 33 above the main window's height.
                // With a main window 800 high and two bars already hidden, Top is 800 - 33 - 74 =
                // 693.
                this.Top = mainWindow.Height - 33 - (mainWindow.HideWindows.Count * 37);
                // Topmost keeps the bar visible above other windows while collapsed.
                this.Topmost = true;
                // Added after Top is computed, so the Count above is the number of bars already
                // stacked.
                mainWindow.HideWindows.Add(this);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Recomputes the compact layout whenever the window size changes.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Tag "1" selects the compact layout when the window is narrower than 500 or
                // full-ladder mode is on. A 480-wide window gets "1"; a 700-wide one gets "0"
                // unless full mode is on.
                mainGrid.Tag = ActualWidth < 500 || wtFactory.UserOptions.IsLadderFull ? "1" : "0";
                mainGrid.RowDefinitions[0].Height = new GridLength(wtFactory.UserOptions.IsLadderFull ? 30 : (mainGrid.Tag.Equals("0") ? 60 : 90));
                mainGrid.RowDefinitions[3].Height = new GridLength(wtFactory.UserOptions.IsLadderFull ? 0 : (mainGrid.Tag.Equals("0") || wtFactory.UserOptions.AllowLadderStakes ? 38 : 76));
                // The cash-out control gets the same Tag. Its content is null until load has
                // created it.
                if (userControlCashOut.Content != null)
                    ((CashOutUserControl)userControlCashOut.Content).mainGrid.Tag = this.mainGrid.Tag;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Unchecks the options tab unless it is pinned. Called from clicks on other parts of the
        /// window and before a market is picked from the list.
        /// </summary>
        public void HideOptionsTab()
        {
            try
            {
                if (pinOptionsCheckBox.IsChecked == false)
                {
                    optionsCheckBox.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        public void updateImageOptions(bool isTickOfSetActive, bool isStopLossActive)
        {
            try
            {
                // Reaches into the options check box's template. Its first visual child must have
                // the tick-offset image at child index 1 and the stop-loss image at index 2. The
                // template must already be applied; otherwise the lookup throws and the exception
                // is logged.
                DependencyObject obj = VisualTreeHelper.GetChild(optionsCheckBox, 0);
                var tickOfSetImage = (Image)VisualTreeHelper.GetChild(obj, 1);
                var stopLossImage = (Image)VisualTreeHelper.GetChild(obj, 2);
                // Both images are loaded again from this assembly's resources on every call and
                // frozen after they are assigned.
                var tickOfSetBitmap = new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name.ToString() + ";component/Resources/hasTickOfSet_white.png"));
                tickOfSetImage.Source = tickOfSetBitmap;
                tickOfSetBitmap.Freeze();
                var stopLossBitmap = new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name.ToString() + ";component/Resources/hasStopLoss_white.png"));
                stopLossImage.Source = stopLossBitmap;
                stopLossBitmap.Freeze();
                // Each image is hidden, not collapsed, so the template's layout keeps its space.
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
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Passes a stake-type change to the cash-out control and then to every ladder. Nothing
        /// happens before load has created ladderUcs.
        /// </summary>
        public void ChangeStakeType()
        {
            try
            {
                if (ladderUcs != null)
                {
                    ((CashOutUserControl)userControlCashOut.Content).ChangeStakeType();
                    foreach (var l in ladderUcs)
                    {
                        l.ChangeStakeType();
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Behaves the same as HideOptionsTab.
        /// </summary>
        public void ClosePinOptions()
        {
            try
            {
                if (pinOptionsCheckBox.IsChecked == false)
                {
                    optionsCheckBox.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// There is no try/catch here. Call it only after Window_Loaded has set the confirmation
        /// control, or the null content throws to the caller.
        /// </summary>
        public bool ConfirmationBetIsOpen()
        {
            return ((ConfirmationBetUserControl)userControlConfirmatinBet.Content).IsOpen;
        }

        /// <summary>
        /// Passes the bet and the screen position to the confirmation control, together with this
        /// window's market.
        /// </summary>
        public void OpenConfirmationBet(Bet bet, Point position)
        {
            try
            {
                ((ConfirmationBetUserControl)userControlConfirmatinBet.Content).SetBet(market, bet, position);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        public void CloseConfirmationBet()
        {
            try
            {
                ((ConfirmationBetUserControl)userControlConfirmatinBet.Content).Close();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Shows the given bets in the popup grid. The popup is placed 182 pixels left of the given
        /// point, at the point's height.
        /// </summary>
        public void OpenBetsPopup(List<Bet> bets, Point position)
        {
            try
            {
                // The grid margin is reset to zero here and wherever the grid's contents or the
                // edit popup change.
                unmatchedBetsDataGrid.Margin = new Thickness(0);
                unmatchedBetsDataGrid.ItemsSource = bets;
                betsPopup.HorizontalOffset = position.X - 182;
                betsPopup.VerticalOffset = position.Y;
                betsPopup.IsOpen = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Forwards the change to every ladder; nothing happens before load.
        /// </summary>
        public void ChangeAlertMatches()
        {
            try
            {
                if (ladderUcs != null)
                {
                    foreach (var l in ladderUcs)
                    {
                        l.ChangeAlertMatches();
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Unlike the methods around it, this does not check ladderUcs for null. Before load, the
        /// resulting exception is caught and logged.
        /// </summary>
        public void RefreshLadderConfigurations()
        {
            try
            {
                foreach (var l in ladderUcs)
                {
                    l.RefreshLadderConfigurations();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Runs each ladder's DataGrid Loaded handler again with null arguments so it applies the
        /// stored column order again.
        /// </summary>
        public void ReOrderColumns()
        {
            try
            {
                if (ladderUcs != null)
                {
                    foreach (var l in ladderUcs)
                    {
                        l.ladderDataGrid_Loaded(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Stores the column's visibility in the shared UserOptions.LadderColumns, so later windows
        /// use it too, then shows the column in this window's ladders. The index must fall within
        /// that list.
        /// </summary>
        public void AddColumn(int index)
        {
            try
            {
                if (isRender)
                {
                    wtFactory.UserOptions.LadderColumns[index] = Visibility.Visible;
                    foreach (var l in ladderUcs)
                    {
                        l.ShowColumn(index);
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// The mirror of AddColumn: it marks the column collapsed in the shared list and hides it
        /// in each ladder.
        /// </summary>
        public void RemoveColumns(int index)
        {
            try
            {
                if (isRender)
                {
                    wtFactory.UserOptions.LadderColumns[index] = Visibility.Collapsed;
                    foreach (var l in ladderUcs)
                    {
                        l.HideColumn(index);
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Restores the shared ladder settings to fixed defaults and resets each ladder in this
        /// window. It does nothing before load has finished.
        /// </summary>
        public void ResetLadders()
        {
            try
            {
                if (isRender)
                {
                    // Thirteen entries, one visibility per ladder column index, in the same
                    // indexing as LadderColumnsOrder, which the next line resets to identity
                    // order.
                    wtFactory.UserOptions.LadderColumns = new List<Visibility> { Visibility.Collapsed, Visibility.Visible, Visibility.Visible, Visibility.Collapsed, Visibility.Visible, Visibility.Visible, Visibility.Visible, Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed };
                    wtFactory.UserOptions.LadderColumnsOrder = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
                    // Row height and font size are written to both the shared options and this
                    // window's copy, so the copy cloned back on closing keeps them.
                    wtFactory.UserOptions.Options.RowHeightLadder = options.RowHeightLadder = 19;
                    wtFactory.UserOptions.Options.FontSizeLadder = options.FontSizeLadder = 11;
                    // Ladder width and the chart size, layout, list and candlestick settings are
                    // reset in the shared options only.
                    wtFactory.UserOptions.LadderWidth = 350;
                    wtFactory.UserOptions.LadderChartHeight = 280;
                    wtFactory.UserOptions.LadderHasUnmatchedBets = false;
                    wtFactory.UserOptions.LadderHasBets = false;
                    wtFactory.UserOptions.LadderHasChart = false;
                    wtFactory.UserOptions.LadderHasSideChart = false;
                    wtFactory.UserOptions.LadderChartIndex = 0;
                    wtFactory.UserOptions.LadderChartWidth = 200;
                    wtFactory.UserOptions.LadderCharts = new List<string>();
                    wtFactory.UserOptions.LadderHasSideGridChart = false;
                    wtFactory.UserOptions.LadderCandlestickTimeframe = 10000;
                    // Each ladder's own column gets the default width again; the splitter columns
                    // keep their 8 pixels.
                    foreach (var l in ladderUcs)
                    {
                        int index = Grid.GetColumn(l);
                        if (index >= 0)
                        {
                            laddersGrid.ColumnDefinitions[index].Width = new GridLength(wtFactory.UserOptions.LadderWidth);
                        }
                        // Each ladder then applies the reset settings itself.
                        l.Reset();
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Forwards a stake lost-focus event to the cash-out control, which must already exist.
        /// </summary>
        public void LostFocusStake()
        {
            try
            {
                ((CashOutUserControl)userControlCashOut.Content).LostFocusStake();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Normalizes the price typed in the edit popup. A comma or a point is accepted as the
        /// decimal separator; the value goes through GetRealOdd and is written back with
        /// Tool.OddText. Text that does not parse is left as typed.
        /// </summary>
        private void oddTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                double odd = 0;
                if (double.TryParse(oddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out odd))
                {
                    var realOdd = odd.GetRealOdd();
                    oddTextBox.Text = Tool.OddText(realOdd);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Moves the edit price one step up through Tool.GetOdd after normalizing it with
        /// GetRealOdd. Handled stops the press from reaching parent elements.
        /// </summary>
        private void oddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double odd = 0;
                if (double.TryParse(oddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out odd))
                {
                    var realOdd = odd.GetRealOdd();
                    odd = Tool.GetOdd(realOdd, 1);
                    oddTextBox.Text = Tool.OddText(odd);
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Moves the price one step down, in the same way as oddUp_MouseLeftButtonDown.
        /// </summary>
        private void oddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double odd = 0;
                if (double.TryParse(oddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out odd))
                {
                    var realOdd = odd.GetRealOdd();
                    odd = Tool.GetOdd(realOdd, -1);
                    oddTextBox.Text = Tool.OddText(odd);
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Moves ladders into columns 0, 2, 4 and so on, ordered by their selection's BackOrder
        /// ascending. Splitters and ladderUcs keep their order, so a later rebuild in
        /// selectionChanged goes back to list order.
        /// </summary>
        private void OrderLaddersAsc()
        {
            try
            {
                int column = 0;
                foreach (var l in ladderUcs.OrderBy(l => l.Selection.BackOrder))
                {
                    // Even columns only, so ladders keep landing on ladder columns and never on
                    // splitter columns.
                    Grid.SetColumn(l, column);
                    column = column + 2;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Works like OrderLaddersAsc but orders by LayOrder descending.
        /// </summary>
        private void OrderLaddersDesc()
        {
            try
            {
                int column = 0;
                foreach (var l in ladderUcs.OrderByDescending(l => l.Selection.LayOrder))
                {
                    Grid.SetColumn(l, column);
                    column = column + 2;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens the market picked in the sub-market list, either in another window or in place of
        /// this one, depending on the mouse button and the options.
        /// </summary>
        private void marketTypeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                HideOptionsTab();
                var item = (ListBoxItem)marketTypeListBox.SelectedItem;
                // A selection whose tag equals this window's composite marketId is ignored. That
                // covers the current market being preselected when the list is filled, and the
                // null selection set at the end.
                if (item != null && item.Tag.ToString() != this.marketId)
                {
                    // Both market type check boxes are unchecked when another market is picked.
                    marketTypeCheckBox.IsChecked = false;
                    marketTypeCheckBox2.IsChecked = false;
                    // Captures this window's bounds before anything changes, for a market opened
                    // in its place.
                    var windowPosition = new WindowPosition(Height, Width, Top, Left);
                    // The button is read from Mouse when the selection changes: left pressed uses
                    // the MOUSE_LEFT_BUTTON settings, right pressed uses MOUSE_RIGHT_BUTTON. A keyboard selection
                    // with no button down only clears the selection. WindowMarketInSameWindow is
                    // checked only when WindowMarketInAnotherWindow does not match the button.
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        if (wtFactory.UserOptions.Options.WindowMarketInAnotherWindow.Equals(MouseClickEnum.MOUSE_LEFT_BUTTON))
                        {
                            // Existing windows are searched by the composite MarketId in a fixed
                            // order: grid, ladder, multi-bet, then chart. The first one found is
                            // restored if minimized and activated; a new ladder window opens only
                            // when none exists.
                            if (mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                GridWindow gridWindow = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (gridWindow.WindowState == WindowState.Minimized)
                                {
                                    gridWindow.WindowState = WindowState.Normal;
                                }
                                gridWindow.Activate();
                            }
                            else if (mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var ladderWindow = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (ladderWindow.WindowState == WindowState.Minimized)
                                {
                                    ladderWindow.WindowState = WindowState.Normal;
                                }
                                ladderWindow.Activate();
                            }
                            else if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                MultiBetWindow multiBetWindow = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (multiBetWindow.WindowState == WindowState.Minimized)
                                {
                                    multiBetWindow.WindowState = WindowState.Normal;
                                }
                                multiBetWindow.Activate();
                            }
                            else if (mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                ChartWindow chartWindow = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (chartWindow.WindowState == WindowState.Minimized)
                                {
                                    chartWindow.WindowState = WindowState.Normal;
                                }
                                chartWindow.Activate();
                            }
                            else
                            {
                                // In another-window mode, the new ladder window uses
                                // WindowMarketActive and gets no position.
                                mainWindow.OpenLadderWindow(item.Tag.ToString(), wtFactory.UserOptions.Options.WindowMarketActive, null);
                            }
                            e.Handled = true;
                        }
                        else
                        {
                            // Reached only when the another-window option is not set to the left
                            // button.
                            if (wtFactory.UserOptions.Options.WindowMarketInSameWindow.Equals(MouseClickEnum.MOUSE_LEFT_BUTTON))
                            {
                                if (mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                                {
                                    GridWindow gridWindow = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                    if (gridWindow.WindowState == WindowState.Minimized)
                                    {
                                        gridWindow.WindowState = WindowState.Normal;
                                    }
                                    gridWindow.Activate();
                                }
                                else if (mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                                {
                                    var ladderWindow = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                    if (ladderWindow.WindowState == WindowState.Minimized)
                                    {
                                        ladderWindow.WindowState = WindowState.Normal;
                                    }
                                    ladderWindow.Activate();
                                }
                                else if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                                {
                                    MultiBetWindow multiBetWindow = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                    if (multiBetWindow.WindowState == WindowState.Minimized)
                                    {
                                        multiBetWindow.WindowState = WindowState.Normal;
                                    }
                                    multiBetWindow.Activate();
                                }
                                else if (mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                                {
                                    ChartWindow chartWindow = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                    if (chartWindow.WindowState == WindowState.Minimized)
                                    {
                                        chartWindow.WindowState = WindowState.Normal;
                                    }
                                    chartWindow.Activate();
                                }
                                else
                                {
                                    // In same-window mode the new ladder window is active and
                                    // takes this window's bounds; this window then closes.
                                    mainWindow.OpenLadderWindow(item.Tag.ToString(), true, windowPosition);
                                }
                                Close();
                                e.Handled = true;
                            }
                        }
                    }
                    else if (Mouse.RightButton == MouseButtonState.Pressed)
                    {
                        // The right-button branch repeats the left-button logic, using the
                        // MOUSE_RIGHT_BUTTON settings.
                        if (wtFactory.UserOptions.Options.WindowMarketInAnotherWindow.Equals(MouseClickEnum.MOUSE_RIGHT_BUTTON))
                        {
                            if (mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                GridWindow gridWindow = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (gridWindow.WindowState == WindowState.Minimized)
                                {
                                    gridWindow.WindowState = WindowState.Normal;
                                }
                                gridWindow.Activate();
                            }
                            else if (mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var ladderWindow = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (ladderWindow.WindowState == WindowState.Minimized)
                                {
                                    ladderWindow.WindowState = WindowState.Normal;
                                }
                                ladderWindow.Activate();
                            }
                            else if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                MultiBetWindow multiBetWindow = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (multiBetWindow.WindowState == WindowState.Minimized)
                                {
                                    multiBetWindow.WindowState = WindowState.Normal;
                                }
                                multiBetWindow.Activate();
                            }
                            else if (mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                ChartWindow chartWindow = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (chartWindow.WindowState == WindowState.Minimized)
                                {
                                    chartWindow.WindowState = WindowState.Normal;
                                }
                                chartWindow.Activate();
                            }
                            else
                            {
                                mainWindow.OpenLadderWindow(item.Tag.ToString(), wtFactory.UserOptions.Options.WindowMarketActive, null);
                            }
                            e.Handled = true;
                        }
                        else
                        {
                            if (wtFactory.UserOptions.Options.WindowMarketInSameWindow.Equals(MouseClickEnum.MOUSE_RIGHT_BUTTON))
                            {
                                if (mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                                {
                                    GridWindow gridWindow = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                    if (gridWindow.WindowState == WindowState.Minimized)
                                    {
                                        gridWindow.WindowState = WindowState.Normal;
                                    }
                                    gridWindow.Activate();
                                }
                                else if (mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                                {
                                    var ladderWindow = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                    if (ladderWindow.WindowState == WindowState.Minimized)
                                    {
                                        ladderWindow.WindowState = WindowState.Normal;
                                    }
                                    ladderWindow.Activate();
                                }
                                else if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                                {
                                    MultiBetWindow multiBetWindow = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                    if (multiBetWindow.WindowState == WindowState.Minimized)
                                    {
                                        multiBetWindow.WindowState = WindowState.Normal;
                                    }
                                    multiBetWindow.Activate();
                                }
                                else if (mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                                {
                                    ChartWindow chartWindow = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                    if (chartWindow.WindowState == WindowState.Minimized)
                                    {
                                        chartWindow.WindowState = WindowState.Normal;
                                    }
                                    chartWindow.Activate();
                                }
                                else
                                {
                                    mainWindow.OpenLadderWindow(item.Tag.ToString(), true, windowPosition);
                                }
                                Close();
                                e.Handled = true;
                            }
                        }
                    }
                    // Clearing the selection lets the same item be picked again. The
                    // SelectionChanged this raises has a null item and is ignored.
                    marketTypeListBox.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree under reference. It returns the first
        /// DataGridColumnHeader found, or null.
        /// </summary>
        private DataGridColumnHeader GetHeader(DependencyObject reference)
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(reference); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(reference, i);
                    DataGridColumnHeader item = child as DataGridColumnHeader;
                    if (item != null)
                        return item;
                    item = GetHeader(child);
                    if (item != null)
                        return item;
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
        /// Clicks on the header, the cash-out area, the grid and the border close the options tab
        /// when it is not pinned.
        /// </summary>
        private void userControlHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideOptionsTab();
        }

        private void userControlCashOut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideOptionsTab();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideOptionsTab();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideOptionsTab();
        }

        /// <summary>
        /// Fills the sub-market list when it is opened. A placeholder item tagged "-1" with a
        /// loading text is shown first, then replaced by the event's sub-markets sorted by name.
        /// </summary>
        private async void marketTypeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                HideOptionsTab();
                marketTypeListBox.Items.Clear();
                var item = new ListBoxItem();
                item.Content = Strings.Strings.Main_20;
                item.Tag = "-1";
                marketTypeListBox.Items.Add(item);
                // The event date is passed only for event types "7" and "4339"; other types pass
                // DateTime.MinValue.
                var bfDate = market.EventTypeId.Equals("7") || market.EventTypeId.Equals("4339") ? market.BFDate : DateTime.MinValue;

                var subMarkets = await wtFactory.GetSubMarkets(market.EventId, bfDate);
                // If the fetch returns null, the placeholder item stays.
                if (subMarkets != null)
                {
                    marketTypeListBox.Items.Clear();
                    foreach (var l in subMarkets.OrderBy(l => l.Name))
                    {
                        item = new ListBoxItem();
                        item.Content = l.Name;
                        // Tags use the same EventId|MarketType form as marketId, which
                        // marketTypeListBox_SelectionChanged compares against.
                        item.Tag = l.EventId + "|" + l.MarketType;
                        // The current market is matched by Id and preselected.
                        if (l.Id == market.Id)
                        {
                            item.IsSelected = true;
                        }
                        marketTypeListBox.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens or focuses another view of the same market, chosen by the clicked image's Tag:
        /// GRID, LADDER, MULTIBET, CHART or MARKETS. The mouse button and the view options decide
        /// between another window and replacing this one.
        /// </summary>
        private void openMarket_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (market != null)
                {
                    // Bounds are captured before any Close call below, so a replacement view can
                    // take them.
                    var windowPosition = new WindowPosition(this.Height, this.Width, this.Top, this.Left);
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        if (wtFactory.UserOptions.Options.ViewMarketInAnotherWindow.Equals(MouseClickEnum.MOUSE_LEFT_BUTTON))
                        {
                            // The sender must be an Image whose Tag holds one of the five view
                            // names; any other tag opens nothing.
                            switch (((System.Windows.Controls.Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    // Here windows are matched by Market.Id rather than the
                                    // composite MarketId, and the markets window is matched by
                                    // EventId.
                                    if (mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        GridWindow gridWindow = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (gridWindow.WindowState == WindowState.Minimized)
                                        {
                                            gridWindow.WindowState = WindowState.Normal;
                                        }
                                        gridWindow.Activate();
                                    }
                                    else
                                    {
                                        // Another-window mode opens the view with ViewMarketActive
                                        // and no position.
                                        mainWindow.OpenGridWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;

                                case "LADDER":
                                    if (mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        var ladderWindow = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (ladderWindow.WindowState == WindowState.Minimized)
                                        {
                                            ladderWindow.WindowState = WindowState.Normal;
                                        }
                                        ladderWindow.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenLadderWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;

                                case "MULTIBET":
                                    if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        MultiBetWindow multiBetWindow = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (multiBetWindow.WindowState == WindowState.Minimized)
                                        {
                                            multiBetWindow.WindowState = WindowState.Normal;
                                        }
                                        multiBetWindow.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenMultiBetWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;

                                case "CHART":
                                    if (mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        ChartWindow chartWindow = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (chartWindow.WindowState == WindowState.Minimized)
                                        {
                                            chartWindow.WindowState = WindowState.Normal;
                                        }
                                        chartWindow.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenChartWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;

                                case "MARKETS":
                                    if (mainWindow.MarketsWindows.Count(l => l.EventId == market.EventId) > 0)
                                    {
                                        var marketsWindow = mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == market.EventId);
                                        if (marketsWindow.WindowState == WindowState.Minimized)
                                        {
                                            marketsWindow.WindowState = WindowState.Normal;
                                        }
                                        marketsWindow.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenMarketsWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                            }
                            e.Handled = true;
                        }
                        else
                        {
                            // Reached only when the another-window option is not set to the left
                            // button.
                            if (wtFactory.UserOptions.Options.ViewMarketInSameWindow.Equals(MouseClickEnum.MOUSE_LEFT_BUTTON))
                            {
                                // Same-window mode closes this window, then opens the target at
                                // its position.
                                this.Close();
                                switch (((System.Windows.Controls.Image)sender).Tag.ToString())
                                {
                                    case "GRID":
                                        if (mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                        {
                                            GridWindow gridWindow = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                            if (gridWindow.WindowState == WindowState.Minimized)
                                            {
                                                gridWindow.WindowState = WindowState.Normal;
                                            }
                                            gridWindow.Activate();
                                        }
                                        else
                                        {
                                            // The replacement view opens at this window's saved
                                            // bounds. This instance still holds market after
                                            // Close, so the lookups keep working.
                                            mainWindow.OpenGridWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                        }
                                        break;

                                    case "LADDER":
                                        if (mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                        {
                                            var ladderWindow = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                            if (ladderWindow.WindowState == WindowState.Minimized)
                                            {
                                                ladderWindow.WindowState = WindowState.Normal;
                                            }
                                            ladderWindow.Activate();
                                        }
                                        else
                                        {
                                            mainWindow.OpenLadderWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                        }
                                        break;

                                    case "MULTIBET":
                                        if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                        {
                                            MultiBetWindow multiBetWindow = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                            if (multiBetWindow.WindowState == WindowState.Minimized)
                                            {
                                                multiBetWindow.WindowState = WindowState.Normal;
                                            }
                                            multiBetWindow.Activate();
                                        }
                                        else
                                        {
                                            mainWindow.OpenMultiBetWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                        }
                                        break;

                                    case "CHART":
                                        if (mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                        {
                                            ChartWindow chartWindow = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                            if (chartWindow.WindowState == WindowState.Minimized)
                                            {
                                                chartWindow.WindowState = WindowState.Normal;
                                            }
                                            chartWindow.Activate();
                                        }
                                        else
                                        {
                                            mainWindow.OpenChartWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                        }
                                        break;

                                    case "MARKETS":
                                        if (mainWindow.MarketsWindows.Count(l => l.EventId == market.EventId) > 0)
                                        {
                                            var marketsWindow = mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == market.EventId);
                                            if (marketsWindow.WindowState == WindowState.Minimized)
                                            {
                                                marketsWindow.WindowState = WindowState.Normal;
                                            }
                                            marketsWindow.Activate();
                                        }
                                        else
                                        {
                                            mainWindow.OpenMarketsWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                        }
                                        break;
                                }
                                e.Handled = true;
                            }
                        }
                    }
                    else if (e.RightButton == MouseButtonState.Pressed)
                    {
                        // A right press first hides the home window's context search box, when the
                        // home window exists.
                        if (mainWindow.HomeWindow != null) { mainWindow.HomeWindow.ShowContextSearchBox = false; }
                        // The rest of the right-button branch repeats the left-button logic with
                        // the MOUSE_RIGHT_BUTTON settings.
                        if (wtFactory.UserOptions.Options.ViewMarketInAnotherWindow.Equals(MouseClickEnum.MOUSE_RIGHT_BUTTON))
                        {
                            switch (((System.Windows.Controls.Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        GridWindow gridWindow = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (gridWindow.WindowState == WindowState.Minimized)
                                        {
                                            gridWindow.WindowState = WindowState.Normal;
                                        }
                                        gridWindow.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenGridWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;

                                case "LADDER":
                                    if (mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        var ladderWindow = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (ladderWindow.WindowState == WindowState.Minimized)
                                        {
                                            ladderWindow.WindowState = WindowState.Normal;
                                        }
                                        ladderWindow.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenLadderWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;

                                case "MULTIBET":
                                    if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        MultiBetWindow multiBetWindow = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (multiBetWindow.WindowState == WindowState.Minimized)
                                        {
                                            multiBetWindow.WindowState = WindowState.Normal;
                                        }
                                        multiBetWindow.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenMultiBetWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;

                                case "CHART":
                                    if (mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                    {
                                        ChartWindow chartWindow = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                        if (chartWindow.WindowState == WindowState.Minimized)
                                        {
                                            chartWindow.WindowState = WindowState.Normal;
                                        }
                                        chartWindow.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenChartWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;

                                case "MARKETS":
                                    if (mainWindow.MarketsWindows.Count(l => l.EventId == market.EventId) > 0)
                                    {
                                        var marketsWindow = mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == market.EventId);
                                        if (marketsWindow.WindowState == WindowState.Minimized)
                                        {
                                            marketsWindow.WindowState = WindowState.Normal;
                                        }
                                        marketsWindow.Activate();
                                    }
                                    else
                                    {
                                        mainWindow.OpenMarketsWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                            }
                            e.Handled = true;
                        }
                        else
                        {
                            if (wtFactory.UserOptions.Options.ViewMarketInSameWindow.Equals(MouseClickEnum.MOUSE_RIGHT_BUTTON))
                            {
                                // As in the left-button branch, this window closes before the
                                // target view is opened or focused.
                                this.Close();
                                switch (((System.Windows.Controls.Image)sender).Tag.ToString())
                                {
                                    case "GRID":
                                        if (mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                        {
                                            GridWindow gridWindow = mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                            if (gridWindow.WindowState == WindowState.Minimized)
                                            {
                                                gridWindow.WindowState = WindowState.Normal;
                                            }
                                            gridWindow.Activate();
                                        }
                                        else
                                        {
                                            mainWindow.OpenGridWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                        }
                                        break;

                                    case "LADDER":
                                        if (mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                        {
                                            var ladderWindow = mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                            if (ladderWindow.WindowState == WindowState.Minimized)
                                            {
                                                ladderWindow.WindowState = WindowState.Normal;
                                            }
                                            ladderWindow.Activate();
                                        }
                                        else
                                        {
                                            mainWindow.OpenLadderWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                        }
                                        break;

                                    case "MULTIBET":
                                        if (mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                        {
                                            MultiBetWindow multiBetWindow = mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                            if (multiBetWindow.WindowState == WindowState.Minimized)
                                            {
                                                multiBetWindow.WindowState = WindowState.Normal;
                                            }
                                            multiBetWindow.Activate();
                                        }
                                        else
                                        {
                                            mainWindow.OpenMultiBetWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                        }
                                        break;

                                    case "CHART":
                                        if (mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == market.Id) > 0)
                                        {
                                            ChartWindow chartWindow = mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == market.Id);
                                            if (chartWindow.WindowState == WindowState.Minimized)
                                            {
                                                chartWindow.WindowState = WindowState.Normal;
                                            }
                                            chartWindow.Activate();
                                        }
                                        else
                                        {
                                            mainWindow.OpenChartWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                        }
                                        break;

                                    case "MARKETS":
                                        if (mainWindow.MarketsWindows.Count(l => l.EventId == market.EventId) > 0)
                                        {
                                            var marketsWindow = mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == market.EventId);
                                            if (marketsWindow.WindowState == WindowState.Minimized)
                                            {
                                                marketsWindow.WindowState = WindowState.Normal;
                                            }
                                            marketsWindow.Activate();
                                        }
                                        else
                                        {
                                            mainWindow.OpenMarketsWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                        }
                                        break;
                                }
                                e.Handled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Marks the click handled before anything else, then asks the main window to open the
        /// video window for this market.
        /// </summary>
        private void video_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            try
            {
                mainWindow.OpenVideoWindow(market);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Depth-first search like GetHeader; it returns the first DataGrid under reference, or
        /// null.
        /// </summary>
        private DataGrid GetDataGrid(DependencyObject reference)
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(reference); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(reference, i);
                    DataGrid item = child as DataGrid;
                    if (item != null)
                        return item;
                    item = GetDataGrid(child);
                    if (item != null)
                        return item;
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
        /// Forwards the press on the popup title to the thumb, so dragging the title drags the
        /// popup.
        /// </summary>
        private void titleBets_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                popupBetsThumb.RaiseEvent(e);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Moves the bets popup by the drag amount and keeps an open edit popup beside the edited
        /// row: 26 pixels below the popup top plus 20 per row, so row 2 sits 66 pixels below.
        /// </summary>
        private void popupBetsThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                betsPopup.HorizontalOffset += e.HorizontalChange;
                betsPopup.VerticalOffset += e.VerticalChange;
                if (editBetPopUp.IsOpen)
                {
                    editBetPopUp.HorizontalOffset = betsPopup.HorizontalOffset;
                    editBetPopUp.VerticalOffset = betsPopup.VerticalOffset + 26 + (currentBetIndex * 20);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void betsPopupClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Closing the bets list also closes the edit popup that belongs to it.
                betsPopup.IsOpen = false;
                editBetPopUp.IsOpen = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Applies the edit popup to currentBet. Both popups close first; then, for a positive
        /// stake, the request sent depends on what changed.
        /// </summary>
        private void editBetConfirm_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                unmatchedBetsDataGrid.Margin = new Thickness(0);
                editBetPopUp.IsOpen = false;
                betsPopup.IsOpen = false;
                editBetPopUp.IsOpen = false;
                double newStake = 0;
                // A stake that is zero, negative or unparsable sends nothing.
                if (double.TryParse(editBetStakeTextBox.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out newStake) && newStake > 0)
                {
                    // The price also accepts a comma or a point. Text that does not parse throws
                    // before any request is sent and is only logged.
                    double newOdd = Convert.ToDouble(oddTextBox.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                    // A changed price cancels the bet and places one at the new price for the full
                    // new stake, rounded to 2 decimals, with NewBetId set to the old id.
                    if (currentBet.Odd != newOdd)
                    {
                        var bet = new Bet(currentBet.Id, currentBet.SportId, currentBet.EventId, currentBet.MarketId, currentBet.SelectionId, currentBet.SelectionName, currentBet.Handicap, currentBet.Side, newOdd, Math.Round(newStake, 2));
                        bet.NewBetId = currentBet.Id;
                        // Cancel and place are both started without being awaited; any ordering
                        // between them is left to the Factory.
                        wtFactory.CancelBets(market, new List<Bet> { bet }).Forget();
                        wtFactory.PlaceBet(market, new List<Bet> { bet }).Forget();
                    }
                    else if (newStake > currentBet.Stake)
                    {
                        double increase = newStake - currentBet.Stake;
                        var bet = new Bet(string.Empty, currentBet.SportId, currentBet.EventId, currentBet.MarketId, currentBet.SelectionId, currentBet.SelectionName, currentBet.Handicap, currentBet.Side, newOdd, Math.Round(increase, 2));
                        wtFactory.PlaceBet(market, new List<Bet> { bet }).Forget();
                    }
                    else if (newStake < currentBet.Stake)
                    {
                        var bet = new Bet(currentBet.Id, currentBet.SportId, currentBet.EventId, currentBet.MarketId, currentBet.SelectionId, currentBet.SelectionName, currentBet.Handicap, currentBet.Side, newOdd, Math.Round(newStake, 2));
                        bet.NewBetId = currentBet.Id;
                        wtFactory.CancelBets(market, new List<Bet> { bet }).Forget();
                        wtFactory.PlaceBet(market, new List<Bet> { bet }).Forget();
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Closes only the edit popup and leaves the bets list open.
        /// </summary>
        private void editBetCancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                unmatchedBetsDataGrid.Margin = new Thickness(0);
                editBetPopUp.IsOpen = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens the edit popup for the clicked unmatched bet, loading its stake and price and
        /// colouring the borders by side.
        /// </summary>
        private void unmatchedBetsEditDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var cell = (DataGridCell)sender;
                if (cell.DataContext != null && cell.DataContext is Bet)
                {
                    currentBet = (Bet)cell.DataContext;
                    editBetStakeTextBox.Text = currentBet.StakeText;
                    // One border colour for BACK, another for every other side.
                    editBetStakeTextBox.BorderBrush = (Brush)new BrushConverter().ConvertFrom(currentBet.Side.Equals(Side.BACK) ? "#78B6E3" : "#F498AA");
                    editBetOddBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom(currentBet.Side.Equals(Side.BACK) ? "#78B6E3" : "#F498AA");
                    oddTextBox.Text = currentBet.OddText;
                    // The popup is placed at the left screen edge of the bets grid and the top of
                    // the clicked cell.
                    var point = ((DataGridCell)sender).PointToScreen(new Point(0, 0));
                    var point2 = unmatchedBetsDataGrid.PointToScreen(new Point(0, 0));
                    editBetPopUp.HorizontalOffset = point2.X;
                    editBetPopUp.VerticalOffset = point.Y;
                    editBetPopUp.IsOpen = true;
                    // Row index stored for popupBetsThumb_DragDelta.
                    currentBetIndex = unmatchedBetsDataGrid.Items.IndexOf((Bet)cell.DataContext);
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Cancels the clicked unmatched bet and waits for it. It then shows the remaining
        /// unmatched bets on the same selection, side and price, or closes both popups if none
        /// remain.
        /// </summary>
        private async void unmatchedBetsDeleteDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (((DataGridCell)sender).DataContext != null && ((DataGridCell)sender).DataContext is Bet)
                {
                    var bet = (Bet)((DataGridCell)sender).DataContext;
                    await wtFactory.CancelBets(market, new List<Bet> { bet });
                    List<Bet> bets = new List<Bet>();
                    // Sides other than BACK and LAY leave the list empty, which closes the popups.
                    switch (bet.Side.ToString())
                    {
                        case "BACK":
                            // The cancelled bet is excluded by Id in case the market's list still
                            // holds it.
                            bets = market.UnmatchedBets.Where(l => l.SelectionId == bet.SelectionId && l.Side == Side.BACK && l.Odd.Equals(bet.Odd) && !l.Id.Equals(bet.Id)).ToList();
                            break;

                        case "LAY":
                            bets = market.UnmatchedBets.Where(l => l.SelectionId == bet.SelectionId && l.Side == Side.LAY && l.Odd.Equals(bet.Odd) && !l.Id.Equals(bet.Id)).ToList();
                            break;
                    }
                    if (bets.Count > 0)
                    {
                        unmatchedBetsDataGrid.Margin = new Thickness(0);
                        unmatchedBetsDataGrid.ItemsSource = bets;
                    }
                    else
                    {
                        betsPopup.IsOpen = false;
                        editBetPopUp.IsOpen = false;
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// ToList hands CancelBets a snapshot of the unmatched bets rather than the live
        /// collection.
        /// </summary>
        private async void deleteAllUnMatchedBets_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                await wtFactory.CancelBets(market, market.UnmatchedBets.ToList());
                e.Handled = true;
                // The popup closes only after the cancel request has finished.
                betsPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Captures the window's area of the screen as a PNG. It is saved straight into
        /// DefaultPrintScreenFolder when that folder is set and exists, otherwise wherever the save
        /// dialog chooses.
        /// </summary>
        private void screenCapture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Drawing.Bitmap bitmap = null;
                try
                {
                    // Window coordinates are rounded to whole numbers for the capture rectangle.
                    int x = Convert.ToInt32(this.Left);
                    int y = Convert.ToInt32(this.Top);
                    int w = Convert.ToInt32(this.Width);
                    int h = Convert.ToInt32(this.Height);
                    bitmap = ScreenCapture.CaptureScreen(new System.Drawing.Rectangle(x, y, w, h));
                    System.Windows.Forms.SaveFileDialog sfdialog = new System.Windows.Forms.SaveFileDialog();
                    sfdialog.Filter = "Png Image|*.png";
                    sfdialog.Title = "Save an Image File";
                    // The default name is a fixed prefix followed by the date as yyyy-MM-dd and
                    // the time as HHmmss.
                    sfdialog.FileName = string.Format("Evvotro_{0}_{1}", DateTime.Now.ToString("yyyy-MM-dd"), DateTime.Now.ToString("HHmmss"));
                    if (wtFactory.UserOptions.DefaultPrintScreenFolder != null && wtFactory.UserOptions.DefaultPrintScreenFolder != string.Empty && Directory.Exists(wtFactory.UserOptions.DefaultPrintScreenFolder))
                    {
                        // The folder path gets a backslash, the default name and .png; no dialog
                        // is shown.
                        bitmap.Save(wtFactory.UserOptions.DefaultPrintScreenFolder + @"\" + sfdialog.FileName + ".png", System.Drawing.Imaging.ImageFormat.Png);
                    }
                    else
                    {
                        // A cancelled dialog saves nothing.
                        if (sfdialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            bitmap.Save(sfdialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
                        }
                    }
                }
                catch (Exception ex)
                {
                    wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
                }
                finally
                {
                    // The bitmap is disposed whether saving succeeded, was cancelled or failed.
                    if (bitmap != null)
                        bitmap.Dispose();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
            e.Handled = true;
        }

        /// <summary>
        /// When a splitter drag ends, the width of that splitter's ladder column is copied to every
        /// other ladder column and stored as the shared LadderWidth.
        /// </summary>
        private void Splitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                if (e != null && e.Source != null && e.Source is GridSplitter)
                {
                    // The splitter's Tag gives its ladder, whose column holds the dragged width.
                    int index = Grid.GetColumn(((GridSplitter)e.Source).Tag as LadderUserControl);
                    if (index >= 0)
                    {
                        var lastWidth = laddersGrid.ColumnDefinitions[index].Width;
                        foreach (var l in ladderUcs)
                        {
                            int ladderIndex = Grid.GetColumn(l);
                            if (ladderIndex >= 0 && ladderIndex != index)
                            {
                                laddersGrid.ColumnDefinitions[ladderIndex].Width = lastWidth;
                                // LadderWidth is written inside the loop, so with a single ladder
                                // the dragged width is not stored.
                                wtFactory.UserOptions.LadderWidth = lastWidth.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Pinning the options also opens the options tab.
        /// </summary>
        private void pinOptionsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            optionsCheckBox.IsChecked = true;
        }

        private void logs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                mainWindow.OpenLogsWindow(3);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Toggles full-ladder mode in the shared options and recomputes the same layout as
        /// Window_SizeChanged. Ladder windows that load afterwards start in the new mode.
        /// </summary>
        private void ladderFull_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                wtFactory.UserOptions.IsLadderFull = !wtFactory.UserOptions.IsLadderFull;
                mainGrid.Tag = ActualWidth < 500 || wtFactory.UserOptions.IsLadderFull ? "1" : "0";
                mainGrid.RowDefinitions[0].Height = new GridLength(wtFactory.UserOptions.IsLadderFull ? 30 : (mainGrid.Tag.Equals("0") ? 60 : 90));
                mainGrid.RowDefinitions[3].Height = new GridLength(wtFactory.UserOptions.IsLadderFull ? 0 : (mainGrid.Tag.Equals("0") || wtFactory.UserOptions.AllowLadderStakes ? 38 : 76));
                if (userControlCashOut.Content != null)
                    ((CashOutUserControl)userControlCashOut.Content).mainGrid.Tag = this.mainGrid.Tag;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }

    #endregion Private Methods
}
