using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core;
using OBRETIX.Core.TO;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// One runner's price ladder in a LadderWindow. A click on a back or lay price bets there, a
    /// click on an open stake lists the unmatched bets at that price for editing or cancelling,
    /// and a click on the price centres the ladder.
    /// </summary>
    public partial class LadderUserControl : UserControl
    {
        private LadderWindow ladderWindow;
        private Factory wtFactory;
        private Market market;
        private Selection selection;
        /// <summary>
        /// The window's copy of the options, shared by all its ladders.
        /// </summary>
        private Options options;
        /// <summary>
        /// The ladder rows, highest price first.
        /// </summary>
        private List<LadderInfo> rows;

        public LadderUserControl(LadderWindow ladderWindow, Factory wtFactory, Market market, Selection selection, Options options)
        {
            try
            {
                InitializeComponent();
                this.ladderWindow = ladderWindow;
                this.wtFactory = wtFactory;
                this.market = market;
                this.selection = selection;
                this.options = options;

                DataContext = this.selection;
                rows = this.selection.LadderData.Values.OrderByDescending(l => l.Odd).ToList();
                ladderDataGrid.ItemsSource = rows;

                // With ladder stakes allowed the cash-out bar hides its stakes, and each ladder
                // picks its runner's stake from LadderStakes instead.
                if (this.wtFactory.UserOptions.AllowLadderStakes && this.wtFactory.UserOptions.LadderStakes.Count > 0)
                {
                    stakesListBox.Visibility = Visibility.Visible;
                    stakesListBox.ItemsSource = this.wtFactory.UserOptions.LadderStakes.OrderBy(l => l);
                    stakesListBox.SelectedIndex = this.wtFactory.UserOptions.LadderStakes.OrderBy(l => l).ToList().IndexOf(this.selection.Stake);
                }

                this.selection.PropertyChanged += selection_PropertyChanged;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        public Selection Selection
        {
            get { return selection; }
        }

        /// <summary>
        /// Applies the row settings, the staking mode and the alert option, and centres the ladder.
        /// </summary>
        public void UpdateUI()
        {
            RefreshLadderConfigurations();
            ChangeStakeType();
            ChangeAlertMatches();
            CenterLadder().Forget();
        }

        public void RefreshLadderConfigurations()
        {
            try
            {
                ladderDataGrid.RowHeight = options.RowHeightLadder;
                ladderDataGrid.FontSize = options.FontSizeLadder;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        public void ChangeStakeType()
        {
            try
            {
                stakeTypeTextBlock.Text = options.StakeType.ToString();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// The Odd cells show the volume just matched at their price while the grid's Tag is true.
        /// </summary>
        public void ChangeAlertMatches()
        {
            ladderDataGrid.Tag = options.HasLadderAlertMatches;
        }

        /// <summary>
        /// Scrolls the last traded price, or the runner's mid price when nothing has traded, to the
        /// middle of the view. The grid scrolls by rows, so the offset is a row index.
        /// </summary>
        public async Task CenterLadder()
        {
            try
            {
                await Dispatcher.InvokeAsync(() =>
                {
                    Border border = VisualTreeHelper.GetChildrenCount(ladderDataGrid) > 0 ? VisualTreeHelper.GetChild(ladderDataGrid, 0) as Border : null;
                    ScrollViewer sv = border != null ? VisualTreeHelper.GetChild(border, 0) as ScrollViewer : null;
                    if (sv != null)
                    {
                        double odd = selection.LastPriceMatched.HasValue ? selection.LastPriceMatched.Value : selection.LadderAutoCenterOdd;
                        int index = rows.FindIndex(l => l.Odd == odd);
                        if (index >= 0)
                        {
                            sv.ScrollToVerticalOffset(index - Math.Truncate(sv.ViewportHeight / 2));
                        }
                    }
                }, DispatcherPriority.Loaded);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Applies the saved visibility and display order of every column, as
        /// selectionsDataGrid_Loaded does in the grid window, and ticks the columns menu to match.
        /// </summary>
        public void ladderDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < wtFactory.UserOptions.LadderColumns.Count; i++)
                {
                    ladderDataGrid.Columns[i].Visibility = wtFactory.UserOptions.LadderColumns[i];
                    ladderDataGrid.Columns[i].DisplayIndex = wtFactory.UserOptions.LadderColumnsOrder[i];
                    ((CheckBox)columnsPanel.Children[i]).IsChecked = wtFactory.UserOptions.LadderColumns[i] == Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        public void ShowColumn(int index)
        {
            ladderDataGrid.Columns[index].Visibility = Visibility.Visible;
            ((CheckBox)columnsPanel.Children[index]).IsChecked = true;
        }

        public void HideColumn(int index)
        {
            ladderDataGrid.Columns[index].Visibility = Visibility.Collapsed;
            ((CheckBox)columnsPanel.Children[index]).IsChecked = false;
        }

        /// <summary>
        /// Re-reads the defaults that LadderWindow.ResetLadders has just written.
        /// </summary>
        public void Reset()
        {
            ladderDataGrid_Loaded(null, null);
            UpdateUI();
        }

        public void Closing()
        {
            selection.PropertyChanged -= selection_PropertyChanged;
        }

        private void selection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The mid price moves with the prices; the ladder follows it when auto centring is on.
            if (e.PropertyName.Equals("LadderAutoCenterOdd") && options.HasAutoCenterLadders)
            {
                CenterLadder().Forget();
            }
        }

        private void ladderDataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                for (int i = 0; i < wtFactory.UserOptions.LadderColumnsOrder.Count; i++)
                {
                    wtFactory.UserOptions.LadderColumnsOrder[i] = ladderDataGrid.Columns[i].DisplayIndex;
                }
                // The other ladders of the window take the new order too.
                ladderWindow.ReOrderColumns();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Click, not Checked, so that ShowColumn and HideColumn can tick the boxes without
        /// coming back here.
        /// </summary>
        private void columnCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            int index = Convert.ToInt32(checkBox.Tag);
            if (checkBox.IsChecked == true)
            {
                ladderWindow.AddColumn(index);
            }
            else
            {
                ladderWindow.RemoveColumns(index);
            }
        }

        private void resetColumns_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            columnsCheckBox.IsChecked = false;
            ladderWindow.ResetLadders();
        }

        private void stakesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (stakesListBox.SelectedIndex > -1)
            {
                selection.Stake = (double)stakesListBox.SelectedItem;
            }
        }

        /// <summary>
        /// Cells are wired through the cell style, so sender is the DataGridCell and its
        /// DataContext the row's LadderInfo. Dispatch goes by the column Header.
        /// </summary>
        private void ladderDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ladderWindow.HideOptionsTab();
                ladderWindow.LostFocusStake();
                DataGridCell cell = sender as DataGridCell;
                if (cell != null && cell.DataContext is LadderInfo)
                {
                    LadderInfo ladderInfo = (LadderInfo)cell.DataContext;
                    switch (cell.Column.Header.ToString())
                    {
                        case "Back":
                        case "InvertedBack":
                            PlaceBet(Side.BACK, ladderInfo.Odd, cell, e.ClickCount);
                            break;

                        case "Lay":
                        case "InvertedLay":
                            PlaceBet(Side.LAY, ladderInfo.Odd, cell, e.ClickCount);
                            break;

                        // The open stakes at a price list that price's unmatched bets in the
                        // window's bets popup, where they are edited or cancelled.
                        case "BackStakes":
                        case "LayStakes":
                        case "AllStakes":
                            string header = cell.Column.Header.ToString();
                            List<Bet> bets = market.UnmatchedBets.Where(l => l.SelectionId == selection.Id && l.Handicap == selection.Handicap && l.Odd.Equals(ladderInfo.Odd)
                                && (header == "AllStakes" || l.Side == (header == "BackStakes" ? Side.BACK : Side.LAY))).ToList();
                            if (bets.Count > 0)
                            {
                                ladderWindow.OpenBetsPopup(bets, cell.PointToScreen(new Point(0, 0)));
                            }
                            break;

                        case "Odd":
                            CenterLadder().Forget();
                            break;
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
        /// The stake rules of the chart window's ladder: in PROFIT or MIX mode a back wins the
        /// runner's stake, in LIABILITY or MIX mode a lay risks it; otherwise the stake is bet as
        /// it is. With confirmation on, a first press opens the window's confirmation at the cell
        /// and a second one, if double-click bets are allowed, places the bet at once.
        /// </summary>
        private void PlaceBet(Side side, double odd, DataGridCell cell, int clickCount)
        {
            bool divide = side == Side.BACK ? options.StakeType == StakeTypeEnum.PROFIT || options.StakeType == StakeTypeEnum.MIX
                : options.StakeType == StakeTypeEnum.LIABILITY || options.StakeType == StakeTypeEnum.MIX;
            double stake = divide ? selection.Stake / (odd - 1) : selection.Stake;
            Bet bet = new Bet(string.Empty, market.SportId, market.EventId, market.Id, selection.Id, selection.Name, selection.Handicap, side, odd, Math.Round(stake, 2), DateTime.Now);
            if (options.HasTickOffset)
            {
                bet.TickOffset = new BetAuto(AutoTypeEnum.TickOffset, options.TickOffsetValue, options.HasTOHedge, options.HasTOStake);
            }
            if (options.HasStopLoss)
            {
                bet.StopLoss = new BetAuto(AutoTypeEnum.StopLoss, options.StopLossValue, options.HasSLHedge, options.HasSLStake);
                bet.StopLoss.Trailing = options.HasTrailingStop;
            }

            if (options.HasConfirmationBet && market.IsActive)
            {
                if (clickCount == 1)
                {
                    ladderWindow.OpenConfirmationBet(bet, cell.PointToScreen(new Point(0, 0)));
                }
                else if (wtFactory.UserOptions.HasConfirmDoubleClickBet)
                {
                    if (ladderWindow.ConfirmationBetIsOpen())
                    {
                        ladderWindow.CloseConfirmationBet();
                    }
                    wtFactory.PlaceBet(market, new List<Bet> { bet }).Forget();
                }
            }
            else
            {
                wtFactory.PlaceBet(market, new List<Bet> { bet }).Forget();
            }
        }
    }
}
