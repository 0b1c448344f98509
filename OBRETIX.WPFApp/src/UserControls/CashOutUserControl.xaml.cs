/*
 * Hosts the stake picker and cash-out button shown inside trading windows, bound either to a whole
 * event or to a single market. The constructor binds the chosen event or market as DataContext,
 * subscribes market_PropertyChanged to relay stake edits upward, fills the list with the sorted
 * stakes from user options and selects the one matching options.Stake. Stake choices, whether from
 * list clicks, typed text, Enter, or NextStake and PreviousStake, end up in the shared
 * options.Stake, and in ladder and chart windows are also pushed to each selection of the market.
 * Cash-out clicks are debounced by lockCashOut, which a one-shot timer clears, and Closing
 * detaches the event handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBRETIX.Core.TO;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Lógica interna para CashOutUserControl.xaml
    /// </summary>
    public partial class CashOutUserControl : UserControl
    {
        /// <summary>
        /// Supplies the user stake list and options, the logger used by every catch block, and
        /// PlaceCashOut.
        /// </summary>
        Core.Factory wtFactory = null;
        /// <summary>
        /// When set, this is the DataContext and market holds its first market; otherwise market
        /// alone is bound.
        /// </summary>
        BetfairEvent betfairEvent = null;
        Market market = null;
        Options options = null;
        Window window = null;

   /// <summary>
   /// One-shot timer armed only by cashOut_MouseLeftButtonUp; its callback runs on a thread-pool
   /// thread and clears lockCashOut.
   /// </summary>
   Timer unlockTimer;
   /// <summary>
   /// True while a cash-out is inside its protection window; further clicks return at once until
   /// UnlockCallback resets it.
   /// </summary>
   bool lockCashOut;

        public CashOutUserControl(Core.Factory wtFactory, BetfairEvent bfEvent, Options options, Window window)
            : this(wtFactory, bfEvent, null, options, window)
        { }

        public CashOutUserControl(Core.Factory wtFactory, Market market, Options options, Window window)
            : this(wtFactory, null, market, options, window)
        { }

        /// <summary>
        /// Either bfEvent or market is expected, and the two public overloads pass null for the
        /// other. Any exception here, including one from an empty stake list, is logged and the
        /// control is left as far as it got.
        /// </summary>
        public CashOutUserControl(Core.Factory wtFactory, BetfairEvent bfEvent, Market market, Options options, Window window)
        {
            try
            {
                InitializeComponent();

                this.wtFactory = wtFactory;
                this.betfairEvent = bfEvent;
                this.market = market;
                this.options = options;
                this.window = window;
          

                // Maps StakeType to STAKE=0, LIABILITY=1, PROFIT=2, MIX=3 and any other value to 4.
                // ChangeStakeType applies the same mapping and must stay in step with it.
                stakesListBox.Tag = this.options.StakeType == StakeTypeEnum.STAKE ? 0 : (this.options.StakeType == StakeTypeEnum.LIABILITY ? 1 : (this.options.StakeType == StakeTypeEnum.PROFIT ? 2 : (this.options.StakeType == StakeTypeEnum.MIX ? 3 : 4)));
                // Created disarmed, with infinite due time and period, so it fires only after
                // Change is called.
                unlockTimer = new Timer(UnlockCallback, null, Timeout.Infinite, Timeout.Infinite);
                
              
                lockCashOut = false;
                // With an event, the event itself is bound, and both it and its first market are
                // observed so that stake edits on the market can be copied to the event.
                if (this.betfairEvent != null)
                {
                    this.DataContext = this.betfairEvent;
                    this.betfairEvent.PropertyChanged += market_PropertyChanged;

                    // Only the first market of the event is tracked for stake propagation and bet
                    // delay.
                    this.market = this.betfairEvent.Markets.FirstOrDefault();                    
                    this.market.PropertyChanged += market_PropertyChanged;                
                }
                else if(this.market != null)
                {
                    this.DataContext = this.market;
                    this.market.PropertyChanged += market_PropertyChanged;
                }
                // The list shows stakes in ascending order; every index lookup in this class sorts
                // the same way so indexes match the displayed items.
                stakesListBox.ItemsSource = this.wtFactory.UserOptions.Stakes.OrderBy(l => l);
                // In a ladder window that allows ladder stakes, the picker is hidden but still
                // kept in sync.
                if (this.window is LadderWindow && this.wtFactory.UserOptions.AllowLadderStakes) {
                    stakesStakePanel.Visibility = Visibility.Hidden;
                    stakesListBox.Visibility = Visibility.Hidden;
                }

                // IndexOf compares doubles exactly, so a stake of 10 matches 10.0 but not 9.999.
                // When options.Stake is not offered it is reset to the smallest stake; an empty
                // stake list makes First throw, which is logged below.
                int ind = this.wtFactory.UserOptions.Stakes.OrderBy(l => l).ToList().IndexOf(this.options.Stake);
                if (ind < 0) {
                    this.options.Stake = this.wtFactory.UserOptions.Stakes.OrderBy(l => l).First();
                    stakesListBox.SelectedIndex = 0;
                }
                else {
                    // Selecting raises stakesListBox_SelectionChanged, which fills the text box
                    // and, in ladder or chart windows, the selections.
                    stakesListBox.SelectedIndex = ind;
                }                
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Runs on every selection change, including those made by the constructor, NextStake,
        /// PreviousStake and the text box handlers. A change to index -1, used for a typed custom
        /// stake, only hides the options tab.
        /// </summary>
        private void stakesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (window is LadderWindow)
                    ((LadderWindow)window).HideOptionsTab();
                else if (window is MarketsWindow)
                    ((MarketsWindow)window).HideOptionsTab();
                else if (window is GridWindow)
                    ((GridWindow)window).HideOptionsTab();
                else if (window is MultiBetWindow)
                    ((MultiBetWindow)window).HideOptionsTab();
                else if (window is ChartWindow)
                    ((ChartWindow)window).HideOptionsTab();

                if (stakesListBox.SelectedIndex > -1)
                {
                    options.Stake = (double)stakesListBox.SelectedItem;

                    // Whole values show without decimals and others with two, e.g. 10 gives "10"
                    // and 2.5 gives "2.50"; N formats follow the current culture.
                    bool hasDecimals = !((options.Stake - Math.Truncate(options.Stake)) == 0);
                    stakeTextBox.Text = options.Stake.ToString(hasDecimals ? "N2" : "N0");

                    // Only ladder and chart windows copy the stake into each selection of the
                    // tracked market.
                    if (window is LadderWindow || window is ChartWindow)
                    {
                        if (this.market.Selections != null)
                        {
                            foreach (var selection in this.market.Selections)
                            {
                                selection.Stake = options.Stake;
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

        
        public void cashOut_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Once a cash-out starts, repeat clicks are ignored until the timer fires.
                if (lockCashOut)
                    return;
                lockCashOut = true;
                // The lock lasts 100 ms when protection is off, otherwise 3000 ms plus 1000 ms per
                // unit of the market's BetDelay, e.g. BetDelay 5 gives 8000 ms.
                unlockTimer.Change(wtFactory.UserOptions.NotProtectCashOut ? 100 : 3000 + 1000 * market.BetDelay, Timeout.Infinite);
                if (this.window is LadderWindow)
                    ((LadderWindow)window).HideOptionsTab();
                else if (this.window is MarketsWindow)
                    ((MarketsWindow)window).HideOptionsTab();
                else if (this.window is GridWindow)
                    ((GridWindow)window).HideOptionsTab();
                else if (this.window is MultiBetWindow)
                    ((MultiBetWindow)window).HideOptionsTab();

                // For an event, every one of its markets is cashed out; otherwise only the bound
                // market.
                List<Market> eventMarkets = null;
                if (this.betfairEvent != null)
                {
                    eventMarkets = betfairEvent.Markets.ToList();
                }
                else if (this.market != null)
                {
                    eventMarkets = new List<Market>() { this.market };
                }

                foreach (var mk in eventMarkets)
                {
                    // Each cash-out task is started without being awaited, so the loop does not
                    // wait for one market before the next and failures inside a task are not
                    // caught by this handler.
                    wtFactory.PlaceCashOut(mk).Forget();
                }             
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Shared by the event and market subscriptions: whenever AddStake or EditStake changes,
        /// the tracked market's value is copied onto the event so both stay equal. Without an event
        /// it does nothing.
        /// </summary>
        private void market_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("AddStake"))
            {
                if (this.betfairEvent != null)
                    this.betfairEvent.AddStake = this.market.AddStake;
            }
            else if (e.PropertyName.Equals("EditStake"))
            {
                if (this.betfairEvent != null)
                    this.betfairEvent.EditStake = this.market.EditStake;
            }
        }

        /// <summary>
        /// Clears the box so the user types a fresh amount; if it is left empty, the parse in
        /// LostFocus fails and the current stake is written back.
        /// </summary>
        private void stakeTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                stakeTextBox.Text = string.Empty;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Commits typed text: commas become dots before an invariant-culture parse, so "2,5" and
        /// "2.5" both give 2.5.
        /// </summary>
        private void stakeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                double newVal = 0;
                if (double.TryParse(stakeTextBox.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out newVal))
                {
                    // A value matching a listed stake is selected so SelectionChanged formats and
                    // applies it; any other value becomes a custom stake with no list selection.
                    int ind = this.wtFactory.UserOptions.Stakes.OrderBy(l => l).ToList().IndexOf(newVal);
                    if (ind < 0)
                    {
                        options.Stake = newVal;
                        // Clearing the selection stops the list from showing a stake other than
                        // the custom one; SelectionChanged skips its stake logic at index -1.
                        this.stakesListBox.SelectedIndex = -1;
                        if ((window is LadderWindow || window is ChartWindow) && this.market.Selections != null)
                        {
                            foreach (var selection in this.market.Selections)
                            {
                                selection.Stake = options.Stake;
                            }
                        }
                    }
                    else
                    {
                        this.stakesListBox.SelectedIndex = ind;
                    }
                }
                else
                {
                    // Unparsable text is replaced by the current stake, formatted the same way as
                    // in SelectionChanged.
                    bool hasDecimals = !((options.Stake - Math.Truncate(options.Stake)) == 0);
                    stakeTextBox.Text = options.Stake.ToString(hasDecimals ? "N2" : "N0");
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Enter applies the same commit logic as LostFocus, then moves focus away from the box.
        /// </summary>
        private void stakeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    double newVal = 0;
                    if (double.TryParse(stakeTextBox.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out newVal))
                    {

                        int ind = this.wtFactory.UserOptions.Stakes.OrderBy(l => l).ToList().IndexOf(newVal);
                        if (ind < 0)
                        {
                            options.Stake = newVal;
                            this.stakesListBox.SelectedIndex = -1;
                            if ((window is LadderWindow || window is ChartWindow) && this.market.Selections != null)
                            {
                                foreach (var selection in this.market.Selections)
                                {
                                    selection.Stake = options.Stake;
                                }
                            }
                        }
                        else
                        {
                            this.stakesListBox.SelectedIndex = ind;
                        }
                    }
                    else
                    {
                        bool hasDecimals = !((options.Stake - Math.Truncate(options.Stake)) == 0);
                        stakeTextBox.Text = options.Stake.ToString(hasDecimals ? "N2" : "N0");
                    }

                    stakeTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

                   /// <summary>
                   /// Runs on a thread-pool thread and only clears the flag, touching no UI
                   /// element.
                   /// </summary>
                   void UnlockCallback(object state)
        {
            lockCashOut = false;
        }

        /// <summary>
        /// Steps to the next larger listed stake; at the last item nothing changes, and from a
        /// custom stake at index -1 it selects the smallest. Setting SelectedIndex already raises
        /// SelectionChanged, which also sets options.Stake.
        /// </summary>
        public void NextStake()
        {
            try
            {
                if (stakesListBox.SelectedIndex + 1 < stakesListBox.Items.Count)
                {
                    stakesListBox.SelectedIndex = stakesListBox.SelectedIndex + 1;
                    options.Stake = (double)stakesListBox.SelectedItem;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Steps to the next smaller listed stake; at index 0, or with no selection after a custom
        /// stake, nothing changes.
        /// </summary>
        public void PreviousStake()
        {
            try
            {
                if (stakesListBox.SelectedIndex > 0)
                {
                    stakesListBox.SelectedIndex = stakesListBox.SelectedIndex - 1;
                    options.Stake = (double)stakesListBox.SelectedItem;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Recomputes the list's Tag from the current options.StakeType; the Tag is otherwise set
        /// only in the constructor, so callers run this after changing the stake type.
        /// </summary>
        public void ChangeStakeType()
        {
            try
            {
                stakesListBox.Tag = options.StakeType == StakeTypeEnum.STAKE ? 0 : (options.StakeType == StakeTypeEnum.LIABILITY ? 1 : (options.StakeType == StakeTypeEnum.PROFIT ? 2 : (options.StakeType == StakeTypeEnum.MIX ? 3 : 4)));
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Detaches market_PropertyChanged from the event and the market; until this runs, their
        /// handler lists keep this control reachable.
        /// </summary>
        public void Closing()
        {
            try
            {
                if (this.betfairEvent != null)
                {
                    this.betfairEvent.PropertyChanged -= market_PropertyChanged;
                }

                this.market.PropertyChanged -= market_PropertyChanged;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Moves keyboard focus out of the stake box, which lets stakeTextBox_LostFocus commit any
        /// typed value.
        /// </summary>
        public void LostFocusStake()
        {
            try
            {
                stakeTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
