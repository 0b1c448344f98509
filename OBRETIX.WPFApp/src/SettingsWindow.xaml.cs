/*
 * Hosts the settings dialog. Each of its seven tabs holds a user control, created on load, that
 * edits temporary state on the shared Factory (such as ListShortcutTemp and ListSoundsTemp) or its
 * own fields. save_Click checks two rules, then copies that state and the controls' values into
 * Factory.UserOptions, mirrors several values into CashOut and every market, and closes. If a
 * check fails, the window stays open and the tab that needs fixing is selected.
 * RestorSettings_Click writes fixed defaults straight into UserOptions instead, and the backup and
 * load handlers export the per-user configuration file and import its setting values into
 * Settings.Default. The window's size and position are read from UserOptions when it is built and
 * written back only by the close button.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.XPath;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using WT.Util;
using OBRETIX.WPFApp.Properties;
using OBRETIX.WPFApp.Strings;
using OBRETIX.WPFApp.UserControls;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : BaseWindow
    {
        /// <summary>
        /// Owner window. It shows every message dialog through AddMessageWindow and exposes
        /// HomeWindow, resetWindows and IsRestoreSettings. It is also passed to the general and
        /// favourite-sports controls.
        /// </summary>
        private MainWindow mainWindow;

        /// <summary>
        /// Shared factory. It holds UserOptions, the temporary lists the tab controls edit,
        /// CashOut, AllMarkets and the logger, and every catch block in this class logs through it.
        /// </summary>
        private Factory wtFactory;

        /// <summary>
        /// Builds the XAML tree first so the named elements exist, then keeps both references and
        /// restores the window rectangle. The tab contents are built later, in Window_Loaded, not
        /// here.
        /// </summary>
        public SettingsWindow(MainWindow mainWindow, Factory wtFactory)
        {
            try
            {
                this.InitializeComponent();
                this.mainWindow = mainWindow;
                this.wtFactory = wtFactory;

                // All four values come from UserOptions.SettingsWindowPosition, so a window last
                // closed at Left 300, Top 200 and 800 by 600 reopens there at that size.
                this.Height = this.wtFactory.UserOptions.SettingsWindowPosition.Height;
                this.Width = this.wtFactory.UserOptions.SettingsWindowPosition.Width;
                this.Top = this.wtFactory.UserOptions.SettingsWindowPosition.Top;
                this.Left = this.wtFactory.UserOptions.SettingsWindowPosition.Left;
            }
            catch(Exception ex)
            {
                // Each non-empty handler ends with this same catch. The exception goes to the
                // logger under a label made of the type's full name, a space and the method name
                // (".ctor" for this constructor), and is not rethrown, so the handler just
                // returns.
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Fills the tab hosts once the window has loaded and then checks that the restored
        /// position is still on screen.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {               
                // SelectionChanged and save_Click cast each host's Content back to the type
                // created here, so the pairing of host and control type must stay the same in all
                // three places.
                this.general.Content = new GeneralUserControl(this.wtFactory, this.mainWindow);
                this.favSports.Content = new FavSportsUserControl(this.wtFactory, this.mainWindow);
                this.stakes.Content = new ManageStakesUserControl(this.wtFactory);
                this.sounds.Content = new SoundsUserControl(this.wtFactory);
                this.shortcuts.Content = new ShortcutsUserControl(this.wtFactory);
                this.market.Content = new MarketOptionsUserControl(this.wtFactory);
                this.rates.Content = new RefreshRatesUserControl(this.wtFactory);

                // The check runs only when exactly one monitor is attached. If the stored Left
                // lies beyond the work area's width, say Left 2500 with a 1920-pixel work area,
                // the main window's resetWindows is called. With two or more screens, no check is
                // made.
                if (System.Windows.Forms.Screen.AllScreens.Count() == 1)
                {
                    if (this.Left > SystemParameters.WorkArea.Width)
                    {
                        this.mainWindow.resetWindows();
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// On the title bar, a double click toggles between maximized and normal, and any other
        /// click starts a drag with DragMove.
        /// </summary>
        private void titlePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    if (this.WindowState != WindowState.Maximized)
                    {
                        // When maximizing, the border margin drops to 0 and MaxHeight becomes the
                        // work area height plus 5, for example 1040 + 5 = 1045, which bounds the
                        // maximized height. Restoring puts the 20-pixel margin back.
                        windowBorder.Margin = new Thickness(0);
                        this.MaxHeight = SystemParameters.WorkArea.Height + 5;
                        this.WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        windowBorder.Margin = new Thickness(20);
                        this.WindowState = WindowState.Normal;
                    }
                }
                else
                {
                    // DragMove keeps control until the left button is released, moving the window
                    // with the mouse.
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
                // Minimizing changes only WindowState. The pin state and the stored position are
                // left as they are.
                this.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void maximize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Pinning keeps the window above other windows, and Activate also brings it to the front
        /// at once. pin_Unchecked only clears Topmost.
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
        /// Writes the current position and size into UserOptions.SettingsWindowPosition, which the
        /// constructor reads. No other handler writes them, so closing through save_Click,
        /// cancel_Click or RestorSettings_Click leaves the stored rectangle unchanged.
        /// </summary>
        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.wtFactory.UserOptions.SettingsWindowPosition.Top = this.Top;
                this.wtFactory.UserOptions.SettingsWindowPosition.Left = this.Left;
                this.wtFactory.UserOptions.SettingsWindowPosition.Width = this.Width;
                this.wtFactory.UserOptions.SettingsWindowPosition.Height = this.Height;

                // Close runs only after the rectangle is stored, so the next SettingsWindow built
                // from the same factory opens where this one was.
                this.Close();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
 
        /// <summary>
        /// Runs on every tab change. It resets two transient states on other tabs, shows only the
        /// selected tab's host and restacks the tab headers.
        /// </summary>
        private void logsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The event can arrive before the named hosts are assigned. If general or
                // favSports is still null, the whole update is skipped.
                if (this.general != null && this.favSports != null)
                {
                    // The sounds tab's interface popup is closed and the general tab's
                    // default-interface checkbox is unchecked, so neither stays open or checked
                    // after switching away.
                    if (this.sounds.Content != null)
                    {
                        ((SoundsUserControl)this.sounds.Content).interfacePopup.IsOpen = false;
                    }

                    if (((GeneralUserControl)this.general.Content).defautlInterfaceCheckBox != null)
                    {
                        ((GeneralUserControl)this.general.Content).defautlInterfaceCheckBox.IsChecked = false;
                    }

                    // All seven hosts are hidden first so that at most one is visible afterwards.
                    // A null selection, a null factory or an index outside 0 to 6 leaves them all
                    // hidden.
                    this.general.Visibility = Visibility.Hidden;
                    this.favSports.Visibility = Visibility.Hidden;
                    this.stakes.Visibility = Visibility.Hidden;
                    this.sounds.Visibility = Visibility.Hidden;
                    this.shortcuts.Visibility = Visibility.Hidden;
                    this.market.Visibility = Visibility.Hidden;
                    this.rates.Visibility = Visibility.Hidden;

                    if (logsTabControl.SelectedItem != null && this.wtFactory != null)
                    {
                        // Indexes map to hosts as 0 general, 1 favourite sports, 2 stakes, 3
                        // shortcuts, 4 market, 5 sounds and 6 rates. Each branch gives the
                        // selected header ZIndex 7 and the others lower values, so the selected
                        // header is drawn over any header it overlaps. For index 2 the order is
                        // stakes 7, favourite sports 6, general 5, shortcuts 4, market 3, sounds
                        // 1.
                        if (this.logsTabControl.SelectedIndex == 0)
                        {
                            //show general
                            this.general.Visibility = Visibility.Visible;
                            this.generalTabItem.SetValue(Panel.ZIndexProperty, 7);
                            this.favSoportsTabItem.SetValue(Panel.ZIndexProperty, 6);
                            this.stakesTabItem.SetValue(Panel.ZIndexProperty, 5);
                            this.shortCutsTabItem.SetValue(Panel.ZIndexProperty, 4);
                            this.marketTabItem.SetValue(Panel.ZIndexProperty, 3);
                            this.soundsTabItem.SetValue(Panel.ZIndexProperty, 1);

                        }
                        else if (this.logsTabControl.SelectedIndex == 1)
                        {
                            this.favSports.Visibility = Visibility.Visible;
                            this.generalTabItem.SetValue(Panel.ZIndexProperty, 6);
                            this.favSoportsTabItem.SetValue(Panel.ZIndexProperty, 7);
                            this.stakesTabItem.SetValue(Panel.ZIndexProperty, 5);
                            this.shortCutsTabItem.SetValue(Panel.ZIndexProperty, 4);
                            this.marketTabItem.SetValue(Panel.ZIndexProperty, 3);
                            this.soundsTabItem.SetValue(Panel.ZIndexProperty, 1);
                        }
                        else if (this.logsTabControl.SelectedIndex == 2)
                        {
                            this.stakes.Visibility = Visibility.Visible;
                            this.generalTabItem.SetValue(Panel.ZIndexProperty, 5);
                            this.favSoportsTabItem.SetValue(Panel.ZIndexProperty, 6);
                            this.stakesTabItem.SetValue(Panel.ZIndexProperty, 7);
                            this.shortCutsTabItem.SetValue(Panel.ZIndexProperty, 4);
                            this.marketTabItem.SetValue(Panel.ZIndexProperty, 3);
                            this.soundsTabItem.SetValue(Panel.ZIndexProperty, 1);
                        }
                        else if (this.logsTabControl.SelectedIndex == 3)
                        {
                            this.shortcuts.Visibility = Visibility.Visible;
                            this.generalTabItem.SetValue(Panel.ZIndexProperty, 4);
                            this.favSoportsTabItem.SetValue(Panel.ZIndexProperty, 5);
                            this.stakesTabItem.SetValue(Panel.ZIndexProperty, 6);
                            this.shortCutsTabItem.SetValue(Panel.ZIndexProperty, 7);
                            this.marketTabItem.SetValue(Panel.ZIndexProperty, 3);
                            this.soundsTabItem.SetValue(Panel.ZIndexProperty, 1);
                        }
                        else if (this.logsTabControl.SelectedIndex == 4)
                        {
                            this.market.Visibility = Visibility.Visible;
                            this.generalTabItem.SetValue(Panel.ZIndexProperty, 3);
                            this.favSoportsTabItem.SetValue(Panel.ZIndexProperty, 4);
                            this.stakesTabItem.SetValue(Panel.ZIndexProperty, 5);
                            this.shortCutsTabItem.SetValue(Panel.ZIndexProperty, 6);
                            this.marketTabItem.SetValue(Panel.ZIndexProperty, 7);
                            this.soundsTabItem.SetValue(Panel.ZIndexProperty, 1);
                        }
                        else if (this.logsTabControl.SelectedIndex == 5)
                        {
                            //show sounds
                            this.sounds.Visibility = Visibility.Visible;
                            // With sounds selected, the other headers take rising values from
                            // general 1 to market 5, so the header nearest sounds sits highest
                            // after it.
                            this.generalTabItem.SetValue(Panel.ZIndexProperty, 1);
                            this.favSoportsTabItem.SetValue(Panel.ZIndexProperty, 2);
                            this.stakesTabItem.SetValue(Panel.ZIndexProperty, 3);
                            this.shortCutsTabItem.SetValue(Panel.ZIndexProperty, 4);
                            this.marketTabItem.SetValue(Panel.ZIndexProperty, 5);
                            this.soundsTabItem.SetValue(Panel.ZIndexProperty, 7);
                        }
                        else if (this.logsTabControl.SelectedIndex == 6)
                        {
                            // The rates tab only changes visibility. No ZIndex is set, so the
                            // headers keep the stacking left by the previously selected tab.
                            this.rates.Visibility = Visibility.Visible;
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
        /// Checks two rules before writing anything: the three price percentages on the general tab
        /// must total 100, and no temporary shortcut may have an empty key. Only when both hold
        /// does it copy every tab into UserOptions, push some values to CashOut and the markets,
        /// and close.
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double p1 = Convert.ToDouble(((GeneralUserControl)this.general.Content).innerWomTextBox.Text, System.Globalization.CultureInfo.InvariantCulture);
                double p2 = Convert.ToDouble(((GeneralUserControl)this.general.Content).middleWomTextBox.Text, System.Globalization.CultureInfo.InvariantCulture);
                double p3 = Convert.ToDouble(((GeneralUserControl)this.general.Content).outerWomTextBox.Text, System.Globalization.CultureInfo.InvariantCulture);

                // For example, 50, 30 and 20 pass. 50, 30 and 25 total 105, so the general tab is
                // selected and the Settings_17 message is shown with the window left open.
                if (p1 + p2 + p3 == 100)
                {
                    // Any temporary shortcut whose Key equals the empty string blocks the save.
                    // The shortcuts tab is then selected and Msg_27 is shown.
                    if (this.wtFactory.ListShortcutTemp.Where(l => l.Key.Equals(string.Empty)).Count() == 0)
                    {
                        // List indexes 0 to 4 map to Ladder, Grid, Markets, MULTIBET and CHART.
                        // Any other index, such as -1 when nothing is selected, keeps the stored
                        // interface.
                        int interfaceOption = ((GeneralUserControl)this.general.Content).interfaceListBox.SelectedIndex;
                        switch (interfaceOption)
                        {
                            case 0:
                                this.wtFactory.UserOptions.InterfaceSelected = InterfacesEnum.Ladder;
                                break;
                            case 1:
                                this.wtFactory.UserOptions.InterfaceSelected = InterfacesEnum.Grid;
                                break;
                            case 2:
                                this.wtFactory.UserOptions.InterfaceSelected = InterfacesEnum.Markets;
                                break;
                            case 3:
                                this.wtFactory.UserOptions.InterfaceSelected = InterfacesEnum.MULTIBET;
                                break;
                            case 4:
                                this.wtFactory.UserOptions.InterfaceSelected = InterfacesEnum.CHART;
                                break;
                        }


                        // The stored language is the fallback when nothing is selected in the
                        // list.
                        string selectedLanguage = Settings.Default.LanguageSetting;
                        if(((GeneralUserControl)this.general.Content).languageListBox.SelectedItem != null)
                        {
                            // A selected item without a Tag counts as "en". Otherwise the item's
                            // Tag text is the value compared and stored below.
                            selectedLanguage = ((ListBoxItem)((GeneralUserControl)this.general.Content).languageListBox.SelectedItem).Tag == null ? "en" : ((ListBoxItem)((GeneralUserControl)this.general.Content).languageListBox.SelectedItem).Tag.ToString();

                        }

                        if (selectedLanguage != Settings.Default.LanguageSetting)
                        {
                            // The UC_80 and UC_81 message is shown only when the chosen value
                            // differs from the stored one, and the new value is written to
                            // Settings.Default.LanguageSetting right after.
                            this.mainWindow.AddMessageWindow(Strings.Strings.UC_80, Strings.Strings.UC_81, MessageBoxButtons.OK, string.Empty, string.Empty, false);

                            Settings.Default.LanguageSetting = selectedLanguage;
                        }

                        // An unchecked or indeterminate checkbox (IsChecked null) counts as false,
                        // as in every GetValueOrDefault read below. CashOut then receives the same
                        // live-score value.
                        this.wtFactory.UserOptions.IsLiveScoresVisible = ((GeneralUserControl)this.general.Content).checkLiveScores.IsChecked.GetValueOrDefault() ? true : false;
                        this.wtFactory.CashOut.IsLiveScoreActive = this.wtFactory.UserOptions.IsLiveScoresVisible;



                        // Both favourite collections are emptied and rebuilt together from
                        // ListEventTypesFavorites sorted by SelectedPosition, so the id list and
                        // FavEventTypes hold the same items in the same order. For example,
                        // positions 2, 0 and 1 are added as 0, 1, 2.
                        this.wtFactory.FavEventTypes.Clear();
                        this.wtFactory.UserOptions.EventTypeFavorites.Clear();
                        foreach (EventTypeFavorite item in this.wtFactory.ListEventTypesFavorites.OrderBy(l => l.SelectedPosition))
                        {
                            this.wtFactory.UserOptions.EventTypeFavorites.Add(item.Id);
                            this.wtFactory.FavEventTypes.Add(item);
                        }

                        // The stake lists and the ladder-stakes flag come from properties of the
                        // stakes control rather than from a factory temp list.
                        this.wtFactory.UserOptions.Stakes = ((ManageStakesUserControl)this.stakes.Content).LstStakes;
                        this.wtFactory.UserOptions.LadderStakes = ((ManageStakesUserControl)this.stakes.Content).LadderStakes;
                        this.wtFactory.UserOptions.AllowLadderStakes = ((ManageStakesUserControl)this.stakes.Content).AllowLadderStakes;

                        // The stored sounds list is cleared and refilled with newly constructed
                        // Sound objects, each built from a temp item's nine fields in constructor
                        // order.
                        this.wtFactory.UserOptions.Sounds.Clear();

                        foreach (Sound item in this.wtFactory.ListSoundsTemp)
                        {
                            this.wtFactory.UserOptions.Sounds.Add(new Sound(item.Rule, item.Description, item.Seconds, item.Index, item.File, item.IsActive, item.HasSeconds, item.IsCustom, item.FileCustom));
                        }
                        // Shortcuts take the temp list that just passed the empty-key check.
                        this.wtFactory.UserOptions.Shortcuts = this.wtFactory.ListShortcutTemp;

                        // The three percentages, already checked to total 100, are stored only at
                        // this point.
                        this.wtFactory.UserOptions.InnerPrice = p1;
                        this.wtFactory.UserOptions.MidlePrice = p2;
                        this.wtFactory.UserOptions.OuterPrice = p3;

                        // The confirmation and right-button betting flags come from the market
                        // tab. Unchecked or indeterminate boxes count as false.
                        this.wtFactory.UserOptions.Options.HasConfirmationBet = ((MarketOptionsUserControl)this.market.Content).confirmationBetCheckBox.IsChecked.GetValueOrDefault() ? true : false;
                        this.wtFactory.UserOptions.Options.HasMouseRightButtonBetting = ((MarketOptionsUserControl)this.market.Content).hasMouseRightButtonBetting.IsChecked.GetValueOrDefault() ? true : false;

                        // The highlight flag is read here, mirrored into CashOut below, and
                        // applied to the home window further down.
                        this.wtFactory.UserOptions.IsHighlightMarketsVisible = ((GeneralUserControl)this.general.Content).highlightMarketsCheckBox.IsChecked.GetValueOrDefault() ? true : false;
                        this.wtFactory.UserOptions.IsBetfairErrorsVisible = ((GeneralUserControl)this.general.Content).showBetfairErrorsCheckBox.IsChecked.GetValueOrDefault();

                        // Auto-centre and matched-alert ladder flags, also read from the market
                        // tab.
                        this.wtFactory.UserOptions.Options.HasAutoCenterLadders = ((MarketOptionsUserControl)this.market.Content).autoCenterLaddersCheckBox.IsChecked.GetValueOrDefault() ? true : false;
                        this.wtFactory.UserOptions.Options.HasLadderAlertMatches = ((MarketOptionsUserControl)this.market.Content).alertMatchedCheckBox.IsChecked.GetValueOrDefault() ? true : false;

                        this.wtFactory.CashOut.IsHighlightMarketsVisible = this.wtFactory.UserOptions.IsHighlightMarketsVisible;


                        // The four click-behaviour lists use the same mapping: 0 left button, 1
                        // right button, 2 DoubleClick. Any other index keeps the stored value.
                        interfaceOption = ((ManageStakesUserControl)this.stakes.Content).marketInAnotherListBox.SelectedIndex;
                        switch (interfaceOption)
                        {
                            case 0:
                                this.wtFactory.UserOptions.Options.WindowMarketInAnotherWindow = MouseClickEnum.MOUSE_LEFT_BUTTON;
                                break;
                            case 1:
                                this.wtFactory.UserOptions.Options.WindowMarketInAnotherWindow = MouseClickEnum.MOUSE_RIGHT_BUTTON;
                                break;
                            case 2:
                                this.wtFactory.UserOptions.Options.WindowMarketInAnotherWindow = MouseClickEnum.DoubleClick;
                                break;
                        }

                        interfaceOption = ((ManageStakesUserControl)this.stakes.Content).marketInSameListBox.SelectedIndex;
                        switch (interfaceOption)
                        {
                            case 0:
                                this.wtFactory.UserOptions.Options.WindowMarketInSameWindow = MouseClickEnum.MOUSE_LEFT_BUTTON;
                                break;
                            case 1:
                                this.wtFactory.UserOptions.Options.WindowMarketInSameWindow = MouseClickEnum.MOUSE_RIGHT_BUTTON;
                                break;
                            case 2:
                                this.wtFactory.UserOptions.Options.WindowMarketInSameWindow = MouseClickEnum.DoubleClick;
                                break;
                        }

                        interfaceOption = ((ManageStakesUserControl)this.stakes.Content).viewInAnotherListBox.SelectedIndex;
                        switch (interfaceOption)
                        {
                            case 0:
                                this.wtFactory.UserOptions.Options.ViewMarketInAnotherWindow = MouseClickEnum.MOUSE_LEFT_BUTTON;
                                break;
                            case 1:
                                this.wtFactory.UserOptions.Options.ViewMarketInAnotherWindow = MouseClickEnum.MOUSE_RIGHT_BUTTON;
                                break;
                            case 2:
                                this.wtFactory.UserOptions.Options.ViewMarketInAnotherWindow = MouseClickEnum.DoubleClick;
                                break;
                        }

                        interfaceOption = ((ManageStakesUserControl)this.stakes.Content).viewInSameListBox.SelectedIndex;
                        switch (interfaceOption)
                        {
                            case 0:
                                this.wtFactory.UserOptions.Options.ViewMarketInSameWindow = MouseClickEnum.MOUSE_LEFT_BUTTON;
                                break;
                            case 1:
                                this.wtFactory.UserOptions.Options.ViewMarketInSameWindow = MouseClickEnum.MOUSE_RIGHT_BUTTON;
                                break;
                            case 2:
                                this.wtFactory.UserOptions.Options.ViewMarketInSameWindow = MouseClickEnum.DoubleClick;
                                break;
                        }


                        // Whether a market or view opened by those clicks becomes active, read
                        // from the two stakes-tab checkboxes.
                        this.wtFactory.UserOptions.Options.WindowMarketActive = ((ManageStakesUserControl)this.stakes.Content).makeMarketActiveCheckBox.IsChecked.GetValueOrDefault() ? true : false;
                        this.wtFactory.UserOptions.Options.ViewMarketActive = ((ManageStakesUserControl)this.stakes.Content).makeViewActiveCheckBox.IsChecked.GetValueOrDefault() ? true : false;

                        // activo globalmente los atajos de teclado
                        if (this.shortcuts.Content != null && this.shortcuts.Content is ShortcutsUserControl && ((ShortcutsUserControl)this.shortcuts.Content).activeAll != null)
                        {
                            // AllowShortcut follows the activeAll checkbox only when the enclosing
                            // check finds a ShortcutsUserControl with that checkbox. Otherwise the
                            // stored value is kept.
                            if (((ShortcutsUserControl)this.shortcuts.Content).activeAll.IsChecked.GetValueOrDefault())
                            {
                                this.wtFactory.UserOptions.AllowShortcut = true;
                            }
                            else
                            {
                                this.wtFactory.UserOptions.AllowShortcut = false;
                            }
                        }

                        if (this.sounds.Content != null && this.sounds.Content is SoundsUserControl && ((SoundsUserControl)this.sounds.Content).activeAll != null)
                        {
                            // The sounds master switch follows the same rule: AllowSounds changes
                            // only when the sounds control and its activeAll checkbox are present.
                            if (((SoundsUserControl)this.sounds.Content).activeAll.IsChecked.GetValueOrDefault())
                            {
                                this.wtFactory.UserOptions.AllowSounds = true;
                            }
                            else
                            {
                                this.wtFactory.UserOptions.AllowSounds = false;
                            }
                        }

                        // This runs after IsHighlightMarketsVisible has been stored, so the home
                        // window, when one is open, applies the new highlight state.
                        if (this.mainWindow.HomeWindow != null)
                        {
                            this.mainWindow.HomeWindow.ChangeStateHighlightedMarkets();
                        }

                        // The refresh rates are parsed with Convert.ToInt32 and the current
                        // culture. Text that is not an integer throws here, after the options
                        // above have already been written. Those writes then stay, the window
                        // stays open and the error is logged.
                        this.wtFactory.UserOptions.AlertsRate = Convert.ToInt32(((RefreshRatesUserControl)this.rates.Content).alertsTextBox.Text);
                        this.wtFactory.UserOptions.RefreshBalance = Convert.ToInt32(((RefreshRatesUserControl)this.rates.Content).refreshBalanceTextBox.Text);
                        this.wtFactory.UserOptions.MarketDetails = Convert.ToInt32(((RefreshRatesUserControl)this.rates.Content).marketDetailsTextBox.Text);
                        this.wtFactory.UserOptions.MarketInfo = Convert.ToInt32(((RefreshRatesUserControl)this.rates.Content).marketInfoTextBox.Text);
                        this.wtFactory.UserOptions.Livescores = Convert.ToInt32(((RefreshRatesUserControl)this.rates.Content).liveScoresTextBox.Text);
                        this.wtFactory.UserOptions.MatchedBets = Convert.ToInt32(((RefreshRatesUserControl)this.rates.Content).matchedBetsTextBox.Text);
                        this.wtFactory.UserOptions.ProfitLoss = Convert.ToInt32(((RefreshRatesUserControl)this.rates.Content).profitTextBox.Text);
                        this.wtFactory.UserOptions.FullMarket = Convert.ToInt32(((RefreshRatesUserControl)this.rates.Content).fullMarketText.Text);

                        // The cash-out buffer goes through the same integer parse and is mirrored
                        // into CashOut at once.
                        this.wtFactory.UserOptions.CashOutBuffer = Convert.ToInt32(((MarketOptionsUserControl)this.market.Content).cashOutBufferTxt.Text);
                        this.wtFactory.CashOut.CashOutBuffer = this.wtFactory.UserOptions.CashOutBuffer;
                        this.wtFactory.UserOptions.CashOutUnmatchedBets = ((MarketOptionsUserControl)this.market.Content).cashoutUnmatchedBets.IsChecked.GetValueOrDefault() ? true : false;
                        this.wtFactory.UserOptions.HasProfitLossPercentage = ((MarketOptionsUserControl)this.market.Content).profitLossPercentageChk.IsChecked.GetValueOrDefault() ? true : false;
                        this.wtFactory.UserOptions.ShowHedge = ((MarketOptionsUserControl)this.market.Content).showLadderValueHedge.IsChecked.GetValueOrDefault() ? true : false;
                        // The print-screen folder is stored as typed, with no check on the path.
                        this.wtFactory.UserOptions.DefaultPrintScreenFolder = ((GeneralUserControl)this.general.Content).txtFolderNamePrintScreen.Text;
                        this.wtFactory.UserOptions.HideCrossMatched = ((MarketOptionsUserControl)this.market.Content).hideCrossMatched.IsChecked.GetValueOrDefault() ? true : false;
                        this.wtFactory.UserOptions.IsHideAlertBets = ((MarketOptionsUserControl)this.market.Content).alertBets.IsChecked.GetValueOrDefault() ? true : false;

                        // The checkbox means protection is on, and the stored flag is its
                        // negation: checked gives NotProtectCashOut false, unchecked gives true.
                        this.wtFactory.UserOptions.NotProtectCashOut = ((MarketOptionsUserControl)this.market.Content).protectCashOutCheckBox.IsChecked.GetValueOrDefault() ? false : true;
                        double stake = this.wtFactory.UserOptions.Options.Stake;
                        // The stake text is parsed with any number style and the invariant
                        // culture. The result becomes PercentageStake, the percentage stake of
                        // every market in AllMarkets and that of CashOut.
                        double.TryParse(((MarketOptionsUserControl)this.market.Content).stakeTextBox.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out stake);
                        this.wtFactory.UserOptions.PercentageStake = stake;
                        foreach (Market market in this.wtFactory.AllMarkets.Values)
                        {
                            market.PercentagePL = this.wtFactory.UserOptions.HasProfitLossPercentage;
                            // Each market and CashOut also receive HasProfitLossPercentage, so the
                            // percentage display everywhere follows the saved flag.
                            market.PercentagePLStake = stake;
                        }
                        this.wtFactory.CashOut.PercentagePL = this.wtFactory.UserOptions.HasProfitLossPercentage;
                        this.wtFactory.CashOut.PercentagePLStake = stake;

                        // This is the only path that closes the window. Both failed checks leave
                        // it open for correction.
                        this.Close();
                    }
                    else
                    {
                        if (!this.shortCutsTabItem.IsSelected)
                        {
                            // Selecting the tab raises SelectionChanged, which shows the shortcuts
                            // host behind the message.
                            this.shortCutsTabItem.IsSelected = true;
                        }
                        this.mainWindow.AddMessageWindow(Strings.Strings.Msg_27, Strings.Strings.Msg_02, MessageBoxButtons.OK, string.Empty, string.Empty, false);
                    }
                }
                else
                {
                    if (!this.generalTabItem.IsSelected)
                    {
                        // The general tab is brought forward the same way, so the three percentage
                        // boxes are in view when Settings_17 appears.
                        this.generalTabItem.IsSelected = true;
                    }
                    this.mainWindow.AddMessageWindow(Strings.Strings.Settings_17, Strings.Strings.Msg_02, MessageBoxButtons.OK, string.Empty, string.Empty, false);

                }

                
            }
            catch(Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Asks for Yes or No, and a null result counts as No. On Yes the window closes without
        /// copying anything into UserOptions.
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.mainWindow.AddMessageWindow(Strings.Strings.Msg_32, Strings.Strings.Msg_15, MessageBoxButtons.YesNo, string.Empty, string.Empty, false).GetValueOrDefault())
                {
                    this.Close();
                }
            }
            catch(Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// After a Yes or No confirmation, with null meaning No, overwrites UserOptions with fixed
        /// defaults directly and closes. The tab controls are neither read nor reset.
        /// </summary>
        private void RestorSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.mainWindow.AddMessageWindow(Strings.Strings.Msg_29, Strings.Strings.Msg_02, MessageBoxButtons.YesNo, string.Empty, string.Empty, false).GetValueOrDefault())
                {
                    // The interface goes back to Ladder, and live scores are switched on both in
                    // UserOptions and in CashOut.
                    this.wtFactory.UserOptions.InterfaceSelected = InterfacesEnum.Ladder;
                    this.wtFactory.UserOptions.IsLiveScoresVisible = true;
                    this.wtFactory.CashOut.IsLiveScoreActive = true;
                    this.wtFactory.UserOptions.Stakes = new List<double>() { 2, 5, 10 };
                    this.wtFactory.UserOptions.LadderStakes = new List<double>() { 2, 5, 10 };
                    // The defaults 50, 30 and 20 total 100, which meets the rule save_Click
                    // enforces.
                    this.wtFactory.UserOptions.InnerPrice = 50;
                    this.wtFactory.UserOptions.MidlePrice = 30;
                    this.wtFactory.UserOptions.OuterPrice = 20;
                    // The shortcut list is replaced by a fresh one of fifteen entries, each a
                    // rule, a label and key text: single letters for the first nine and "Control +
                    // " combinations for the other six.
                    this.wtFactory.UserOptions.Shortcuts = new List<ShortcutKey>();
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.CANCEL_ALL, "Cancel All Bets", "X"));
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.CANCEL_BACK, "Cancel Back Bets", "C"));
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.CANCEL_LAY, "Cancel Lay Bets", "Z"));
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.CashOut, "Cash Out", "H"));
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.CENTER_LADDER, "Center Ladders", "L"));
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.NextStake, "Next Stake", "W"));
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.PreviousStake, "Previous Stake", "Q"));
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.CHANGE_STAKING, "Set Staking Mode", "S"));
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.SCREEN_CAPTURE, "Screen Capture", "P"));

                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.ORDER_LADDERS_ASC, "Order Ascending Ladders", "Control + A"));
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.ORDER_LADDERS_DESC, "Order Descending Ladders", "Control + D"));
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.SET_STAKING_STAKE, "Set Staking Mode stake", "Control + S"));
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.SET_STAKING_LIABILITY, "Set Staking Mode liability", "Control + L"));
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.SET_STAKING_PROFIT, "Set Staking Mode profit", "Control + P"));
                    this.wtFactory.UserOptions.Shortcuts.Add(new ShortcutKey(ShortcutRule.SET_STAKING_MIX, "Set Staking Mode mix", "Control + M"));

                    // Nine default sounds. Only Market_Going_Live (1) and Sound_status_horse_race
                    // (50) pass a nonzero third argument and a seventh true argument.
                    this.wtFactory.UserOptions.Sounds = new List<Sound>();
                    this.wtFactory.UserOptions.Sounds.Add(new Sound(SoundRule.Market_Going_Live, "Market Going Live", 1, 0, "Sound11_Spacegunshort.wav", true, true));
                    this.wtFactory.UserOptions.Sounds.Add(new Sound(SoundRule.Bet_Error, "Bet Error", 0, 0, "Sound6_Piano.wav", true));
                    this.wtFactory.UserOptions.Sounds.Add(new Sound(SoundRule.Bet_Matched, "Bet Matched", 0, 0, "Sound10_Slap.wav", true));
                    this.wtFactory.UserOptions.Sounds.Add(new Sound(SoundRule.Bet_Placed, "Bet Placed", 0, 0, "Sound9_Broke.wav", true));
                    this.wtFactory.UserOptions.Sounds.Add(new Sound(SoundRule.Cash_Out, "Cash Out", 0, 0, "Sound5_Sodacan.wav", true));
                    this.wtFactory.UserOptions.Sounds.Add(new Sound(SoundRule.Market_Live, "Market Live", 0, 0, "Sound19_Perlim2.wav", true));
                    this.wtFactory.UserOptions.Sounds.Add(new Sound(SoundRule.Market_Suspend, "Market Suspend", 0, 0, "Sound14_Spacejam.wav", true));
                    this.wtFactory.UserOptions.Sounds.Add(new Sound(SoundRule.Bet_Partial_Matched, "Bet pacial matched", 0, 0, "Sound14_Spacejam.wav", true));
                    this.wtFactory.UserOptions.Sounds.Add(new Sound(SoundRule.Sound_status_horse_race, "Sound status horse race", 50, 0, "Sound14_Spacejam.wav", true, true));





                    // The click defaults are left button for opening in another window and right
                    // button for the same window, for both markets and views, and both are made
                    // active.
                    this.wtFactory.UserOptions.Options.WindowMarketInAnotherWindow = MouseClickEnum.MOUSE_LEFT_BUTTON;
                    this.wtFactory.UserOptions.Options.WindowMarketInSameWindow = MouseClickEnum.MOUSE_RIGHT_BUTTON;
                    this.wtFactory.UserOptions.Options.WindowMarketActive = true;
                    this.wtFactory.UserOptions.Options.ViewMarketInAnotherWindow = MouseClickEnum.MOUSE_LEFT_BUTTON;
                    this.wtFactory.UserOptions.Options.ViewMarketInSameWindow = MouseClickEnum.MOUSE_RIGHT_BUTTON;
                    this.wtFactory.UserOptions.Options.ViewMarketActive = true;
                    this.wtFactory.UserOptions.Options.HasConfirmationBet = true;
                    this.wtFactory.UserOptions.Options.HasMouseRightButtonBetting = false;
                    this.wtFactory.UserOptions.IsHighlightMarketsVisible = true;
                    this.wtFactory.UserOptions.Options.HasAutoCenterLadders = true;
                    this.wtFactory.UserOptions.AllowLadderStakes = false;

                    // Shortcuts end up disabled and sounds enabled.
                    this.wtFactory.UserOptions.AllowShortcut = false;
                    this.wtFactory.UserOptions.AllowSounds = true;


                    this.wtFactory.FavEventTypes.Clear();
                    this.wtFactory.UserOptions.EventTypeFavorites.Clear();
                    // The favourites id list is replaced by four ids. FavEventTypes, cleared
                    // above, is rebuilt below from ListEventTypesTemp.
                    this.wtFactory.UserOptions.EventTypeFavorites = new List<string>()
                    {
                        "1",
                        "2",
                        "-1",
                        "-2"
                    };


                    // The cash-out buffer resets to 0 and is mirrored into CashOut, as in
                    // save_Click.
                    this.wtFactory.UserOptions.CashOutBuffer = 0;
                    this.wtFactory.CashOut.CashOutBuffer = this.wtFactory.UserOptions.CashOutBuffer;
                    this.wtFactory.UserOptions.CashOutUnmatchedBets = false;
                    this.wtFactory.UserOptions.HasProfitLossPercentage = false;
                    this.wtFactory.UserOptions.ShowHedge = false;
                    this.wtFactory.UserOptions.DefaultPrintScreenFolder = string.Empty;
                    this.wtFactory.UserOptions.HasApiNg = false;
                    this.wtFactory.UserOptions.HasConfirmDoubleClickBet = false;
                    this.wtFactory.UserOptions.HideCrossMatched = false;
                    this.wtFactory.UserOptions.HasBetsCashOut = false;

                    this.wtFactory.UserOptions.IsHideAlertBets = false;
                    this.wtFactory.UserOptions.NotProtectCashOut = false;
                    this.wtFactory.UserOptions.PercentageStake = 10;

                    // Refresh defaults: RefreshBalance and AlertsRate 60000, MarketInfo and
                    // Livescores 1000, MarketDetails, MatchedBets and ProfitLoss 250, and
                    // FullMarket 200.
                    this.wtFactory.UserOptions.RefreshBalance = 60000;
                    this.wtFactory.UserOptions.MarketDetails = 250;
                    this.wtFactory.UserOptions.MarketInfo = 1000;
                    this.wtFactory.UserOptions.Livescores = 1000;
                    this.wtFactory.UserOptions.MatchedBets = 250;
                    this.wtFactory.UserOptions.ProfitLoss = 250;
                    this.wtFactory.UserOptions.AlertsRate = 60000;
                    this.wtFactory.UserOptions.FullMarket = 200;
                    // Markets and CashOut get the percentage flag, false here, with Options.Stake
                    // as their percentage stake.
                    foreach (Market market in this.wtFactory.AllMarkets.Values)
                    {
                        market.PercentagePL = this.wtFactory.UserOptions.HasProfitLossPercentage;
                        market.PercentagePLStake = this.wtFactory.UserOptions.Options.Stake;
                    }
                    this.wtFactory.CashOut.PercentagePL = this.wtFactory.UserOptions.HasProfitLossPercentage;
                    this.wtFactory.CashOut.PercentagePLStake = this.wtFactory.UserOptions.Options.Stake;






                    // Only entries of ListEventTypesTemp whose Id is in the new list are added,
                    // ordered by SelectedPosition. An id with no matching entry is simply missing
                    // from FavEventTypes.
                    foreach (var item in this.wtFactory.ListEventTypesTemp.Where(l => this.wtFactory.UserOptions.EventTypeFavorites.Contains(l.Id)).OrderBy(l => l.SelectedPosition))
                    {
                        this.wtFactory.FavEventTypes.Add(item);
                    }


                    // Closing after restoring does not write the window position, as with
                    // save_Click.
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Exports the per-user configuration to a file picked in a save dialog. Cancelling the
        /// dialog does nothing.
        /// </summary>
        private void backupCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Filter = "Config files (*.config)|*.config|All files (*.*)|*.*";
                // The dialog starts in the user's documents folder, and the filter offers .config
                // files first.
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {

                    // Opening at the PerUserRoamingAndLocal level targets the local user
                    // configuration file, which SaveAs then writes to the chosen path.
                    var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

                    config.SaveAs(saveFileDialog.FileName);

                }


            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Imports setting values from a chosen XML file, such as one written by
        /// backupCheckBox_Click, into Settings.Default. It saves them and tells the user.
        /// </summary>
        private void loadCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Filter = "Config files (*.config)|*.config|All files (*.*)|*.*";
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The main window is flagged before the file is read.
                    this.mainWindow.IsRestoreSettings = true;
                    // Every setting element is read, at any depth. Its name attribute picks a
                    // Settings.Default property and its child value element supplies the text.
                    IEnumerable<XElement> settingElements = XDocument.Load(openFileDialog.FileName).XPathSelectElements("//setting");
                    var settings = settingElements.ToList();
                    foreach (System.Xml.Linq.XElement element in settings)
                    {
                        var nameAttribute = element.Attribute("name");
                        string setting = nameAttribute.Value;

                        XElement valueElement = element.XPathSelectElement("value");
                        // The text of value is taken unescaped. A missing or empty value element
                        // gives an empty string.
                        string value = valueElement != null && valueElement.FirstNode != null ? valueElement.Value : string.Empty;

                        // Names are compared with the case-sensitive ordinal Equals. Only the
                        // eleven names below are used, and any other name is ignored. If a name
                        // appears twice, the later element wins.
                        if (setting.Equals("UserOptionsSettings"))
                        {

                            // The string settings take the value text as it is, including the
                            // empty string when no value was found.
                            Settings.Default.UserOptionsSettings = value;

                        }
                        else if (setting.Equals("FiltersSettings"))
                        {
                            Settings.Default.FiltersSettings = value;

                        }
                        else if (setting.Equals("MyFiltersSettings"))
                        {
                            Settings.Default.MyFiltersSettings = value;

                        }
                        else if (setting.Equals("RulesSettings"))
                        {
                            Settings.Default.RulesSettings = value;

                        }
                        else if (setting.Equals("LanguageSetting"))
                        {
                            Settings.Default.LanguageSetting = value;

                        }
                        else if (setting.Equals("NavigationTreeFavoritesSettings"))
                        {
                            Settings.Default.NavigationTreeFavoritesSettings = value;

                        }
                        else if (setting.Equals("MySoundsSettings"))
                        {
                            Settings.Default.MySoundsSettings = value;

                        }
                        else if (setting.Equals("MyShotcutSettings"))
                        {
                            Settings.Default.MyShotcutSettings = value;

                        }
                        else if (setting.Equals("AlertsSettings"))
                        {
                            Settings.Default.AlertsSettings = value;

                        }
                        else if (setting.Equals("NotificationSettings"))
                        {
                            // The two non-string settings are converted: NotificationSettings by
                            // Convert.ToInt32, and ShowNotificationSettings by Convert.ToBoolean,
                            // which accepts "true" or "false" in any case. Empty or invalid text
                            // throws and ends the loop before Save, leaving earlier assignments in
                            // Settings.Default in memory.
                            Settings.Default.NotificationSettings = Convert.ToInt32(value);

                        }
                        else if (setting.Equals("ShowNotificationSettings"))
                        {
                            Settings.Default.ShowNotificationSettings = Convert.ToBoolean(value);

                        }
                    }

                    // All imported values are persisted in one Save after the loop, then the same
                    // UC_80 and UC_81 message that save_Click shows for a language change is
                    // displayed.
                    Settings.Default.Save();

                    this.mainWindow.AddMessageWindow(Strings.Strings.UC_80, Strings.Strings.UC_81, MessageBoxButtons.OK, string.Empty, string.Empty, false);


                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
