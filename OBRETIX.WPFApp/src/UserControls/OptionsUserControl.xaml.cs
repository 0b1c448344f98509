/*
 * Provides an options panel that edits one window's Options object and also lets the user queue
 * scheduled bets for a market. The constructors pick the market, either an event's first market or
 * a given one. They also adapt which panels show to the host window's runtime type, and force
 * persistence and stake type to values the market allows. UserControl_Loaded then copies Options
 * into the controls. From then on, each checkbox, radio button and arrow handler writes straight
 * back into Options. Several of them also mirror flags onto the market, the event or the factory's
 * global user options, and ask the host window to refresh. The scheduled-bet form checks entry,
 * exit and stop odds and appends a Bet to wtFactory.ScheduleBets, while RefreshChart downloads and
 * shows a runner's price chart.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using System.Globalization;
using WT.Util;
using OBRETIX.WPFApp.Strings;
using OBRETIX.WPFApp;
using System.Reflection;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Interaction logic for OptionsUserControl.xaml
    /// </summary>
    public partial class OptionsUserControl : UserControl
    {
        #region Variables

        /// <summary>
        /// Host main window; used here only to show message windows when placeButton_Click rejects
        /// the entered odds.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Source of the logger, the global user options (fill-or-kill, commission) and the
        /// ScheduleBets list that placed scheduled bets are appended to.
        /// </summary>
        private Factory wtFactory;
        /// <summary>
        /// Per-window settings that nearly every handler reads and writes; the constructor may
        /// rewrite PersistenceType and StakeType before UserControl_Loaded copies them into the
        /// controls.
        /// </summary>
        private Options options;
        /// <summary>
        /// Backing field of IsActiveChart; starts false.
        /// </summary>
        private bool isActiveChart = false;
        /// <summary>
        /// Market the panel works on, taken from the event's first market or from the market
        /// argument, and also used as DataContext; null when the given event has no markets.
        /// </summary>
        private Market market;
        /// <summary>
        /// Event given to the event constructor; its tick-offset and stop-loss flags are kept equal
        /// to Options alongside the market's flags.
        /// </summary>
        private BetfairEvent bfEvent;
        /// <summary>
        /// Host window; its runtime type (LadderWindow, ChartWindow, GridWindow, MultiBetWindow,
        /// MarketsWindow or other) decides the layout and which window method receives refresh
        /// calls.
        /// </summary>
        private Window window;

        /// <summary>
        /// Wraps isActiveChart; the setter writes only when the value differs and raises no change
        /// notification.
        /// </summary>
        public bool IsActiveChart
        {
            get
            {
                return isActiveChart;
            }

            set
            {
                if (isActiveChart != value)
                {
                    this.isActiveChart = value;
                }
            }
        }

        /// <summary>
        /// Event to change Staking Mode
        /// </summary>
        public void SetStakingMode()
        {
            // Advances the staking mode one step in a fixed cycle: Stake to Liability to Profit to
            // Mix and back to Stake. The first checked button in that order decides the next one,
            // and if none is checked nothing changes. Checking the next radio button raises
            // stakeTypeRadioButton_Checked, which is what actually updates options.StakeType and
            // notifies the host window.
            try
            {
                // Set Staking Mode
                if (stakeRadioButton.IsChecked == true)
                {
                    liabilityRadioButton.IsChecked = true;
                }
                else if (liabilityRadioButton.IsChecked == true)
                {
                    profitRadioButton.IsChecked = true;
                }
                else if (profitRadioButton.IsChecked == true)
                {
                    mixRadioButton.IsChecked = true;
                }
                else if (mixRadioButton.IsChecked == true)
                {
                    stakeRadioButton.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged under the class and method name and then swallowed, so
                // callers never receive an exception; the same pattern repeats across this class.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Event to change Staking Mode to Stake
        /// </summary>
        public void SetStakingModeStake()
        {
            // Checking the button raises stakeTypeRadioButton_Checked, which does the real update;
            // if the button is already checked no event fires and nothing changes.
            try
            {
                // Set Stake
                stakeRadioButton.IsChecked = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Event to change Staking Mode to Liability
        /// </summary>
        public void SetStakingModeLiability()
        {
            // Same as the stake setter, for the liability button; the Checked handler parses
            // LIABILITY from the button's Tag.
            try
            {
                // Set Liability
                liabilityRadioButton.IsChecked = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Event to change Staking Mode to Profit
        /// </summary>
        public void SetStakingModeProfit()
        {
            // Same pattern for the profit button.
            try
            {
                // Set Profit
                profitRadioButton.IsChecked = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Event to change Staking Mode to Mix
        /// </summary>
        public void SetStakingModeMix()
        {
            // Same pattern for the mix button.
            try
            {
                // Set Mix
                mixRadioButton.IsChecked = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Read-only view of the market chosen by the constructor; null when an event with no
        /// markets was given.
        /// </summary>
        public Market Market
        {
            get
            {
                return market;
            }
        }

        #endregion

        #region Constructor

		/// <summary>
		/// Object constructor
		/// </summary>
		public OptionsUserControl(MainWindow mainWindow, Factory wtFactory, Options options, BetfairEvent bfEvent, Window window)
            : this(mainWindow, wtFactory, options, bfEvent, null, window)
        {
			
		}

		/// <summary>
		/// Market-only form. Both short constructors forward to the full constructor with the other
		/// source argument null, so only one of event or market is set by them.
		/// </summary>
		public OptionsUserControl(MainWindow mainWindow, Factory wtFactory, Options options, Market market, Window window)
			: this(mainWindow, wtFactory, options, null, market, window)
        {
			
		}

        /// <summary>
        /// When both bfEvent and market are non-null, the event wins and the market argument is
        /// ignored. All setup runs inside one try, so an exception part-way through skips every
        /// later step and is only logged.
        /// </summary>
        public OptionsUserControl(MainWindow mainWindow, Factory wtFactory, Options options, BetfairEvent bfEvent, Market market, Window window)
        {
			try
			{
				// Must run first so the named XAML controls used below exist.
				InitializeComponent();

				this.mainWindow = mainWindow;
				this.wtFactory = wtFactory;
				this.options = options;
				this.window = window;

				// Event path: the event is kept for flag mirroring and its first market becomes
				// the working market.
				if (bfEvent != null)
				{
					this.bfEvent = bfEvent;
					// FirstOrDefault gives null when Markets is empty; on this path the runner
					// list box is left empty.
					this.market = bfEvent.Markets.FirstOrDefault();
					DataContext = this.market;
				}
				else if (market != null)
				{
					// Market path: the runner list used by the scheduled-bet form is filled only
					// here.
					this.market = market;

					// Adding the name of the runners to the entry list
					foreach (Selection sel in this.market.Selections)
					{
						// Each runner becomes a list item showing its name, with the Selection
						// object in Tag so placeButton_Click can read it back without a lookup.
						ListBoxItem listBoxItem = new ListBoxItem();
						listBoxItem.Content = sel.Name;
						listBoxItem.Tag = sel;
						selectionsNameListBox.Items.Add(listBoxItem);
					}

					// DataContext is the market so XAML bindings resolve against its properties.
					DataContext = this.market;
				}

				// Fill-or-kill is read from the factory's global user options rather than the
				// per-window options, so the value is shared by every window.
				fillOrKillCheckBox.IsChecked = wtFactory.UserOptions.Options.HasFillOrKill;
				fillOrKillTextBlock.Text = wtFactory.UserOptions.Options.FillOrKill.ToString();

				// Checking the window for the appearance of the Chart panel
				if(this.market != null && this.window != null)
				{
					// Layout per host window type: each branch collapses the panels that host does
					// not use and expands others. With no market or no window, the XAML defaults
					// are kept.
					if (this.window is LadderWindow)
					{
						// Hide Chart Grid
						chartGrid.Visibility = Visibility.Collapsed;
						// The ladder host gets the selections panel expanded and its first column
						// shown.
						selectionsCheckBox.IsChecked = true;
						selectionsDataGrid.Tag = "0"; // Not Enable Preview Selection Change
						selectionsDataGrid.Columns[0].Visibility = Visibility.Visible;
					}
					else if (this.window is ChartWindow)
					{
						// Hide Market Demand Grid
						marketDemandGrid.Visibility = Visibility.Collapsed;
						// Hide Ladder Configuration Grid
						ladderConfigurationGrid.Visibility = Visibility.Collapsed;
						// Expand Chart
						chartCheckBox.IsChecked = true;
						// Expand Selection Grid
						selectionsCheckBox.IsChecked = true;
						selectionsDataGrid.Tag = "1"; // Enable Preview Selection Change
						selectionsDataGrid.Columns[0].Visibility = Visibility.Collapsed;
					}
					else if (this.window is MarketsWindow)
					{
						// Hide Market Demand Grid
						marketDemandGrid.Visibility = Visibility.Collapsed;

						// Hide Chart Grid
						chartGrid.Visibility = Visibility.Collapsed;

						// Hide Ladder Configuration Grid
						ladderConfigurationGrid.Visibility = Visibility.Collapsed;

						// Hide Selection Grid
						selectionsGrid.Visibility = Visibility.Collapsed;

						// Hide Info Grid
						infoGrid.Visibility = Visibility.Collapsed;
					}
					else
					{
						// Expand Chart
						chartCheckBox.IsChecked = true;
						// Hide Ladder Configuration Grid
						ladderConfigurationGrid.Visibility = Visibility.Collapsed;
						// Hide Selection Grid
						selectionsGrid.Visibility = Visibility.Collapsed;
					}
				}

				// Check If Lapse Pesistence (Disable Enable)
				if (this.options.PersistenceType == PersistenceType.PERSIST && !this.market.IsPersistenceEnable)
				{
					// A persist setting is downgraded to lapse when the market does not allow
					// persistence. This runs before UserControl_Loaded, so the lapse radio button
					// is the one checked on load.
					this.options.PersistenceType = PersistenceType.LAPSE;
				}
				// Check if Bsp Market Pesistence (Disable Enable)
				if (this.options.PersistenceType == PersistenceType.MARKET_ON_CLOSE && !this.market.IsBspMarket)
				{
					// Likewise, market-on-close persistence falls back to lapse on a market whose
					// IsBspMarket is false.
					this.options.PersistenceType = PersistenceType.LAPSE;
				}

				// Show Mouse Right Button Betting is GridWindow
				rightClickBettingCheckBox.Visibility = this.window != null && (this.window is GridWindow) ? Visibility.Visible : Visibility.Collapsed;
				// Show Auto Center Ladders in Ladder
				autoCenterLaddersCheckBox.Visibility = this.window != null && (this.window is LadderWindow) ? Visibility.Visible : Visibility.Collapsed;
				// Show Ladder Alert Matches in Ladder
				ladderAlertMatchesCheckBox.Visibility = this.window != null && (this.window is LadderWindow) ? Visibility.Visible : Visibility.Collapsed;

				// Set Type of Staking
				if(this.market.Description != null && this.market.Description.BettingType == MarketBettingType.LINE)
				{
					// Line markets: the column definitions are removed so no column split remains,
					// and the liability, profit and mix buttons are hidden (Hidden, not Collapsed,
					// so they keep their layout space).
					stakeTypeGrid.ColumnDefinitions.Clear();

					liabilityRadioButton.Visibility = Visibility.Hidden;
					profitRadioButton.Visibility = Visibility.Hidden;
					mixRadioButton.Visibility = Visibility.Hidden;
					tickOffsetCheckBox.Visibility = Visibility.Collapsed;
					stopLossCheckBox.Visibility = Visibility.Collapsed;
					// On a line market the stake type is forced to STAKE only when market.IsLine
					// is true; otherwise the existing stake type is left as it is.
					this.options.StakeType = this.market.IsLine ? StakeTypeEnum.STAKE : this.options.StakeType;
				}
				else
				{
					stakeTypeGrid.ColumnDefinitions.Clear();
					// Other markets get four equal star columns, one per staking button.
					stakeTypeGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
					stakeTypeGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
					stakeTypeGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
					stakeTypeGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

					liabilityRadioButton.Visibility = Visibility.Visible;
					profitRadioButton.Visibility = Visibility.Visible;
					mixRadioButton.Visibility = Visibility.Visible;
					// The tick-offset and stop-loss checkboxes are collapsed in both branches.
					tickOffsetCheckBox.Visibility = Visibility.Collapsed;
					stopLossCheckBox.Visibility = Visibility.Collapsed;
				}
				
			}
			catch (Exception ex)
			{
				this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
        }

        #endregion

        #region Methods

        /// <summary>
        /// Event triggered when the control is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
			try
			{
				// Mirrors options into the controls. Setting a radio button raises its Checked
				// handler, which writes the same value back into options and, for stake type,
				// calls ChangeStakeType on the host. A value matching no case leaves the buttons
				// as XAML set them.
				switch (options.StakeType)
				{
					case StakeTypeEnum.STAKE:
						stakeRadioButton.IsChecked = true;
						break;
					case StakeTypeEnum.LIABILITY:
						liabilityRadioButton.IsChecked = true;
						break;
					case StakeTypeEnum.PROFIT:
						profitRadioButton.IsChecked = true;
						break;
					case StakeTypeEnum.MIX:
						mixRadioButton.IsChecked = true;
						break;
				}

				// The persistence value here already reflects any downgrade to lapse made in the
				// constructor.
				switch (options.PersistenceType)
				{
					case PersistenceType.LAPSE:
						lapseRadioButton.IsChecked = true;
						break;
					case PersistenceType.PERSIST:
						persistRadioButton.IsChecked = true;
						break;
					case PersistenceType.MARKET_ON_CLOSE:
						startPriceRadioButton.IsChecked = true;
						break;
				}

				// Order matters: the tick-offset checkbox's Checked and Unchecked handlers clear
				// the tick-offset stake and hedge boxes, so those sub-options are restored on the
				// next lines, after the parent is set. The stop-loss group below follows the same
				// order.
				tickOffsetCheckBox.IsChecked = options.HasTickOffset;
				stakeTOCheckBox.IsChecked = options.HasTOStake;
				// Tick counts are shown in text blocks that only the arrow handlers change.
				ticksTOTextBlock.Text = options.TickOffsetValue.ToString();
				hedgeTOCheckBox.IsChecked = options.HasTOHedge;
				stopLossCheckBox.IsChecked = options.HasStopLoss;
				stakeSLCheckBox.IsChecked = options.HasSLStake;
				ticksSLTextBlock.Text = options.StopLossValue.ToString();
				hedgeSLCheckBox.IsChecked = options.HasSLHedge;
				confirmationBetCheckBox.IsChecked = options.HasConfirmationBet;
				betfairCommissionCheckBox.IsChecked = options.HasBetfairCommission;
				rightClickBettingCheckBox.IsChecked = options.HasMouseRightButtonBetting;
				autoCenterLaddersCheckBox.IsChecked = options.HasAutoCenterLadders;
				ladderAlertMatchesCheckBox.IsChecked = options.HasLadderAlertMatches;
                trailingStopCheckBox.IsChecked = options.HasTrailingStop;

                // The tick-offset and stop-loss flags are copied onto the market and the event
                // too, so all three agree with options from the start.
                if (market != null)
				{
					market.IsTickOfSetActive = options.HasTickOffset;
					market.IsStopLossActive = options.HasStopLoss;
				}
				
				if (bfEvent != null)
				{
					bfEvent.IsTickOfSetActive = options.HasTickOffset;
					bfEvent.IsStopLossActive = options.HasStopLoss;
				}

				// Only these five window types receive updateImageOptions; any other window, or
				// none, gets no call.
				if (window != null && window is ChartWindow)
				{
					((ChartWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
				}
				else if (window != null && window is GridWindow)
				{
					((GridWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
				}
				else if (window != null && window is LadderWindow)
				{
					((LadderWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
				}
				else if (window != null && window is MultiBetWindow)
				{
					((MultiBetWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
				}
				else if (window != null && window is MarketsWindow)
				{
					((MarketsWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
				}

				// Ladder Configurations
				rowHeight.Text = options.RowHeightLadder.ToString();
				// The element names rowHeight and fontSize matter: TextBox_LostFocus, Up and Down
				// compare the TextBlock's Name to them to decide which ladder option to change.
				fontSize.Text = options.FontSizeLadder.ToString();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
        }

        /// <summary>
        /// Event triggered when when Stake Type radio button is checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stakeTypeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Tag must be the exact name of a StakeTypeEnum member, such as STAKE, or Enum.Parse
            // throws; this handler has no try/catch.
            options.StakeType = (StakeTypeEnum) Enum.Parse(typeof(StakeTypeEnum), ((RadioButton)sender).Tag.ToString());

            // The host is told to re-read the stake type; only the five listed window types are
            // notified.
            if (window != null && window is ChartWindow)
            {
				((ChartWindow)window).ChangeStakeType();
			}
            else if (window != null && window is GridWindow)
            {
				((GridWindow)window).ChangeStakeType();
            }
            else if (window != null && window is LadderWindow)
            {
				((LadderWindow)window).ChangeStakeType();
            }
            else if (window != null && window is MultiBetWindow)
            {
				((MultiBetWindow)window).ChangeStakeType();
            }
            else if (window != null && window is MarketsWindow)
            {
				((MarketsWindow)window).ChangeStakeType();
            }
        }

        /// <summary>
        /// Event triggered when when Persistence radio button is checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void persistenceRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Tag must be a PersistenceType member name: LAPSE, PERSIST or MARKET_ON_CLOSE.
            options.PersistenceType = (PersistenceType)Enum.Parse(typeof(PersistenceType), ((RadioButton)sender).Tag.ToString());

            // For lapse or persist, every runner's back, lay and all persist flags are set
            // together: true for PERSIST, false for LAPSE. Market-on-close leaves the runner flags
            // unchanged.
            if (options.PersistenceType != PersistenceType.MARKET_ON_CLOSE && market.Selections != null)
            {
                foreach (Selection selection in market.Selections)
                {
                    selection.IsPersistBack = selection.IsPersistLay = selection.IsPersistAll = options.PersistenceType == PersistenceType.PERSIST;
                }
            }
        }

        /// <summary>
        /// Event triggered when the Tick Offset Check Box is selected (true)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tickOffsetCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Turning tick offset on resets its stake and hedge sub-options to unchecked; their
            // Unchecked handlers set HasTOStake and HasTOHedge to false.
            options.HasTickOffset = true;

            stakeTOCheckBox.IsChecked = false;
            hedgeTOCheckBox.IsChecked = false;

            if (market != null)
            {
                // The flag is mirrored onto market and event so both stay in step with options.
                market.IsTickOfSetActive = options.HasTickOffset;
            }

            if (bfEvent != null)
            {
                bfEvent.IsTickOfSetActive = options.HasTickOffset;
            }

            // The host refreshes its images with both current flags, tick offset and stop loss
            // together.
            if (window != null && window is ChartWindow)
            {
                ((ChartWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is GridWindow)
            {
                ((GridWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is LadderWindow)
            {
                ((LadderWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is MultiBetWindow)
            {
                ((MultiBetWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is MarketsWindow)
            {
                ((MarketsWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
        }

        /// <summary>
        /// Event triggered when the Tick Offset Check Box is unselected (false)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tickOffsetCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Turning tick offset off also clears both sub-options, so they start unchecked the
            // next time it is enabled.
            options.HasTickOffset = false;

            stakeTOCheckBox.IsChecked = false;
            hedgeTOCheckBox.IsChecked = false;

            if (market != null)
            {
                market.IsTickOfSetActive = options.HasTickOffset;
            }

            if (bfEvent != null)
            {
                bfEvent.IsTickOfSetActive = options.HasTickOffset;
            }

            if (window != null && window is ChartWindow)
            {
                ((ChartWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is GridWindow)
            {
                ((GridWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is LadderWindow)
            {
                ((LadderWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is MultiBetWindow)
            {
                ((MultiBetWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is MarketsWindow)
            {
                ((MarketsWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
        }

        /// <summary>
        /// Event triggered when the Tick Offset Stake Check Box is selected (true)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stakeTOCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Sets only the per-window flag; no window is notified.
            options.HasTOStake = true;
        }

        /// <summary>
        /// Event triggered when the Tick Offset Stake Check Box is unselected (false)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stakeTOCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            options.HasTOStake = false;
        }

        /// <summary>
        /// Event triggered when the Tick Offset Hedge Check Box is selected (true)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hedgeTOCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            options.HasTOHedge = true;
        }

        /// <summary>
        /// Event triggered when the Tick Offset Hedge Check Box is unselected (false)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hedgeTOCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            options.HasTOHedge = false;
        }

        /// <summary>
        /// Event triggered when the Stop Loss Check Box is selected (true)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stopLossCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Stop loss follows the tick-offset pattern: sub-options reset, flag copied to market
            // and event, host images refreshed.
            options.HasStopLoss = true;

            stakeSLCheckBox.IsChecked = false;
            hedgeSLCheckBox.IsChecked = false;

            if (market != null)
            {
                market.IsStopLossActive = options.HasStopLoss;
            }

            if (bfEvent != null)
            {
                bfEvent.IsStopLossActive = options.HasStopLoss;
            }

            if (window != null && window is ChartWindow)
            {
                ((ChartWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is GridWindow)
            {
                ((GridWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is LadderWindow)
            {
                ((LadderWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is MultiBetWindow)
            {
                ((MultiBetWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is MarketsWindow)
            {
                ((MarketsWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
        }

        /// <summary>
        /// Event triggered when the Stop Loss Check Box is unselected (false)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stopLossCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Turning stop loss off likewise clears its stake and hedge sub-options before the
            // flag is mirrored.
            options.HasStopLoss = false;

            stakeSLCheckBox.IsChecked = false;
            hedgeSLCheckBox.IsChecked = false;

            if (market != null)
            {
                market.IsStopLossActive = options.HasStopLoss;
            }

            if (bfEvent != null)
            {
                bfEvent.IsStopLossActive = options.HasStopLoss;
            }

            if (window != null && window is ChartWindow)
            {
                ((ChartWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is GridWindow)
            {
                ((GridWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is LadderWindow)
            {
                ((LadderWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is MultiBetWindow)
            {
                ((MultiBetWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
            else if (window != null && window is MarketsWindow)
            {
                ((MarketsWindow)window).updateImageOptions(options.HasTickOffset, options.HasStopLoss);
            }
        }

        /// <summary>
        /// Event triggered when the Stop Loss Stake Check Box is selected (true)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stakeSLCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            options.HasSLStake = true;
        }

        /// <summary>
        /// Event triggered when the Stop Loss Stake Check Box is unselected (false)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stakeSLCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            options.HasSLStake = false;
        }

        /// <summary>
        /// Event triggered when the Stop Loss Hedge Check Box is selected (true)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hedgeSLCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            options.HasSLHedge = true;
        }

        /// <summary>
        /// Event triggered when the Stop Loss Hedge Check Box is unselected (false)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hedgeSLCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            options.HasSLHedge = false;
        }

        /// <summary>
        /// Event triggered when the Confirmation Bet Check Box is selected (true)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void confirmationBetCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Confirmation stays per-window; unlike commission and fill-or-kill it is not written
            // to the factory's user options.
            options.HasConfirmationBet = true;
        }

        /// <summary>
        /// Event triggered when the Confirmation Bet Check Box is unselected (false)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void confirmationBetCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            options.HasConfirmationBet = false;
        }

        /// <summary>
        /// Event triggered when the Betfair Commission Check Box is selected (true)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void betfairCommissionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The chained assignment sets the factory's global user options and this window's
            // options to true in one step, so code reading the global value sees the change.
            options.HasBetfairCommission = this.wtFactory.UserOptions.Options.HasBetfairCommission = true;
        }

        /// <summary>
        /// Event triggered when the Betfair Commission Check Box is unselected (false)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void betfairCommissionCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            options.HasBetfairCommission = this.wtFactory.UserOptions.Options.HasBetfairCommission = false;
        }

        /// <summary>
        /// Event triggered when the Right Click Betting Check Box is selected (true)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rightClickBettingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Right-click betting flag; its checkbox is visible only when the host is a
            // GridWindow.
            options.HasMouseRightButtonBetting = true;
        }

        /// <summary>
        /// Event triggered when the Right Click Betting Check Box is unselected (false)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rightClickBettingCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            options.HasMouseRightButtonBetting = false;
        }

        /// <summary>
        /// Event triggered when the Market Rules Text Block is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void marketRulesTxt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				// ShowDialog blocks until the rules window closes; marking the event handled then
				// stops the click from bubbling to parent elements.
				new MarketRuleWindow(wtFactory, market).ShowDialog();
				e.Handled = true;
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void selectionsNameListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			try
			{
				// Clears selectionsNameCheckBox whenever the chosen runner changes, including when
				// placeButton_Click or cancelButton_Click reset SelectedIndex to -1.
				selectionsNameCheckBox.IsChecked = false;
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}

		}

        /// <summary>
        /// No logic here: placeButton_Click reads this checkbox's IsChecked directly when it builds
        /// the BetAuto entries.
        /// </summary>
        private void hedgeMarketDemandCheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void hedgeMarketDemandCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Every change to the odds text re-runs both colour checks, for the place and the cancel
        /// buttons.
        /// </summary>
        private void entryTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
			try
			{
				// Check if all boxes are OK (to enable button place)
				validateIfAllBoxesAreText();

				// Check if any box has text (to enable button cancel)
				validateIfAnyBoxesAreText();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void cancelEntry_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				// Empties the entry box; the button colours then update through the box's
				// TextChanged handling.
				entryOddTextBox.Text = string.Empty;
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void exitTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
			try
			{
				// Check if all boxes are OK (to enable button place)
				validateIfAllBoxesAreText();

				// Check if any box has text (to enable button cancel)
				validateIfAnyBoxesAreText();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void cancelExit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				// Empties only the exit box; the entry and stop boxes are kept.
				exitOddTextBox.Text = string.Empty;
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void stopTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
			try
			{
			// Check if all boxes are OK (to enable button place)
			validateIfAllBoxesAreText();

			// Check if any box has text (to enable button cancel)
			validateIfAnyBoxesAreText();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void cancelStop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				// Empties only the stop box.
				stopOddTextBox.Text = string.Empty;
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        /// <summary>
        /// Back and lay exclude each other: checking back unchecks lay, which raises
        /// layCheckBox_Unchecked and its own re-validation.
        /// </summary>
        private void backCheckBox_Checked(object sender, RoutedEventArgs e)
        {
			try
			{
				layCheckBox.IsChecked = false;

				// Check if all boxes are OK (to enable button place)
				validateIfAllBoxesAreText();

				// Check if any box has text (to enable button cancel)
				validateIfAnyBoxesAreText();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        /// <summary>
        /// Unchecking a side can make the form incomplete, so both colour checks run again.
        /// </summary>
        private void backCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
			try
			{
				// Check if all boxes are OK (to enable button place)
				validateIfAllBoxesAreText();

				// Check if any box has text (to enable button cancel)
				validateIfAnyBoxesAreText();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        /// <summary>
        /// Mirror of backCheckBox_Checked: checking lay unchecks back.
        /// </summary>
        private void layCheckBox_Checked(object sender, RoutedEventArgs e)
        {
			try
			{
				backCheckBox.IsChecked = false;

				// Check if all boxes are OK (to enable button place)
				validateIfAllBoxesAreText();

				// Check if any box has text (to enable button cancel)
				validateIfAnyBoxesAreText();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void layCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
			try
			{
				// Check if all boxes are OK (to enable button place)
				validateIfAllBoxesAreText();

				// Check if any box has text (to enable button cancel)
				validateIfAnyBoxesAreText();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        /// <summary>
        /// Builds a scheduled bet from the form. Nothing happens unless a list item holding a
        /// Selection is chosen and back or lay is checked; the place button's colour is not
        /// consulted.
        /// </summary>
        private void placeButton_Click(object sender, RoutedEventArgs e)
        {
			try
			{
				if (selectionsNameListBox.SelectedIndex > -1 &&
				selectionsNameListBox.SelectedItem is ListBoxItem &&
				((ListBoxItem)selectionsNameListBox.SelectedItem).Tag is Selection && (backCheckBox.IsChecked == true || layCheckBox.IsChecked == true))
				{
					Selection selection = (Selection)((ListBoxItem)selectionsNameListBox.SelectedItem).Tag;
					// Checking If Odd Entry was empty
					double entryOdd = !String.IsNullOrEmpty(entryOddTextBox.Text) ? Tool.GetRealOdd(Convert.ToDouble(entryOddTextBox.Text, CultureInfo.InvariantCulture)) : 0;

					// Checking If Odd Exit was empty
					double exitOdd = (!String.IsNullOrEmpty(exitOddTextBox.Text) ? Tool.GetRealOdd(Convert.ToDouble(exitOddTextBox.Text, CultureInfo.InvariantCulture)) : 0);

					// Checking If Odd Stop was empty
					double stopOdd = (!String.IsNullOrEmpty(stopOddTextBox.Text) ? Tool.GetRealOdd(Convert.ToDouble(stopOddTextBox.Text, CultureInfo.InvariantCulture)) : 0);

					// If Odd Entry is less than 1.01
					if (entryOdd <= 1.0)
					{
						// Entry odds of 1.0 or less, including an empty entry box (0), show the
						// Settings_36/Settings_37 message and stop.
						mainWindow.AddMessageWindow(Strings.Strings.Settings_36, Strings.Strings.Settings_37, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
						return;
					}

					// The default amount is the configured stake, kept for STAKE and MIX and for
					// any stake type not converted below.
					double betAmount = options.Stake;

					// If Odd Entry is higher, lower or equal to Stop Loss or Odd Exit set but not all, according to Back (equal to 0, then not running)
					if (backCheckBox.IsChecked == true)
					{
						// Checking to avoid a bet with odds equal to Exit or Stop
						if ((entryOdd <= exitOdd && entryOdd >= stopOdd))
						{
							// Reached for a back bet whose entry is at or below exit and at or
							// above stop at once. Empty exit and stop (0) make the first test
							// false, so an entry-only back bet passes. Example: entry 2.0, exit
							// 2.5, stop 1.8 is refused; entry 2.0, exit 1.8, stop 2.5 is accepted.
							mainWindow.AddMessageWindow(Strings.Strings.Settings_36, Strings.Strings.Settings_37, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
							return;
						}

						// Back with PROFIT staking turns the wanted profit into a stake: stake /
						// (entry - 1). Example: 10 at entry 3.0 gives 10 / 2 = 5, which wins 5 × 2
						// = 10. Entry is already known to be above 1.0, so the divisor is
						// positive.
						betAmount = options.StakeType == StakeTypeEnum.PROFIT ? options.Stake / (entryOdd - 1) : options.Stake;
					}
					else
					{
						// Checking to avoid a bet with odds equal to Exit or Stop
						if ((entryOdd >= exitOdd && entryOdd <= stopOdd))
						{
							// Reached for a lay bet whose entry is at or above exit and at or
							// below stop at once. Example: entry 3.0, exit 2.5, stop 3.5 is
							// refused; with stop empty (0), entry <= 0 is false and the bet
							// passes.
							mainWindow.AddMessageWindow(Strings.Strings.Settings_36, Strings.Strings.Settings_37, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
							return;
						}

						// Lay with LIABILITY staking turns the liability into a lay stake: stake /
						// (entry - 1). Example: liability 10 at entry 3.0 gives a lay stake of 5,
						// whose liability is 5 × 2 = 10.
						betAmount = options.StakeType == StakeTypeEnum.LIABILITY ? options.Stake / (entryOdd - 1) : options.Stake;
					}

					// Creating schedule bet
					string ticket = string.Empty;
					// The ticket stays empty for a scheduled bet; ids, name and handicap are
					// copied from the market and the chosen Selection.
					int sportId = market.SportId;
					string eventId = market.EventId;
					string marketId = market.Id;
					long selectionId = selection.Id;
					string selectionName = selection.Name;
					string selectionHandicap = selection.Handicap;
					// The side follows the back checkbox; since at least one side was required
					// above, unchecked back means lay.
					Side side = backCheckBox.IsChecked == true ? Side.BACK : Side.LAY;

					Bet bet = new Bet(ticket, sportId, eventId, marketId, selectionId, selectionName, selectionHandicap, side, entryOdd, betAmount);

					// Checking TickOffset
					if (exitOdd > 1)
					{
						// Exit odds above 1 (so not empty) add a tick-offset automation. Its size
						// is the absolute distance between the two indexes from Tool.GetOddIndex,
						// for example indexes 40 and 35 give 5 in either order. The hedge flag
						// comes from hedgeMarketDemandCheckBox.
						int ticks = Math.Abs(Tool.GetOddIndex(entryOdd) - Tool.GetOddIndex(exitOdd));

						bet.TickOffset = new BetAuto(AutoTypeEnum.TickOffset, ticks, hedgeMarketDemandCheckBox.IsChecked == true, false);
					}

					// Checking Stop Loss
					if (stopOdd > 1)
					{
						// Stop odds above 1 add a stop-loss automation sized the same way from
						// entry and stop indexes.
						int ticks = Math.Abs(Tool.GetOddIndex(entryOdd) - Tool.GetOddIndex(stopOdd));

						bet.StopLoss = new BetAuto(AutoTypeEnum.StopLoss, ticks, hedgeMarketDemandCheckBox.IsChecked == true, false);
					}

					// The bet is appended to the factory's shared ScheduleBets list, then the form
					// is reset. Each reset raises the related TextChanged and Unchecked handlers;
					// the two calls at the end settle the button colours once the form is empty.
					wtFactory.ScheduleBets.Add(bet);
					selectionsNameListBox.SelectedIndex = -1;
					hedgeMarketDemandCheckBox.IsChecked = false;
					entryOddTextBox.Text = string.Empty;
					exitOddTextBox.Text = string.Empty;
					stopOddTextBox.Text = string.Empty;
					backCheckBox.IsChecked = false;
					layCheckBox.IsChecked = false;

					// Check if all boxes are OK (to enable button place)
					validateIfAllBoxesAreText();

					// Check if any box has text (to enable button cancel)
					validateIfAnyBoxesAreText();
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
			try
			{
				// Resets the whole scheduled-bet form without adding anything; the changed
				// controls' own handlers re-run the colour checks.
				selectionsNameListBox.SelectedIndex = -1;
				hedgeMarketDemandCheckBox.IsChecked = false;
				entryOddTextBox.Text = string.Empty;
				exitOddTextBox.Text = string.Empty;
				stopOddTextBox.Text = string.Empty;
				backCheckBox.IsChecked = false;
				layCheckBox.IsChecked = false;
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        /// <summary>
        /// Colours the place button from the form state: highlight brushes when all three odds
        /// boxes have text and a side is chosen, neutral brushes otherwise. This changes appearance
        /// only; placeButton_Click does its own checks and accepts empty exit and stop boxes.
        /// </summary>
        private void validateIfAllBoxesAreText()
        {
			try
			{
				if (entryOddTextBox.Text.Length > 0 && exitOddTextBox.Text.Length > 0 && stopOddTextBox.Text.Length > 0 && (backCheckBox.IsChecked == true || layCheckBox.IsChecked == true))
				{
					// The Grid is found inside the button's visual tree; before the template is
					// applied it is null and the colours are left as they were.
					Grid GridPlaceButton = ToolBox.GetVisualChild<Grid>(placeButton);

					if (GridPlaceButton != null)
					{
						GridPlaceButton.Background = (Brush)new BrushConverter().ConvertFrom("#31A549");
						placeButtonBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#3F8343");
					}
				}
				else
				{
					Grid GridPlaceButton = ToolBox.GetVisualChild<Grid>(placeButton);

					if (GridPlaceButton != null)
					{
						GridPlaceButton.Background = (Brush)new BrushConverter().ConvertFrom("#808284");
						placeButtonBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#626366");
					}
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        /// <summary>
        /// Highlights the cancel button as soon as any odds box has text or a side is chosen.
        /// </summary>
        private void validateIfAnyBoxesAreText()
        {
			try
			{
				if (entryOddTextBox.Text.Length > 0 || exitOddTextBox.Text.Length > 0 || stopOddTextBox.Text.Length > 0 || (backCheckBox.IsChecked == true || layCheckBox.IsChecked == true))
				{
					// Same visual-tree lookup as for the place button; a null result leaves the
					// colours unchanged.
					Grid GridCancelButton = ToolBox.GetVisualChild<Grid>(cancelButton);

					if (GridCancelButton != null)
					{
						GridCancelButton.Background = (Brush)new BrushConverter().ConvertFrom("#ED1B2E");
						cancelButtonBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#C41424");
					}
				}
				else
				{
					Grid GridPlaceButton = ToolBox.GetVisualChild<Grid>(placeButton);

					if (GridPlaceButton != null)
					{
						GridPlaceButton.Background = (Brush)new BrushConverter().ConvertFrom("#808284");
						placeButtonBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#626366");
					}
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void fillOrKillCheckBox_Checked(object sender, RoutedEventArgs e)
        {
			// Written to the factory's global user options and this window's options at once,
			// matching where the constructor reads the checkbox state from.
			wtFactory.UserOptions.Options.HasFillOrKill = options.HasFillOrKill = true;
		}

        private void fillOrKillCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
			wtFactory.UserOptions.Options.HasFillOrKill = options.HasFillOrKill = false;
		}

        private void ticksTOUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				// The tick-offset count has no upper bound here; each click adds one.
				options.TickOffsetValue += 1;
				ticksTOTextBlock.Text = options.TickOffsetValue.ToString();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void ticksTODown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
            // The decrement stops at 1: a value of 2 becomes 1, and 1 stays 1 because 0 is
            // subtracted.
            options.TickOffsetValue -= (options.TickOffsetValue > 1 ? 1 : 0 );
            ticksTOTextBlock.Text = options.TickOffsetValue.ToString();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void ticksSLUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				// The stop-loss tick count follows the same rules as the tick-offset count.
				options.StopLossValue += 1;
				ticksSLTextBlock.Text = options.StopLossValue.ToString();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void ticksSLDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				// Same floor of 1: only values above 1 are reduced.
				options.StopLossValue -= (options.StopLossValue > 1 ? 1 : 0);
            ticksSLTextBlock.Text = options.StopLossValue.ToString();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void fillOrKillUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				// The global value changes first and is then copied into this window's options and
				// the text block, so all three stay equal.
				wtFactory.UserOptions.Options.FillOrKill += 1;
            options.FillOrKill = wtFactory.UserOptions.Options.FillOrKill;
            fillOrKillTextBlock.Text = options.FillOrKill.ToString();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void fillOrKillDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				// Same floor of 1 as the tick counts, applied to the global value before it is
				// copied.
				wtFactory.UserOptions.Options.FillOrKill -= (wtFactory.UserOptions.Options.FillOrKill > 1 ? 1 : 0);
            options.FillOrKill = wtFactory.UserOptions.Options.FillOrKill;
            fillOrKillTextBlock.Text = options.FillOrKill.ToString();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void entryOddTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
			try
			{
				double entryOdd = 0;
				// A comma becomes a dot before parsing with the invariant culture, so "1,5" and
				// "1.5" both read as 1.5. The value then goes through Tool.GetRealOdd and is
				// rewritten by Tool.OddText. Text that fails to parse, including an empty box, is
				// left as typed.
				if (Double.TryParse(entryOddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out entryOdd))
				{
					entryOddTextBox.Text = Tool.OddText(Tool.GetRealOdd(entryOdd));
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void entryOddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				double entryOdd = 0;
				if (Double.TryParse(entryOddTextBox.Text.ToString().Replace(",","."), NumberStyles.Any, CultureInfo.InvariantCulture, out entryOdd))
				{
					// Steps the odds one position up with Tool.GetOdd(..., 1) after
					// Tool.GetRealOdd; an empty or unparsable box does nothing.
					entryOddTextBox.Text = Tool.OddText(Tool.GetOdd(Tool.GetRealOdd(entryOdd), 1));
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void entryOddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				double entryOdd = 0;
				if (Double.TryParse(entryOddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out entryOdd))
				{
					// Same, with -1 for one step down.
					entryOddTextBox.Text = Tool.OddText(Tool.GetOdd(Tool.GetRealOdd(entryOdd), -1));
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void exitOddTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
			try
			{
				double exitOdd = 0;
				// Same normalisation as the entry box, applied to the exit box.
				if (Double.TryParse(exitOddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out exitOdd))
				{
					exitOddTextBox.Text = Tool.OddText(Tool.GetRealOdd(exitOdd));
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void exitOddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				double exitOdd = 0;
				if (Double.TryParse(exitOddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out exitOdd))
				{
					// Exit odds step up by one, as for the entry box.
					exitOddTextBox.Text = Tool.OddText(Tool.GetOdd(Tool.GetRealOdd(exitOdd), 1));
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void exitOddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				double exitOdd = 0;
				if (Double.TryParse(exitOddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out exitOdd))
				{
					// Exit odds step down by one.
					exitOddTextBox.Text = Tool.OddText(Tool.GetOdd(Tool.GetRealOdd(exitOdd), -1));
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void stopOddTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
			try
			{
				double stopOdd = 0;
				// Same normalisation as the entry box, applied to the stop box.
				if (Double.TryParse(stopOddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out stopOdd))
				{
					stopOddTextBox.Text = Tool.OddText(Tool.GetRealOdd(stopOdd));
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void stopOddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				double stopOdd = 0;
				if (Double.TryParse(stopOddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out stopOdd))
				{
					// Stop odds step up by one.
					stopOddTextBox.Text = Tool.OddText(Tool.GetOdd(Tool.GetRealOdd(stopOdd), 1));
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void stopOddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				double stopOdd = 0;
				if (Double.TryParse(stopOddTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out stopOdd))
				{
					// Stop odds step down by one.
					stopOddTextBox.Text = Tool.OddText(Tool.GetOdd(Tool.GetRealOdd(stopOdd), -1));
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void autoCenterLaddersCheckBox_Checked(object sender, RoutedEventArgs e)
        {
			// Auto-centre flag; its checkbox is visible only when the host is a LadderWindow.
			options.HasAutoCenterLadders = true;
		}

        private void autoCenterLaddersCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
			options.HasAutoCenterLadders = false;
		}

        private void ladderAlertMatchesCheckBox_Checked(object sender, RoutedEventArgs e)
        {
			options.HasLadderAlertMatches = true;

			// Only a LadderWindow host is told to re-read the alert setting; the flag is stored
			// for any host.
			if (window is LadderWindow)
				((LadderWindow)window).ChangeAlertMatches();
		}

        private void ladderAlertMatchesCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
			options.HasLadderAlertMatches = false;

			// Same notification when alerts are turned off.
			if (window is LadderWindow)
				((LadderWindow)window).ChangeAlertMatches();
		}

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
			try
			{
				int number = 0;

				// Acts only when the sender is an Image whose Tag holds the TextBlock to read; any
				// other sender skips straight to the ladder refresh.
				if (sender != null && sender is Image)
				{
					TextBlock textBlock = (TextBlock)((Image)sender).Tag;

					// Only whole numbers of 1 or more are stored; the TextBlock's Name, rowHeight
					// or fontSize, picks which ladder option receives the value.
					if (Int32.TryParse(textBlock.Text.ToString(), out number))
					{
						if (number >= 1)
						{
							textBlock.Text = number.ToString();

							if (textBlock.Name.Equals("rowHeight"))
							{
								options.RowHeightLadder = number;
							}
							else if (textBlock.Name.Equals("fontSize"))
							{
								options.FontSizeLadder = number;
							}
						}
					}
				}

				// A LadderWindow host refreshes its ladder layout even when no value changed.
				if (window is LadderWindow)
					((LadderWindow)window).RefreshLadderConfigurations();

			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void Up_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				int number = 0;

				if (sender != null && sender is Image)
				{
					// The Image's Tag must be a TextBlock, or the cast throws and is logged.
					TextBlock textBlock = (TextBlock)((Image)sender).Tag;
					
					if (Int32.TryParse(textBlock.Text.ToString(), out number))
					{
						// Increments only values of 1 or more; for example 12 becomes 13 and is
						// stored under the option matching the TextBlock's Name. Non-numbers are
						// left untouched.
						if (number >= 1)
                        {
							number++;
							textBlock.Text = number.ToString();

							if (textBlock.Name.Equals("rowHeight"))
                            {
								options.RowHeightLadder = number;
							}
							else if (textBlock.Name.Equals("fontSize"))
                            {
								options.FontSizeLadder = number;
							}
						}
					}
				}

				if (window is LadderWindow)
					((LadderWindow)window).RefreshLadderConfigurations();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void Down_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			try
			{
				int number = 0;

				if (sender != null && sender is Image)
				{
					TextBlock textBlock = (TextBlock)((Image)sender).Tag;

					if (Int32.TryParse(textBlock.Text.ToString(), out number))
					{
						// Decrements only values above 1, so 2 becomes 1 and 1 stays 1, keeping
						// row height and font size at least 1.
						if (number > 1)
						{
							number--;
							textBlock.Text = number.ToString();

							if (textBlock.Name.Equals("rowHeight"))
							{
								options.RowHeightLadder = number;
							}
							else if (textBlock.Name.Equals("fontSize"))
							{
								options.FontSizeLadder = number;
							}
						}
					}
				}

				if (window is LadderWindow)
					((LadderWindow)window).RefreshLadderConfigurations();
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

        private void trailingStopCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Trailing-stop flag, restored into the checkbox by UserControl_Loaded.
            options.HasTrailingStop = true;
        }

        private void trailingStopCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            options.HasTrailingStop = false;
        }

        #region Chart Methods

        /// <summary>
        /// Downloads the chart image for one runner and shows it. It then names the runner in the
        /// chart header and, for a ChartWindow host, selects the runner's row. Being async void it
        /// cannot be awaited, and every failure, including network errors, is logged inside.
        /// </summary>
        public async void RefreshChart(string selName, string marketId, long selectionId, bool invertedAxis = false)
        {
            // The market id is cut to the text after its first dot: "1.234" gives "234", and with
            // no dot IndexOf returns -1, so the whole id is kept. invertedAxis adds the
            // logarithmic query flag.
            try
            {
                // Chart SDK to:
                //    https://xtsd.betfair.com/LoadRunnerInfoChartAction/?marketId=...&selectionId=...&logarithmic=true
                string url = string.Format(@"https://xtsd.betfair.com/LoadRunnerInfoChartAction/?marketId={0}&selectionId={1}{2}", marketId.Substring(marketId.IndexOf(".") + 1), selectionId, invertedAxis ? "&logarithmic=true" : string.Empty);

                // The client is disposed once the image is built. Under WPF's synchronization
                // context the code after await resumes on the UI thread, so the controls can be
                // updated directly.
                using (WebClient client = new WebClient())
                {
                    // Download the source
                    byte[] imgBytes = await client.DownloadDataTaskAsync(url);

                    // Load the image
                    BitmapImage bitmapImage = new BitmapImage();
                    using (System.IO.MemoryStream stream = new System.IO.MemoryStream(imgBytes))
                    {
                        bitmapImage.BeginInit();
                        // OnLoad decodes the whole image during EndInit, so the MemoryStream can
                        // be disposed when its using block ends; Freeze then makes the bitmap
                        // read-only.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.StreamSource = stream;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                    }

                    // Display the image on the player
                    betfairChartImage.Source = bitmapImage;

                    // The header TextBlock is found in chartCheckBox's visual tree and gets the
                    // Grid_20 label plus the runner name; if it is not found the header is left as
                    // it is.
                    TextBlock textBlock = ToolBox.GetVisualChild<TextBlock>(chartCheckBox);
                    if (textBlock != null)
                        textBlock.Text = string.Format("{0}: {1}", Strings.Strings.Grid_20, selName);

                    if(window is ChartWindow && market != null && market.Selections != null)
                    {
                        // Row syncing happens only for a ChartWindow host; a selection id not
                        // among the market's runners selects nothing.
                        Selection selection = market.Selections.FirstOrDefault(l => l.Id == selectionId);
                        if(selection != null)
                        {
                            int selIndex = market.Selections.IndexOf(selection);
                            // Setting SelectedIndex raises selectionsDataGrid_SelectionChanged.
                            selectionsDataGrid.SelectedIndex = selIndex;
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        #endregion

        private void selectionsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Forwards only changes that replace an earlier selection (RemovedItems not empty)
                // and only for a ChartWindow host, so the first row selection does not call
                // SelectSelection.
                if (e.RemovedItems.Count > 0 && window is ChartWindow && selectionsDataGrid.SelectedItem is Selection)
                {
                    ((ChartWindow)window).SelectSelection((Selection)selectionsDataGrid.SelectedItem);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void selectionsCheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs on the preview mouse-down, before the checkbox toggles, to clear ManualActivate
            // on the row's Selection; a DataContext that is not a Selection throws and is logged.
            try
            {
                ((Selection)((CheckBox)sender).DataContext).ManualActivate = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #endregion
    }
}
