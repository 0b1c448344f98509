/*
 * Builds the main window by turning saved settings into user options, creating the shared Factory
 * from them and fitting the window onto the screen. Several Base64 settings strings are each
 * binary-deserialized in turn: first the options object, then saved filters, alerts, shortcuts and
 * sounds, which are rebuilt as live Filter, ShortcutKey and Sound objects on that options object.
 * Active filters and alerts are merged into one ordered list, and missing default shortcuts and
 * sounds are added. The Factory then supplies the UserOptions whose saved window rectangle is
 * clamped to the current screen's working area. Search and save timers are created idle.
 */
using Microsoft.Win32;
using OpenQA.Selenium;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using OBRETIX.Core.TO.Alerts;
using WT.Util;
using OBRETIX.WPFApp.Properties;
using OBRETIX.WPFApp.Util;
using Condition = OBRETIX.Core.TO.Alerts.Condition;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Ticks every 500 ms on the UI thread into searchTimer_Tick; it is created disabled, so
        /// nothing ticks until it is enabled.
        /// </summary>
        DispatcherTimer searchTimer;
        /// <summary>
        /// Built at the end of settings loading; the window size and position come from its
        /// UserOptions.
        /// </summary>
        Factory wtFactory;

        bool isLoggedIn;
        LoginWindow loginWindow;
        HomeWindow homeWindow;
        ToolWindow toolWindow;
        LogsWindow logsWindow;
        AccountDetailsWindow accountDetailsWindow;
        SettingsWindow settingsWindow;
        private List<MarketsWindow> marketsWindows;
        private List<GridWindow> gridWindows;
        private List<LadderWindow> ladderWindows;
        private List<MultiBetWindow> multiBetWindows;
        private List<ChartWindow> chartWindows;
        private List<VideoWindow> videoWindows;
        private List<MessageWindow> messageWindows;
        private List<BetfairChartWindow> betfairChartWindows;
        /// <summary>
        /// Thread-pool timer created with infinite due time and period, so SaveSettingsCallback
        /// never runs until the timer is changed.
        /// </summary>
        Timer saveSettingsTimer;

        Boolean isFirstTimeSearch;
        Point offset;
        Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager windowsTaskbar;

        bool allSportsCheckBoxIsChecked;
        public bool IsRestoreSettings { get; set; }

        /// <summary>
        /// Set to an empty list in the constructor.
        /// </summary>
        private List<Window> hideWindows;
        /// <summary>
        /// Set to true in the constructor.
        /// </summary>
        private bool isUpdateWindowState;
        private bool isPracticeModeActive;
        /// <summary>
        /// Set to null in the constructor.
        /// </summary>
        private IWebDriver driver;
        private double maxWidth;
        private double maxHeight;

        /// <summary>
        /// Any exception in the outer try is swallowed, so construction always finishes, but
        /// everything after the failing step is skipped, including the Factory, the timers and the
        /// window placement.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            
            try
            {
                // Stays "en" unless the saved language setting is exactly "pt" or "es"; any other
                // value, including empty, falls back to English.
                var lang = "en";
                UserOptions options = null;
                // Failures while loading settings are swallowed here. options stays null if the
                // first deserialization fails. If a later step fails, options keeps whatever was
                // rebuilt up to that point, and the Factory is still created below.
                try
                {
                    // Raises the number of simultaneous HTTP connections allowed per host for
                    // ServicePointManager-based requests; it runs first, so it applies even if
                    // settings loading fails.
                    ServicePointManager.DefaultConnectionLimit = 100;

                    switch (Settings.Default.LanguageSetting)
                    {
                        case "en":
                            lang = "en";
                            break;
                        case "pt":
                            lang = "pt";
                            break;

                        case "es":
                            lang = "es";
                            break;
                    }

                    // An empty setting leaves options null, and the filter, alert, shortcut and
                    // sound steps below are all skipped.
                    if (!string.IsNullOrEmpty(Settings.Default.UserOptionsSettings))
                    {
                        var bytes = Convert.FromBase64String(Settings.Default.UserOptionsSettings);
                        using (var ms = new System.IO.MemoryStream(bytes))
                        {
                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                            options = (UserOptions)formatter.Deserialize(ms);
                        }
                    }

                    if (options != null)
                    {

                        // Collects every saved filter or alert marked active, with its Order taken
                        // from IsActiveFilter, before they are sorted into options.Filters.
                        var filter = new List<Filter>();
                        List<SaveFilter> saveFilters = new List<SaveFilter>();
                        if (!string.IsNullOrEmpty(Settings.Default.MyFiltersSettings))
                        {
                            var bytes = Convert.FromBase64String(Settings.Default.MyFiltersSettings);
                            using (var ms = new System.IO.MemoryStream(bytes))
                            {
                                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                saveFilters = (List<SaveFilter>)formatter.Deserialize(ms);
                            }
                        }

                        // Both collections are replaced, so any filters that came inside the
                        // deserialized options are discarded and rebuilt only from the separate
                        // filter and alert settings.
                        options.MyFilters = new System.Collections.ObjectModel.ObservableCollection<Filter>();
                        options.Filters = new System.Collections.ObjectModel.ObservableCollection<Filter>();
                        if (saveFilters != null && saveFilters.Count > 0)
                        {

                            foreach (var savefilter in saveFilters)
                            {
                                // Each stored SaveFilter becomes a live Filter, and its conditions
                                // are copied into a new ObservableCollection so the UI can bind to
                                // changes.
                                var item = new Filter(savefilter.Name, savefilter.EventType, savefilter.Competitions, savefilter.MarketType, savefilter.IndexOdd1, savefilter.IndexOdd2, savefilter.IndexOdd3, savefilter.OddsVisibility, savefilter.MatchedRange, savefilter.MarketVisibility, savefilter.IsFirstItem, savefilter.IsLastItem, savefilter.IsAlert, savefilter.OrderVolume);
                                item.Conditions = new System.Collections.ObjectModel.ObservableCollection<Condition>(savefilter.Conditions);
                                options.MyFilters.Add(item);
                                // IsActiveFilter of -1 or lower means the filter is listed in
                                // MyFilters but not applied; zero or higher is its position among
                                // the active filters.
                                if (savefilter.IsActiveFilter > -1)
                                {
                                    item.Order = savefilter.IsActiveFilter;
                                    filter.Add(item);
                                }
                            }
                        }

                        var filters = new List<SaveFilter>();
                        if (!string.IsNullOrEmpty(Settings.Default.AlertsSettings))
                        {
                            var bytes = Convert.FromBase64String(Settings.Default.AlertsSettings);
                            using (var ms = new System.IO.MemoryStream(bytes))
                            {
                                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                filters = (List<SaveFilter>)formatter.Deserialize(ms);
                            }
                        }

                        // Alerts are rebuilt from scratch; an empty or missing alert setting
                        // leaves an empty collection.
                        options.Alerts = new System.Collections.ObjectModel.ObservableCollection<Filter>();
                        if (filters != null && filters.Count > 0)
                        {
                            if (options.Filters == null)
                            {
                                options.Filters = new System.Collections.ObjectModel.ObservableCollection<Filter>();
                            }
                            // Sorted by IsActiveFilter, so inactive alerts (negative values) come
                            // first and active ones follow in their stored order.
                            foreach (var savefilter in filters.OrderBy(l => l.IsActiveFilter))
                            {
                                var item = new Filter(savefilter.Name, savefilter.EventType, savefilter.Competitions, savefilter.MarketType, savefilter.IndexOdd1, savefilter.IndexOdd2, savefilter.IndexOdd3, savefilter.OddsVisibility, savefilter.MatchedRange, savefilter.MarketVisibility, savefilter.IsFirstItem, savefilter.IsLastItem, savefilter.IsAlert, savefilter.OrderVolume);
                                item.Conditions = new System.Collections.ObjectModel.ObservableCollection<Condition>(savefilter.Conditions);
                                item.IsSimpleAlert = savefilter.IsSimpleAlert;
                                // Alerts for any event type other than Id "1" are always kept.
                                if (item.EventType.Id != "1")
                                {
                                    options.Alerts.Add(item);
                                    if (savefilter.IsActiveFilter > -1)
                                    {
                                        item.Order = savefilter.IsActiveFilter;
                                        filter.Add(item);
                                    }
                                }
                                else
                                {
                                    // An alert with event type Id "1" is kept only if every
                                    // condition has a ConditionsType value. One condition without
                                    // a value drops the whole alert from both Alerts and the
                                    // active list.
                                    if (item.Conditions.FirstOrDefault(l => !l.ConditionsType.HasValue) == null)
                                    {
                                        options.Alerts.Add(item);
                                        if (savefilter.IsActiveFilter > -1)
                                        {
                                            item.Order = savefilter.IsActiveFilter;
                                            filter.Add(item);
                                        }
                                    }
                                }
                            }
                        }

                        if (options.Filters != null)
                        {
                            // Saved filters and alerts share one ordering. For example, a filter
                            // with Order 1 and an alert with Order 0 give alert first, then
                            // filter.
                            foreach (var item in filter.OrderBy(l => l.Order))
                            {
                                options.Filters.Add(item);
                            }

                            // Every active item's edge flags are recomputed from its final index.
                            // With three items, index 0 gets IsFirstItem and index 2 gets
                            // IsLastItem. A single item gets both, and an empty list sets none.
                            for (int i = 0; i < options.Filters.Count; i++)
                            {
                                options.Filters[i].IsFirstItem = false;
                                options.Filters[i].IsLastItem = false;

                                if (i == 0)
                                {
                                    options.Filters[i].IsFirstItem = true;
                                }
                                if (i == options.Filters.Count - 1)
                                {
                                    options.Filters[i].IsLastItem = true;
                                }
                            }
                        }
                        #region Shotcuts

                        List<SaveShotcutKey> saveShortcuts = new List<SaveShotcutKey>();
                        if (!string.IsNullOrEmpty(Settings.Default.MyShotcutSettings))
                        {
                            var bytes = Convert.FromBase64String(Settings.Default.MyShotcutSettings);
                            using (var ms = new System.IO.MemoryStream(bytes))
                            {
                                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                saveShortcuts = (List<SaveShotcutKey>)formatter.Deserialize(ms);
                            }
                        }

                        // With no saved shortcuts, the shortcut list that came inside the
                        // deserialized options is left as it is.
                        if (saveShortcuts != null && saveShortcuts.Count > 0)
                        {
                            options.Shortcuts = new List<ShortcutKey>();
                            foreach (var saveShortcut in saveShortcuts)
                                options.Shortcuts.Add(new ShortcutKey(saveShortcut.Rule, saveShortcut.Description, saveShortcut.Key, saveShortcut.IsActive));
                        }

                        // The ladder-order defaults are added only when neither rule exists; if
                        // just one of the pair is present, nothing is added.
                        if (options.Shortcuts.FirstOrDefault(l => l.Rule == ShortcutRule.ORDER_LADDERS_ASC) == null)
                        {
                            if (options.Shortcuts.FirstOrDefault(l => l.Rule == ShortcutRule.ORDER_LADDERS_DESC) == null)
                            {
                                options.Shortcuts.Add(new ShortcutKey(ShortcutRule.ORDER_LADDERS_ASC, "Order Ascending Ladders", "Control + A", false));
                                options.Shortcuts.Add(new ShortcutKey(ShortcutRule.ORDER_LADDERS_DESC, "Order Descending Ladders", "Control + D", false));
                            }
                        }

                        // The four staking-mode defaults are added as a group, and only when none
                        // of the four rules is present, so a partly saved set is never completed.
                        if (options.Shortcuts.FirstOrDefault(l => l.Rule == ShortcutRule.SET_STAKING_STAKE) == null)
                        {
                            if (options.Shortcuts.FirstOrDefault(l => l.Rule == ShortcutRule.SET_STAKING_LIABILITY) == null)
                            {
                                if (options.Shortcuts.FirstOrDefault(l => l.Rule == ShortcutRule.SET_STAKING_PROFIT) == null)
                                {
                                    if (options.Shortcuts.FirstOrDefault(l => l.Rule == ShortcutRule.SET_STAKING_MIX) == null)
                                    {
                                        options.Shortcuts.Add(new ShortcutKey(ShortcutRule.SET_STAKING_STAKE, "Set Staking Mode stake", "Control + S", false));
                                        options.Shortcuts.Add(new ShortcutKey(ShortcutRule.SET_STAKING_LIABILITY, "Set Staking Mode liability", "Control + L", false));
                                        options.Shortcuts.Add(new ShortcutKey(ShortcutRule.SET_STAKING_PROFIT, "Set Staking Mode profit", "Control + P", false));
                                        options.Shortcuts.Add(new ShortcutKey(ShortcutRule.SET_STAKING_MIX, "Set Staking Mode mix", "Control + M", false));
                                    }
                                }
                            }
                        }

                        #endregion

                        #region Sounds
                        List<SaveSound> saveSounds = new List<SaveSound>();
                        if (!string.IsNullOrEmpty(Settings.Default.MySoundsSettings))
                        {
                            var bytes = Convert.FromBase64String(Settings.Default.MySoundsSettings);
                            using (var ms = new System.IO.MemoryStream(bytes))
                            {
                                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                saveSounds = (List<SaveSound>)formatter.Deserialize(ms);
                            }
                        }

                        // With no saved sounds, the sound list that came inside the deserialized
                        // options is kept.
                        if (saveSounds != null && saveSounds.Count > 0)
                        {
                            options.Sounds = new List<Sound>();
                            foreach (var saveSound in saveSounds)
                                options.Sounds.Add(new Sound(saveSound.Rule, saveSound.Description, saveSound.Seconds, saveSound.Index, saveSound.File, saveSound.IsActive, saveSound.HasSeconds, saveSound.IsCustom, saveSound.FileCustom));
                        }

                        // Unlike the shortcuts, each of these three sounds is added on its own
                        // whenever its rule is missing, so settings saved before a rule existed
                        // still receive it.
                        if (options.Sounds.FirstOrDefault(l => l.Rule == SoundRule.Bet_Partial_Matched) == null)
                        {
                            options.Sounds.Add(new Sound(SoundRule.Bet_Partial_Matched, "Bet pacial matched", 0, 0, "Sound2_Buble.wav", true, false, false, string.Empty));
                        }

                        if (options.Sounds.FirstOrDefault(l => l.Rule == SoundRule.Sound_status_horse_race) == null)
                        {
                            options.Sounds.Add(new Sound(SoundRule.Sound_status_horse_race, "Sound status horse race", 50, 0, "Sound8_Spacegun.wav", true, true, false, string.Empty));
                        }

                        if (options.Sounds.FirstOrDefault(l => l.Rule == SoundRule.AlertInPlay) == null)
                        {
                            options.Sounds.Add(new Sound(SoundRule.AlertInPlay, "Sound status alert", 0, 0, "Sound16_Perlim.wav", true, false, false, string.Empty));
                        }

                        #endregion

                    }
                }
                catch
                {

                }

                // The as-cast gives null if the resource is missing or is not a string.
                var flags = Properties.Resources.ResourceManager.GetObject("flags") as string;
                // options may be null here. The code below still reads UserOptions from the
                // Factory, so the Factory supplies them whether or not saved options were loaded.
                wtFactory = new Factory(lang, options, flags, "YOUR_APP_KEY");

                // Session-loss and sound events from the Factory are handled by this window from
                // now on.
                wtFactory.OnSessionLost += WtFactory_OnSessionLost;
                wtFactory.OnSound += WtFactory_OnSound;

               

                // The saved rectangle is applied first, so WindowHelpers.CurrentScreen receives
                // the window already at its saved spot.
                this.Height = wtFactory.UserOptions.MainWindowPosition.Height;
                this.Width = wtFactory.UserOptions.MainWindowPosition.Width;
                this.Top = wtFactory.UserOptions.MainWindowPosition.Top;

                this.Left = wtFactory.UserOptions.MainWindowPosition.Left;
                var screen = WindowHelpers.CurrentScreen(this);
                // If the bottom edge falls below the working area, the window is pulled up to sit
                // on the bottom edge. Example: working area Top 0 and Height 1040, saved Top 900
                // and Height 400, gives 1300 > 1040, so Top becomes 1040 − 400 = 640. A saved
                // Height of 1200 would give a negative value, so Top becomes the working-area Top,
                // and the height is clamped below.
                if (wtFactory.UserOptions.MainWindowPosition.Top + wtFactory.UserOptions.MainWindowPosition.Height > screen.WorkingArea.Height + screen.WorkingArea.Top)
                {
                    wtFactory.UserOptions.MainWindowPosition.Top = ((screen.WorkingArea.Height - wtFactory.UserOptions.MainWindowPosition.Height) < 0 ? 0 : (screen.WorkingArea.Height - wtFactory.UserOptions.MainWindowPosition.Height)) + screen.WorkingArea.Top;
                }
                else if (wtFactory.UserOptions.MainWindowPosition.Top > screen.WorkingArea.Height + screen.WorkingArea.Top || wtFactory.UserOptions.MainWindowPosition.Top < screen.WorkingArea.Top)
                {
                    // A top edge above the working area, or below its bottom, snaps to the working
                    // area's top.
                    wtFactory.UserOptions.MainWindowPosition.Top = screen.WorkingArea.Top;
                }

                // There is no partial shift horizontally: if the right edge overflows or the left
                // edge is outside, Left snaps to the working area's left. Example: area Left 1920
                // and Width 1920, saved Left 3500 and Width 500, gives 4000 > 3840, so Left
                // becomes 1920. Width itself is never clamped.
                if (wtFactory.UserOptions.MainWindowPosition.Left + wtFactory.UserOptions.MainWindowPosition.Width > screen.WorkingArea.Width + screen.WorkingArea.Left ||
                     wtFactory.UserOptions.MainWindowPosition.Left < screen.WorkingArea.Left)
                {
                    wtFactory.UserOptions.MainWindowPosition.Left = screen.WorkingArea.Left;
                }

                // Only height is limited to the working area; this runs after Top was computed, so
                // Top was derived from the unclamped height.
                if (wtFactory.UserOptions.MainWindowPosition.Height > screen.WorkingArea.Height)
                {
                    wtFactory.UserOptions.MainWindowPosition.Height = screen.WorkingArea.Height;
                }
                // The corrected values are written back to UserOptions and then applied again, so
                // the stored position matches what is shown.
                this.Height = wtFactory.UserOptions.MainWindowPosition.Height;
                this.Width = wtFactory.UserOptions.MainWindowPosition.Width;
                this.Top = wtFactory.UserOptions.MainWindowPosition.Top;
                this.Left = wtFactory.UserOptions.MainWindowPosition.Left;

                // Makes tooltips appear with no delay for every element, because the metadata is
                // overridden on DependencyObject. WPF allows this override only once per type, so
                // a second call throws and the outer catch takes over.
                ToolTipService.InitialShowDelayProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(0));

                // The timer is disabled at creation, so the interval has no effect until it is
                // started.
                searchTimer = new DispatcherTimer()
                {
                    Interval = new TimeSpan(0, 0, 0, 0, 500),
                    IsEnabled = false
                };
                searchTimer.Tick += searchTimer_Tick;

                // Both due time and period are infinite, so the callback is scheduled only when
                // the timer is changed; the callback then runs on a thread-pool thread, not the UI
                // thread.
                saveSettingsTimer = new Timer(SaveSettingsCallback, null, Timeout.Infinite, Timeout.Infinite);
                hideWindows = new List<Window>();
                isUpdateWindowState = true;
                driver = null;
                IsRestoreSettings=false;
                // Any failure here is ignored on its own, and construction is already otherwise
                // complete at this point.
                try
                {
                    SetIEKeyforWebBrowserControl();
                }
                catch
                {
                }

            }
            catch
            {

            }

        }
    }
}
