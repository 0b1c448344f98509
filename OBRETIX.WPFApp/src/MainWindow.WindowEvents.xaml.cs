/*
 * Runs the main window's life cycle and draws its own title-bar behaviour. Window_Loaded keeps the
 * window hidden behind a modal login, then sets up the companion home and live-scores windows, the
 * per-type window lists, the periodic settings save, the taskbar thumbnail, the licence and
 * account text, notices and the window grouping mode. Window_Closing asks for confirmation, closes
 * the companions, waits for logout and writes the user's options, filters, alerts, sounds and
 * shortcuts into application settings as Base64 binary data; Window_Closed then ends the process.
 * Dragging is done by hand through mouse capture and an offset shared by the mouse-down, move and
 * up handlers, which also move snapped companions, while isUpdateWindowState lets a maximize
 * toggle skip the companion sync once.
 */
using Microsoft.WindowsAPICodePack.Taskbar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using WT.Util;
using OBRETIX.WPFApp.Properties;
using OBRETIX.WPFApp.Util;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using Cursors = System.Windows.Input.Cursors;
using Factory = OBRETIX.Core.Factory;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using ShortcutKey = OBRETIX.Core.TO.ShortcutKey;
using Timer = System.Threading.Timer;

namespace OBRETIX.WPFApp
{
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Runs the startup sequence once the window has loaded. The thumbnail, licence and notice
        /// steps each have their own catch that swallows errors, so a failure in one of them does
        /// not stop the rest of the setup; any other error ends the sequence and is logged.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                isLoggedIn = false;
                isPracticeModeActive = false;
                // The main window stays hidden while the login dialog is modal, so nothing behind
                // it can be used before authentication.
                this.Hide();
                loginWindow = new LoginWindow(wtFactory, isPracticeModeActive, false);
                loginWindow.ShowDialog();
                // Stores the work-area size of the primary display in maxWidth and maxHeight.
                maxWidth = SystemParameters.WorkArea.Width;
                maxHeight = SystemParameters.WorkArea.Height;
                // A failed or cancelled login closes the window. Window_Closing then skips the
                // logout prompt because isLoggedIn is still false, but it still saves settings
                // unless IsRestoreSettings is set, and Window_Closed ends the process.
                if (!loginWindow.IsLoggedIn)
                {
                    Close();
                    return;
                }
                loginWindow = null;
                isLoggedIn = true;
                isPracticeModeActive = false;
                Show();
                // The factory becomes the DataContext only after login, so the window's bindings
                // see a logged-in session.
                DataContext = wtFactory;
                // The context menu of windowsImage holds one entry per companion window,
                // identified by Tag: "0" for the home window and "1" for the live-scores window.
                // Each entry's check mark follows whether that window was opened from the saved
                // options.
                if (wtFactory.UserOptions.IsOpenHomeWindow)
                {
                    MenuItem homeMenuItemHomeWindow = null;
                    foreach (var item in windowsImage.ContextMenu.Items)
                    {
                        if (item is MenuItem && ((MenuItem)item).Tag.ToString() == "0" )
                        {
                            homeMenuItemHomeWindow = (MenuItem)item;
                            break;
                        }
                    }
                    homeWindow = new HomeWindow(this, wtFactory);
                    // When the user closes the home window, the field is cleared so other handlers
                    // treat it as gone, and its menu entry is unchecked. Errors in this cleanup
                    // are ignored.
                    homeWindow.Closed += (s, ev) =>
                    {
                        try
                        {
                            homeWindow = null;
                            if (homeMenuItemHomeWindow != null)
                            {
                                homeMenuItemHomeWindow.IsChecked = false;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    };
                    homeWindow.Show();
                    homeMenuItemHomeWindow.IsChecked = true;
                }
                else
                {
                    MenuItem homeMenuItemHomeWindow = null;
                    foreach (var item in windowsImage.ContextMenu.Items)
                    {
                        if (item is MenuItem && ((MenuItem)item).Tag.ToString() == "0")
                        {
                            homeMenuItemHomeWindow = (MenuItem)item;
                            break;
                        }
                    }

                    homeMenuItemHomeWindow.IsChecked = false;
                }

                // With IsOpenLiveScoresWindow set, the entry tagged "1" is checked first and then
                // passed to MenuItem_Click with null event args.
                if (wtFactory.UserOptions.IsOpenLiveScoresWindow)
                {
                    MenuItem toolMenuItem = null;
                    foreach (var item in windowsImage.ContextMenu.Items)
                    {
                        if (item is MenuItem && ((MenuItem)item).Tag.ToString() == "1")
                        {
                            toolMenuItem = (MenuItem)item;
                            break;
                        }
                    }
                    toolMenuItem.IsChecked = true;
                    // Setting IsChecked raises no Click, so the menu's own case opens the window.
                    MenuItem_Click(toolMenuItem, null);
                }
                else
                {
                    MenuItem liveMenuItemHomeWindow = null;
                    foreach (var item in windowsImage.ContextMenu.Items)
                    {
                        if (item is MenuItem && ((MenuItem)item).Tag.ToString() == "1")
                        {
                            liveMenuItemHomeWindow = (MenuItem)item;
                            break;
                        }
                    }
                    liveMenuItemHomeWindow.IsChecked = false;
                }

                // Fresh, empty lists track each kind of child window the user opens during this
                // session.
                marketsWindows = new List<MarketsWindow>();
                gridWindows = new List<GridWindow>();
                ladderWindows = new List<LadderWindow>();
                multiBetWindows = new List<MultiBetWindow>();
                chartWindows = new List<ChartWindow>();
                videoWindows = new List<VideoWindow>();
                messageWindows = new List<MessageWindow>();
                betfairChartWindows = new List<BetfairChartWindow>();
                // The first periodic save fires 60 seconds after login, and later saves follow
                // every 60 seconds.
                saveSettingsTimer.Change(60000, 60000);

                #region WindowSnap

                try
                {
                    // The taskbar thumbnail is clipped to the smallest rectangle holding the main
                    // window and any open home or tool window. For example, the main window at
                    // Left 100, Top 50 with size 800 x 600 and the home window at Left 50, Top 80
                    // with size 300 x 400 give minLeft 50, minTop 50, maxRight 900 and maxBottom
                    // 650, so the clip is (50, 50, 850, 600).
                    this.windowsTaskbar = TaskbarManager.Instance;

                    double minLeft = this.Left;
                    minLeft = homeWindow != null && homeWindow.Left < minLeft ? homeWindow.Left : minLeft;
                    minLeft = toolWindow != null && toolWindow.Left < minLeft ? toolWindow.Left : minLeft;

                    double minTop = this.Top;
                    minTop = homeWindow != null && homeWindow.Top < minTop ? homeWindow.Top : minTop;
                    minTop = toolWindow != null && toolWindow.Top < minTop ? toolWindow.Top : minTop;

                    double maxRight = this.Left + this.ActualWidth;
                    maxRight = homeWindow != null && (homeWindow.Left + homeWindow.ActualWidth > maxRight) ? homeWindow.Left + homeWindow.ActualWidth : maxRight;
                    maxRight = toolWindow != null && (toolWindow.Left + toolWindow.ActualWidth > maxRight) ? toolWindow.Left + toolWindow.ActualWidth : maxRight;

                    double maxBottom = this.Top + this.ActualHeight;
                    maxBottom = homeWindow != null && (homeWindow.Top + homeWindow.ActualHeight > maxBottom) ? homeWindow.Top + homeWindow.ActualHeight : maxBottom;
                    maxBottom = toolWindow != null && (toolWindow.Top + toolWindow.ActualHeight > maxBottom) ? toolWindow.Top + toolWindow.ActualHeight : maxBottom;

                    var handle = new WindowInteropHelper(this).Handle;

                    windowsTaskbar.TabbedThumbnail.SetThumbnailClip(handle, new System.Drawing.Rectangle((int)minLeft, (int)minTop, (int)(maxRight - minLeft), (int)(maxBottom - minTop)));
                }
                catch (Exception)
                {
                }
                #endregion
                try
                {
                    // The awaited call resumes on the UI thread, so the controls below are updated
                    // directly. A licence shows its provider and next renewal date in the
                    // culture's short date format. Without one, PracticeModeExclusive picks
                    // between the practice-only message and the remaining expiry days.
                    var licence = await wtFactory.CheckLicence(wtFactory.VendorClientId);
                    if (licence != null)
                    {
                        expireTextBlock.Text = string.Format(Strings.Strings.Main_39, licence.Provider, licence.NextRenewalDate.ToString("d"));
                        shopImage.Visibility = Visibility.Hidden;
                        licenceImage.Visibility = Visibility.Visible;
                        notLicenceImage.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        expireTextBlock.Text = wtFactory.PracticeModeExclusive ? Strings.Strings.Main_38 : string.Format(Strings.Strings.Main_17, wtFactory.BetfairUser.ExpiryDays);
                        licenceImage.Visibility = wtFactory.PracticeModeExclusive ? Visibility.Hidden : Visibility.Visible;
                        notLicenceImage.Visibility = wtFactory.PracticeModeExclusive ? Visibility.Visible : Visibility.Hidden;
                    }
                    licenceTextBlock.Text = " " + (wtFactory.PracticeModeExclusive ? Strings.Strings.Main_37 : Strings.Strings.Main_36);

                    // ExpiryDays is converted to an integer, and values below 6 switch the expiry
                    // text to a highlight brush: 5 is highlighted, 6 is not. A conversion error
                    // falls into the catch, which also skips the email line.
                    if (System.Convert.ToInt32(wtFactory.BetfairUser.ExpiryDays) < 6)
                    {
                        expireTextBlock.Foreground = (Brush)new BrushConverter().ConvertFromString("#ED1B2E");
                    }

                    //Email Account
                    emailTextBlock.Text = wtFactory.BetfairUser != null ? wtFactory.BetfairUser.Email : string.Empty;
                }
                catch (Exception)
                {
                }

                // The latest notice is shown once in the user's language, unless the user asked
                // not to see notices again.
                try
                {
                    // NotificationSettings holds the highest notice id already shown. It is
                    // updated before the window opens, so once 7 is stored a notice with id 7 is
                    // skipped. Any language other than "pt" or "es" gets the English title and
                    // message.
                    if (Settings.Default.ShowNotificationSettings)
                    {
                        var notification = await wtFactory.GetNotification();
                        if (notification != null && notification.Id > Settings.Default.NotificationSettings)
                        {
                            Settings.Default.NotificationSettings = notification.Id;
                            string language = Settings.Default.LanguageSetting;
                            new NotificationWindow(language == "pt" ? notification.TitlePT : language == "es" ? notification.TitleES : notification.TitleEN,
                                language == "pt" ? notification.MessagePT : language == "es" ? notification.MessageES : notification.MessageEN).Show();
                        }
                    }
                }
                catch (Exception)
                {
                }

                //Practice Mode
                praticeModeCheckBox.IsChecked = Mode.Instance.IsTrainingMode;
                // The cash-out component follows the same training flag as the practice checkbox.
                wtFactory.CashOut.IsTrainingMode = Mode.Instance.IsTrainingMode;

                //connected vendor client id
                vendorClientIdTextBlock.Text = wtFactory.VendorClientId;

                // In group mode GroupWindows arranges the companions. Otherwise snapping is turned
                // off for the companions, and each window gets its own pin, minimize, maximize and
                // close controls and can be resized freely.
                this.itemGroupWindow.IsChecked = wtFactory.UserOptions.HasGroupWindows;
                if (wtFactory.UserOptions.HasGroupWindows)
                {
                    this.GroupWindows();
                }
                else
                {
                    if (this.HomeWindow != null)
                    {
                        this.homeWindow.IsSnap = false;
                        this.homeWindow.pinWindow.Visibility = Visibility.Visible;
                        this.homeWindow.MinimizeWindow.Visibility = Visibility.Visible;
                        this.homeWindow.MaximizeWindow.Visibility = Visibility.Visible;
                        this.homeWindow.closeWindowIcon.Visibility = Visibility.Visible;
                        this.homeWindow.ResizeMode = ResizeMode.CanResize;
                    }
                    if (this.toolWindow != null)
                    {
                        this.toolWindow.IsSnap = false;
                        this.toolWindow.ResizeMode = ResizeMode.CanResize;
                    }
                    this.pinWindow.Visibility = Visibility.Visible;
                    this.MinimizeWindow.Visibility = Visibility.Visible;
                    this.MaximizeWindow.Visibility = Visibility.Visible;
                    this.closeWindow.Visibility = Visibility.Visible;
                    this.ResizeMode = ResizeMode.CanResize;
                }
            }
            catch (Exception ex)
            {
                // Logs any failure of the startup sequence, labelled with the declaring type's
                // full name and the method name.
                wtFactory.Logger.SetLogFunc(
                    MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " +
                    MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Returns the Windows Forms screen that contains the largest part of the given window,
        /// found through its native handle.
        /// </summary>
        public System.Windows.Forms.Screen GetScreen(Window window)
        {
            return System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
        }

        /// <summary>
        /// Runs whenever the main window closes, including after a failed login. Only a logged-in
        /// session stores the window bounds and asks for confirmation; answering no cancels the
        /// close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (isLoggedIn)
                {
                    // The bounds are written into UserOptions before the serialization below, so
                    // the saved options carry them.
                    wtFactory.UserOptions.MainWindowPosition.Height = this.ActualHeight;
                    wtFactory.UserOptions.MainWindowPosition.Width = this.ActualWidth;
                    wtFactory.UserOptions.MainWindowPosition.Top = this.Top;
                    wtFactory.UserOptions.MainWindowPosition.Left = this.Left;
                    // The result is compared with true, so only a Yes answer goes on to close
                    // everything and log out.
                    var result = AddMessageWindow(Strings.Strings.Msg_14, Strings.Strings.Msg_15, System.Windows.Forms.MessageBoxButtons.YesNo);
                    if (result == true)
                    {
                        // Each companion or dialog window that is still open is closed, and then
                        // CloseWindows handles the remaining child windows.
                        if (this.loginWindow != null)
                        {
                            this.loginWindow.Close();
                        }
                        if (this.homeWindow != null)
                        {
                            this.homeWindow.Close();
                        }
                        if (this.toolWindow != null)
                        {
                            this.toolWindow.Close();
                        }
                        if (this.logsWindow != null)
                        {
                            this.logsWindow.Close();
                        }
                        if (this.settingsWindow != null)
                        {
                            this.settingsWindow.Close();
                        }
                        if (this.accountDetailsWindow != null)
                        {
                            this.accountDetailsWindow.Close();
                        }
                        CloseWindows();
                        // Timeout.Infinite for both values stops the periodic save before logout.
                        saveSettingsTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                        // The process ends once the window has closed, so the dispatcher runs on
                        // here until the logout is done.
                        var logout = new DispatcherFrame();
                        // The continuation clears Continue, which ends the nested PushFrame loop.
                        // The close handler therefore returns only after Logout has finished,
                        // whether the logout succeeded or failed.
                        wtFactory.Logout().ContinueWith(t => logout.Continue = false);
                        Dispatcher.PushFrame(logout);
                    }
                    else
                    {
                        // Cancelling keeps the window and the session open, but the settings below
                        // are still written.
                        e.Cancel = true;
                    }
                }

                // Unless IsRestoreSettings is set, every user setting is stored in application
                // settings as Base64 text of BinaryFormatter output.
                if (!IsRestoreSettings)
                {
                    // Serializes the whole UserOptions object. The stream is rewound and read into
                    // an array of its exact length before it is encoded.
                    using (MemoryStream memory = new MemoryStream())
                    {
                        var formatter = new BinaryFormatter();
                        formatter.Serialize(memory, wtFactory.UserOptions);
                        memory.Position = 0;
                        var data = new Byte[memory.Length];
                        memory.Read(data, 0, data.Length);
                        Properties.Settings.Default.UserOptionsSettings = Convert.ToBase64String(data);
                    }

                    // Filters are copied into SaveFilter objects, each carrying its position in
                    // UserOptions.Filters from IndexOf, which gives -1 for an item not found in
                    // that list. A null MyFilters list saves an empty list.
                    List<SaveFilter> mirrorFilters = new List<SaveFilter>();
                    if (wtFactory.UserOptions.MyFilters != null)
                    {
                        foreach (var c in wtFactory.UserOptions.MyFilters)
                        {
                            mirrorFilters.Add(new SaveFilter(c.Name, c.EventType, c.Competitions, c.MarketType, c.IndexOdd1, c.IndexOdd2, c.IndexOdd3, c.OddsVisibility, c.MatchedRange, c.MarketVisibility, c.IsLastItem, c.IsFirstItem, wtFactory.UserOptions.Filters.IndexOf(c), c.IsAlert, c.Conditions.ToList(), c.VolumeOrder));
                        }
                    }

                    using (MemoryStream memory = new MemoryStream())
                    {
                        var formatter = new BinaryFormatter();
                        formatter.Serialize(memory, mirrorFilters);
                        memory.Position = 0;
                        var data = new Byte[memory.Length];
                        memory.Read(data, 0, data.Length);
                        Properties.Settings.Default.MyFiltersSettings = Convert.ToBase64String(data);
                    }

                    // Alerts use the same SaveFilter shape plus the IsSimpleAlert flag, and their
                    // index is also looked up in UserOptions.Filters.
                    List<SaveFilter> mirrorAlerts = new List<SaveFilter>();
                    if (wtFactory.UserOptions.Alerts != null)
                    {
                        foreach (var c in wtFactory.UserOptions.Alerts)
                        {
                            mirrorAlerts.Add(new SaveFilter(c.Name, c.EventType, c.Competitions, c.MarketType, c.IndexOdd1, c.IndexOdd2, c.IndexOdd3, c.OddsVisibility, c.MatchedRange, c.MarketVisibility, c.IsLastItem, c.IsFirstItem, wtFactory.UserOptions.Filters.IndexOf(c), c.IsAlert, c.Conditions.ToList(), c.VolumeOrder) { IsSimpleAlert = c.IsSimpleAlert });
                        }
                    }

                    using (MemoryStream memory = new MemoryStream())
                    {
                        var formatter = new BinaryFormatter();
                        formatter.Serialize(memory, mirrorAlerts);
                        memory.Position = 0;
                        var data = new Byte[memory.Length];
                        memory.Read(data, 0, data.Length);
                        Properties.Settings.Default.AlertsSettings = Convert.ToBase64String(data);
                    }

                    // Sounds are copied into SaveSound entries field by field, and an empty list
                    // is saved when Sounds is null.
                    List<SaveSound> mirrorSounds = new List<SaveSound>();
                    if (wtFactory.UserOptions.Sounds != null)
                    {
                        foreach (var c in wtFactory.UserOptions.Sounds)
                        {
                            mirrorSounds.Add(new SaveSound(c.Rule, c.Description, c.Seconds, c.Index, c.File, c.IsActive, c.HasSeconds, c.IsCustom, c.FileCustom));
                        }
                    }

                    using (MemoryStream memory = new MemoryStream())
                    {
                        var formatter = new BinaryFormatter();
                        formatter.Serialize(memory, mirrorSounds);
                        memory.Position = 0;
                        var data = new Byte[memory.Length];
                        memory.Read(data, 0, data.Length);
                        Properties.Settings.Default.MySoundsSettings = Convert.ToBase64String(data);
                    }

                    // Each shortcut is saved as a SaveShotcutKey holding its rule, description,
                    // key and active flag.
                    List<SaveShotcutKey> mirrorShortcuts = new List<SaveShotcutKey>();
                    if (wtFactory.UserOptions.Shortcuts != null)
                    {
                        foreach (var c in wtFactory.UserOptions.Shortcuts)
                        {
                            mirrorShortcuts.Add(new SaveShotcutKey(c.Rule, c.Description, c.Key, c.IsActive));
                        }
                    }

                    using (MemoryStream memory = new MemoryStream())
                    {
                        var formatter = new BinaryFormatter();
                        formatter.Serialize(memory, mirrorShortcuts);
                        memory.Position = 0;
                        var data = new Byte[memory.Length];
                        memory.Read(data, 0, data.Length);
                        Properties.Settings.Default.MyShotcutSettings = Convert.ToBase64String(data);
                    }

                    // Records the path of the per-user configuration file, then saves all the
                    // settings changed above.
                    Properties.Settings.Default.SessionTokenSettings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                    Properties.Settings.Default.Save();
                }

                try
                {
                    // Saves a copy of the per-user configuration to a fixed folder under the local
                    // application data directory. Any failure here is ignored so that closing goes
                    // on.
                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                    string backupfile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\AldaTro\\EvvotroBackup\\user.config";
                    config.SaveAs(backupfile);
                }
                catch { }
            }
            catch (Exception ex)
            {
                // Logs failures of the close sequence. The window still closes unless Cancel was
                // set before the error.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Shuts down the application and then kills the process, so nothing still running keeps it
        /// alive after the main window closes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Keeps the companion windows in step with the main window: restoring or maximizing brings
        /// minimized companions back and activates the home window, while minimizing hides and
        /// minimizes them. When isUpdateWindowState is false, that single change is skipped and the
        /// flag is set back to true.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            try
            {
                if (isUpdateWindowState)
                {
                    if (this.WindowState == WindowState.Normal || this.WindowState == WindowState.Maximized)
                    {
                        if (this.homeWindow != null)
                        {
                            if (this.homeWindow.WindowState == WindowState.Minimized)
                            {
                                this.homeWindow.Show();
                                this.homeWindow.WindowState = WindowState.Normal;
                                imgHomeWindow.Visibility = Visibility.Visible;
                            }
                            this.homeWindow.Activate();
                        }
                        if (this.toolWindow != null)
                        {
                            if (this.toolWindow.WindowState == WindowState.Minimized)
                            {
                                this.toolWindow.Show();
                                this.toolWindow.WindowState = WindowState.Normal;
                            }
                        }
                    }
                    else
                    {
                        if (this.homeWindow != null)
                        {
                            this.homeWindow.Hide();
                            this.homeWindow.WindowState = WindowState.Minimized;
                        }
                        if (this.toolWindow != null)
                        {
                            this.toolWindow.Hide();
                            this.toolWindow.WindowState = WindowState.Minimized;
                        }
                    }
                }
                else
                {
                    isUpdateWindowState = true;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Ends a title-bar drag by releasing mouse capture, which stops Window_MouseMove from
        /// moving the window. The window is then pulled down so its top is not above the working
        /// area of its current screen: with a working-area top of 0 and Top at -20, Top becomes 0.
        /// </summary>
        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            if (this.homeWindow != null)
            {
                this.homeWindow.HideInterfaceOptions();
            }

            System.Windows.Forms.Screen screen = WindowHelpers.CurrentScreen(this);

            if (this.Top < screen.WorkingArea.Top)
            {
                this.Top = screen.WorkingArea.Top;
            }
            // In group mode the home and tool windows get the same clamp.
            if (wtFactory.UserOptions.HasGroupWindows)
            {
                if (this.homeWindow != null)
                {
                    if (this.homeWindow.Top < screen.WorkingArea.Top)
                    {
                        this.homeWindow.Top = screen.WorkingArea.Top;
                    }
                }
                if (this.toolWindow != null)
                {
                    if (this.toolWindow.Top < screen.WorkingArea.Top)
                    {
                        this.toolWindow.Top = screen.WorkingArea.Top;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the window while the left button is held and this window holds the capture taken
        /// in titlePanel_MouseLeftButtonDown. The new top-left is the mouse position in screen
        /// coordinates minus the stored offset, so a mouse at (500, 300) with offset (30, 10) puts
        /// the window at Left 470, Top 290.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && Mouse.Captured == this && this.WindowState != WindowState.Minimized)
            {
                Point mousePos = this.PointToScreen(Mouse.GetPosition(this));
                var X = mousePos.X - offset.X;
                var Y = mousePos.Y - offset.Y;
                this.Left = X;
                this.Top = Y;

                // Snapped companions receive the same offset through MoveWindow.
                if (this.homeWindow != null)
                {
                    if (this.homeWindow.IsSnap)
                    {
                        this.homeWindow.MoveWindow(offset);
                    }
                }

                if (this.toolWindow != null)
                {
                    if (this.toolWindow.IsSnap)
                    {
                        this.toolWindow.MoveWindow(offset);
                    }
                }
            }
        }

        /// <summary>
        /// A double-click on the title bar either regroups the windows or toggles the maximized
        /// state; a single press starts a drag.
        /// </summary>
        private void titlePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    if (wtFactory.UserOptions.HasGroupWindows)
                    {
                        GroupWindows();
                    }
                    else
                    {
                        // Clearing isUpdateWindowState makes Window_StateChanged skip this toggle,
                        // so the companion windows are not shown, hidden or minimized by it. While
                        // maximized, ResizeMode is CanMinimize, so the edges cannot be dragged to
                        // resize.
                        isUpdateWindowState = false;
                        if (this.WindowState != WindowState.Maximized)
                        {
                            this.ResizeMode = ResizeMode.CanMinimize;
                            this.WindowState = WindowState.Maximized;
                        }
                        else
                        {
                            this.ResizeMode = ResizeMode.CanResize;
                            this.WindowState = WindowState.Normal;
                        }
                    }
                }
                else
                {
                    // offset is the distance from the window's top-left corner to the pointer, and
                    // it is kept for the whole drag. Capturing the mouse keeps move and button-up
                    // events coming to this window even when the pointer leaves it.
                    Point mousePos = this.PointToScreen(Mouse.GetPosition(this));
                    Point windowPos = new Point(this.Left, this.Top);
                    offset = (Point)(mousePos - windowPos);
                    Mouse.Capture(this, CaptureMode.Element);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Minimizing raises Window_StateChanged, which hides and minimizes the companion windows
        /// as well.
        /// </summary>
        private void minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Performs the same toggle as a double-click on the title bar.
        /// </summary>
        private void maximize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (wtFactory.UserOptions.HasGroupWindows)
                {
                    GroupWindows();
                }
                else
                {
                    isUpdateWindowState = false;
                    if (this.WindowState != WindowState.Maximized)
                    {
                        this.ResizeMode = ResizeMode.CanMinimize;
                        this.WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        this.ResizeMode = ResizeMode.CanResize;
                        this.WindowState = WindowState.Normal;
                    }
                }
                // Marking the event handled stops it from bubbling, so MouseLeftButtonDown
                // handlers on ancestor elements do not act on the same press.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Handled is set before Close so the press does not bubble. Close runs
                // Window_Closing, which can still cancel.
                e.Handled = true;
                this.Close();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// Pins the window above others and brings it to the front.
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
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Turns off the always-on-top setting.
        /// </summary>
        private void pin_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Topmost = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Debounces typing: stopping and restarting the timer resets its interval, so
        /// searchTimer_Tick fires only once typing pauses for that long.
        /// </summary>
        private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                searchTimer.IsEnabled = true;
                searchTimer.Stop();
                searchTimer.Start();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Runs one search per typing pause. A loading animation covers the tree and is hidden
        /// again after the catch, so it also goes away when the search fails.
        /// </summary>
        private async void searchTimer_Tick(object sender, EventArgs e)
        {
            loadingGrid.Visibility = Visibility.Visible;
            loadingGif.Position = TimeSpan.FromSeconds(0);
            loadingGif.Play();
            try
            {
                // Disabling the timer stops further ticks until the next text change enables it
                // again.
                searchTimer.IsEnabled = false;
                isFirstTimeSearch = true;
                // Text shorter than 3 characters counts as empty: "ab" restores the favourite
                // event types, while "abc" runs a search.
                string text = searchTextBox.Text.Length > 2 ? searchTextBox.Text : string.Empty;
                if (!string.IsNullOrEmpty(text))
                {
                    // The all-sports checkbox state is saved before it is cleared, so the else
                    // branch can restore it when the search text is removed.
                    allSportsCheckBoxIsChecked = allSportsCheckBox.IsChecked.Value;
                    this.allSportsCheckBox.IsChecked = false;
                    this.cancelSearchImage.Visibility = Visibility.Visible;
                    var results = await wtFactory.SearchMarkets(text, "0");
                    marketsTreeView.ItemsSource = results;
                }
                else
                {
                    this.allSportsCheckBox.IsChecked = allSportsCheckBoxIsChecked;
                    marketsTreeView.ItemsSource = wtFactory.FavEventTypes;
                    this.cancelSearchImage.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
            loadingGif.Stop();
            loadingGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Rewinding to 1 millisecond when the media ends makes the loading animation loop.
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                loadingGif.Position = TimeSpan.FromMilliseconds(1);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens the image's context menu on a left click. The image's DataContext is copied to the
        /// menu first so the menu's bindings use the same data when it is opened from code, and
        /// Handled stops the press from reaching parent handlers.
        /// </summary>
        private void windows_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.homeWindow != null)
                {
                    this.homeWindow.HideInterfaceOptions();
                }
                Image button = sender as Image;

                button.ContextMenu.DataContext = button.DataContext;
                button.ContextMenu.IsOpen = true;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
