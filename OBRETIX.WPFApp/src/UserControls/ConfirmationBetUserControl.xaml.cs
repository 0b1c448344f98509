/*
 * A popup for confirming a single bet before it is placed. SetBet stores the market and bet, fills
 * the header, makes the bet the DataContext, opens the popup at a given point and subscribes to
 * the bet's PropertyChanged, so edits of odd or stake recompute what-if profits on the market's
 * selections. The odd can be typed or stepped with up and down buttons: each path parses the text
 * culture-independently, adjusts it to a valid value and writes the formatted result back. Submit,
 * the close button and Close all unsubscribe and hide the popup, and submit also hands the bet to
 * the factory. The confirmation checkbox is mirrored into the user options and into the
 * OptionsUserControl's own checkbox.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using System.ComponentModel;
using OBRETIX.BetfairAPI.TO;
using System.Globalization;
using System.Reflection;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Interaction logic for ConfirmationBetUserControl.xaml
    /// </summary>
    public partial class ConfirmationBetUserControl : UserControl
    {
        private Factory wtFactory;
        /// <summary>
        /// Market and bet stay null until SetBet runs, and every handler below dereferences them,
        /// so SetBet must come before any other use of the popup.
        /// </summary>
        private Market market;
        private Bet bet;
        /// <summary>
        /// Refers to a OptionsUserControl object that refers
        /// to the current OptionsUserControl instance
        /// in the SplitDayView
        /// </summary>
        private OptionsUserControl uc;


        /// <summary>
        /// Read-only view of the popup state; the only place that opens the popup is SetBet.
        /// </summary>
        public Boolean IsOpen
        {
            get { return confirmationBetPopup.IsOpen; }
        }

        /// <summary>
        /// A class constructor that receives one Factory object
        /// to initialize the internal factory reference
        /// </summary>
        /// <param name="wtFactory">Factory reference</param>
        public ConfirmationBetUserControl(Factory wtFactory, OptionsUserControl uc)
        {
            this.InitializeComponent();
            this.wtFactory = wtFactory;
            this.uc = uc;

            // An empty Bet gives the XAML bindings a source before the first SetBet replaces it.
            this.DataContext = new Bet(String.Empty);
        }

        /// <summary>
        /// This method receives a market and a bet 
        /// that will be the DataSource of the controls
        /// in this user control and opens it at the position
        /// sent to this method
        /// </summary>
        /// <param name="market">Market that refers the bet</param>
        /// <param name="bet">Bet to be confirmed</param>
        /// <param name="position">Position that the popup will appear</param>
        public void SetBet(Market market, Bet bet, Point position)
        {
            try
            {
                this.market = market;
                this.bet = bet;
                
                // Paired with the unsubscriptions in close, submit and Close, so what-if updates
                // run only while this bet is shown.
                bet.PropertyChanged += Bet_PropertyChanged;

                // The icon resource is picked by the market's event type id, e.g. EventTypeId 7
                // loads ws7.png.
                BitmapImage eventImageBitmap = new BitmapImage(new Uri(String.Format("pack://application:,,,/Velnotix;component/Resources/ws{0}.png",
                this.market.EventTypeId)));

                eventImage.Source = eventImageBitmap;
                eventImageBitmap.Freeze();

                eventNameTextBlock.Text = this.market.EventName;
                marketTypeTextBlock.Text = this.market.Name;
                eventHourTextBlock.Text = String.Format(" - {0}",this.market.Hour);

                oddTextBox.Text = bet.OddText;
                
                this.DataContext = this.bet;
                
                // The popup opens 240 px left of and 1 px below the given point, e.g. point (500,
                // 300) gives offsets (260, 301).
                this.confirmationBetPopup.HorizontalOffset = position.X - 240;
                this.confirmationBetPopup.VerticalOffset = position.Y + 1;
                this.confirmationBetPopup.IsOpen = true;

                // The confirmation box is checked on every open; if this changes its value, the
                // Checked handler also writes true to the options and the options panel.
                this.confirmationBetCheckBox.IsChecked = true;
                // Seeded from the stored setting; a change here raises the Checked or Unchecked
                // handler, which writes the same value back.
                this.confirmationBetDoubleClickCheckBox.IsChecked = this.wtFactory.UserOptions.HasConfirmDoubleClickBet;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Recomputes what-if figures for non-line markets whenever Odd or Stake changes; line
        /// markets and other properties are ignored. Example, back bet at odd 3.0 and stake 10: the
        /// matched selection gets WhatIfProfit = Profit + 20 and WhatIfProfitLose = ProfitIfLose -
        /// 10, and a lay bet flips both signs.
        /// </summary>
        private void Bet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("Odd") || e.PropertyName.Equals("Stake"))
                {
                    if (!market.IsLine)
                    {
                        foreach (Selection selection in market.Selections)
                        {
                            // Id and Handicap must both match, so a selection with the same id but
                            // another handicap is handled as a different runner.
                            if (selection.Id == bet.SelectionId && selection.Handicap == bet.Handicap)
                            {
                                double profit = (bet.Odd - 1) * bet.Stake;
                                selection.WhatIfProfit = selection.Profit + (bet.Side == Side.BACK ? profit : -profit);
                                selection.WhatIfProfitLose = selection.ProfitIfLose + (bet.Side == Side.BACK ? -bet.Stake : bet.Stake);
                                selection.ShowWhatIf = true;
                            }
                            else if (market.NumberWinners == 1)
                            {
                                selection.WhatIfProfit = selection.Profit + (bet.Side == Side.BACK ? -bet.Stake : bet.Stake);
                                selection.WhatIfProfitLose = selection.ProfitIfLose + (bet.Side == Side.BACK ? -bet.Stake : bet.Stake);
                                selection.ShowWhatIf = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Dismisses without placing the bet, but still saves the checkbox state; a null IsChecked
        /// counts as false.
        /// </summary>
        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bet.PropertyChanged -= Bet_PropertyChanged;
            confirmationBetPopup.IsOpen = false;
            wtFactory.UserOptions.Options.HasConfirmationBet = (this.confirmationBetCheckBox.IsChecked.GetValueOrDefault() ? true : false);
            uc.confirmationBetCheckBox.IsChecked= (this.confirmationBetCheckBox.IsChecked.GetValueOrDefault() ? true : false);
            e.Handled = true;
        }

        private void submit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Commits any odd still being typed before the bet is sent; the handler ignores its
            // arguments, so they can be null.
            oddTextBox_LostFocus(oddTextBox, null);
            bet.PropertyChanged -= Bet_PropertyChanged;
            confirmationBetPopup.IsOpen = false;
            // Placement is not awaited: the popup is already closed and any failure is not seen by
            // this control.
            wtFactory.PlaceBet(market, new List<Bet> { bet }).Forget();
            wtFactory.UserOptions.Options.HasConfirmationBet = (this.confirmationBetCheckBox.IsChecked.GetValueOrDefault() ? true : false);
            uc.confirmationBetCheckBox.IsChecked = (this.confirmationBetCheckBox.IsChecked.GetValueOrDefault() ? true : false);
            // The key handlers call this with null arguments, hence the guard.
            if (e != null)
            {
                e.Handled = true;
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Thumb drags move the popup by the same change, so the popup follows the mouse.
            popupThumb.DragDelta += (se, ev) =>
            {
                confirmationBetPopup.HorizontalOffset += ev.HorizontalChange;
                confirmationBetPopup.VerticalOffset += ev.VerticalChange;
            };
        }

        private void title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Re-raises the title's mouse-down on the thumb, so the thumb's drag handling can move
            // the popup from the title.
            this.popupThumb.RaiseEvent(e);
        }

        private void oddTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter in the odd box submits the bet, just as clicking submit does.
                if (e.Key.Equals(Key.Return))
                {
                    submit_MouseLeftButtonDown(null, null);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void editBetStakeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter in the stake box also submits.
                if (e.Key.Equals(Key.Return))
                {
                    submit_MouseLeftButtonDown(null, null);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void confirmationBetCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.wtFactory.UserOptions.Options.HasConfirmationBet = true;
                // The options panel and its checkbox may be absent, so they are checked for null
                // before mirroring.
                if (this.uc != null && this.uc.confirmationBetCheckBox != null)
                {
                    this.uc.confirmationBetCheckBox.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void confirmationBetCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.wtFactory.UserOptions.Options.HasConfirmationBet = false;
                if (this.uc != null && this.uc.confirmationBetCheckBox != null)
                {
                    this.uc.confirmationBetCheckBox.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void oddTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                double odd = 0d;
                // Commas are turned into dots and parsed with the invariant culture, so both "2,5"
                // and "2.5" give 2.5; unparsable text leaves the bet and the text unchanged.
                if (Double.TryParse(oddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out odd))
                {
                    if (!market.IsLine)
                    {
                        // For price markets the parsed value goes through Tool.GetRealOdd, and the
                        // text is rewritten from bet.OddText so it shows what was stored.
                        bet.Odd = Tool.GetRealOdd(odd);
                        oddTextBox.Text = bet.OddText;
                    }
                    else
                    {
                        // For line markets an in-range value is moved down to the nearest step at
                        // or below it, counting down from the maximum. Example: min 0.5, max 10.5,
                        // interval 1, typed 3.2: the loop tries 10.5, 9.5 and so on down to 2.5,
                        // which is stored.
                        if (odd >= market.Description.LineRangeInfo.MinUnitValue && odd <= market.Description.LineRangeInfo.MaxUnitValue)
                        {
                            double closest = 0, highestLine = market.Description.LineRangeInfo.MaxUnitValue;
                            while (highestLine >= market.Description.LineRangeInfo.MinUnitValue)
                            {
                                if (highestLine <= odd)
                                {
                                    closest = highestLine;
                                    break;
                                }
                                highestLine -= market.Description.LineRangeInfo.Interval;
                            }
                            bet.Odd = closest;
                            oddTextBox.Text = bet.OddText;
                        }
                        else
                        {
                            // A value outside the line range falls back to the minimum rather than
                            // being rejected.
                            bet.Odd = market.Description.LineRangeInfo.MinUnitValue;
                            oddTextBox.Text = bet.OddText;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void oddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double odd = 0d;
                if (Double.TryParse(oddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out odd))
                {
                    if (!market.IsLine)
                    {
                        // Steps one increment up from the GetRealOdd value of the typed text.
                        bet.Odd = Tool.GetOdd(Tool.GetRealOdd(odd), 1);
                        oddTextBox.Text = bet.OddText;
                    }
                    else
                    {
                        // For line markets the step starts from the typed text, not a snapped
                        // value, e.g. 3.2 with interval 1 gives 4.2; a result above the maximum
                        // keeps the current bet.Odd.
                        double odd2 = odd + market.Description.LineRangeInfo.Interval;
                        bet.Odd = odd2 <= market.Description.LineRangeInfo.MaxUnitValue ? odd2 : bet.Odd;
                        oddTextBox.Text = bet.OddText;
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void oddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double odd = 0d;
                if (Double.TryParse(oddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out odd))
                {
                    if (!market.IsLine)
                    {
                        bet.Odd = Tool.GetOdd(Tool.GetRealOdd(odd), -1);
                        oddTextBox.Text = bet.OddText;
                    }
                    else
                    {
                        // Mirror of the up step: a result below the minimum keeps the current
                        // bet.Odd.
                        double odd2 = odd - market.Description.LineRangeInfo.Interval;
                        bet.Odd = odd2 >= market.Description.LineRangeInfo.MinUnitValue ? odd2 : bet.Odd;
                        oddTextBox.Text = bet.OddText;
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void confirmationBetDoubleClickCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // This setting is written on UserOptions itself, whereas HasConfirmationBet is
                // written on UserOptions.Options.
                this.wtFactory.UserOptions.HasConfirmDoubleClickBet = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void confirmationBetDoubleClickCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.wtFactory.UserOptions.HasConfirmDoubleClickBet = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Public way to hide the popup: it unsubscribes but neither places the bet nor saves the
        /// checkbox state, unlike the close and submit buttons.
        /// </summary>
        public void Close()
        {
            try
            {
                bet.PropertyChanged -= Bet_PropertyChanged;
                confirmationBetPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodInfo.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodInfo.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
