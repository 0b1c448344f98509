/*
 * Shows the markets of one event in a resizable window and keeps the user's choice of market types
 * and their order in the shared user options. The constructor places the window from the saved
 * position, offset for each window already open, and works on a clone of the user options.
 * Window_Loaded fetches the event's sub-markets, preselects saved or default market types, loads
 * those markets and builds the header, cash-out, timer, options and confirmation controls. The
 * selection lives in marketTypeTemp (market types) and marketIds (market ids, in display order).
 * The market type list and drag and drop edit these and call drawWindow, which creates a
 * MarketUserControl per id before RedrawGrid deals them into columns. Window_Closing writes the
 * position, the type selection and the options back, and a window can also collapse into a small
 * strip stacked in the main window's HideWindows list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using OBRETIX.WPFApp.Strings;
using OBRETIX.Core.TO;
using OBRETIX.WPFApp.UserControls;
using OBRETIX.Core;
using System.Linq;
using WT.Util;
using System.Windows.Threading;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Media.Effects;
using OBRETIX.WPFApp.Util;
using System.Windows.Resources;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// MarketsWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MarketsWindow : BaseWindow
    {

        #region Fields

        /// <summary>
        /// Owner window: its MarketsWindows count sets the cascade offset in the constructor, its
        /// HideWindows list holds the collapsed strips, and it opens the video, grid and logs
        /// windows for this one.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Source of the user options, the logger used by every catch block, and all market, event
        /// and bet-cancel calls.
        /// </summary>
        private Factory wtFactory;
        /// <summary>
        /// Event id and start date, passed unchanged to each fetch of sub-markets, of the event and
        /// of extra markets.
        /// </summary>
        private string eventId;
        private DateTime startDate;
        /// <summary>
        /// Set by Window_Loaded from the event fetch; Window_Closing saves options and closes the
        /// child controls only when it is not null.
        /// </summary>
        private BetfairEvent betfairEvent;
        /// <summary>
        /// Copy made by Options.Clone() in the constructor; the child controls receive this object,
        /// and Window_Closing writes a clone of it back to the user options.
        /// </summary>
        private Options options;
        /// <summary>
        /// Market type strings the user has chosen, in display order; stored under the event type
        /// id in options.MarketsByEvent on close, rebuilt by the open-market button and reordered
        /// by drag and drop.
        /// </summary>
        private List<string> marketTypeTemp;
        /// <summary>
        /// Ids of the markets on screen; drawWindow builds controls in this order and RedrawGrid
        /// sorts the controls by it before dealing them into columns.
        /// </summary>
        private List<string> marketIds;
        /// <summary>
        /// Sub-market entries sorted by Name, filled by Window_Loaded; an index found here is used
        /// as an index into marketTypeListBox.Items, so both must hold the same entries in the same
        /// order.
        /// </summary>
        private List<EventType> types;

        /// <summary>
        /// True while the window shows at full size, false while it is collapsed to a strip;
        /// Window_Closing and titlePanel_MouseLeftButtonDown branch on it.
        /// </summary>
        private bool isOpenWindow;
        /// <summary>
        /// Full-size geometry stored by hideWindow_MouseLeftButtonDown and put back by
        /// openWindow_MouseLeftButtonDown; the fields hold 0 until the window is first collapsed.
        /// </summary>
        private double top, left, width, height;
        #endregion

        #region Constructors

        /// <summary>
        /// Takes its size and position from the saved markets window position and moves each new
        /// window 20 units down and right for every window already listed in
        /// mainWindow.MarketsWindows, so windows cascade: with two listed, Top and Left are the
        /// saved values plus 40. Exceptions are logged and not rethrown, so a failure leaves the
        /// window set up only up to the failing step.
        /// </summary>
        public MarketsWindow(MainWindow mainWindow, Factory wtFactory, string eventId, DateTime startDate)
        {
            try
            {
                InitializeComponent();

                this.mainWindow = mainWindow;
                this.wtFactory = wtFactory;
                this.eventId = eventId;
                this.startDate = startDate;

                // Later edits in this window and its child controls go to this object, not to
                // wtFactory.UserOptions.Options, until Window_Closing assigns a new clone back.
                options = (Options)this.wtFactory.UserOptions.Options.Clone();

                if (this.mainWindow.MarketsWindows.Count > 0)
                {
                    Height = this.wtFactory.UserOptions.MarketsWindowPosition.Height;
                    Width = this.wtFactory.UserOptions.MarketsWindowPosition.Width;
                    Top = this.wtFactory.UserOptions.MarketsWindowPosition.Top + 20 * this.mainWindow.MarketsWindows.Count;
                    Left = this.wtFactory.UserOptions.MarketsWindowPosition.Left + 20 * this.mainWindow.MarketsWindows.Count;
                }
                else
                {
                    Height = this.wtFactory.UserOptions.MarketsWindowPosition.Height;
                    Width = this.wtFactory.UserOptions.MarketsWindowPosition.Width;
                    Top = this.wtFactory.UserOptions.MarketsWindowPosition.Top;
                    Left = this.wtFactory.UserOptions.MarketsWindowPosition.Left;
                }

                // Both lists must exist before Window_Loaded, which reads marketTypeTemp.Count and
                // adds to marketIds.
                marketTypeTemp = new List<string>();
                marketIds = new List<string>();
                // Kept hidden until Window_Loaded decides from the leading market whether the
                // header toggle applies.
                headerCheckBox.Visibility = Visibility.Hidden;

                // A new window starts at full size, so closing it before any collapse saves its
                // geometry.
                isOpenWindow = true;
            }
            catch (Exception ex)
            {
                // The exception goes to the shared logger with a source string built by reflection
                // from the current method; it is not rethrown.
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #endregion

        #region Methods


        #region Events

        /// <summary>
        /// Loads everything the window shows. The sub-market list fills marketTypeListBox; the
        /// types to open come from the saved entry for this event type, or else from the first six
        /// sub-markets, and their ids are used to fetch the event with those markets. With markets
        /// present it builds the child controls, works out the header market's HorseLiveMax for
        /// event type "7", restores the pin state and draws the markets; otherwise the main window
        /// shows a message. Exceptions inside the try block are logged and not passed on.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The loading overlay shows while the fetches run and is hidden again after the try
            // block, whether it ended normally or through the catch.
            loadingGrid.Visibility = Visibility.Visible;
            loadingGif.Position = TimeSpan.FromSeconds(0);
            loadingGif.Play();
            try
            {
                List<EventType> eventTypes = await wtFactory.GetSubMarkets(eventId, startDate);
                if (eventTypes != null && eventTypes.Count > 0)
                {
                    marketTypeListBox.Items.Clear();
                    types = null;
                    // Kept sorted by Name and added to the list box in the same order, so an index
                    // from types.FindIndex addresses the matching ListBoxItem here and in
                    // marketsDetailGrid_Drop.
                    types = eventTypes.OrderBy(l => l.Name).ToList();
                    foreach (EventType type in types)
                    {
                        ListBoxItem listBoxItem = new ListBoxItem();
                        listBoxItem.Content = type.Name;
                        listBoxItem.Tag = type;
                        marketTypeListBox.Items.Add(listBoxItem);
                    }

                    // The saved types are looked up by the EventTypeId of the first fetched entry.
                    // The saved list itself is assigned, not copied, so until marketTypeTemp is
                    // replaced by a new list, changes to it also change the entry in
                    // options.MarketsByEvent.
                    if (options.MarketsByEvent != null && options.MarketsByEvent.Keys.Contains(eventTypes.FirstOrDefault().EventTypeId))
                    {
                        marketTypeTemp = options.MarketsByEvent[eventTypes.FirstOrDefault().EventTypeId];
                    }

                    // Covers both a missing entry and an empty saved list. The default takes the
                    // MarketType of the first six entries in the order the fetch returned them,
                    // not in the Name order of types; fewer than six entries give fewer defaults.
                    if (marketTypeTemp.Count == 0)
                    {
                        foreach (EventType type in eventTypes.Take(6))
                        {
                            marketTypeTemp.Add(type.MarketType);
                        }
                    }
                    foreach (string type in marketTypeTemp)
                    {
                        // FindIndex returns the first entry with that market type, so when several
                        // sub-markets share a MarketType only the first is selected; a type no
                        // longer offered gives -1 and is skipped.
                        int indexOfMarketType = types.FindIndex(l => l.MarketType == type);
                        if (indexOfMarketType > -1 && marketTypeListBox.Items.Count > indexOfMarketType)
                        {
                            ListBoxItem listBoxItem = (ListBoxItem)marketTypeListBox.Items[indexOfMarketType];
                            listBoxItem.IsSelected = true;
                            // Guards against adding one id twice when marketTypeTemp repeats a
                            // type.
                            if (!marketIds.Contains(((EventType)listBoxItem.Tag).Id))
                            {
                                marketIds.Add(((EventType)listBoxItem.Tag).Id);
                            }
                        }
                    }

                    // Only the selected market ids are requested, so betfairEvent.Markets starts
                    // out with just those markets.
                    betfairEvent = await wtFactory.GetBetfairEvent(eventId, startDate, marketIds);
                    if (betfairEvent != null && betfairEvent.Markets != null && betfairEvent.Markets.Count() > 0)
                    {
                        // Ids the fetch did not return are collected here and removed in a second
                        // loop, because removing from marketIds inside a foreach over it would
                        // throw. Afterwards every id in marketIds has a market in
                        // betfairEvent.Markets.
                        List<string> marketIdsToRemove = new List<string>();
                        foreach (string id in marketIds)
                        {
                            if (betfairEvent.Markets.Count(l => l.Id == id) == 0)
                            {
                                marketIdsToRemove.Add(id);
                            }
                        }
                        foreach (string mk in marketIdsToRemove)
                        {
                            marketIds.Remove(mk);
                        }
                        // Registers the event in the main window's menu with its id, name and
                        // icon.
                        mainWindow.AddMarketsWindowMenuItem(betfairEvent.Id, betfairEvent.Name, betfairEvent.EventTypeIcon);

                        Title = string.Format("{0}: {1}", Strings.Strings.Home_45, betfairEvent.Name);
                        // The cash-out and options controls share the cloned options object and
                        // get this window, so their option changes are the ones Window_Closing
                        // saves.
                        userControlCashOut.Content = new CashOutUserControl(wtFactory, betfairEvent, options, this);
                        userControlTimer.Content = new TimerUserControl(betfairEvent, wtFactory);
                        userControlOptions.Content = new OptionsUserControl(mainWindow, wtFactory, options, betfairEvent, this);
                        // The market with the highest TotalMatched drives the header; First()
                        // cannot fail here because Markets was checked to be non-empty.
                        Market market = betfairEvent.Markets.OrderByDescending(l => l.TotalMatched).First();
                        // Only for event type "7" markets that are going live and not yet in play
                        // is HorseLiveMax looked up from the WIN market's name; a result above
                        // zero from Tool.HasHorseRacingTime counts as found.
                        if (market.EventTypeId == "7" && market.IsGoingLive && !market.IsInPlay)
                        {
                            // ToUpper makes the match on MarketType case-insensitive; without a
                            // WIN market HorseLiveMax is left as it is.
                            Market win = betfairEvent.Markets.FirstOrDefault(l => l.MarketType.ToUpper().Equals("WIN"));
                            if (win != null)
                            {
                                // A name with spaces is tried word by word: each word first as it
                                // stands, then, when longer than three characters and ending in
                                // 'm', as a distance. For the word "1200m", Replace drops every
                                // 'm' and the parse gives 1200, which then goes through the
                                // nearby-distance search.
                                if (win.Name.Contains(" "))
                                {
                                    foreach (string name in win.Name.Split(' '))
                                    {
                                        int horseRacingTime = Tool.HasHorseRacingTime(name);
                                        if (horseRacingTime > 0)
                                        {
                                            market.HorseLiveMax = horseRacingTime;
                                            break;
                                        }
                                        else if (name.Length > 3 && name.Last().Equals('m'))
                                        {
                                            int metres = 0;
                                            if (int.TryParse(name.Replace("m", ""), out metres) && metres > 0)
                                            {
                                                // The search runs down first, from metres to metres - 20,
                                                // then up to metres + 20. Any match at or below the
                                                // distance therefore wins over a nearer one above. If only
                                                // "1195m" and "1201m" are known for 1200 metres, 1195m
                                                // is used.
                                                for (int i = 0; i >= -20; i--)
                                                {
                                                    horseRacingTime = Tool.HasHorseRacingTime(string.Format("{0}m", metres + i));
                                                    if (horseRacingTime > 0)
                                                    {
                                                        market.HorseLiveMax = horseRacingTime;
                                                        break;
                                                    }
                                                }
                                                // A hit in the downward search ends the word loop
                                                // without trying the upward range or later words.
                                                if (market.HorseLiveMax > 0)
                                                {
                                                    break;
                                                }
                                                // Runs only when nothing was found from metres down
                                                // to metres - 20; it tries metres up to metres + 20.
                                                for (int i = 0; i <= 20; i++)
                                                {
                                                    horseRacingTime = Tool.HasHorseRacingTime(string.Format("{0}m", metres + i));
                                                    if (horseRacingTime > 0)
                                                    {
                                                        market.HorseLiveMax = horseRacingTime;
                                                        break;
                                                    }
                                                }
                                                // Stops at the first word that yields a time; a word
                                                // with no match lets the loop go on to the next
                                                // word.
                                                if(market.HorseLiveMax > 0)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A one-word name is first looked up as it stands. If that
                                    // gives 0, the whole name must parse as a plain integer
                                    // without the 'm' suffix the word-by-word path needs: "1200"
                                    // tries "1200m" down to "1180m", then "1200m" up to "1220m".
                                    market.HorseLiveMax = Tool.HasHorseRacingTime(win.Name);
                                    if (market.HorseLiveMax == 0)
                                    {
                                        int metres = 0;
                                        if (int.TryParse(win.Name, out metres) && metres > 0)
                                        {
                                            for (int i = 0; i >= -20; i--)
                                            {
                                                int horseRacingTime = Tool.HasHorseRacingTime(string.Format("{0}m", metres + i));
                                                if (horseRacingTime > 0)
                                                {
                                                    market.HorseLiveMax = horseRacingTime;
                                                    break;
                                                }
                                            }
                                            // The upward search runs only when the downward one
                                            // left HorseLiveMax at zero or below.
                                            if (market.HorseLiveMax <= 0)
                                            {
                                                for (int i = 0; i <= 20; i++)
                                                {
                                                    int horseRacingTime = Tool.HasHorseRacingTime(string.Format("{0}m", metres + i));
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

                        // The header gets the leading market. Its toggle shows for every event
                        // type "7" market, and for other markets only when live scores are enabled
                        // in the user options and the market has a score.
                        userControlHeader.Content = new HeadersUserControl(wtFactory, market);
                        if (market.EventTypeId == "7")
                        {
                            headerCheckBox.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            if (wtFactory.UserOptions.IsLiveScoresVisible && market.HasScore)
                            {
                                headerCheckBox.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                headerCheckBox.Visibility = Visibility.Hidden;
                            }
                        }

                        // With a single screen, a window whose left edge lies beyond the work area
                        // width would sit off to the right, so the main window's resetWindows is
                        // called.
                        if (System.Windows.Forms.Screen.AllScreens.Count() == 1)
                        {
                            if (Left > SystemParameters.WorkArea.Width)
                            {
                                mainWindow.resetWindows();
                            }
                        }

                        // The pin state of the options panel comes from the options saved when an
                        // earlier window closed.
                        pinOptionsCheckBox.IsChecked = options.HasMenuActive;
                        // Needs userControlOptions to hold an OptionsUserControl already, since
                        // its content is cast to that type.
                        userControlConfirmatinBet.Content = new ConfirmationBetUserControl(wtFactory, (OptionsUserControl)userControlOptions.Content);
                        // drawWindow reads marketIds, betfairEvent and the confirmation control,
                        // so it runs only after all three are set.
                        await drawWindow(true);
                        // The event becomes the binding source only after the market controls
                        // exist.
                        DataContext = betfairEvent;
                    }
                    else
                    {
                        // Shown when the event fetch returns no event or an event without markets.
                        mainWindow.AddMessageWindow(Strings.Strings.Msg_20, Strings.Strings.Msg_08, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                    }
                }
                else
                {
                    // Shown when the sub-market fetch returns null or an empty list.
                    mainWindow.AddMessageWindow(Strings.Strings.Msg_20, Strings.Strings.Msg_08, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
            loadingGif.Stop();
            loadingGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Seeks the loading gif back near its start when it ends, so it plays again while the
        /// overlay is visible.
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                loadingGif.Position = TimeSpan.FromMilliseconds(1);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Saves state on close. A full-size window stores its position, and its size unless
        /// maximized, so a maximized size never becomes the default; a collapsed strip stores no
        /// geometry and leaves the stack of strips instead. With an event loaded, the market types
        /// and the pin state go into the cloned options, which are copied back into the user
        /// options, and the timer, header and cash-out controls run their own Closing.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (isOpenWindow)
                {
                    wtFactory.UserOptions.MarketsWindowPosition.Top = Top;
                    wtFactory.UserOptions.MarketsWindowPosition.Left = Left;
                    if (WindowState != WindowState.Maximized)
                    {
                        wtFactory.UserOptions.MarketsWindowPosition.Height = ActualHeight;
                        wtFactory.UserOptions.MarketsWindowPosition.Width = ActualWidth;
                    }
                }
                else
                {
                    // Strips after this one in HideWindows sit higher on screen and move down 37
                    // units each to close the gap, matching the spacing
                    // hideWindow_MouseLeftButtonDown uses: with strips at indexes 0, 1 and 2,
                    // closing index 1 moves the strip at index 2 into its place.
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
                
                if (betfairEvent != null)
                {
                    // The type choice is stored under the EventTypeId of the event's first market.
                    string eventTypeId = betfairEvent.Markets.FirstOrDefault().EventTypeId;
                    if (options.MarketsByEvent.Keys.Contains(eventTypeId))
                    {
                        options.MarketsByEvent[eventTypeId] = marketTypeTemp;
                    }
                    else
                    {
                        options.MarketsByEvent.Add(eventTypeId, marketTypeTemp);
                    }
                    options.HasMenuActive = pinOptionsCheckBox.IsChecked.Value;
                    // The shared options receive a clone of this window's object rather than the
                    // object itself.
                    wtFactory.UserOptions.Options = (Options)options.Clone();
                    // Each child control is closed only if its slot holds the expected control
                    // type.
                    if (userControlTimer.Content != null && userControlTimer.Content is TimerUserControl)
                    {
                        ((TimerUserControl)userControlTimer.Content).Closing();
                    }
                    if (userControlHeader.Content != null && userControlHeader.Content is HeadersUserControl)
                    {
                        ((HeadersUserControl)userControlHeader.Content).Closing();
                    }
                    if (userControlCashOut.Content != null && userControlCashOut.Content is CashOutUserControl)
                    {
                        ((CashOutUserControl)userControlCashOut.Content).Closing();
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Runs user-defined keyboard shortcuts when shortcuts are allowed in the user options.
        /// Only active shortcuts match and the first match wins. Exceptions from any action,
        /// including bet cancellations, are logged.
        /// </summary>
        private async void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (wtFactory.UserOptions.AllowShortcut)
                {
                    ShortcutKey shortcutKey = null;
                    // With exactly Ctrl or exactly Shift held, the lookup key is the modifier
                    // name, " + " and the key, such as "Control + C"; with no modifier, or with
                    // several held together, only the key name is compared, so Ctrl+Shift+C looks
                    // up "C".
                    if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        shortcutKey = wtFactory.UserOptions.Shortcuts.FirstOrDefault(l => l.Key == Keyboard.Modifiers.ToString() + " + " + e.Key.ToString() && l.IsActive);
                    }
                    else
                    {
                        shortcutKey = wtFactory.UserOptions.Shortcuts.FirstOrDefault(l => l.Key == e.Key.ToString() && l.IsActive);
                    }
                    if (shortcutKey != null)
                    {
                        switch (shortcutKey.Rule)
                        {
                            // The cash-out shortcut calls the control's click handler with null
                            // sender and arguments, so that handler must not depend on them.
                            case ShortcutRule.CashOut:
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
                            // The cancel shortcuts go through every market of the loaded event and
                            // await each CancelBets call in turn; the BACK and LAY variants pass
                            // only the unmatched bets on that side.
                            case ShortcutRule.CANCEL_ALL:
                                foreach (Market market in BetfairEvent.Markets)
                                {
                                    IEnumerable<Bet> bets = market.UnmatchedBets;
                                    await wtFactory.CancelBets(market, bets);
                                }
                                break;
                            case ShortcutRule.CANCEL_BACK:
                                foreach (Market market in BetfairEvent.Markets)
                                {
                                    IEnumerable<Bet> bets = market.UnmatchedBets.Where(l => l.Side == BetfairAPI.TO.Side.BACK);
                                    await wtFactory.CancelBets(market, bets);
                                }
                                break;
                            case ShortcutRule.CANCEL_LAY:
                                foreach (Market market in BetfairEvent.Markets)
                                {
                                    IEnumerable<Bet> bets = market.UnmatchedBets.Where(l => l.Side == BetfairAPI.TO.Side.LAY);
                                    await wtFactory.CancelBets(market, bets);
                                }
                                break;
                            // The staking shortcuts are forwarded to the options control, which
                            // switches the staking mode.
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
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Every click handler first calls HideOptionsTab, so the options panel closes unless
        /// pinned. Here a double click reopens a collapsed strip or toggles between maximized and
        /// normal; a single click drags the window. Resizing is turned off while maximized and
        /// comes back with a grip afterwards.
        /// </summary>
        private void titlePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideOptionsTab();
                if (e.ClickCount == 2)
                {
                    if (!isOpenWindow)
                    {
                        this.openWindow_MouseLeftButtonDown(null, null);
                    }
                    else if (WindowState != WindowState.Maximized)
                    {
                        ResizeMode = System.Windows.ResizeMode.NoResize;
                        WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
                        WindowState = WindowState.Normal;
                    }
                }
                else
                {
                    // DragMove needs the left mouse button to be down, which holds inside this
                    // MouseLeftButtonDown handler.
                    DragMove();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideOptionsTab();
                WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Toggles like a title double click, but on restore sets CanResize rather than
        /// CanResizeWithGrip.
        /// </summary>
        private void maximize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideOptionsTab();
                if (WindowState != WindowState.Maximized)
                {
                    ResizeMode = System.Windows.ResizeMode.NoResize;
                    WindowState = WindowState.Maximized;
                }
                else
                {
                    ResizeMode = System.Windows.ResizeMode.CanResize;
                    WindowState = WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideOptionsTab();
                Close();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Pinning keeps the window above others and brings it to the front.
        /// </summary>
        private void pin_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                HideOptionsTab();
                Topmost = true;
                Activate();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void pin_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                HideOptionsTab();
                Topmost = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Restores the full-size window from the geometry saved when it was collapsed, hides the
        /// strip content, drops the topmost flag the strip had and leaves the stack of strips,
        /// moving later strips down 37 units each to fill its slot.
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
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Collapses the window into a 640 by 33 strip beside the main window; the full-size
        /// geometry is stored first so openWindow_MouseLeftButtonDown can restore it.
        /// </summary>
        public void hideWindow_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            try
            {
                isOpenWindow = false;
                ResizeMode = System.Windows.ResizeMode.NoResize;
                top = Top;
                left = Left;
                width = Width;
                height = Height;
                collapsedGrid.Visibility = Visibility.Visible;
                Height = 33;
                Width = 640;
                // The strip goes to the right of the main window, at its Left plus 321, when the
                // main window's left edge lies in the left half of the work area; otherwise Left
                // becomes the main window's Left minus this window's ActualWidth.
                if (SystemParameters.WorkArea.Width / 2 > mainWindow.Left)
                {
                    Left = mainWindow.Left + 321;
                }
                else
                {
                    Left = mainWindow.Left - this.ActualWidth;
                }
                // Each strip sits 37 units above the previous one, counted up from 33 above the
                // main window's height: with a main window 900 high, the first strip gets Top 867
                // and the second 830. The count is read before this window is added, so it equals
                // the strip's index in HideWindows.
                Top = mainWindow.Height - 33 - mainWindow.HideWindows.Count * 37;
                Topmost = true;

                mainWindow.HideWindows.Add(this);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null until Window_Loaded's fetch returns; the cancel shortcuts read the event through
        /// this property.
        /// </summary>
        public BetfairEvent BetfairEvent
        {
            get
            {
                return betfairEvent;
            }
        }

        public bool IsOpenWindow
        {
            get
            {
                return isOpenWindow;
            }
        }

        public string EventId
        {
            get
            {
                return eventId;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Lays out without forcing, so controls only move when the column count changes.
        /// </summary>
        public void RedrawGrid(Grid grid, double width)
        {
            RedrawGrid(grid, width, false);
        }

        /// <summary>
        /// Deals the market controls in the grid into columns 350 units wide. Each column holds one
        /// vertical StackPanel; controls are gathered from those panels and from the grid itself,
        /// sorted by marketIds and placed round-robin. Nothing happens when the grid has no
        /// children.
        /// </summary>
        public void RedrawGrid(Grid grid, double width, bool redraw)
        {
            try
            {
                if (grid.Children.Count > 0)
                {
                    List<StackPanel> stackPanels = new List<StackPanel>();

                    foreach (UIElement item in grid.Children)
                    {
                        if (item is StackPanel)
                        {
                            stackPanels.Add((StackPanel)item);
                        }
                    }

                    // One column per full 350 units, at least one: a width of 1100 gives 3
                    // columns, and a width of 0 before the first layout gives 1.
                    int columns = (int)(width / 350);
                    columns = (columns < 1) ? 1 : columns;

                    // A positive difference adds that many columns and panels; a negative one
                    // removes that many from the end.
                    int newColumns = columns - grid.ColumnDefinitions.Count;
                    if (newColumns >= 0)
                    {

                        for (int i = 0; i < newColumns; i++)
                        {
                            grid.ColumnDefinitions.Add(new ColumnDefinition());
                            StackPanel stackPanel = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left };
                            stackPanels.Add(stackPanel);
                            grid.Children.Add(stackPanel);
                            Grid.SetColumn(stackPanel, grid.ColumnDefinitions.Count - 1);
                        }
                        // Every column but the last gets a fixed width of 350; the last keeps the
                        // default star width and takes the remaining space.
                        for (int i = 0; i < grid.ColumnDefinitions.Count - 1; i++)
                        {
                            grid.ColumnDefinitions[i].Width = new GridLength(350);
                        }

                    }
                    else
                    {
                        // Each step removes the last column and the grid's last child, then gives
                        // the new last column star width.
                        for (int i = newColumns; i < 0; i++)
                        {
                            grid.ColumnDefinitions.RemoveAt(grid.ColumnDefinitions.Count - 1);
                            grid.Children.RemoveAt(grid.Children.Count - 1);
                            grid.ColumnDefinitions[grid.ColumnDefinitions.Count - 1].Width = new GridLength(1, GridUnitType.Star);
                        }
                    }

                    // Controls move only when the column count changed or redraw is true;
                    // drawWindow clears the columns first, so after it the count changes whenever
                    // there are markets.
                    if (!(newColumns == 0) || redraw)
                    {
                        List<UIElement> list = new List<UIElement>();

                        foreach (StackPanel stackPanel in stackPanels)
                        {
                            foreach (UIElement item in stackPanel.Children)
                            {
                                list.Add(item);
                            }
                        }
                        // UserControls that are still direct children of the grid are the ones
                        // drawWindow just added and has not yet placed in a column.
                        foreach (UIElement item in grid.Children)
                        {
                            if (item is UserControl)
                            {
                                list.Add(item);
                            }
                        }

                        List<UIElement> sortedList = new List<UIElement>();

                        // Each element is cast to MarketUserControl with a Market DataContext and
                        // ordered by marketIds; controls whose market id is not in marketIds stay
                        // where they are.
                        foreach (string id in marketIds)
                        {
                            UIElement element = list.FirstOrDefault(l => ((Market)((MarketUserControl)l).DataContext).Id == id);
                            if (element != null)
                            {
                                sortedList.Add(element);
                            }
                        }

                        // DisableProcessing suspends the dispatcher queue while controls move
                        // between panels, so no queued work runs with the layout half rebuilt;
                        // leaving the using block resumes it.
                        using (Dispatcher.DisableProcessing())
                        {
                            int i = 0;
                            // Round-robin: with 5 controls and 2 columns, panel 0 gets the 1st,
                            // 3rd and 5th and panel 1 the 2nd and 4th. Each control leaves its
                            // current parent before being added, because a WPF element can have
                            // only one parent.
                            foreach (UserControl item in sortedList)
                            {
                                if (i >= columns)
                                {
                                    i = 0;
                                }
                                if (item.Parent is Grid)
                                {
                                    ((Grid)item.Parent).Children.Remove(item);
                                    stackPanels[i].Children.Add(item);
                                    i++;
                                }
                                else if (item.Parent is StackPanel)
                                {
                                    ((StackPanel)item.Parent).Children.Remove(item);
                                    stackPanels[i].Children.Add(item);
                                    i++;
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }


        /// <summary>
        /// Closes the options panel unless it is pinned; a null IsChecked on the pin box is not
        /// equal to false, so it leaves the panel alone too.
        /// </summary>
        public void HideOptionsTab()
        {
            if (pinOptionsCheckBox.IsChecked == false)
            {
                optionsCheckBox.IsChecked = false;
            }
        }
        /// <summary>
        /// Updates the tick-offset and stop-loss markers on the options tab by walking the check
        /// box's visual tree: its first visual child must hold Image elements at child indexes 1
        /// and 2, so the template must be applied and keep that shape, or the casts fail and the
        /// error is logged. Both images get new bitmaps from the application resources on each
        /// call; Hidden keeps their space in the layout.
        /// </summary>
        public void updateImageOptions(bool isTickOfSetActive, bool isStopLossActive)
        {
            try
            {
                var stackpanel = VisualTreeHelper.GetChild(optionsCheckBox, 0);
                var imageTickOfSetChild = (Image)VisualTreeHelper.GetChild(stackpanel, 1);
                var imageStopLossChild = (Image)VisualTreeHelper.GetChild(stackpanel, 2);

                BitmapImage bitmapTickOfSet = new BitmapImage(new Uri("pack://application:,,,/Velnotix;component/Resources/hasTickOfSet_white.png"));
                imageTickOfSetChild.Source = bitmapTickOfSet;
                bitmapTickOfSet.Freeze();

                BitmapImage bitmapStopLoss = new BitmapImage(new Uri("pack://application:,,,/Velnotix;component/Resources/hasStopLoss_white.png"));
                imageStopLossChild.Source = bitmapStopLoss;
                bitmapStopLoss.Freeze();

                if (isTickOfSetActive)
                {
                    imageTickOfSetChild.Visibility = Visibility.Visible;
                }
                else
                {
                    imageTickOfSetChild.Visibility = Visibility.Hidden;
                }

                if (isStopLossActive)
                {
                    imageStopLossChild.Visibility = Visibility.Visible;
                }
                else
                {
                    imageStopLossChild.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Passes the stake type change on to the cash-out control; if the slot holds anything else
        /// the cast fails and the error is logged.
        /// </summary>
        public void ChangeStakeType()
        {
            try
            {
                ((CashOutUserControl)userControlCashOut.Content).ChangeStakeType();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Drops a market from the window's selection: its id leaves marketIds and, if its list
        /// item is selected, that item is deselected and its market type leaves marketTypeTemp. The
        /// market control itself is not touched here.
        /// </summary>
        public void ResfreshSelectedItems(string marketId)
        {
            try
            {
                marketIds.Remove(marketId);
                foreach (ListBoxItem listBoxItem in marketTypeListBox.SelectedItems)
                {
                    if (((EventType)listBoxItem.Tag).Id == marketId)
                    {
                        marketTypeTemp.Remove(((EventType)listBoxItem.Tag).MarketType);
                        listBoxItem.IsSelected = false;
                        // The loop stops at once, since deselecting changes the SelectedItems
                        // collection being enumerated.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Applies the list box selection. marketTypeTemp is rebuilt from the selected items
        /// without duplicate types, ids no longer selected leave marketIds, and only newly selected
        /// ids are fetched and appended to betfairEvent.Markets and to the end of marketIds, so new
        /// markets follow those already shown. Example: with [A, B] shown and B and C selected,
        /// marketIds becomes [B, C] after one fetch for C. Removed markets stay in
        /// betfairEvent.Markets; drawWindow shows only ids in marketIds.
        /// </summary>
        private async void openMarkertButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            loadingGrid.Visibility = Visibility.Visible;
            loadingGif.Position = TimeSpan.FromSeconds(0);
            loadingGif.Play();
            try
            {
                HideOptionsTab();
                marketTypeCheckBox.IsChecked = false;
                // A new list is created, so from here on marketTypeTemp no longer shares the list
                // object stored in options.MarketsByEvent.
                marketTypeTemp = new List<string>();
                List<string> newMarketIds = new List<string>();
                foreach (ListBoxItem item in marketTypeListBox.SelectedItems)
                {
                    if (!marketTypeTemp.Contains(((EventType)item.Tag).MarketType))
                    {
                        marketTypeTemp.Add(((EventType)item.Tag).MarketType);
                    }
                    newMarketIds.Add(((EventType)item.Tag).Id);
                }

                List<string> addItems = new List<string>();
                foreach (string newMarketId in newMarketIds)
                {
                    if (!marketIds.Contains(newMarketId))
                    {
                        addItems.Add(newMarketId);
                    }
                }

                List<string> removeItems = new List<string>();
                foreach (string marketId in marketIds)
                {
                    if (!newMarketIds.Contains(marketId))
                    {
                        removeItems.Add(marketId);
                    }
                }
                foreach (string removeItem in removeItems)
                {
                    marketIds.Remove(removeItem);
                }

                if (addItems.Count > 0)
                {
                    List<Market> markets = await wtFactory.GetBetfairEventMarkets(eventId, startDate, addItems);
                    if (markets != null && markets.Count > 0)
                    {
                        foreach (Market item in markets)
                        {
                            betfairEvent.Markets.Add(item);
                            marketIds.Add(item.Id);
                        }
                    }
                }

                // Redraws all markets, not just the new ones.
                await drawWindow(false);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
            loadingGif.Stop();
            loadingGrid.Visibility = Visibility.Hidden;
        }

        #region selected windows
        /// <summary>
        /// Toggles the clicked row's selection by hand and marks the event handled so the
        /// DataGrid's own click selection does not also run; clicks outside a row are left to the
        /// DataGrid.
        /// </summary>
        private void MarketDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideOptionsTab();
                DataGridRow row = (ToolBox.GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(DataGridRow)) as DataGridRow);
                if (row != null)
                {
                    row.IsSelected = !row.IsSelected;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens the full grid window for the market bound to the clicked text block; the event is
        /// handled first so the click does not reach the parent.
        /// </summary>
        private void seeFullMarketsTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideOptionsTab();
                e.Handled = true;

                if ((Market)((TextBlock)sender).DataContext != null)
                {
                    mainWindow.OpenGridWindow((Market)((TextBlock)sender).DataContext);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #endregion

        #region For Sure UC is clicked

        /// <summary>
        /// Lays out the markets again for the new width: going from 700 to 1050 units takes the
        /// grid from 2 to 3 columns and moves the controls, while a change within one column count
        /// moves nothing.
        /// </summary>
        private void marketsDetailGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                HideOptionsTab();
                if (sender != null && sender is Grid)
                {
                    Grid grid = (Grid)sender;
                    RedrawGrid(grid, e.NewSize.Width);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void userControlHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideOptionsTab();
        }

        private void userControlCashOut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideOptionsTab();
        }

        /// <summary>
        /// Refills the market type list when the toggle is checked. A placeholder item with a
        /// string Tag shows while the sub-markets load and stays if the fetch returns null;
        /// otherwise items are listed by Name and those whose id is in marketIds are preselected.
        /// </summary>
        private async void marketTypeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                HideOptionsTab();
                marketTypeListBox.Items.Clear();
                ListBoxItem noneListBoxItem = new ListBoxItem();
                noneListBoxItem.Content = Strings.Strings.Main_20;
                noneListBoxItem.Tag = "-1";
                marketTypeListBox.Items.Add(noneListBoxItem);
           
                List<EventType> eventTypes = await wtFactory.GetSubMarkets(eventId, startDate);
                if (eventTypes != null)
                {
                    marketTypeListBox.Items.Clear();
                    foreach (EventType type in eventTypes.OrderBy(l => l.Name))
                    {
                        ListBoxItem listBoxItem = new ListBoxItem();
                        listBoxItem.Content = type.Name;
                        listBoxItem.Tag = type;
                        listBoxItem.IsSelected = marketIds.Contains(type.Id);
                        marketTypeListBox.Items.Add(listBoxItem);
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void marketsDetailGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideOptionsTab();
        }

        private void ScrollViewer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideOptionsTab();
        }

        private void BaseWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideOptionsTab();
        }

        #endregion

        /// <summary>
        /// Opens the video window for the event's first market after copying the event's HasVideo
        /// and HasData flags onto it.
        /// </summary>
        private void video_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (betfairEvent.Markets.Count() > 0)
                {
                    Market market = betfairEvent.Markets.First();
                    market.HasVideo = betfairEvent.HasVideo;
                    market.HasData = betfairEvent.HasData;
                    mainWindow.OpenVideoWindow(market);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Pinning the options panel also opens it.
        /// </summary>
        private void pinOptionsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            optionsCheckBox.IsChecked = true;
        }

        /// <summary>
        /// Refuses the drop over any element whose AllowDrop is false; handling the event stops it
        /// from bubbling further.
        /// </summary>
        private void marketsDetailGrid_CheckDropTarget(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                if (!((FrameworkElement)e.OriginalSource).AllowDrop)
                {
                    e.Effects = System.Windows.DragDropEffects.None;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Reorders market types when one market control is dropped on another: the source's type
        /// moves to the target's index in marketTypeTemp. The index is read before the removal, so
        /// dragging D onto B in [A, B, C, D] gives [A, D, B, C], while dragging A onto C gives [B,
        /// C, A, D]. Both types must be in marketTypeTemp; marketIds is then rebuilt in the new
        /// type order and the window redrawn.
        /// </summary>
        private async void marketsDetailGrid_Drop(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                e.Effects = System.Windows.DragDropEffects.None;
                e.Handled = true;

                // e.Source must be a MarketUserControl; the dragged control is taken from the drag
                // data by its type.
                MarketUserControl target = e.Source as MarketUserControl;

                MarketUserControl ucSource = (MarketUserControl)e.Data.GetData(typeof(MarketUserControl));

                if (!target.Equals(ucSource))
                {
                    if (marketTypeTemp.Contains(((Market)target.DataContext).MarketType) && marketTypeTemp.Contains(((Market)ucSource.DataContext).MarketType))
                    {
                        int index = marketTypeTemp.IndexOf(((Market)target.DataContext).MarketType);
                        string sourceValue = marketTypeTemp.FirstOrDefault(l => l == ((Market)ucSource.DataContext).MarketType);
                        marketTypeTemp.Remove(((Market)ucSource.DataContext).MarketType);
                        marketTypeTemp.Insert(index, sourceValue);

                        // Ids are rebuilt from types through FindIndex, which needs types and
                        // marketTypeListBox.Items to be in the same order; drawWindow later skips
                        // ids with no loaded market.
                        marketIds.Clear();
                        foreach (string type in marketTypeTemp)
                        {
                            int indexOfMarketType = types.FindIndex(l => l.MarketType == type);
                            if (indexOfMarketType > -1 && marketTypeListBox.Items.Count > indexOfMarketType)
                            {
                                ListBoxItem listBoxItem = (ListBoxItem)marketTypeListBox.Items[indexOfMarketType];
                                listBoxItem.IsSelected = true;
                                marketIds.Add(((EventType)listBoxItem.Tag).Id);
                            }
                        }

                        await drawWindow(false);
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }


        /// <summary>
        /// Attached to the list items: a plain click toggles an item, so several types can be
        /// selected without modifier keys, and handling the event keeps the ListBox's own selection
        /// from running.
        /// </summary>
        private void marketTypeListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ((ListBoxItem)sender).IsSelected = !((ListBoxItem)sender).IsSelected;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }


        /// <summary>
        /// Saves a PNG of the screen area under the window, using Left, Top, Width and Height
        /// rounded to whole numbers. The file name is a fixed prefix plus the current date and
        /// time. With an existing default folder in the user options the image is saved there
        /// without asking; otherwise a save dialog is shown. The using block disposes the bitmap,
        /// the inner catch logs save errors, and the click is marked handled afterwards.
        /// </summary>
        private void screenCapture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                using (System.Drawing.Bitmap bitmap = OBRETIX.WPFApp.Util.ScreenCapture.CaptureScreen(new System.Drawing.Rectangle(Convert.ToInt32(Left), Convert.ToInt32(Top), Convert.ToInt32(Width), Convert.ToInt32(Height))))
                {
                    try
                    {
                        System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                        saveFileDialog.Filter = "Png Image|*.png";
                        saveFileDialog.Title = "Save an Image File";
                        saveFileDialog.FileName = "Evvotro_" + DateTime.Now.ToString("yyyy-MM-dd") + "_" + DateTime.Now.ToString("HHmmss");
                        if (wtFactory.UserOptions.DefaultPrintScreenFolder != null && wtFactory.UserOptions.DefaultPrintScreenFolder != string.Empty && System.IO.Directory.Exists(wtFactory.UserOptions.DefaultPrintScreenFolder))
                        {
                            bitmap.Save(wtFactory.UserOptions.DefaultPrintScreenFolder + "\\" + saveFileDialog.FileName + ".png", System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else
                        {
                            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                bitmap.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                        wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
                    }
                }

            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Asks the main window to open its logs window with the argument 3.
        /// </summary>
        private void logs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                mainWindow.OpenLogsWindow(3);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private async void headerCheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Rebuilds the market area. The grid's columns and children are cleared, then a
        /// MarketUserControl is created, in marketIds order, for each id that has a market in
        /// betfairEvent.Markets; all of them share the confirmation control. RedrawGrid then deals
        /// them into columns at the grid's current width.
        /// </summary>
        private async Task drawWindow(bool isInitWindow)
        {
            try
            {
                marketsDetailGrid.ColumnDefinitions.Clear();
                marketsDetailGrid.Children.Clear();
                int i = 0;
                bool isOpenMarket = false;
                List<Market> markets = new List<Market>();

                foreach (string id in marketIds)
                {
                    if (betfairEvent.Markets.Count(l => l.Id.Equals(id)) > 0)
                    {
                        markets.Add(betfairEvent.Markets.FirstOrDefault(l => l.Id.Equals(id)));
                    }
                }

                // The initial draw differs only in aligning each control to the left.
                if (isInitWindow)
                {
                    foreach (Market market in markets)
                    {
                        // Only the first two markets are created with isOpenMarket set.
                        if (i < 2)
                        {
                            isOpenMarket = true;
                        }
                        MarketUserControl marketUserControl = new MarketUserControl(mainWindow, wtFactory, market, this, marketsDetailGrid, options, (ConfirmationBetUserControl)userControlConfirmatinBet.Content, isOpenMarket)
                        {
                            HorizontalAlignment = HorizontalAlignment.Left
                        };
                        marketsDetailGrid.Children.Add(marketUserControl);
                        i++;
                        // Reset after each control so the counter alone decides the next one.
                        isOpenMarket = false;
                    }
                    
                }
                else
                {
                    foreach (Market market in markets)
                    {
                        if (i < 2)
                        {
                            isOpenMarket = true;
                        }
                        MarketUserControl marketUserControl = new MarketUserControl(mainWindow, wtFactory, market, this, marketsDetailGrid, options, (ConfirmationBetUserControl)userControlConfirmatinBet.Content, isOpenMarket);
                        marketsDetailGrid.Children.Add(marketUserControl);
                        i++;
                        isOpenMarket = false;
                    }
                }
                // Because the columns were just cleared, the column count changes and RedrawGrid
                // moves the new controls even without redraw set; before the first layout
                // ActualWidth is 0, which yields a single column.
                RedrawGrid(marketsDetailGrid, marketsDetailGrid.ActualWidth);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        #endregion
    }

}
