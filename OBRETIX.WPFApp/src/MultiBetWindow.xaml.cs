using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using WT.Util;
using OBRETIX.WPFApp.Strings;
using OBRETIX.WPFApp.UserControls;
using OBRETIX.WPFApp.Util;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for MultiBetWindow.xaml
    /// </summary>
    public partial class MultiBetWindow : BaseWindow
    {
        /// <summary>
        /// Owner of the shared window lists (MultiBetWindows, HideWindows, GridWindows,
        /// LadderWindows, ChartWindows, MarketsWindows) that this window reads and edits, and the
        /// host that opens any new window started from here.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Source of the market data, the sub-market lists, bet placement and cancellation, the
        /// logger and the persisted UserOptions, including the saved multi-bet window position.
        /// </summary>
        private Factory wtFactory;
        /// <summary>
        /// Null until the OpenMarket call in Window_Loaded returns. CalcCallback and most handlers
        /// dereference it, so the calculation timer is only started after it has been set.
        /// </summary>
        private Market market;
        /// <summary>
        /// One-shot timer, created disarmed. CalcCallback disarms it on entry and re-arms it once
        /// on exit, so runs never overlap and stop for good once isLocked is set.
        /// </summary>
        private System.Threading.Timer calcTimer;
        /// <summary>
        /// Private clone of the global options, passed by reference to the cash-out and options
        /// controls so their edits land here. It is copied back to UserOptions only in
        /// Window_Closing.
        /// </summary>
        private Options options;
        /// <summary>
        /// Starts as the id passed to the constructor. Window_Loaded replaces it with
        /// "EventId|MarketType", the same form as the market list's item tags, which
        /// marketTypeListBox_SelectionChanged and the other windows' MarketId lookups compare
        /// against.
        /// </summary>
        private string marketId;
        /// <summary>
        /// Selection whose price chart is currently shown, so hovering the same row again does not
        /// reload the chart.
        /// </summary>
        private long currentSelectionId;
        /// <summary>
        /// Set only while closing; CalcCallback checks it before re-arming the timer.
        /// </summary>
        private bool isLocked;
        /// <summary>
        /// False while the window is collapsed into the strip made by
        /// hideWindow_MouseLeftButtonDown. It decides what Window_Closing saves and what a title
        /// double-click does.
        /// </summary>
        private bool isOpenWindow;
        /// <summary>
        /// These four fields hold the geometry saved when the window collapses and restored when it
        /// reopens. They stay zero until the window has been collapsed once.
        /// </summary>
        private double top;
        private double left;
        private double width;
        private double height;

        /// <summary>
        /// Only stores its arguments and positions the window; the market itself is loaded later,
        /// in Window_Loaded. Any exception here is logged and the constructor still returns.
        /// </summary>
        public MultiBetWindow(MainWindow mainWindow, Factory wtFactory, string marketId)
        {
            try
            {
                InitializeComponent();
                this.mainWindow = mainWindow;
                this.wtFactory = wtFactory;
                this.marketId = marketId;
                // Cloned so option changes made in this window do not reach other windows or the
                // saved options until Window_Closing copies them back.
                this.options = (Options)this.wtFactory.UserOptions.Options.Clone();
                // Both the due time and the period are Infinite, so nothing runs until
                // Window_Loaded calls Change(0, Infinite).
                this.calcTimer = new System.Threading.Timer(CalcCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);               

                // Each multi-bet window already listed shifts the new one 20 right and 20 down
                // from the saved position: with 2 listed, Top and Left each gain 40. With none,
                // the saved position is used unchanged.
                if (this.mainWindow.MultiBetWindows.Count > 0)
                {
                    this.Height = this.wtFactory.UserOptions.MultibetWindowPosition.Height;
                    this.Width = this.wtFactory.UserOptions.MultibetWindowPosition.Width;
                    this.Top = this.wtFactory.UserOptions.MultibetWindowPosition.Top + (20 * this.mainWindow.MultiBetWindows.Count);
                    this.Left = this.wtFactory.UserOptions.MultibetWindowPosition.Left + (20 * this.mainWindow.MultiBetWindows.Count);
                }
                else
                {
                    this.Height = this.wtFactory.UserOptions.MultibetWindowPosition.Height;
                    this.Width = this.wtFactory.UserOptions.MultibetWindowPosition.Width;
                    this.Top = this.wtFactory.UserOptions.MultibetWindowPosition.Top;
                    this.Left = this.wtFactory.UserOptions.MultibetWindowPosition.Left;
                }

                this.isLocked = false;
                // Stays hidden until Window_Loaded knows the event type and whether live scores
                // apply.
                this.headerCheckBox.Visibility = Visibility.Collapsed;
                this.isOpenWindow = true;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It first resets each selection's WhatIfProfit to its
        /// Profit, so figures never pile up from one run to the next, then rebuilds odds, stakes,
        /// what-if profits and the matched estimate for the current mode. A selection takes part in
        /// the stake and what-if steps only if its MultiBetOdd ends up above 0.
        /// </summary>
        private void CalcCallback(object state)
        {
            // Disarms the timer at once so a slow run cannot be overlapped by the next tick; the
            // Change call after the try re-arms it for exactly one more run.
            this.calcTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            try
            {
                var totalOdds = (double?)0;
                foreach (var s in this.market.Selections)
                {
                    s.WhatIfProfit = s.Profit;
                    s.ShowWhatIf = false;

                    if (s.IsOddSelected)
                    {
                        // A price-clicked selection follows the live best price of its side on
                        // every run. With no price, back falls back to 1000 and lay to 1.01, the
                        // same fallbacks the grid click uses.
                        s.SelectedOdd = s.SelectedSide == Side.BACK ? s.BackOdd == null ? 1000 : (double)s.BackOdd : s.LayOdd == null ? 1.01 : (double)s.LayOdd;
                        s.MultiBetOdd = (double)s.SelectedOdd;
                        totalOdds = totalOdds + s.MultiBetOdd;

                    }
                    else if (s.IsSelected)
                    {
                        // A checkbox-selected selection uses its own editable OddField, set by the
                        // checkbox handler, the shared odds box or the per-row odds controls.
                        s.MultiBetOdd = s.OddField;
                        totalOdds = totalOdds + s.MultiBetOdd;
                    }
                    else
                    {
                        // Unselected selections get zero odds and zero stake, which keeps them out
                        // of every MultiBetOdd > 0 filter below.
                        s.MultiBetOdd = 0;
                        s.MultiBetStake = 0;
                    }
                }


                // Sum of the implied probabilities of the chosen odds: for 2.0 and 4.0 it is 0.5 +
                // 0.25 = 0.75. With nothing chosen the sum is 0 and the stake loops below have no
                // items to visit.
                var totalImpl = this.market.Selections.Where(l => l.MultiBetOdd > 0).Sum(l => 1 / l.MultiBetOdd);
                var maxOdd = this.market.Selections.Max(l => l.MultiBetOdd);

                if (this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.DUTCHING)
                {
                    // With StakeType PROFIT, Dutching aims at a profit instead of a total
                    // stake (see the else branch).
                    if (this.options.StakeType != StakeTypeEnum.PROFIT)
                    {
                        foreach (var item in this.market.Selections.Where(l => l.MultiBetOdd > 0))
                        {
                            // Splits options.Stake in proportion to implied probability so every
                            // winner returns the same amount. Stake 30 over 2.0 and 4.0 gives 0.5
                            // / 0.75 * 30 = 20 and 0.25 / 0.75 * 30 = 10, and either winner
                            // returns 40.
                            item.MultiBetStake = 1 / item.MultiBetOdd / totalImpl * this.options.Stake;
                        }
                    }
                    else
                    {
                        foreach (var item in this.market.Selections.Where(l => l.MultiBetOdd > 0))
                        {
                            // With this stake type, options.Stake is the target profit rather than
                            // the total outlay. The total becomes Stake / (1 / totalImpl - 1).
                            // With odds 2.0 and 4.0 and Stake 10, 1 / 0.75 - 1 = 0.333, so the
                            // total is 30 and the stakes are 20 and 10. Either winner then pays
                            // 10. The formula needs totalImpl below 1; from 1 up no stakes reach
                            // the profit, so they are 0.
                            item.MultiBetStake = totalImpl < 1 ? 1 / item.MultiBetOdd / totalImpl * (this.options.Stake / ((1 / totalImpl) - 1)) : 0;
                        }
                    }
                }

                else if (this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.TheBacPack)
                {
                    // Only StakeType LIABILITY uses the bookmaking formula below. Every other
                    // stake type uses the same proportional split as Dutching, with options.Stake
                    // as the total.
                    if (this.options.StakeType != StakeTypeEnum.LIABILITY)
                    {
                        foreach (var item in this.market.Selections.Where(l => l.MultiBetOdd > 0))
                        {
                            item.MultiBetStake = Math.Abs(1 / item.MultiBetOdd / totalImpl * this.options.Stake);
                        }
                    }
                    else
                    {
                        // Runs only when at least one selection has odds, so stakes.Min() below
                        // never meets an empty list.
                        if (this.market.Selections.Count(l => l.MultiBetOdd > 0) > 0)
                        {
                            // Each entry is odd / (odd - 1), written as 1 / (odd - 1) + 1: 2.0
                            // gives 2 and 4.0 gives 1.333. All three lists here are filled in the
                            // same filtered order, so index i refers to the same selection in
                            // stakes, nOdd and pf.
                            var stakes = new List<double>();
                            foreach (var item in this.market.Selections.Where(l => l.MultiBetOdd > 0))
                            {
                                stakes.Add((1 / (item.MultiBetOdd - 1)) + 1);
                            }

                            // m is the reciprocal of the smallest entry; in the 2.0 and 4.0
                            // example the smallest is 1.333, so m is 0.75.
                            var m = 1 / stakes.Min();
                            var nOdd = new List<double>();
                            // nOdd[i] = 1 / m / stakes[i] / (odd - 1). For 2.0 that is 1 / 0.75 /
                            // 2 / 1 = 0.667, for 4.0 it is 1 / 0.75 / 1.333 / 3 = 0.333, and they
                            // sum to 1.
                            for (int i = 0; i < this.market.Selections.Count(l => l.MultiBetOdd > 0); i++)
                            {
                                if (stakes.Count > i)
                                {
                                    nOdd.Add(1 / m / stakes[i] / (this.market.Selections.Where(l => l.MultiBetOdd > 0).ElementAt(i).MultiBetOdd - 1));
                                }
                            }

                            var pf = new List<double>();
                            for (int i = 0; i < this.market.Selections.Count(l => l.MultiBetOdd > 0); i++)
                            {
                                if (stakes.Count > i)
                                {
                                    // The subtracted term equals odd times nOdd[i], so pf[i] =
                                    // -Stake / (sum of nOdd - odd * nOdd[i]). With Stake 10, the
                                    // 2.0 runner gives 1 - 1.333 = -0.333 and pf 30; the 4.0
                                    // runner gives 1 - 1.333 as well and pf 30.
                                    pf.Add(-this.options.Stake / (nOdd.Sum() - (this.market.Selections.Where(l => l.MultiBetOdd > 0).ElementAt(i).MultiBetOdd / m / stakes[i] / (this.market.Selections.Where(l => l.MultiBetOdd > 0).ElementAt(i).MultiBetOdd - 1))));
                                }
                            }

                            for (int i = 0; i < this.market.Selections.Count(l => l.MultiBetOdd > 0); i++)
                            {
                                if (stakes.Count > i && pf.Count > i)
                                {
                                    // The stake is pf[i] times nOdd[i]: 30 * 0.667 = 20 on 2.0 and
                                    // 30 * 0.333 = 10 on 4.0. Laid, either runner winning costs
                                    // 10: liability 20 less 10 taken on the other, or liability 30
                                    // less 20.
                                    this.market.Selections.Where(l => l.MultiBetOdd > 0).ElementAt(i).MultiBetStake = pf[i] / m / stakes[i] / (this.market.Selections.Where(l => l.MultiBetOdd > 0).ElementAt(i).MultiBetOdd - 1);
                                }
                            }
                        }
                    }
                }
                else if (this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.BACKTHEFIELD || this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.LayTheField)
                {
                    foreach (var item in this.market.Selections.Where(l => l.MultiBetOdd > 0))
                    {
                        // Both field modes put the flat options.Stake on every selection with
                        // odds, whatever those odds are.
                        item.MultiBetStake = this.options.Stake;
                    }
                }

                // What-if figures and match estimates are built only when some stake is positive;
                // otherwise every row keeps the plain Profit copied at the top.
                if (this.market.Selections.Count(l => l.MultiBetStake > 0) > 0)
                {
                    foreach (var s in this.market.Selections.Where(l => l.MultiBetOdd > 0))
                    {
                        // Back modes add the winnings stake * (odd - 1) to the selection's own
                        // outcome; lay modes subtract the same amount as the liability.
                        s.WhatIfProfit = s.WhatIfProfit + (this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.DUTCHING || this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.BACKTHEFIELD ? s.MultiBetStake * (s.MultiBetOdd - 1) : -(s.MultiBetStake * (s.MultiBetOdd - 1)));
                        // Outcome when this selection loses: back modes lose the stake, lay modes
                        // keep it.
                        s.WhatIfProfitLose = s.ProfitIfLose + (this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.DUTCHING || this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.BACKTHEFIELD ? -s.MultiBetStake : s.MultiBetStake);

                        if (this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.DUTCHING || this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.BACKTHEFIELD)
                        {
                            // Sums the shown back volumes whose price is at least MultiBetOdd.
                            // With MultiBetOdd 1.98, BackOdd 2.0 holding 15, BackOdd2 1.98 holding
                            // 10 and BackOdd3 1.96 holding 50, matched is 15 + 10 = 25.
                            double matched = 0;
                            if (s.BackOdd != null && s.MultiBetOdd <= s.BackOdd)
                            {
                                matched += s.BackValue;
                            }
                            if (s.BackOdd2 != null && s.MultiBetOdd <= s.BackOdd2)
                            {
                                matched += s.BackValue2;
                            }
                            if (s.BackOdd3 != null && s.MultiBetOdd <= s.BackOdd3)
                            {
                                matched += s.BackValue3;
                            }
                            // Fraction of the stake the shown volume covers: 25 against stake 20
                            // gives 1 and Green, against stake 40 it gives 0.625 and Yellow. An
                            // odd above the best back price, or no back price at all, gives 0 and
                            // Red.
                            s.MultiBetMatched = s.BackOdd == null || s.MultiBetOdd > s.BackOdd ? 0 : (matched >= s.MultiBetStake ? 1 : matched / s.MultiBetStake);
                            s.MultiBetMatchedColor = s.BackOdd == null || s.MultiBetOdd > s.BackOdd ? "Red" : (matched >= s.MultiBetStake ? "Green" : "Yellow");
                        }
                        else
                        {
                            // Lay mirror of the back check: it sums lay volumes at prices no
                            // higher than MultiBetOdd, and an odd below the best lay price, or no
                            // lay price, gives 0 and Red.
                            double matched = 0;
                            if (s.LayOdd != null && s.MultiBetOdd >= s.LayOdd)
                            {
                                matched += s.LayValue;
                            }
                            if (s.LayOdd2 != null && s.MultiBetOdd >= s.LayOdd2)
                            {
                                matched += s.LayValue2;
                            }
                            if (s.LayOdd3 != null && s.MultiBetOdd >= s.LayOdd3)
                            {
                                matched += s.LayValue3;
                            }
                            s.MultiBetMatched = s.LayOdd == null || s.MultiBetOdd < s.LayOdd ? 0 : (matched >= s.MultiBetStake ? 1 : matched / s.MultiBetStake);
                            s.MultiBetMatchedColor = s.LayOdd == null || s.MultiBetOdd < s.LayOdd ? "Red" : (matched >= s.MultiBetStake ? "Green" : "Yellow");
                        }

                        // In a single-winner market this selection's bet is settled the other way
                        // when any other selection wins, so every other row, chosen or not, gets
                        // -stake in back modes and +stake in lay modes. Dutching 20 on 2.0 and 10
                        // on 4.0 from zero profits gives 20 - 10 = 10 on both, and -30 on every
                        // other runner.
                        foreach (var s2 in this.market.Selections)
                        {
                            if (s.Id != s2.Id && this.market.NumberWinners == 1)
                            {
                                s2.WhatIfProfit = s2.WhatIfProfit + (this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.DUTCHING || this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.BACKTHEFIELD ? -s.MultiBetStake : s.MultiBetStake);
                                s2.ShowWhatIf = true;
                            }
                        }

                        s.ShowWhatIf = true;
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }

            // Reached after the catch as well, so an exception in one run does not stop later
            // runs; only isLocked does.
            if (!this.isLocked)
            {
                // The next run starts 200 ms after this one ends, not on a fixed schedule, so a
                // slow run stretches the interval.
                this.calcTimer.Change(200, System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// Loads the market, builds the sub-controls and starts the calculation timer. A null or
        /// CLOSED market shows a message and closes the window instead. The loading overlay is
        /// hidden in every case, including after a logged exception.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The overlay and its animation stay up while OpenMarket and GetSubMarkets are
            // awaited.
            this.loadingGrid.Visibility = Visibility.Visible;
            this.loadingGif.Position = TimeSpan.FromSeconds(0);
            this.loadingGif.Play();
            try
            {
                this.market = await this.wtFactory.OpenMarket(this.marketId);
                if (this.market != null && this.market.State != MarketStatus.CLOSED)
                {
                    this.marketId = $"{this.market.EventId}|{this.market.MarketType}";
                    this.userControlTimer.Content = new TimerUserControl(this.market, this.wtFactory);
                    this.userControlCashOut.Content = new CashOutUserControl(this.wtFactory, this.market, this.options, this);
                    this.userControlBets.Content = new BetsUserControl(this.wtFactory, this.market, this);

                    this.DataContext = this.market;
                    this.mainWindow.AddMultiBetWindowMenuItem(this.market.Id, this.market.Name, this.market.EventName, this.market.EventTypeIcon);
                    this.Title = $"{Strings.Strings.Home_43}: {this.market.Name} - {this.market.EventName}";

                    // The image and number columns show only when at least one selection has an
                    // image URL or a Number above 0; Hidden, unlike Collapsed, keeps their width.
                    this.selectionsDataGrid.Columns[1].Visibility = this.market.Selections.Count(l => !string.IsNullOrEmpty(l.ImageUrl)) > 0 ? Visibility.Visible : Visibility.Hidden;
                    this.selectionsDataGrid.Columns[2].Visibility = this.market.Selections.Count(l => l.Number > 0) > 0 ? Visibility.Visible : Visibility.Hidden;

                    // Fetched for the HorseLiveMax search below; a null list skips that search.
                    List<EventType> subMarkets = await this.wtFactory.GetSubMarkets(this.market.EventId, this.market.BFDate);
                    // Only for event type "7" markets that are going live and are not yet in play.
                    if (this.market.EventTypeId == "7" && this.market.IsGoingLive && !this.market.IsInPlay && subMarkets != null)
                    {
                        // Takes the first sub-market whose type is WIN, compared in upper case.
                        var winMarket = subMarkets.FirstOrDefault(l => l.MarketType.ToUpper().Equals("WIN"));
                        if (winMarket != null)
                        {
                            // A name containing spaces is tried word by word, and the first word
                            // that sets HorseLiveMax ends the loop.
                            if (winMarket.Name.Contains(" "))
                            {
                                foreach (var item in winMarket.Name.Split(' '))
                                {
                                    // Any value above 0 from Tool.HasHorseRacingTime counts as a
                                    // hit and is stored as it is.
                                    var horseRacingTime = Tool.HasHorseRacingTime(item);
                                    if (horseRacingTime > 0)
                                    {
                                        this.market.HorseLiveMax = horseRacingTime;
                                        break;
                                    }
                                    else
                                    {
                                        // Otherwise a word longer than 3 characters ending in 'm'
                                        // is read as a number after deleting its 'm' characters,
                                        // so "1609m" gives 1609; a word that does not parse, or
                                        // gives 0 or less, is skipped.
                                        if (item.Length > 3 && item.Last().Equals('m'))
                                        {
                                            var metres = 0;
                                            if (int.TryParse(item.Replace("m", ""), out metres))
                                            {
                                                if (metres > 0)
                                                {
                                                    // Searches downward first, 1609m, 1608m, down to
                                                    // 1589m, then upward from 1609m to 1629m, taking the
                                                    // first distance Tool.HasHorseRacingTime accepts.
                                                    for (int i = 0; i >= -20; i--)
                                                    {
                                                        horseRacingTime = Tool.HasHorseRacingTime($"{metres + i}m");
                                                        if (horseRacingTime > 0)
                                                        {
                                                            this.market.HorseLiveMax = horseRacingTime;
                                                            break;
                                                        }
                                                    }
                                                    // A hit in either search also leaves the word loop,
                                                    // so later words are not tried.
                                                    if (this.market.HorseLiveMax > 0)
                                                    {
                                                        break;
                                                    }
                                                    for (int i = 0; i <= 20; i++)
                                                    {
                                                        horseRacingTime = Tool.HasHorseRacingTime($"{metres + i}m");
                                                        if (horseRacingTime > 0)
                                                        {
                                                            this.market.HorseLiveMax = horseRacingTime;
                                                            break;
                                                        }
                                                    }
                                                    if (this.market.HorseLiveMax > 0)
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
                                // A name without spaces is tried whole. If that gives 0, the whole
                                // name must parse as a plain integer, with no 'm' suffix, to run
                                // the same search 20 down and then 20 up with "m" appended.
                                this.market.HorseLiveMax = Tool.HasHorseRacingTime(winMarket.Name);
                                if (this.market.HorseLiveMax == 0)
                                {
                                    var metres = 0;
                                    if (int.TryParse(winMarket.Name, out metres))
                                    {
                                        if (metres > 0)
                                        {
                                            for (int i = 0; i >= -20; i--)
                                            {
                                                var horseRacingTime = Tool.HasHorseRacingTime($"{metres + i}m");
                                                if (horseRacingTime > 0)
                                                {
                                                    this.market.HorseLiveMax = horseRacingTime;
                                                    break;
                                                }
                                            }
                                            if (this.market.HorseLiveMax <= 0)
                                            {
                                                for (int i = 0; i <= 20; i++)
                                                {
                                                    var horseRacingTime = Tool.HasHorseRacingTime($"{metres + i}m");
                                                    if (horseRacingTime > 0)
                                                    {
                                                        this.market.HorseLiveMax = horseRacingTime;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The header checkbox always shows for event type "7"; for any other event it
                    // shows only when live scores are enabled and the market has a score.
                    if (this.market.EventTypeId == "7")
                    {
                        this.headerCheckBox.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (this.wtFactory.UserOptions.IsLiveScoresVisible && this.market.HasScore)
                        {
                            this.headerCheckBox.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.headerCheckBox.Visibility = Visibility.Collapsed;
                        }
                    }

                    // The options control receives this window and the shared options clone, so
                    // its edits land on this.options.
                    this.userControlHeader.Content = new HeadersUserControl(this.wtFactory, this.market);
                    this.userControlOptions.Content = new OptionsUserControl(this.mainWindow, this.wtFactory, this.options, this.market, this);

                    // The chart starts on the first selection; currentSelectionId then lets
                    // selectionsDataGrid_MouseEnter skip refreshes for the same row.
                    if (this.market.Selections != null && this.market.Selections.Count > 0)
                    {
                        this.currentSelectionId = this.market.Selections.First().Id;
                        if ((OptionsUserControl)this.userControlOptions.Content != null)
                            ((OptionsUserControl)this.userControlOptions.Content).RefreshChart(this.market.Selections.First().Name, this.market.Id, this.currentSelectionId);
                    }

                    // With a single screen, a Left beyond the work area width places the window
                    // past that area's right edge, and the main window's resetWindows is called.
                    if (System.Windows.Forms.Screen.AllScreens.Count() == 1)
                    {
                        if (this.Left > System.Windows.SystemParameters.WorkArea.Width)
                        {
                            this.mainWindow.resetWindows();
                        }
                    }

                    // Pin states come from the options clone; checking a pin also opens its panel
                    // through the pin handlers.
                    this.pinOptionsCheckBox.IsChecked = this.options.HasMenuActive;
                    this.pinBetsCheckBox.IsChecked = this.options.HasBetsActive;
                    // Started last, once the market and controls exist, because CalcCallback reads
                    // this.market from its very first run.
                    this.calcTimer.Change(0, System.Threading.Timeout.Infinite);
                }
                else
                {
                    this.mainWindow.AddMessageWindow(Strings.Strings.Home_65, Strings.Strings.Home_66, System.Windows.Forms.MessageBoxButtons.OK);
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }

            this.loadingGif.Stop();
            this.loadingGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Rewinds the loading animation when it ends so it loops for as long as the overlay is
        /// shown.
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.loadingGif.Position = TimeSpan.FromMilliseconds(1);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Saves geometry, writes the options clone back to UserOptions and shuts down the timer
        /// and sub-controls. Exceptions are logged and do not cancel the close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (this.isOpenWindow)
                {
                    this.wtFactory.UserOptions.MultibetWindowPosition.Top = this.Top;
                    this.wtFactory.UserOptions.MultibetWindowPosition.Left = this.Left;
                    // Size is stored only from a window that is not maximized, so a maximized size
                    // never replaces the saved one; Top and Left are stored either way.
                    if (this.WindowState != WindowState.Maximized)
                    {
                        this.wtFactory.UserOptions.MultibetWindowPosition.Height = this.ActualHeight;
                        this.wtFactory.UserOptions.MultibetWindowPosition.Width = this.ActualWidth;
                    }
                }
                else
                {
                    // A collapsed window leaves the strip stack, and every strip listed after it
                    // moves down 37 to close the gap; its collapsed geometry is not saved as the
                    // window position.
                    if (this.mainWindow.HideWindows.Contains(this))
                    {
                        var p = this.mainWindow.HideWindows.IndexOf(this);
                        this.mainWindow.HideWindows.Remove(this);
                        for (int i = p; i < this.mainWindow.HideWindows.Count; i++)
                        {
                            this.mainWindow.HideWindows[i].Top = this.mainWindow.HideWindows[i].Top + 37;
                        }
                    }
                }

                // Pins are written into the clone before the clone is copied globally, so the next
                // window built from UserOptions starts with the same pins.
                this.options.HasMenuActive = this.pinOptionsCheckBox.IsChecked.Value;
                this.options.HasBetsActive = this.pinBetsCheckBox.IsChecked.Value;
                // Cloned again so the global options do not share an object with this closing
                // window.
                this.wtFactory.UserOptions.Options = (Options)this.options.Clone();

                // isLocked is set before the timer is stopped so a run already in progress sees it
                // and does not re-arm the timer afterwards.
                this.isLocked = true;
                this.calcTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                // Each sub-control gets Closing() only if it was created, which Window_Loaded
                // skips for a missing or closed market.
                if (this.userControlTimer.Content != null && this.userControlTimer.Content is TimerUserControl)
                {
                    ((TimerUserControl)this.userControlTimer.Content).Closing();
                }
                if (this.userControlHeader.Content != null && this.userControlHeader.Content is HeadersUserControl)
                {
                    ((HeadersUserControl)this.userControlHeader.Content).Closing();
                }
                if (this.userControlCashOut.Content != null && this.userControlCashOut.Content is CashOutUserControl)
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
        /// Looks up the pressed key among the user's active shortcuts and runs the first match. The
        /// cancel shortcuts await the factory; the others forward to the cash-out control, the
        /// options control or the screen capture handler.
        /// </summary>
        private async void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if(wtFactory.UserOptions.AllowShortcut)
                {
                    ShortcutKey shortcut = null;
                    
                    // Only exactly Control or exactly Shift forms a "Control + Key" or "Shift +
                    // Key" name. Any other modifier mix, such as both at once, falls back to the
                    // bare key name, as does no modifier.
                    if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                    {                       
                        shortcut = wtFactory.UserOptions.Shortcuts.FirstOrDefault(l => l.Key == Keyboard.Modifiers.ToString() + " + " + e.Key.ToString() && l.IsActive);
                    }
                    else
                    {
                        shortcut = wtFactory.UserOptions.Shortcuts.FirstOrDefault(l => l.Key == e.Key.ToString() && l.IsActive);
                    }

                    if (shortcut != null)
                    {
                        switch (shortcut.Rule)
                        {
                            // The cash-out handler is called directly, with null sender and null
                            // event arguments.
                            case ShortcutRule.CashOut:
                                if (this.userControlCashOut != null && this.userControlCashOut.Content != null && this.userControlCashOut.Content is CashOutUserControl)
                                    ((CashOutUserControl)this.userControlCashOut.Content).cashOut_MouseLeftButtonUp(null, null);
                                break;
                            case ShortcutRule.NextStake:

                                if (this.userControlCashOut != null && this.userControlCashOut.Content != null && this.userControlCashOut.Content is CashOutUserControl)
                                    ((CashOutUserControl)this.userControlCashOut.Content).NextStake();
                                break;
                            case ShortcutRule.PreviousStake:
                                if (this.userControlCashOut != null && this.userControlCashOut.Content != null && this.userControlCashOut.Content is CashOutUserControl)
                                    ((CashOutUserControl)this.userControlCashOut.Content).PreviousStake();
                                break;
                            // Cancels every unmatched bet on the market; the two cases that follow
                            // filter the same list to one side.
                            case ShortcutRule.CANCEL_ALL:
                                var allUnmatchedBets = this.market.UnmatchedBets;
                                await this.wtFactory.CancelBets(this.market, allUnmatchedBets);
                                break;
                            case ShortcutRule.CANCEL_BACK:

                                var backUnmatchedBets = this.market.UnmatchedBets.Where(l => l.Side == Side.BACK);
                                await this.wtFactory.CancelBets(this.market, backUnmatchedBets);
                                break;
                            case ShortcutRule.CANCEL_LAY:
                                var layUnmatchedBets = this.market.UnmatchedBets.Where(l => l.Side == Side.LAY);
                                await this.wtFactory.CancelBets(this.market, layUnmatchedBets);
                                break;
                            case ShortcutRule.CHANGE_STAKING:
                                if (this.userControlOptions != null && this.userControlOptions.Content != null && this.userControlOptions.Content is OptionsUserControl)
                                    ((OptionsUserControl)this.userControlOptions.Content).SetStakingMode();
                                break;
                            case ShortcutRule.SET_STAKING_STAKE:
                                if (this.userControlOptions != null && this.userControlOptions.Content != null && this.userControlOptions.Content is OptionsUserControl)
                                    ((OptionsUserControl)this.userControlOptions.Content).SetStakingModeStake();
                                break;
                            case ShortcutRule.SET_STAKING_LIABILITY:
                                if (this.userControlOptions != null && this.userControlOptions.Content != null && this.userControlOptions.Content is OptionsUserControl)
                                    ((OptionsUserControl)this.userControlOptions.Content).SetStakingModeLiability();
                                break;
                            case ShortcutRule.SET_STAKING_PROFIT:
                                if (this.userControlOptions != null && this.userControlOptions.Content != null && this.userControlOptions.Content is OptionsUserControl)
                                    ((OptionsUserControl)this.userControlOptions.Content).SetStakingModeProfit();
                                break;
                            case ShortcutRule.SET_STAKING_MIX:
                                if (this.userControlOptions != null && this.userControlOptions.Content != null && this.userControlOptions.Content is OptionsUserControl)
                                    ((OptionsUserControl)this.userControlOptions.Content).SetStakingModeMix();
                                break;
                            case ShortcutRule.SCREEN_CAPTURE:
                                this.screenCapture_MouseLeftButtonDown(null, null);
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

        /// <summary>
        /// A double-click restores a collapsed window or toggles maximized; a single press drags
        /// the window.
        /// </summary>
        private void titlePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    if (!this.isOpenWindow)
                    {
                        this.openWindow_MouseLeftButtonDown(null, null);
                    }
                    else
                    {
                        if (this.WindowState != System.Windows.WindowState.Maximized)
                        {
                            // Resizing is turned off while maximized and turned back on, with a
                            // grip, when restored.
                            this.ResizeMode = System.Windows.ResizeMode.NoResize;
                            this.WindowState = System.Windows.WindowState.Maximized;
                        }
                        else
                        {
                            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
                            this.WindowState = System.Windows.WindowState.Normal;
                        }
                    }
                }
                else
                {
                    this.DragMove();
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.WindowState = System.Windows.WindowState.Minimized;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same toggle as a title double-click, except that restoring sets plain CanResize.
        /// </summary>
        private void maximize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.WindowState != System.Windows.WindowState.Maximized)
                {
                    this.ResizeMode = System.Windows.ResizeMode.NoResize;
                    this.WindowState = System.Windows.WindowState.Maximized;
                }
                else
                {
                    this.ResizeMode = System.Windows.ResizeMode.CanResize;
                    this.WindowState = System.Windows.WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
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
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Pinning keeps the window above other windows and brings it to the front.
        /// </summary>
        private void pin_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Topmost = true;
                this.Activate();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void pin_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Topmost = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Reverses hideWindow_MouseLeftButtonDown: restores the saved geometry, hides the strip
        /// overlay, drops Topmost and leaves the strip stack.
        /// </summary>
        public void openWindow_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            try
            {
                this.isOpenWindow = true;

                this.ResizeMode = System.Windows.ResizeMode.CanResize;
                this.collapsedGrid.Visibility = Visibility.Hidden;
                this.Height = this.height;
                this.Left = this.left;
                this.Top = this.top;
                this.Width = this.width;
                this.Topmost = false;

                // Every strip listed after this one in HideWindows moves down 37 to fill the gap
                // this one leaves.
                if (this.mainWindow.HideWindows.Contains(this))
                {
                    var p = this.mainWindow.HideWindows.IndexOf(this);
                    this.mainWindow.HideWindows.Remove(this);
                    for (int i = p; i < this.mainWindow.HideWindows.Count; i++)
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
        /// Collapses the window into a 640 by 33 strip stacked beside the main window, saving the
        /// current geometry for openWindow_MouseLeftButtonDown first.
        /// </summary>
        public void hideWindow_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            try
            {
                this.isOpenWindow = false;

                this.ResizeMode = System.Windows.ResizeMode.NoResize;
                this.top = this.Top;
                this.left = this.Left;
                this.width = this.Width;
                this.height = this.Height;
                this.collapsedGrid.Visibility = Visibility.Visible;
                this.Height = 33;
                this.Width = 640;

                // When the main window starts in the left half of the work area the strip goes at
                // its Left + 321; otherwise the strip is placed so it ends at the main window's
                // left edge.
                if (System.Windows.SystemParameters.WorkArea.Width / 2 > mainWindow.Left)
                {
                    this.Left = mainWindow.Left + 321;
                }
                else
                {
                    this.Left = mainWindow.Left - ActualWidth;
                }

                // Strips stack upward 37 apart, starting 33 above the main window's height: the
                // first at Height - 33, the third at Height - 33 - 74. The count is read before
                // this window is added, so it excludes itself.
                this.Top = this.mainWindow.Height - 33 - (this.mainWindow.HideWindows.Count * 37);
                this.Topmost = true;

                this.mainWindow.HideWindows.Add(this);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Read by the window-list lookups, such as the Market and MarketId checks in
        /// marketTypeListBox_SelectionChanged.
        /// </summary>
        public Market Market { get => this.market; }
        public string MarketId { get => this.marketId; }
        public bool IsOpenWindow { get => this.isOpenWindow; }

        /// <summary>
        /// Closes the options and bets panels unless their pins are checked. Many click handlers
        /// call it first, so clicking elsewhere dismisses unpinned panels.
        /// </summary>
        public void HideOptionsTab()
        {
            if (this.pinOptionsCheckBox.IsChecked == false)
            {
                this.optionsCheckBox.IsChecked = false;
                // Closing the options panel also closes the bets control's error popup.
                if ((BetsUserControl)this.userControlBets.Content != null)
                {
                    ((BetsUserControl)this.userControlBets.Content).systemErrorPopup.IsOpen = false;
                }
            }

            if (this.pinBetsCheckBox.IsChecked == false)
            {
                this.betsCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Shows or hides two badges inside the options checkbox's template, reached by position:
        /// child 0 of the checkbox, then its children 1 and 2. A template with another layout makes
        /// GetChild or the Image cast throw, which is logged.
        /// </summary>
        public void updateImageOptions(bool isTickOfSetActive, bool isStopLossActive)
        {
            try
            {
                var child = VisualTreeHelper.GetChild(this.optionsCheckBox, 0);
                var tickOfSetImage = (Image)VisualTreeHelper.GetChild(child, 1);
                var stopLossImage = (Image)VisualTreeHelper.GetChild(child, 2);

                // Both bitmaps are reloaded and frozen on every call; the two flags only change
                // visibility.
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
                    tickOfSetImage.Visibility = Visibility.Collapsed;
                }

                if (isStopLossActive)
                {
                    stopLossImage.Visibility = Visibility.Visible;
                }
                else
                {
                    stopLossImage.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Forwards to the cash-out control. Before Window_Loaded sets it, Content is null, and the
        /// resulting exception is logged.
        /// </summary>
        public void ChangeStakeType()
        {
            try
            {
                ((CashOutUserControl)this.userControlCashOut.Content).ChangeStakeType();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Switches to another market of the same event picked from the list. The pressed mouse
        /// button and the WindowMarketInAnotherWindow and WindowMarketInSameWindow options decide
        /// the behaviour. A grid, ladder, multi-bet or chart window already showing that market,
        /// checked in that order, is restored and activated; otherwise a multi-bet window is
        /// opened.
        /// </summary>
        private void marketTypeListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                this.HideOptionsTab();
                var item = (ListBoxItem)this.marketTypeListBox.SelectedItem;
                // Tags use the "EventId|MarketType" form that Window_Loaded gives marketId, so
                // picking the current market does nothing.
                if (item != null && item.Tag.ToString() != this.marketId)
                {
                    this.marketTypeCheckBox.IsChecked = false;
                    // Captured before any close so a same-window switch can reuse this window's
                    // size and place.
                    var position = new WindowPosition(this.Height, this.Width, this.Top, this.Left);
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        // New-window mode: a new window uses the WindowMarketActive option and its
                        // default position, and this window stays open.
                        if (this.wtFactory.UserOptions.Options.WindowMarketInAnotherWindow == MouseClickEnum.MOUSE_LEFT_BUTTON)
                        {
                            if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else
                            {
                                this.mainWindow.OpenMultiBetWindow(item.Tag.ToString(),
                                    this.wtFactory.UserOptions.Options.WindowMarketActive, null);
                            }

                            e.Handled = true;
                        }
                        else if (this.wtFactory.UserOptions.Options.WindowMarketInSameWindow == MouseClickEnum.MOUSE_LEFT_BUTTON)
                        {
                            // Same-window mode: the same lookup, but a new window takes this
                            // window's position, and this window closes afterwards even when an
                            // existing window was only activated.
                            if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else
                            {
                                // The second argument compares the option that chose this branch,
                                // so it is always true here, as in the right-button same-window
                                // branch.
                                this.mainWindow.OpenMultiBetWindow(item.Tag.ToString(),
                                    this.wtFactory.UserOptions.Options.WindowMarketInSameWindow == MouseClickEnum.MOUSE_LEFT_BUTTON, position);
                            }

                            this.Close();
                            e.Handled = true;
                        }
                    }
                    else if (Mouse.RightButton == MouseButtonState.Pressed)
                    {
                        // The right-button branches mirror the left-button ones, using the
                        // right-button settings.
                        if (this.wtFactory.UserOptions.Options.WindowMarketInAnotherWindow == MouseClickEnum.MOUSE_RIGHT_BUTTON)
                        {
                            if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else
                            {
                                this.mainWindow.OpenMultiBetWindow(item.Tag.ToString(),
                                    this.wtFactory.UserOptions.Options.WindowMarketActive, null);
                            }

                            e.Handled = true;
                        }
                        else if (this.wtFactory.UserOptions.Options.WindowMarketInSameWindow == MouseClickEnum.MOUSE_RIGHT_BUTTON)
                        {
                            if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.MarketId == item.Tag.ToString()) > 0)
                            {
                                var w = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.MarketId == item.Tag.ToString());
                                if (w.WindowState == System.Windows.WindowState.Minimized)
                                {
                                    w.WindowState = System.Windows.WindowState.Normal;
                                }
                                w.Activate();
                            }
                            else
                            {
                                this.mainWindow.OpenMultiBetWindow(item.Tag.ToString(), true, position);
                            }

                            this.Close();
                            e.Handled = true;
                        }
                    }

                    // Cleared so the same item can be picked again later.
                    this.marketTypeListBox.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles clicks on grid cells. The Chart column opens a chart window; other columns
        /// toggle the row's price choice unless its StatusInt is 3. Columns are told apart by
        /// header text, so "Chart", "BackOdd" and "LayOdd" must match the XAML headers.
        /// </summary>
        private void selectionsDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.HideOptionsTab();
                if (sender is DataGridCell cell)
                {
                    if (cell.DataContext != null && cell.DataContext is Selection)
                    {
                        var selection = (Selection)cell.DataContext;
                        if (cell.Column.Header.ToString() == "Chart")
                        {
                            this.mainWindow.OpenBetfairChartWindow(this.market, selection);
                        }
                        else
                        {
                            if (selection.StatusInt != 3)
                            {
                                // A checkbox-selected row drops that flag first in the else
                                // branch, so a row is chosen either by price or by checkbox, never
                                // both.
                                if (!selection.IsSelected)
                                {
                                    // The toggle happens before the column is read, so clicking
                                    // Lay on a row already chosen at Back deselects it and leaves
                                    // SelectedSide LAY; clicking any other column toggles without
                                    // changing the side.
                                    selection.IsOddSelected = !selection.IsOddSelected;
                                    selection.MultiBetMatchedColor = string.Empty;
                                    switch (cell.Column.Header.ToString())
                                    {
                                        case "BackOdd":
                                            selection.SelectedSide = Side.BACK;
                                            selection.SelectedOdd = selection.BackOdd == null ? 1000 : (double)selection.BackOdd;
                                            break;
                                        case "LayOdd":
                                            selection.SelectedSide = Side.LAY;
                                            selection.SelectedOdd = selection.LayOdd == null ? 1.01 : (double)selection.LayOdd;
                                            break;
                                    }
                                    // Deselecting clears the row's what-if figures and Profit at
                                    // once instead of waiting for the next CalcCallback run.
                                    if (!selection.IsOddSelected)
                                    {
                                        selection.WhatIfProfit = 0;
                                        selection.WhatIfProfitLose = 0;
                                        selection.Profit = 0;
                                        selection.ShowWhatIf = false;
                                    }
                                }
                                else
                                {
                                    selection.IsSelected = false;
                                    selection.MultiBetMatchedColor = string.Empty;
                                    selection.IsOddSelected = !selection.IsOddSelected;
                                    switch (cell.Column.Header.ToString())
                                    {
                                        case "BackOdd":
                                            selection.SelectedSide = Side.BACK;
                                            selection.SelectedOdd = selection.BackOdd == null ? 1000 : (double)selection.BackOdd;
                                            break;
                                        case "LayOdd":
                                            selection.SelectedSide = Side.LAY;
                                            selection.SelectedOdd = selection.LayOdd == null ? 1.01 : (double)selection.LayOdd;
                                            break;
                                    }
                                    if (!selection.IsOddSelected)
                                    {
                                        selection.WhatIfProfit = 0;
                                        selection.WhatIfProfitLose = 0;
                                        selection.Profit = 0;
                                        selection.ShowWhatIf = false;
                                    }
                                }

                                // The submit and reset borders take one brush set while any row is
                                // chosen and another when none is.
                                if (this.market.Selections.Where(l => l.IsSelected || l.IsOddSelected).Count() > 0)
                                {
                                    this.submitBetsBorder.Background = (Brush)new BrushConverter().ConvertFrom("#31A549");
                                    this.resetBetsBorder.Background = (Brush)new BrushConverter().ConvertFrom("#ED1B2E");
                                    this.submitBetsBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#3F8343");
                                    this.resetBetsBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#C41424");
                                }
                                else
                                {
                                    this.submitBetsBorder.Background = (Brush)new BrushConverter().ConvertFrom("#808284");
                                    this.resetBetsBorder.Background = (Brush)new BrushConverter().ConvertFrom("#808284");
                                    this.submitBetsBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#626366");
                                    this.resetBetsBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#626366");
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
        /// Opens this market in another view named by the clicked image's Tag: GRID, LADDER,
        /// MULTIBET, CHART or MARKETS. An existing window for the market, or for the event in the
        /// MARKETS case, is restored and activated; otherwise a new one opens. The ViewMarket
        /// options decide which mouse button means new-window mode and which means same-window
        /// mode.
        /// </summary>
        private void openMarket_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.market != null)
                {
                    var position = new WindowPosition(this.Height, this.Width, this.Top, this.Left);
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        if (this.wtFactory.UserOptions.Options.ViewMarketInAnotherWindow == MouseClickEnum.MOUSE_LEFT_BUTTON)
                        {
                            switch (((System.Windows.Controls.Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    // Matched by Market.Id here, not by the "EventId|MarketType"
                                    // MarketId the market list uses. For MULTIBET this window
                                    // itself matches, so new-window mode just activates it.
                                    if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenGridWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "LADDER":
                                    if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenLadderWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "MULTIBET":
                                    if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMultiBetWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "CHART":
                                    if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenChartWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "MARKETS":
                                    if (this.mainWindow.MarketsWindows.Count(l => l.EventId == this.market.EventId) > 0)
                                    {
                                        var w = this.mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == this.market.EventId);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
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
                            // Same-window mode closes this window first, then opens the view at
                            // the position captured above; the market stays reachable through the
                            // field.
                            this.Close();
                            switch (((System.Windows.Controls.Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenGridWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, position);
                                    }
                                    break;
                                case "LADDER":
                                    if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenLadderWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, position);
                                    }
                                    break;
                                case "MULTIBET":
                                    if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMultiBetWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, position);
                                    }
                                    break;
                                case "CHART":
                                    if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenChartWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, position);
                                    }
                                    break;
                                case "MARKETS":
                                    if (this.mainWindow.MarketsWindows.Count(l => l.EventId == this.market.EventId) > 0)
                                    {
                                        var w = this.mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == this.market.EventId);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMarketsWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, position);
                                    }
                                    break;
                            }

                            e.Handled = true;
                        }
                    }
                    else if (e.RightButton == MouseButtonState.Pressed)
                    {
                        // A right press also turns off the home window's context search box.
                        if (this.mainWindow.HomeWindow != null)
                        {
                            this.mainWindow.HomeWindow.ShowContextSearchBox = false;
                        }
                        if (this.wtFactory.UserOptions.Options.ViewMarketInAnotherWindow == MouseClickEnum.MOUSE_RIGHT_BUTTON)
                        {
                            switch (((System.Windows.Controls.Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (this.mainWindow.GridWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenGridWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "LADDER":
                                    if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenLadderWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "MULTIBET":
                                    if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMultiBetWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "CHART":
                                    if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenChartWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    }
                                    break;
                                case "MARKETS":
                                    if (this.mainWindow.MarketsWindows.Count(l => l.EventId == this.market.EventId) > 0)
                                    {
                                        var w = this.mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == this.market.EventId);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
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
                                        var w = this.mainWindow.GridWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenGridWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, position);
                                    }
                                    break;
                                case "LADDER":
                                    if (this.mainWindow.LadderWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.LadderWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenLadderWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, position);
                                    }
                                    break;
                                case "MULTIBET":
                                    if (this.mainWindow.MultiBetWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.MultiBetWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMultiBetWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, position);
                                    }
                                    break;
                                case "CHART":
                                    if (this.mainWindow.ChartWindows.Count(l => l.Market != null && l.Market.Id == this.market.Id) > 0)
                                    {
                                        var w = this.mainWindow.ChartWindows.FirstOrDefault(l => l.Market != null && l.Market.Id == this.market.Id);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenChartWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, position);
                                    }
                                    break;
                                case "MARKETS":
                                    if (this.mainWindow.MarketsWindows.Count(l => l.EventId == this.market.EventId) > 0)
                                    {
                                        var w = this.mainWindow.MarketsWindows.FirstOrDefault(l => l.EventId == this.market.EventId);
                                        if (w.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            w.WindowState = System.Windows.WindowState.Normal;
                                        }
                                        w.Activate();
                                    }
                                    else
                                    {
                                        this.mainWindow.OpenMarketsWindow(this.market, this.wtFactory.UserOptions.Options.ViewMarketActive, position);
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
        /// Any left press on the window dismisses the unpinned panels.
        /// </summary>
        private void BaseWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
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

        private void userControlHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.HideOptionsTab();
        }

        private void userControlCashOut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.HideOptionsTab();
        }

        /// <summary>
        /// Fills the market list with the event's sub-markets. A placeholder item tagged "-1" shows
        /// while the request runs and stays if it returns null.
        /// </summary>
        private async void marketTypeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.HideOptionsTab();
                this.marketTypeListBox.Items.Clear();
                var item = new ListBoxItem
                {
                    Content = Strings.Strings.Main_20,
                    Tag = "-1"
                };
                this.marketTypeListBox.Items.Add(item);
                // The market date is passed only for event types "7" and "4339"; every other event
                // type sends DateTime.MinValue.
                var bfDate = this.market.EventTypeId.Equals("7") || this.market.EventTypeId.Equals("4339") ? this.market.BFDate : DateTime.MinValue;
                List<EventType> markets = await this.wtFactory.GetSubMarkets(this.market.EventId, bfDate);
                if (markets != null)
                {
                    // Cleared again to drop the placeholder before the real items, sorted by name,
                    // go in.
                    this.marketTypeListBox.Items.Clear();
                    foreach (var m in markets.OrderBy(l => l.Name))
                    {
                        // The tag takes the "EventId|MarketType" form compared against marketId
                        // when an item is picked.
                        item = new ListBoxItem
                        {
                            Content = m.Name,
                            Tag = $"{m.EventId}|{m.MarketType}"
                        };

                        // The current market is preselected; its tag equals marketId, so the
                        // selection handler ignores it.
                        if (m.Id == this.market.Id)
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

        private void betsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.HideOptionsTab();
        }

        /// <summary>
        /// Runs when a row's checkbox is checked; the row's cell is found by walking up the visual
        /// tree from the checkbox.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.HideOptionsTab();
                var tr = ToolBox.GetVisualParentByType((FrameworkElement)sender, typeof(DataGridCell));
                if (tr is DataGridCell cell)
                {
                    if (cell.DataContext != null && cell.DataContext is Selection)
                    {
                        var selection = (Selection)cell.DataContext;
                        if (this.market.Selections.Where(l => l.IsSelected || l.IsOddSelected).Count() > 0)
                        {
                            this.submitBetsBorder.Background = (Brush)new BrushConverter().ConvertFrom("#69BD45");
                            this.resetBetsBorder.Background = (Brush)new BrushConverter().ConvertFrom("#ED1B2E");
                            this.submitBetsBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#3F8343");
                            this.resetBetsBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#C41424");
                        }
                        else
                        {
                            this.submitBetsBorder.Background = (Brush)new BrushConverter().ConvertFrom("#808284");
                            this.resetBetsBorder.Background = (Brush)new BrushConverter().ConvertFrom("#808284");
                            this.submitBetsBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#626366");
                            this.resetBetsBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#626366");
                        }
                        if (selection.Status != RunnerStatus.ACTIVE || selection.Status != RunnerStatus.WINNER)
                        {
                            // Seeds the row's editable odd from the mode: the best back price for
                            // Dutching (1000 if none), the best lay price for TheBacPack (1.01 if
                            // none), and the shared odds box value for both field modes.
                            if (this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.DUTCHING)
                            {
                                selection.OddField = selection.BackOdd == null ? 1000 : (double)selection.BackOdd;
                            }
                            else if (this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.TheBacPack)
                            {
                                selection.OddField = selection.LayOdd == null ? 1.01 : (double)selection.LayOdd;
                            }
                            else if (this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.BACKTHEFIELD || this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.LayTheField)
                            {
                                selection.OddField = this.market.OddField;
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
        /// Refreshes the buttons, clears the row's match colour and, if no price is chosen either,
        /// its what-if figures and Profit.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.HideOptionsTab();
                var tr = ToolBox.GetVisualParentByType((FrameworkElement)sender, typeof(DataGridCell));
                if (tr is DataGridCell cell)
                {
                    if (cell.DataContext != null && cell.DataContext is Selection)
                    {
                        var selection = (Selection)cell.DataContext;
                        if (this.market.Selections.Where(l => l.IsSelected || l.IsOddSelected).Count() > 0)
                        {
                            this.submitBetsBorder.Background = (Brush)new BrushConverter().ConvertFrom("#69BD45");
                            this.resetBetsBorder.Background = (Brush)new BrushConverter().ConvertFrom("#ED1B2E");
                            this.submitBetsBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#3F8343");
                            this.resetBetsBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#C41424");
                        }
                        else
                        {
                            this.submitBetsBorder.Background = (Brush)new BrushConverter().ConvertFrom("#808284");
                            this.resetBetsBorder.Background = (Brush)new BrushConverter().ConvertFrom("#808284");
                            this.submitBetsBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#626366");
                            this.resetBetsBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#626366");
                        }
                        selection.MultiBetMatchedColor = string.Empty;
                        if (!selection.IsOddSelected)
                        {
                            selection.WhatIfProfit = 0;
                            selection.WhatIfProfitLose = 0;
                            selection.Profit = 0;
                            selection.ShowWhatIf = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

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

        private void multiBetType_Checked(object sender, RoutedEventArgs e)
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

        private void multiBetType_Unchecked(object sender, RoutedEventArgs e)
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

        /// <summary>
        /// Submits as one batch the stakes that the last CalcCallback run left on the selections,
        /// so they can be up to one timer interval old.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.HideOptionsTab();
                var bets = new List<Bet>();
                // Dutching and back-the-field send back bets; TheBacPack and lay-the-field send
                // lay bets.
                var betSide = this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.DUTCHING ||
                              this.market.ObjMultiBetTypeEnum == MultiBetTypeEnum.BACKTHEFIELD ? Side.BACK : Side.LAY;
                // Runners left with no stake are not sent.
                foreach (var item in this.market.Selections.Where(l => l.MultiBetOdd > 0 && l.MultiBetStake > 0))
                {
                    // The stake is rounded to 2 decimal places, so 6.6667 goes out as 6.67; the
                    // odd is MultiBetOdd as computed.
                    var newBet = new Bet(string.Empty, this.market.SportId, this.market.EventId, this.market.Id, item.Id, item.Name, item.Handicap, betSide, item.MultiBetOdd, Math.Round(item.MultiBetStake, 2));

                    // Tick-offset and stop-loss settings from this window's options clone are
                    // attached to every bet in the batch.
                    if (this.options.HasTickOffset)
                    {
                        newBet.TickOffset = new BetAuto(AutoTypeEnum.TickOffset, this.options.TickOffsetValue, this.options.HasTOHedge, this.options.HasTOStake);
                    }
                    if (this.options.HasStopLoss)
                    {
                        newBet.StopLoss = new BetAuto(AutoTypeEnum.StopLoss, this.options.StopLossValue, this.options.HasSLHedge, this.options.HasSLStake)
                        {
                            Trailing = this.options.HasTrailingStop
                        };
                    }

                    bets.Add(newBet);
                }

                // Not awaited: the selections are cleared right after the request starts, whatever
                // its outcome.
                this.wtFactory.PlaceBet(this.market, bets).Forget();

                // With every flag cleared, the next CalcCallback run zeros each odd and stake, so
                // a second click sends nothing until rows are chosen again.
                foreach (var item in this.market.Selections)
                {
                    item.IsSelected = false;
                    item.IsOddSelected = false;
                    item.MultiBetMatchedColor = string.Empty;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Shared by all four mode buttons. It sets the market's multi-bet type, which resets
        /// market.OddField, and refreshes the odds box from it.
        /// </summary>
        private void DutchingRadioButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.HideOptionsTab();
                // Any sender other than the back-the-field, bookmaking and lay-the-field buttons
                // maps to DUTCHING.
                this.market.ObjMultiBetTypeEnum = sender == this.BackTheFieldRadioButton ? MultiBetTypeEnum.BACKTHEFIELD : sender == this.BookmakingRadioButton ? MultiBetTypeEnum.TheBacPack : sender == this.LayTheFieldRadioButton ? MultiBetTypeEnum.LayTheField : MultiBetTypeEnum.DUTCHING;
                this.oddTextBox.Text = Tool.OddText(this.market.OddField);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Clears every row's choice; the next CalcCallback run then zeros their odds and stakes.
        /// </summary>
        private void resetSelectionsSelecteds_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.HideOptionsTab();
                foreach (var item in this.market.Selections)
                {
                    item.IsSelected = false;
                    item.IsOddSelected = false;
                    item.MultiBetMatchedColor = string.Empty;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void video_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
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
        /// Pinning opens the panel; unpinning leaves it open until the next HideOptionsTab call.
        /// </summary>
        private void pinBetsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.betsCheckBox.IsChecked = true;
        }

        private void pinOptionsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.optionsCheckBox.IsChecked = true;
        }

        /// <summary>
        /// Refreshes the options chart for the hovered row, but only when it differs from
        /// currentSelectionId.
        /// </summary>
        private void selectionsDataGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (e.Source is DataGridCell cell)
                {
                    if (cell.DataContext != null && cell.DataContext is Selection)
                    {
                        var selected = (Selection)cell.DataContext;
                        if (selected.Id != this.currentSelectionId)
                        {
                            this.currentSelectionId = selected.Id;
                            if ((OptionsUserControl)this.userControlOptions.Content != null)
                                ((OptionsUserControl)this.userControlOptions.Content).RefreshChart(selected.Name, this.market.Id, this.currentSelectionId);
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
        /// Keeps the bets control's popup placed relative to the moved window.
        /// </summary>
        private void BaseWindow_LocationChanged(object sender, EventArgs e)
        {
            try
            {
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
        /// Reads the shared odds box, accepting a comma or a dot as decimal separator, so "2,5"
        /// parses as 2.5. The value goes through Tool.GetRealOdd, is written back as text and
        /// copied to every selection's OddField. Text that does not parse leaves everything as it
        /// was.
        /// </summary>
        private void oddTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                double odd = 0;
                if (double.TryParse(this.oddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out odd))
                {
                    this.market.OddField = Tool.GetRealOdd(odd);
                    this.oddTextBox.Text = Tool.OddText(this.market.OddField);
                    foreach (var s in this.market.Selections)
                    {
                        // Resetting the what-if figures hides stale numbers until the next
                        // CalcCallback run.
                        s.WhatIfProfit = s.Profit;
                        s.ShowWhatIf = false;
                        s.OddField = Tool.GetRealOdd(odd);
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Steps the odds box value one place up with Tool.GetOdd, starting from the parsed text
        /// rather than market.OddField, and copies the result to every selection.
        /// </summary>
        private void oddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double odd = 0;
                if (double.TryParse(this.oddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out odd))
                {
                    this.market.OddField = Tool.GetOdd(Tool.GetRealOdd(odd), 1);
                    this.oddTextBox.Text = Tool.OddText(this.market.OddField);
                    foreach (var s in this.market.Selections)
                    {
                        s.WhatIfProfit = s.Profit;
                        s.ShowWhatIf = false;
                        s.OddField = Tool.GetOdd(Tool.GetRealOdd(odd), 1);
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same as oddUp_MouseLeftButtonDown, one step down.
        /// </summary>
        private void oddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double odd = 0;
                if (double.TryParse(this.oddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out odd))
                {
                    this.market.OddField = Tool.GetOdd(Tool.GetRealOdd(odd), -1);
                    this.oddTextBox.Text = Tool.OddText(this.market.OddField);
                    foreach (var s in this.market.Selections)
                    {
                        s.WhatIfProfit = s.Profit;
                        s.ShowWhatIf = false;
                        s.OddField = Tool.GetOdd(Tool.GetRealOdd(odd), -1);
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Per-row override: sets only this selection's OddField, parsing the text the same way as
        /// the shared box.
        /// </summary>
        private void multiBetOddTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (((TextBox)sender).DataContext != null && ((TextBox)sender).DataContext is Selection)
                {
                    var s = (Selection)((TextBox)sender).DataContext;
                    double odd = 0;
                    if (double.TryParse(((TextBox)sender).Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out odd))
                    {
                        s.OddField = Tool.GetRealOdd(odd);
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Steps this row's stored OddField one place up, not the text in its box.
        /// </summary>
        private void multiBetOddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (((Image)sender).DataContext != null && ((Image)sender).DataContext is Selection)
                {
                    var s = (Selection)((Image)sender).DataContext;
                    s.OddField = Tool.GetOdd(s.OddField, 1);
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void multiBetOddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (((Image)sender).DataContext != null && ((Image)sender).DataContext is Selection)
                {
                    var s = (Selection)((Image)sender).DataContext;
                    s.OddField = Tool.GetOdd(s.OddField, -1);
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Captures the screen area under the window and saves it as PNG: straight into
        /// DefaultPrintScreenFolder when that folder is set and exists, otherwise through a save
        /// dialog. The bitmap is disposed in the finally block whether saving worked or not.
        /// </summary>
        private void screenCapture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Drawing.Bitmap bmScreenshot = null;
                try
                {
                    try
                    {
                        // Left, Top, Width and Height are converted to whole pixels to form the
                        // capture rectangle.
                        var WindowXCoordinate = System.Convert.ToInt32(this.Left);
                        var WindowYCoordinate = System.Convert.ToInt32(this.Top);
                        var xOfImage = System.Convert.ToInt32(this.Width);
                        var yOfImage = System.Convert.ToInt32(this.Height);

                        bmScreenshot = OBRETIX.WPFApp.Util.ScreenCapture.CaptureScreen(
                        new System.Drawing.Rectangle(WindowXCoordinate, WindowYCoordinate, xOfImage, yOfImage));
                        // The default file name ends in the current date and time as yyyy-MM-dd
                        // and HHmmss; it is also the name used when saving straight into the
                        // folder.
                        System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog
                        {
                            Filter = "Png Image|*.png",
                            Title = "Save an Image File",
                            FileName = $"Evvotro_{System.DateTime.Now.ToString("yyyy-MM-dd")}_{System.DateTime.Now.ToString("HHmmss")}"
                        };

                        // A null, empty or missing folder falls through to the dialog.
                        if (this.wtFactory.UserOptions.DefaultPrintScreenFolder != null && this.wtFactory.UserOptions.DefaultPrintScreenFolder != string.Empty && System.IO.Directory.Exists(this.wtFactory.UserOptions.DefaultPrintScreenFolder))
                        {
                            bmScreenshot.Save(
                            this.wtFactory.UserOptions.DefaultPrintScreenFolder + "\\" + saveFileDialog1.FileName + ".png",
                            System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else
                        {
                            // The image is saved only if the dialog is confirmed.
                            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                bmScreenshot.Save(
                                saveFileDialog1.FileName,
                                System.Drawing.Imaging.ImageFormat.Png);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
                    }
                }
                finally
                {
                    if (bmScreenshot != null)
                    {
                        bmScreenshot.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }

            e.Handled = true;
        }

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
    }
}
