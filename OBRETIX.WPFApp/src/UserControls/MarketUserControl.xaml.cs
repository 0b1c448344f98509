/*
 * Shows one market's selections in a data grid and places back or lay bets from clicks on the Back
 * and Lay price columns. While the pointer is over a price cell, it previews that bet's profit and
 * loss on each selection. The bound Market is shared state: hovering writes what-if values onto
 * its Selection objects, and leaving the grid clears them. When confirmation is on, a click stores
 * the bet in confirmBetTimer's Tag and arms the timer for the system double-click time. A
 * qualifying double click then places the bet at once; otherwise the tick passes the bet to the
 * shared confirmation control. Other handlers remove the control from its panel, open or focus
 * per-market windows, request a cash out and start a drag of the control.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBRETIX.Core;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core.TO;
using System.Windows.Media;
using System.Reflection;
using System.Windows.Threading;

namespace OBRETIX.WPFApp.UserControls
{
    public partial class MarketUserControl : UserControl
    {

        /// <summary>
        /// Owner of the window collections (grid, ladder, multi-bet, chart, markets) that the
        /// open-market handler searches before opening a new window.
        /// </summary>
        MainWindow mainWindow;
        /// <summary>
        /// Supplies bet placement, cash out, user options and the logger that every catch block
        /// writes to.
        /// </summary>
        Factory wtFactory;
        /// <summary>
        /// Hosting markets window, whose options tab most handlers hide first and which refreshes
        /// and redraws when this control closes itself.
        /// </summary>
        MarketsWindow marketsWindowObj;
        /// <summary>
        /// Grid that holds this control's panel; it is passed back to the markets window for a
        /// redraw at its current ActualWidth.
        /// </summary>
        Grid marketGrid;
        /// <summary>
        /// Market shown by this control; its Selections list is read and written by the hover
        /// preview and used to build every bet.
        /// </summary>
        Market market;
        Options options;
        DispatcherTimer confirmBetTimer;
        /// <summary>
        /// Confirmation control shared with the caller; the timer tick fills it with the pending
        /// bet and the clicked cell's screen position.
        /// </summary>
        ConfirmationBetUserControl userControlConfirmationBet;

        /// <summary>
        /// Stores the collaborators, binds the market and sets up the confirmation timer; any
        /// exception is logged rather than rethrown, so construction never fails outward.
        /// </summary>
        public MarketUserControl(MainWindow mainWindow, Factory wtFactory, Market market, MarketsWindow marketsWindowObj, Grid marketGrid, Options options, ConfirmationBetUserControl userControlConfirmationBet, bool isOpenMarket)
        {
            try
            {
                InitializeComponent();

                this.mainWindow = mainWindow;
                this.wtFactory = wtFactory;
                this.marketsWindowObj = marketsWindowObj;
                this.marketGrid = marketGrid;
                this.market = market;
                this.options = options;
                this.userControlConfirmationBet = userControlConfirmationBet;

                // Binding the Market as DataContext lets the XAML bind directly to its properties
                // and selections.
                this.DataContext = this.market;
                // The caller decides whether the market's check box starts checked.
                this.marketCheckBox.IsChecked = isOpenMarket;

                confirmBetTimer = new DispatcherTimer();
                // The timer waits for the system double-click time, so a single click is not acted
                // on until a second click has had its chance to arrive.
                confirmBetTimer.Interval = TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime);
                // The timer stays off until a click with confirmation enabled arms it, and the
                // tick handler turns it off again.
                confirmBetTimer.IsEnabled = false;
                confirmBetTimer.Tick += new EventHandler(confirmBetTimer_Tick);

            }
            catch (Exception ex)
            {
                // The log entry names the declaring type and method, found through reflection, so
                // each handler's log line identifies itself.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #region EVENTS

        /// <summary>
        /// Opens the grid window for the market bound to the clicked text block. The click is
        /// marked handled first so it does not bubble to parent elements.
        /// </summary>
        private void seeFullMarketsTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
                marketsWindowObj.HideOptionsTab();

                // The sender's DataContext is checked for both null and type, so a text block
                // bound to anything other than a Market does nothing.
                if (((TextBlock)sender).DataContext != null && ((TextBlock)sender).DataContext is Market)
                {
                    mainWindow.OpenGridWindow(((Market)((TextBlock)sender).DataContext));
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Closes this market view by detaching the control from its StackPanel, then asks the
        /// markets window to update its state for this market id.
        /// </summary>
        private void closeMarketCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                marketsWindowObj.HideOptionsTab();

                // Removal happens only when the parent is a StackPanel; under any other parent the
                // handler just hides the options tab.
                if (this.Parent != null && this.Parent is StackPanel)
                {
                    ((StackPanel)this.Parent).Children.Remove(this);
                    // The refresh and redraw run after removal, so the grid is laid out without
                    // this control.
                    marketsWindowObj.ResfreshSelectedItems(market.Id);
                    marketsWindowObj.RedrawGrid(marketGrid, marketGrid.ActualWidth, true);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Computes a what-if preview for the bet a click on the hovered cell would place. The rest
        /// of the grid reads the result from each Selection's WhatIf fields.
        /// </summary>
        private void selectionsDataGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Progress marker that is raised as each step completes; the catch appends it to the
            // log message, so a failure can be traced to the step it happened in.
            int lineNumber = 0;

            try
            {
                // The event source must be a DataGridCell bound to a Selection; entering any other
                // element leaves the selections unchanged.
                DataGridCell dataGridCell = e.Source as DataGridCell;

                // The column header has to be present because the side is chosen by its text, and
                // an empty Selections list would leave nothing to preview.
                if (dataGridCell != null && dataGridCell.DataContext != null && dataGridCell.DataContext is Selection && market != null && dataGridCell.Column != null
                && dataGridCell.Column.Header != null && market.Selections != null && market.Selections.Count > 0)
                {
                    lineNumber = 1;
                    Selection selection = (Selection)dataGridCell.DataContext;
                    double? odd = null;
                    // The configured stake is used as it stands unless the stake mode converts it
                    // below.
                    double stake = options.Stake;
                    Side side = new Side();

                    lineNumber = 2;
                    #region SIDE and STAKE

                    // Only headers that are exactly "Back" or "Lay" set a price. Any other column,
                    // or a side with no price, leaves odd null and skips the preview.
                    switch (dataGridCell.Column.Header.ToString())
                    {
                        case "Back":
                            if (selection.BackOdd != null)
                            {
                                odd = selection.BackOdd;
                                // The PROFIT and MIX modes divide the configured
                                // amount by (odd - 1), so the back wins that amount. With a Stake
                                // of 10 at 3.0 that is 10 / 2 = 5, and a back of 5 at 3.0 wins 10.
                                // Other modes back the configured amount as it stands.
                                stake = options.StakeType == StakeTypeEnum.PROFIT || (options.StakeType == StakeTypeEnum.MIX && odd != null) ?
                                            stake / (double)(odd - 1) : stake;

                                side = Side.BACK;
                                lineNumber = 3;
                            }
                            break;
                        case "Lay":
                            if (selection.LayOdd != null)
                            {
                                odd = selection.LayOdd;
                                // For a lay the LIABILITY and MIX modes divide by (odd -
                                // 1), which makes the lay's liability equal the configured amount.
                                // With 10 at 3.0 the stake is 5, and laying 5 at 3.0 risks 5 * 2 =
                                // 10.
                                stake = options.StakeType == StakeTypeEnum.LIABILITY || (options.StakeType == StakeTypeEnum.MIX && odd != null) ?
                                            stake / (double)(odd - 1) : stake;
                                side = Side.LAY;
                                lineNumber = 4;
                            }
                            break;
                    }

                    #endregion

                    lineNumber = 5;

                    bool hasWhatIfProfit = false;

                    // Without a price there is no bet to simulate, so all WhatIf fields keep their
                    // current values.
                    if (odd != null)
                    {
                        hasWhatIfProfit = true;
                        lineNumber = 6;
                        // Every selection is visited. The hovered one gets the bet's own outcome,
                        // and in a single-winner market each other selection gets the outcome of
                        // that selection winning instead.
                        foreach (Selection sel in market.Selections)
                        {
                            // A selection is matched on both Id and Handicap, so handicap variants
                            // of the same runner are treated as different selections.
                            if (sel.Id == selection.Id && sel.Handicap == selection.Handicap)
                            {
                                // Win amount of the simulated bet. For example, a back of 10 at
                                // 3.0 gives (3.0 - 1) * 10 = 20.
                                double whatIfValue = (((double)odd) - 1) * stake;

                                // A back adds the win amount if this selection wins, while a lay
                                // loses it. With Profit 0 and the example above, a back shows 20
                                // and a lay shows -20.
                                sel.WhatIfProfit = sel.Profit + (side == Side.BACK ? whatIfValue : -whatIfValue);
                                // If this selection loses, a back loses its stake and a lay keeps
                                // it, so the ProfitIfLose value moves by minus or plus the stake.
                                sel.WhatIfProfitLose = sel.ProfitIfLose + (side == Side.BACK ? -stake : stake);
                                sel.ShowWhatIf = true;
                            }
                            else if (market.NumberWinners == 1)
                            {
                                // In a single-winner market, another selection winning means the
                                // hovered selection lost. The back then loses its stake (-10 in
                                // the example) and the lay gains it (+10). In other markets these
                                // selections are not updated, so they keep their previous WhatIf
                                // values and still count in the minimum below.
                                sel.WhatIfProfit = sel.Profit + (side == Side.BACK ? -stake : stake);
                                sel.WhatIfProfitLose = sel.ProfitIfLose + (side == Side.BACK ? -stake : stake);
                                sel.ShowWhatIf = true;
                            }

                        }

                        lineNumber = 7;

                        // The worst case across the market is the lowest of all WhatIfProfit and
                        // WhatIfProfitLose values. For the back of 10 at 3.0 with zero positions
                        // these are 20, -10 and -10, so the result is -10.
                        double whatIfProfitMin = market.Selections.Min(l => l.WhatIfProfit);
                        lineNumber = 8;

                        // The smaller of the two minimums is kept.
                        whatIfProfitMin = (whatIfProfitMin > market.Selections.Min(l => l.WhatIfProfitLose)
                                            ? market.Selections.Min(l => l.WhatIfProfitLose) : whatIfProfitMin);

                        lineNumber = 9;
                        // Every selection carries the same market-wide worst case, so the grid can
                        // show it on any row.
                        foreach (Selection sel in market.Selections)
                        {
                            sel.WhatIfProfitLossLiability = whatIfProfitMin;
                        }

                        lineNumber = 10;
                    }
                }
            }
            catch (Exception ex)
            {
                // The progress marker is appended as "Ln:" so the log shows how far the preview
                // got.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString() + ". Ln: " + lineNumber.ToString(), ex);
            }
}

        /// <summary>
        /// Clears the preview on every selection when the pointer leaves the grid, hiding it and
        /// zeroing all three WhatIf values.
        /// </summary>
        private void selectionsDataGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Resetting to zero matters because the next preview in a multi-winner market
                // reads untouched selections' values when it takes its minimum.
                foreach (Selection sel in market.Selections)
                {
                    sel.ShowWhatIf = false;
                    sel.WhatIfProfit = 0;
                    sel.WhatIfProfitLose = 0;
                    sel.WhatIfProfitLossLiability = 0;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Places a bet from a left click on a Back or Lay cell, or holds it for confirmation,
        /// using the stake mode to turn the configured amount into a stake.
        /// </summary>
        private void selectionsDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The sender is cast directly, so this handler expects to be attached to
                // DataGridCell elements.
                DataGridCell dataGridCell = (DataGridCell)sender;

                if (dataGridCell.DataContext is Selection)
                {
                    Selection selection = (Selection)dataGridCell.DataContext;

                    // Starting values; they are used only when a Back or Lay column sets hasStake.
                    double odd = 1.01;
                    double stake = options.Stake;
                    Side side = Side.BACK;
                    bool hasStake = false;

                    #region SIDE, ODD and STAKE

                    // The header text picks the side: the Back column places a back and the Lay
                    // column places a lay. Any other column places nothing.
                    switch (dataGridCell.Column.Header.ToString())
                    {
                        case "Back":
                            // With no back price the bet goes at 1000, the top of the range. In
                            // PROFIT mode a configured 10 then becomes 10 / 999, which rounds to a
                            // stake of 0.01.
                            odd = !selection.BackOdd.HasValue ? 1000.00 : selection.BackOdd.Value;
                            // Unlike the hover preview, MIX always divides here. For example, 10
                            // at 2.7 in PROFIT or MIX gives 10 / 1.7 = 5.88 after rounding.
                            stake = options.StakeType == StakeTypeEnum.PROFIT || options.StakeType == StakeTypeEnum.MIX ?
                                        options.Stake / (double)(odd - 1) : options.Stake;
                            side = Side.BACK;
                            hasStake = true;
                            break;
                        case "Lay":
                            // With no lay price the bet goes at 1.01, the bottom of the range.
                            // Combined with LIABILITY this gives 10 / (1.01 - 1) = 1000 for a
                            // configured 10.
                            odd = !selection.LayOdd.HasValue ? 1.01 : selection.LayOdd.Value;
                            stake = options.StakeType == StakeTypeEnum.LIABILITY || options.StakeType == StakeTypeEnum.MIX ?
                                        options.Stake / (double)(odd - 1) : options.Stake;
                            side = Side.LAY;
                            hasStake = true;
                            break;
                    }

                    #endregion

                    if (hasStake)
                    {
                        // The stake is rounded to two decimals when the bet is built, so the
                        // amount sent is the rounded one.
                        Bet bet = new Bet(string.Empty, market.SportId, market.EventId, market.Id, selection.Id, selection.Name,
                            selection.Handicap, side, odd, Math.Round(stake, 2));

                        // Tick-offset settings from the options are attached to the bet, including
                        // whether it hedges and which stake rule it follows.
                        if (options.HasTickOffset)
                        {
                            bet.TickOffset = new BetAuto(AutoTypeEnum.TickOffset, options.TickOffsetValue, options.HasTOHedge, options.HasTOStake);
                        }

                        // A stop loss is attached the same way, and it can also be set to trail.
                        if (options.HasStopLoss)
                        {
                            bet.StopLoss = new BetAuto(AutoTypeEnum.StopLoss, options.StopLossValue, options.HasSLHedge, options.HasSLStake);
                            bet.StopLoss.Trailing = options.HasTrailingStop;
                        }

                        // With confirmation on, a first click only arms the timer, and the bet is
                        // stored in the timer's Tag along with the cell's top-left corner in
                        // screen coordinates.
                        if (options.HasConfirmationBet)
                        {
                            // A single click is deferred so that a following double click can
                            // replace it.
                            if (e.ClickCount == 1)
                            {
                                confirmBetTimer.IsEnabled = true;
                                confirmBetTimer.Tag = new BetAux() { Bet = bet, Position = dataGridCell.PointToScreen(new Point(0, 0)) };
                            }
                            else if (wtFactory.UserOptions.HasConfirmDoubleClickBet)
                            {
                                // A double click with the confirm-on-double-click option disarms
                                // the timer and clears the pending bet, then places the bet with
                                // no confirmation. If that option is off, the timer armed by the
                                // first click still ticks and shows the confirmation for the first
                                // click's bet.
                                confirmBetTimer.IsEnabled = false;
                                confirmBetTimer.Tag = null;
                                List<Bet> betsToPlace = new List<Bet>();
                                betsToPlace.Add(bet);
                                // The returned task is not awaited, so this catch only covers
                                // exceptions raised before PlaceBet returns.
                                wtFactory.PlaceBet(market, betsToPlace).Forget();
                            }
                        }
                        else
                        {
                            // With confirmation off, every click on a Back or Lay cell places the
                            // bet at once.
                            List<Bet> betsToPlace = new List<Bet>();
                            betsToPlace.Add(bet);
                            wtFactory.PlaceBet(market, betsToPlace).Forget();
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
        /// Right-click betting reverses the sides: a right click on the Back column lays at the
        /// back price, and on the Lay column it backs at the lay price. It runs only when the
        /// right-button betting option is on.
        /// </summary>
        private void selectionsDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGridCell dataGridCell = (DataGridCell)sender;

                // If the option is off, right clicks do nothing here, whatever column they hit.
                if (dataGridCell.DataContext is Selection && options.HasMouseRightButtonBetting)
                {
                    Selection selection = (Selection)dataGridCell.DataContext;

                    double odd = 1.01;
                    double stake = options.Stake;
                    Side side = Side.BACK;
                    bool hasStake = false;

                    #region SIDE, ODD and STAKE

                    // The stake modes follow the side actually placed: LIABILITY or MIX divides
                    // for the lay made from the Back column, and PROFIT or MIX divides for the
                    // back made from the Lay column.
                    switch (dataGridCell.Column.Header.ToString())
                    {
                        case "Back":
                            // With no back price the lay goes at 1000. A LIABILITY of 10 becomes
                            // 10 / 999, which rounds to a stake of 0.01.
                            odd = !selection.BackOdd.HasValue ? 1000.00 : selection.BackOdd.Value;
                            stake = options.StakeType == StakeTypeEnum.LIABILITY || options.StakeType == StakeTypeEnum.MIX ?
                                        options.Stake / (double)(odd - 1) : options.Stake;
                            // The bet is a lay even though the Back column was clicked.
                            side = Side.LAY;
                            hasStake = true;
                            break;
                        case "Lay":
                            odd = !selection.LayOdd.HasValue ? 1.01 : selection.LayOdd.Value;
                            // With no lay price the back goes at 1.01. In PROFIT mode a configured
                            // 10 becomes 10 / 0.01 = 1000.
                            stake = options.StakeType == StakeTypeEnum.PROFIT || options.StakeType == StakeTypeEnum.MIX ?
                                        options.Stake / (double)(odd - 1) : options.Stake;
                            side = Side.BACK;
                            hasStake = true;
                            break;
                    }

                    #endregion

                    if (hasStake)
                    {
                        Bet bet = new Bet(string.Empty, market.SportId, market.EventId, market.Id, selection.Id, selection.Name,
                            selection.Handicap, side, odd, Math.Round(stake, 2));

                        if (options.HasTickOffset)
                        {
                            bet.TickOffset = new BetAuto(AutoTypeEnum.TickOffset, options.TickOffsetValue, options.HasTOHedge, options.HasTOStake);
                        }

                        if (options.HasStopLoss)
                        {
                            bet.StopLoss = new BetAuto(AutoTypeEnum.StopLoss, options.StopLossValue, options.HasSLHedge, options.HasSLStake);
                            bet.StopLoss.Trailing = options.HasTrailingStop;
                        }

                        // Confirmation and double-click handling work the same as for the left
                        // button and use the same timer, so a pending bet from either button is
                        // replaced by the newest click.
                        if (options.HasConfirmationBet)
                        {
                            if (e.ClickCount == 1)
                            {
                                confirmBetTimer.IsEnabled = true;
                                confirmBetTimer.Tag = new BetAux() { Bet = bet, Position = dataGridCell.PointToScreen(new Point(0, 0)) };
                            }
                            else if (wtFactory.UserOptions.HasConfirmDoubleClickBet)
                            {
                                confirmBetTimer.IsEnabled = false;
                                confirmBetTimer.Tag = null;
                                List<Bet> betsToPlace = new List<Bet>();
                                betsToPlace.Add(bet);
                                wtFactory.PlaceBet(market, betsToPlace).Forget();
                            }
                        }
                        else
                        {
                            List<Bet> betsToPlace = new List<Bet>();
                            betsToPlace.Add(bet);
                            wtFactory.PlaceBet(market, betsToPlace).Forget();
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
        /// Hides the options tab and starts a cash out for the whole market. The task is not
        /// awaited.
        /// </summary>
        private void selectionsDataGrid_CashOutClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                    marketsWindowObj.HideOptionsTab();                
                    wtFactory.PlaceCashOut(market).Forget();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Checking the market check box only hides the options tab.
        /// </summary>
        private void marketCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                marketsWindowObj.HideOptionsTab();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Searches the visual tree depth-first, checking each child before its descendants, and
        /// returns the first element whose Name equals name. If that element is not of type T, the
        /// result is null and the search stops without looking further.
        /// </summary>
        private T FindVisualChildByName<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            // Children are visited in visual order, and each non-matching child is searched in
            // full before its next sibling.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                string controlName = child.GetValue(FrameworkElement.NameProperty) as string;
                if (controlName == name)
                {
                    return child as T;
                }
                else
                {
                    T result = FindVisualChildByName<T>(child, name);
                    if (result != null)
                        return result;
                }
            }
            // Reached when no element below parent has the name, including when parent has no
            // children.
            return null;
        }

        /// <summary>
        /// Opens or brings forward a grid, ladder, multi-bet or chart window for this market,
        /// depending on which mouse button the user options assign to each way of opening. The
        /// clicked Image's Tag selects the window type.
        /// </summary>
        private void openMarket_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (market != null)
                {
                    // The last markets window's size and position are read before any branch,
                    // because the same-window branches close that window before they open the new
                    // one there. If MarketsWindows is empty, LastOrDefault returns null and this
                    // read throws, which the catch logs, and no window opens.
                    WindowPosition windowPosition = new WindowPosition(
                        mainWindow.MarketsWindows.LastOrDefault().Height, mainWindow.MarketsWindows.LastOrDefault().Width,
                        mainWindow.MarketsWindows.LastOrDefault().Top, mainWindow.MarketsWindows.LastOrDefault().Left);
                    // The left-button branch is checked first. The right-button branch runs only
                    // when the left button is not reported as pressed.
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        // In the "another window" mode the new window gets a null position, and
                        // the markets window stays open.
                        if (wtFactory.UserOptions.Options.ViewMarketInAnotherWindow == MouseClickEnum.MOUSE_LEFT_BUTTON)
                        {
                            switch(((Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    // An existing window for the same market id is restored if
                                    // minimized and then activated, instead of opening a second
                                    // window for that market.
                                    if (mainWindow.GridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        GridWindow gridWindow = mainWindow.GridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (gridWindow.WindowState == WindowState.Minimized)
                                            gridWindow.WindowState = WindowState.Normal;
                                        gridWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenGridWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    break;
                                case "LADDER":
                                    if (mainWindow.LadderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        LadderWindow ladderWindow = mainWindow.LadderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (ladderWindow.WindowState == WindowState.Minimized)
                                            ladderWindow.WindowState = WindowState.Normal;
                                        ladderWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenLadderWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    break;
                                case "MULTIBET":
                                    if (mainWindow.MultiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        MultiBetWindow multiBetWindow = mainWindow.MultiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (multiBetWindow.WindowState == WindowState.Minimized)
                                            multiBetWindow.WindowState = WindowState.Normal;
                                        multiBetWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenMultiBetWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    break;
                                case "CHART":
                                    if (mainWindow.ChartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        ChartWindow chartWindow = mainWindow.ChartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (chartWindow.WindowState == WindowState.Minimized)
                                            chartWindow.WindowState = WindowState.Normal;
                                        chartWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenChartWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    break;
                            }
                            // Marked handled only when a mode matched the button, so unmatched
                            // clicks keep routing.
                            e.Handled = true;
                        }
                        else if (wtFactory.UserOptions.Options.ViewMarketInSameWindow == MouseClickEnum.MOUSE_LEFT_BUTTON)
                        {
                            // In the "same window" mode the last markets window is closed first. A
                            // newly opened window then takes the position captured above, so it
                            // appears where the markets window was.
                            mainWindow.MarketsWindows.LastOrDefault().Close();
                            switch (((Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (mainWindow.GridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        GridWindow gridWindow = mainWindow.GridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (gridWindow.WindowState == WindowState.Minimized)
                                            gridWindow.WindowState = WindowState.Normal;
                                        gridWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenGridWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                    break;
                                case "LADDER":
                                    if (mainWindow.LadderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        LadderWindow ladderWindow = mainWindow.LadderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (ladderWindow.WindowState == WindowState.Minimized)
                                            ladderWindow.WindowState = WindowState.Normal;
                                        ladderWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenLadderWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                    break;
                                case "MULTIBET":
                                    if (mainWindow.MultiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        MultiBetWindow multiBetWindow = mainWindow.MultiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (multiBetWindow.WindowState == WindowState.Minimized)
                                            multiBetWindow.WindowState = WindowState.Normal;
                                        multiBetWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenMultiBetWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                    break;
                                case "CHART":
                                    if (mainWindow.ChartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        ChartWindow chartWindow = mainWindow.ChartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (chartWindow.WindowState == WindowState.Minimized)
                                            chartWindow.WindowState = WindowState.Normal;
                                        chartWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenChartWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                    break;
                            }
                            e.Handled = true;
                        }
                    }
                    else if (e.RightButton == MouseButtonState.Pressed)
                    {
                        // The right-button branches mirror the left-button ones, with the mode
                        // settings compared against the right button instead.
                        if (wtFactory.UserOptions.Options.ViewMarketInAnotherWindow == MouseClickEnum.MOUSE_RIGHT_BUTTON)
                        {
                            switch (((Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (mainWindow.GridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        GridWindow gridWindow = mainWindow.GridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (gridWindow.WindowState == WindowState.Minimized)
                                            gridWindow.WindowState = WindowState.Normal;
                                        gridWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenGridWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    break;
                                case "LADDER":
                                    if (mainWindow.LadderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        LadderWindow ladderWindow = mainWindow.LadderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (ladderWindow.WindowState == WindowState.Minimized)
                                            ladderWindow.WindowState = WindowState.Normal;
                                        ladderWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenLadderWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    break;
                                case "MULTIBET":
                                    if (mainWindow.MultiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        MultiBetWindow multiBetWindow = mainWindow.MultiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (multiBetWindow.WindowState == WindowState.Minimized)
                                            multiBetWindow.WindowState = WindowState.Normal;
                                        multiBetWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenMultiBetWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    break;
                                case "CHART":
                                    if (mainWindow.ChartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        ChartWindow chartWindow = mainWindow.ChartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (chartWindow.WindowState == WindowState.Minimized)
                                            chartWindow.WindowState = WindowState.Normal;
                                        chartWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenChartWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, null);
                                    break;
                            }
                            e.Handled = true;
                        }
                        else if (wtFactory.UserOptions.Options.ViewMarketInSameWindow == MouseClickEnum.MOUSE_RIGHT_BUTTON)
                        {
                            // The last markets window is closed here too, and a new window takes
                            // its captured position. A window that already exists for this market
                            // is only activated and keeps its own position.
                            mainWindow.MarketsWindows.LastOrDefault().Close();
                            switch (((Image)sender).Tag.ToString())
                            {
                                case "GRID":
                                    if (mainWindow.GridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        GridWindow gridWindow = mainWindow.GridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (gridWindow.WindowState == WindowState.Minimized)
                                            gridWindow.WindowState = WindowState.Normal;
                                        gridWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenGridWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                    break;
                                case "LADDER":
                                    if (mainWindow.LadderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        LadderWindow ladderWindow = mainWindow.LadderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (ladderWindow.WindowState == WindowState.Minimized)
                                            ladderWindow.WindowState = WindowState.Normal;
                                        ladderWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenLadderWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                    break;
                                case "MULTIBET":
                                    if (mainWindow.MultiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        MultiBetWindow multiBetWindow = mainWindow.MultiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (multiBetWindow.WindowState == WindowState.Minimized)
                                            multiBetWindow.WindowState = WindowState.Normal;
                                        multiBetWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenMultiBetWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                    break;
                                case "CHART":
                                    if (mainWindow.ChartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                                    {
                                        ChartWindow chartWindow = mainWindow.ChartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                        if (chartWindow.WindowState == WindowState.Minimized)
                                            chartWindow.WindowState = WindowState.Normal;
                                        chartWindow.Activate();
                                    }
                                    else
                                        mainWindow.OpenChartWindow(market, wtFactory.UserOptions.Options.ViewMarketActive, windowPosition);
                                    break;
                            }
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #region DRAG AND DROP

        /// <summary>
        /// Starts a move drag whose data is this control itself, so a drop target receives the
        /// MarketUserControl instance.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DoDragDrop does not return until the drag ends.
            DragDrop.DoDragDrop(this, this, DragDropEffects.Move);
        }

        /// <summary>
        /// Runs once after a single click when no qualifying double click has cancelled it, and
        /// passes the pending bet to the confirmation control.
        /// </summary>
        private void confirmBetTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is disabled first, so each armed click produces at most one tick.
                confirmBetTimer.IsEnabled = false;

                // The Tag is null when a double click has already placed the bet, so nothing is
                // shown then.
                if (confirmBetTimer.Tag != null)
                {
                    BetAux betAux = (BetAux)confirmBetTimer.Tag;
                    // The confirmation control receives the market, the prepared bet and the
                    // clicked cell's screen position.
                    userControlConfirmationBet.SetBet(market, betAux.Bet, betAux.Position);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }



        #endregion

        #endregion
    }
}
