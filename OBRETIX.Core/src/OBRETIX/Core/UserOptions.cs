/*
 * Holds every user setting and builds its defaults in the constructor. BinaryFormatter does not
 * run that constructor when it loads the blob, so a loaded object has only the saved values. The
 * five NonSerialized collections would be null at that point, and OnDeserialized swaps in empty
 * ones that the caller must then fill. A fresh object starts with one default Filter shared by
 * Filters and MyFilters, fifteen shortcuts and ten sounds. ResetFilters, ResetAlerts and
 * ResetWindows each put back the defaults of their own part only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using OBRETIX.Core.TO;

namespace OBRETIX.Core
{
    /// <summary>
    /// The user's settings, saved whole with BinaryFormatter. Filters, alerts, shortcuts and
    /// sounds hold types that are not serializable: they are saved apart (SaveFilter, SaveSound,
    /// SaveShotcutKey) and come back empty from the blob. Defaults are the values the settings
    /// window restores.
    /// </summary>
    [Serializable]
    public class UserOptions
    {
        public UserOptions()
        {
            Options = new Options();
            // One Filter instance goes into both collections, so an edit made through the open tab
            // also changes the stored filter.
            var defaultFilter = DefaultFilter();
            MyFilters = new ObservableCollection<Filter> { defaultFilter };
            Filters = new ObservableCollection<Filter> { defaultFilter };
            Alerts = new ObservableCollection<Filter>();

            // Fifteen defaults: nine single-letter keys and six Control combinations, with each
            // key written as text.
            Shortcuts = new List<ShortcutKey>
            {
                new ShortcutKey(ShortcutRule.CANCEL_ALL, "Cancel All Bets", "X"),
                new ShortcutKey(ShortcutRule.CANCEL_BACK, "Cancel Back Bets", "C"),
                new ShortcutKey(ShortcutRule.CANCEL_LAY, "Cancel Lay Bets", "Z"),
                new ShortcutKey(ShortcutRule.CashOut, "Cash Out", "H"),
                new ShortcutKey(ShortcutRule.CENTER_LADDER, "Center Ladders", "L"),
                new ShortcutKey(ShortcutRule.NextStake, "Next Stake", "W"),
                new ShortcutKey(ShortcutRule.PreviousStake, "Previous Stake", "Q"),
                new ShortcutKey(ShortcutRule.CHANGE_STAKING, "Set Staking Mode", "S"),
                new ShortcutKey(ShortcutRule.SCREEN_CAPTURE, "Screen Capture", "P"),
                new ShortcutKey(ShortcutRule.ORDER_LADDERS_ASC, "Order Ascending Ladders", "Control + A"),
                new ShortcutKey(ShortcutRule.ORDER_LADDERS_DESC, "Order Descending Ladders", "Control + D"),
                new ShortcutKey(ShortcutRule.SET_STAKING_STAKE, "Set Staking Mode stake", "Control + S"),
                new ShortcutKey(ShortcutRule.SET_STAKING_LIABILITY, "Set Staking Mode liability", "Control + L"),
                new ShortcutKey(ShortcutRule.SET_STAKING_PROFIT, "Set Staking Mode profit", "Control + P"),
                new ShortcutKey(ShortcutRule.SET_STAKING_MIX, "Set Staking Mode mix", "Control + M")
            };

            // Ten defaults. Only the two with a non-zero third argument, 1 and 50, pass a seventh
            // argument, and several entries share one wav file.
            Sounds = new List<Sound>
            {
                new Sound(SoundRule.Market_Going_Live, "Market Going Live", 1, 0, "Sound11_Spacegunshort.wav", true, true),
                new Sound(SoundRule.Bet_Error, "Bet Error", 0, 0, "Sound6_Piano.wav", true),
                new Sound(SoundRule.Bet_Matched, "Bet Matched", 0, 0, "Sound10_Slap.wav", true),
                new Sound(SoundRule.Bet_Placed, "Bet Placed", 0, 0, "Sound9_Broke.wav", true),
                new Sound(SoundRule.Cash_Out, "Cash Out", 0, 0, "Sound5_Sodacan.wav", true),
                new Sound(SoundRule.Market_Live, "Market Live", 0, 0, "Sound19_Perlim2.wav", true),
                new Sound(SoundRule.Market_Suspend, "Market Suspend", 0, 0, "Sound14_Spacejam.wav", true),
                new Sound(SoundRule.Bet_Partial_Matched, "Bet pacial matched", 0, 0, "Sound14_Spacejam.wav", true),
                new Sound(SoundRule.Sound_status_horse_race, "Sound status horse race", 50, 0, "Sound14_Spacejam.wav", true, true),
                new Sound(SoundRule.AlertInPlay, "Sound status alert", 0, 0, "Sound16_Perlim.wav", true)
            };

            // Stakes and LadderStakes start as two separate lists with equal values, so changing
            // one leaves the other alone.
            Stakes = new List<double> { 2, 5, 10 };
            LadderStakes = new List<double> { 2, 5, 10 };
            EventTypeFavorites = new List<string> { "1", "2", "-1", "-2" };

            // The 17 grid columns in markup order; only the last two start hidden.
            GridColumns = Enumerable.Repeat(Visibility.Visible, 15).Concat(new[] { Visibility.Hidden, Visibility.Hidden }).ToList();
            // The identity order 0 to 16 gives one entry for each of the 17 GridColumns values.
            // The ladder pair below follows the same rule with 13 entries, 7 of which start
            // visible.
            GridColumnsOrder = Enumerable.Range(0, 17).ToList();
            LadderColumns = new List<Visibility> { Visibility.Collapsed, Visibility.Visible, Visibility.Visible, Visibility.Collapsed, Visibility.Visible, Visibility.Visible, Visibility.Visible, Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed };
            LadderColumnsOrder = Enumerable.Range(0, 13).ToList();
            // These start empty rather than null, so a fresh object can take additions at once.
            LadderSelector = new List<int>();
            LadderCharts = new List<string>();

            // This is set here and never touched by ResetWindows, so a window reset leaves the
            // settings window where it was.
            SettingsWindowPosition = new WindowPosition(640, 940, 0, 0);
            // This reads SystemParameters.WorkArea, the primary screen's work area, so creating
            // UserOptions needs WPF and the defaults depend on that screen at the moment of
            // creation.
            ResetWindows();

            // Properties this constructor does not set, such as CashOutBuffer, AccountSelector,
            // LadderChartIndex and most of the bools, start at 0 or false.
            InterfaceSelected = InterfacesEnum.Ladder;
            IsOpenHomeWindow = true;
            IsLiveScoresVisible = true;
            IsHighlightMarketsVisible = true;
            IsBetfairErrorsVisible = true;
            AllowSounds = true;
            // These are set to empty strings, so they are never null on a fresh object.
            DefaultPrintScreenFolder = string.Empty;
            Username = string.Empty;

            // The three defaults add up to 100.
            InnerPrice = 50;
            MidlePrice = 30;
            OuterPrice = 20;
            PercentageStake = 10;

            AlertsRate = 60000;
            FullMarket = 200;
            Livescores = 1000;
            MarketDetails = 250;
            MarketInfo = 1000;
            MatchedBets = 250;
            ProfitLoss = 250;
            RefreshBalance = 60000;

            LadderWidth = 350;
            LadderChartHeight = 280;
            LadderChartWidth = 200;
            LadderCandlestickTimeframe = 10000;
        }

        /// <summary>
        /// BinaryFormatter calls this after it fills the saved fields, when the five NonSerialized
        /// properties are still null. Each one gets an empty collection here, so the default
        /// filter, shortcuts and sounds are missing until the caller fills them.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Filters = new ObservableCollection<Filter>();
            MyFilters = new ObservableCollection<Filter>();
            Alerts = new ObservableCollection<Filter>();
            Shortcuts = new List<ShortcutKey>();
            Sounds = new List<Sound>();
        }

        /// <summary>
        /// Returns a new Filter on each call, so each caller gets its own instance.
        /// </summary>
        private static Filter DefaultFilter()
        {
            return new Filter("Default", new EventType("1", "Soccer"), new List<EventType>(), "MATCH_ODDS", 0, 1, 2, OddsVisibility.ALL,
                new MatchedRange(0, double.MaxValue), MarketVisibility.ALL, true, true, false, false);
        }

        /// <summary>
        /// Drops every filter that is not an alert and opens the default one in their place.
        /// </summary>
        public void ResetFilters()
        {
            var defaultFilter = DefaultFilter();
            // ToList takes a snapshot first, because removing from Filters while enumerating a
            // Where over it would throw InvalidOperationException.
            foreach (var filter in Filters.Where(l => !l.IsAlert).ToList())
                Filters.Remove(filter);
            // Inserting at index 0 makes the default the first tab, ahead of any alerts that
            // stayed.
            Filters.Insert(0, defaultFilter);
            // The same new instance replaces every stored filter, so the open tab and the stored
            // filter are one object.
            MyFilters.Clear();
            MyFilters.Add(defaultFilter);
        }

        /// <summary>
        /// Drops every alert; when no tab is left the default filter is opened.
        /// </summary>
        public void ResetAlerts()
        {
            // This takes a snapshot first, for the same reason as in ResetFilters.
            foreach (var filter in Filters.Where(l => l.IsAlert).ToList())
                Filters.Remove(filter);
            Alerts.Clear();
            // Reuses the stored filter named Default when there is one, so the tab and the stored
            // filter stay one object; otherwise a new default is opened but not added to
            // MyFilters. Example: if only alerts were open, Filters is empty after the loop and
            // one default tab is added; after ResetFilters it already holds the default, so
            // nothing is added.
            if (Filters.Count == 0)
                Filters.Add(MyFilters.FirstOrDefault(l => l.Name == "Default") ?? DefaultFilter());
        }

        /// <summary>
        /// The layout the main window's reset gives: main and home window side by side over the
        /// work area, the tool window on its right edge, the market windows 940 by 640 at the
        /// top-left corner.
        /// </summary>
        public void ResetWindows()
        {
            var area = SystemParameters.WorkArea;
            // On a work area 1920 wide, main and home get 1920 - 321 - 321 = 1278, home's last
            // argument is 321, and the tool window's last argument is 1920 - 320 = 1600.
            MainWindowPosition = new WindowPosition(area.Height, area.Width - 321 - 321, 0, 0);
            HomeWindowPosition = new WindowPosition(area.Height, area.Width - 321 - 321, 0, 321);
            ToolWindowPosition = new WindowPosition(area.Height, 320, 0, area.Width - 320);
            // These five get fixed values that do not depend on the screen.
            GridWindowPosition = new WindowPosition(640, 940, 0, 0);
            LadderWindowPosition = new WindowPosition(640, 940, 0, 0);
            MarketsWindowPosition = new WindowPosition(640, 940, 0, 0);
            MultibetWindowPosition = new WindowPosition(640, 940, 0, 0);
            ChartWindowPosition = new WindowPosition(640, 940, 0, 0);
            VideoWindowPosition = new WindowPosition(520, 521, 0, 0);
        }

        /// <summary>
        /// Options is saved inside the blob, so its type and every type it holds must be marked
        /// serializable, or BinaryFormatter throws.
        /// </summary>
        public Options Options { get; set; }

        /// <summary>
        /// Holds the open tabs, filters and alerts alike, and the Reset methods tell them apart by
        /// IsAlert. The attribute targets the backing field because NonSerialized can only be
        /// applied to fields.
        /// </summary>
        [field: NonSerialized]
        public ObservableCollection<Filter> Filters { get; set; }

        /// <summary>
        /// These are the stored filters; ResetAlerts looks up the default one here by the name
        /// Default.
        /// </summary>
        [field: NonSerialized]
        public ObservableCollection<Filter> MyFilters { get; set; }

        [field: NonSerialized]
        public ObservableCollection<Filter> Alerts { get; set; }

        [field: NonSerialized]
        public List<ShortcutKey> Shortcuts { get; set; }

        [field: NonSerialized]
        public List<Sound> Sounds { get; set; }

        public List<double> Stakes { get; set; }

        public List<double> LadderStakes { get; set; }

        public List<string> EventTypeFavorites { get; set; }

        public List<Visibility> GridColumns { get; set; }

        public List<int> GridColumnsOrder { get; set; }

        public List<Visibility> LadderColumns { get; set; }

        public List<int> LadderColumnsOrder { get; set; }

        /// <summary>
        /// The indexes of the selections whose ladders are open.
        /// </summary>
        public List<int> LadderSelector { get; set; }

        public List<string> LadderCharts { get; set; }

        public WindowPosition MainWindowPosition { get; set; }

        public WindowPosition HomeWindowPosition { get; set; }

        public WindowPosition ToolWindowPosition { get; set; }

        public WindowPosition GridWindowPosition { get; set; }

        public WindowPosition LadderWindowPosition { get; set; }

        public WindowPosition MarketsWindowPosition { get; set; }

        public WindowPosition MultibetWindowPosition { get; set; }

        public WindowPosition ChartWindowPosition { get; set; }

        public WindowPosition VideoWindowPosition { get; set; }

        public WindowPosition SettingsWindowPosition { get; set; }

        public InterfacesEnum InterfaceSelected { get; set; }

        public int AlertsRate { get; set; }

        public int FullMarket { get; set; }

        public int Livescores { get; set; }

        public int MarketDetails { get; set; }

        public int MarketInfo { get; set; }

        public int MatchedBets { get; set; }

        public int ProfitLoss { get; set; }

        public int RefreshBalance { get; set; }

        public int CashOutBuffer { get; set; }

        public int AccountSelector { get; set; }

        public int LadderChartHeight { get; set; }

        public int LadderChartWidth { get; set; }

        public int LadderChartIndex { get; set; }

        public int LadderCandlestickTimeframe { get; set; }

        public double InnerPrice { get; set; }

        public double MidlePrice { get; set; }

        public double OuterPrice { get; set; }

        public double PercentageStake { get; set; }

        public double LadderWidth { get; set; }

        public bool AllowLadderStakes { get; set; }

        public bool AllowShortcut { get; set; }

        public bool AllowSounds { get; set; }

        public bool CashOutUnmatchedBets { get; set; }

        public bool HasBetsCashOut { get; set; }

        public bool HasProfitLossPercentage { get; set; }

        public bool HideCrossMatched { get; set; }

        /// <summary>
        /// Saved by the settings window ("Hide alert bets"); nothing in the code tells which bets it hides.
        /// </summary>
        public bool IsHideAlertBets { get; set; }

        public bool ShowHedge { get; set; }

        public bool HasApiNg { get; set; }

        public bool HasConfirmDoubleClickBet { get; set; }

        public bool HasGroupWindows { get; set; }

        public bool HideMarketLineRules { get; set; }

        public bool IsBetfairErrorsVisible { get; set; }

        public bool IsHighlightMarketsVisible { get; set; }

        public bool IsLadderFull { get; set; }

        public bool LadderHasBets { get; set; }

        public bool LadderHasChart { get; set; }

        public bool LadderHasSideChart { get; set; }

        public bool LadderHasSideGridChart { get; set; }

        public bool LadderHasUnmatchedBets { get; set; }

        public bool IsLiveScoresVisible { get; set; }

        public bool IsOpenHomeWindow { get; set; }

        public bool IsOpenLiveScoresWindow { get; set; }

        public bool NotProtectCashOut { get; set; }

        /// <summary>
        /// This is false on a fresh object, while Username is set to an empty string rather than
        /// left null.
        /// </summary>
        public bool RememberUsername { get; set; }

        public string DefaultPrintScreenFolder { get; set; }

        public string Username { get; set; }
    }
}
