/*
 * Shows one market's bets (the control binds to the Market) and lets the user edit, cancel or
 * cancel all unmatched bets through a popup editor. Clicking an edit cell stores the clicked bet
 * in currentBet, fills the popup with the bet's selection name, stake and odd, and opens the popup
 * beside that row. It also records the popup position and the window's screen origin, so that
 * calculatePositionPopUp can move the popup when the host window moves. Confirming by mouse or
 * Enter compares the typed stake and odd with currentBet and sends cancel and/or place requests
 * through the Factory, so the edit click must come before any confirm. Each method wraps its work
 * in a try/catch that logs exceptions under the class and method name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using Point = System.Windows.Point;

namespace OBRETIX.WPFApp.UserControls
{
    public partial class BetsUserControl : UserControl
    {
        /// <summary>
        /// Factory used for cancel and place requests and for the logger in every catch block.
        /// </summary>
        private Factory wtFactory;
        /// <summary>
        /// Market whose bets are shown and which is passed with every cancel or place call.
        /// </summary>
        private Market market;
        /// <summary>
        /// Bet picked by the last edit click; both confirm paths read its odd, stake, side and
        /// identifiers.
        /// </summary>
        private Bet currentBet;
        private Window window;
        private DataGridCell dtgCellClick;

        /// <summary>
        /// Screen position of the popup; calculatePositionPopUp shifts it by the window's movement.
        /// </summary>
        private Point popUpPosition;
        /// <summary>
        /// Window's screen origin at the last placement, used as the baseline for measuring window
        /// movement.
        /// </summary>
        private Point windowPositionInit;

        public BetsUserControl(Factory wtFactory, Market market, Window win)
        {
            try
            {
                InitializeComponent();

                this.wtFactory = wtFactory;
                this.market = market;
                this.window = win;
            }
            catch (Exception ex)
            {
                // The log key is the declaring type's full name, a space, then the method name.
                this.wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + 
                    MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Bindings in the XAML resolve against the market, including the unmatched bets
                // grid.
                this.DataContext = this.market;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " +
                    MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void unmatchedBetsEditDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only cells whose row holds a Bet open the editor, but the click is marked
                // handled either way.
                if (((DataGridCell)sender).DataContext != null &&
                    ((DataGridCell)sender).DataContext is Bet)
                {
                    this.currentBet = (Bet)((DataGridCell)sender).DataContext;
                    editBetNameTextBlock.Text = this.currentBet.SelectionName;
                    editBetStakeTextBox.Text = this.currentBet.StakeText;
                    // The stake box and odd border get one color for BACK bets and another for
                    // every other side.
                    editBetStakeTextBox.BorderBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom(currentBet.Side == Side.BACK ?
                        "#78B6E3" : "#F498AA"));
                    editBetOddBorder.BorderBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom(currentBet.Side == Side.BACK ?
                        "#78B6E3" : "#F498AA"));
                    oddTextBox.Text = this.currentBet.OddText;

                    // The popup's left edge follows the grid's left screen edge and its top
                    // follows the clicked cell. For example, a grid at screen X 300 and a cell at
                    // Y 520 give offsets (300, 520).
                    Point screenPoint = (sender as DataGridCell).PointToScreen(new Point(0, 0));
                    Point tbPoint = this.unmatchedBetsDataGrid.PointToScreen(new Point(0, 0));

                    systemErrorPopup.HorizontalOffset = tbPoint.X;
                    systemErrorPopup.VerticalOffset = screenPoint.Y;
                    systemErrorPopup.IsOpen = true;

                    // Saved with the window origin so later window moves can be applied as an
                    // offset, not by measuring the cell again.
                    this.popUpPosition = new Point(tbPoint.X, screenPoint.Y);
                    this.windowPositionInit = window.PointToScreen(new Point(0, 0));
                    this.dtgCellClick = (sender as DataGridCell);
                }

                // Marking the routed event handled keeps it from bubbling on to parent elements.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " +
                    MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Meant to be called by the host window when it moves. While the popup is open, it adds
        /// the window's movement since the last call to the stored popup position. For example, a
        /// window origin that moves from (100, 50) to (130, 40) takes a popup at (300, 520) to
        /// (330, 510).
        /// </summary>
        public void calculatePositionPopUp(Window win)
        {
            try
            {
                if (systemErrorPopup.IsOpen)
                {
                    // Only a changed origin shifts the stored position; the offsets below are
                    // reapplied in every case.
                    if (win.PointToScreen(new Point(0, 0)).X != this.windowPositionInit.X ||
                        win.PointToScreen(new Point(0, 0)).Y != this.windowPositionInit.Y)
                    {
                        this.popUpPosition.X = popUpPosition.X -
                            (this.windowPositionInit.X - win.PointToScreen(new Point(0, 0)).X);
                        this.popUpPosition.Y = popUpPosition.Y -
                            (this.windowPositionInit.Y - win.PointToScreen(new Point(0, 0)).Y);
                    }

                        systemErrorPopup.HorizontalOffset = popUpPosition.X;
                        systemErrorPopup.VerticalOffset = popUpPosition.Y;
                        // Resetting the baseline means the next call applies only movement made
                        // after this one.
                        this.windowPositionInit = win.PointToScreen(new Point(0, 0));
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " +
                    MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Cancels the single bet in the clicked row and waits for it, then closes the editor popup
        /// whether or not the row held a Bet.
        /// </summary>
        private async void unmatchedBetsDeleteDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (((DataGridCell)sender).DataContext != null &&
                    ((DataGridCell)sender).DataContext is Bet)
                {
                    Bet currentBet = (Bet)((DataGridCell)sender).DataContext;
                    await this.wtFactory.CancelBets(this.market, new System.Collections.Generic.List<Bet> { currentBet });
                }

                this.systemErrorPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " +
                    MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Applies the edit from the popup. Commas are turned into dots so either decimal separator
        /// parses under the invariant culture. A stake that is not positive or does not parse sends
        /// nothing, but the popup still closes.
        /// </summary>
        private void editBetConfirm_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double stake = 0.0;
                if (double.TryParse(editBetStakeTextBox.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out stake) && stake > 0)
                {
                    // A non-numeric odd throws here, which skips the closing steps below and sends
                    // the exception to the log.
                    var pr = Convert.ToDouble(oddTextBox.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                    // A changed odd builds a replacement bet with the full new stake at the new
                    // odd, links it to the original through NewBetId, and then starts both a
                    // cancel and a place for it without awaiting either task.
                    if (this.currentBet.Odd != pr)
                    {
                        Bet newBet = new Bet(string.Empty, this.currentBet.SportId, this.currentBet.EventId,
                            this.currentBet.MarketId, this.currentBet.SelectionId, this.currentBet.SelectionName,
                            this.currentBet.Handicap, this.currentBet.Side, pr, Math.Round(stake, 2));

                        newBet.NewBetId = currentBet.Id;
                        wtFactory.CancelBets(market, new System.Collections.Generic.List<Bet> { newBet }).Forget();
                        wtFactory.PlaceBet(market, new System.Collections.Generic.List<Bet> { newBet }).Forget();
                    }
                    else if (stake > this.currentBet.Stake)
                    {
                        double newStake = stake - this.currentBet.Stake;

                        Bet newBet = new Bet(string.Empty, this.currentBet.SportId, this.currentBet.EventId,
                            this.currentBet.MarketId, this.currentBet.SelectionId, this.currentBet.SelectionName,
                            this.currentBet.Handicap, this.currentBet.Side, pr, Math.Round(newStake, 2));

                        wtFactory.PlaceBet(market, new System.Collections.Generic.List<Bet> { newBet }).Forget();
                    }
                    else if (stake < this.currentBet.Stake)
                    {
                        Bet newBet = new Bet(string.Empty, this.currentBet.SportId, this.currentBet.EventId,
                            this.currentBet.MarketId, this.currentBet.SelectionId, this.currentBet.SelectionName,
                            this.currentBet.Handicap, this.currentBet.Side, pr, Math.Round(stake, 2));

                        newBet.NewBetId = currentBet.Id;
                        wtFactory.CancelBets(market, new System.Collections.Generic.List<Bet> { newBet }).Forget();
                        wtFactory.PlaceBet(market, new System.Collections.Generic.List<Bet> { newBet }).Forget();
                    }
                }

                // The grid margin is set back to zero on both the confirm and the cancel path.
                this.unmatchedBetsDataGrid.Margin = new Thickness(0, 0, 0, 0);
                this.systemErrorPopup.IsOpen = false;

                e.Handled = true;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " +
                    MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Closes the editor without sending anything; currentBet keeps the last clicked bet.
        /// </summary>
        private void editBetCancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.unmatchedBetsDataGrid.Margin = new Thickness(0, 0, 0, 0);
                e.Handled = true;
                this.systemErrorPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " +
                    MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Cancels every unmatched bet at once. ToList passes a snapshot of the collection as it is
        /// at the moment of the call.
        /// </summary>
        private async void deleteAllUnMatchedBets_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                await wtFactory.CancelBets(this.market, this.market.UnmatchedBets.ToList());
                e.Handled = true;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " +
                    MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// The Enter key repeats the confirm logic of editBetConfirm_MouseLeftButtonUp, so the two
        /// must be changed together. Other keys pass through unhandled.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    double stake = 0.0;
                    if (double.TryParse(editBetStakeTextBox.Text.Replace(",", "."), NumberStyles.Any,
                        CultureInfo.InvariantCulture, out stake) && stake > 0)
                    {
                        var pr = Convert.ToDouble(oddTextBox.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                        if (this.currentBet.Odd != pr)
                        {
                            Bet newBet = new Bet(string.Empty, this.currentBet.SportId, this.currentBet.EventId,
                                this.currentBet.MarketId, this.currentBet.SelectionId, this.currentBet.SelectionName,
                                this.currentBet.Handicap, this.currentBet.Side, pr, Math.Round(stake, 2));

                            newBet.NewBetId = currentBet.Id;
                            wtFactory.CancelBets(market, new System.Collections.Generic.List<Bet> { newBet }).Forget();
                            wtFactory.PlaceBet(market, new System.Collections.Generic.List<Bet> { newBet }).Forget();
                        }
                        else if (stake > this.currentBet.Stake)
                        {
                            double newStake = stake - this.currentBet.Stake;

                            Bet newBet = new Bet(string.Empty, this.currentBet.SportId, this.currentBet.EventId,
                                this.currentBet.MarketId, this.currentBet.SelectionId, this.currentBet.SelectionName,
                                this.currentBet.Handicap, this.currentBet.Side, pr, Math.Round(newStake, 2));

                            wtFactory.PlaceBet(market, new System.Collections.Generic.List<Bet> { newBet }).Forget();
                        }
                        else if (stake < this.currentBet.Stake)
                        {
                            Bet newBet = new Bet(string.Empty, this.currentBet.SportId, this.currentBet.EventId,
                                this.currentBet.MarketId, this.currentBet.SelectionId, this.currentBet.SelectionName,
                                this.currentBet.Handicap, this.currentBet.Side, pr, Math.Round(stake, 2));

                            newBet.NewBetId = currentBet.Id;
                            wtFactory.CancelBets(market, new System.Collections.Generic.List<Bet> { newBet }).Forget();
                            wtFactory.PlaceBet(market, new System.Collections.Generic.List<Bet> { newBet }).Forget();
                        }
                    }

                    this.unmatchedBetsDataGrid.Margin = new Thickness(0, 0, 0, 0);
                    this.systemErrorPopup.IsOpen = false;

                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " +
                    MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Rewrites a parsable odd in normalized form by passing it through Tool.GetRealOdd and
        /// Tool.OddText. Unparsable text is left as typed.
        /// </summary>
        private void oddTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                double nbd = 0.0;
                if (double.TryParse(oddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any,
                    CultureInfo.InvariantCulture, out nbd))
                {
                    var odd = Tool.GetRealOdd(nbd);
                    oddTextBox.Text = Tool.OddText(odd);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " +
                    MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Normalizes the typed odd and moves it one step up through Tool.GetOdd. Unparsable text
        /// is left unchanged, but the click is still handled.
        /// </summary>
        private void oddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double nbd = 0.0;
                if (double.TryParse(oddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any,
                    CultureInfo.InvariantCulture, out nbd))
                {
                    var odd = Tool.GetOdd(Tool.GetRealOdd(nbd), 1);
                    oddTextBox.Text = Tool.OddText(odd);
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " +
                    MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same as oddUp, but moves the odd one step down.
        /// </summary>
        private void oddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double nbd = 0.0;
                if (double.TryParse(oddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any,
                    CultureInfo.InvariantCulture, out nbd))
                {
                    var odd = Tool.GetOdd(Tool.GetRealOdd(nbd), -1);
                    oddTextBox.Text = Tool.OddText(odd);
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " +
                    MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
