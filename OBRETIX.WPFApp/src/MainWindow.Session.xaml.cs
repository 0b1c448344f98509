/*
 * Handles the session side of the main window: saving user options, closing child windows,
 * releasing markets, setting a browser registry entry, and logging out and back in.
 * SaveSettingsCallback turns the factory's options, filters, alerts, sounds and shortcuts into
 * serializable copies, stores each one as a Base64 string in application settings, and then writes
 * a copy of the per-user config file. Logout also runs when the factory reports a lost session. It
 * stops the periodic save before logging out and starts it again only after a successful login, so
 * settings are not saved while no user is logged in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Threading;
using System.Reflection;
using Microsoft.Win32;
using WT.Util;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        #region MainMethods
        /// <summary>
        /// Its signature fits a timer callback taking one state object, which it ignores. Every
        /// settings section below is built the same way: copy live objects into Save* types,
        /// serialize them with BinaryFormatter into a MemoryStream, copy the stream into a byte
        /// array and store it as Base64. Any exception aborts the remaining sections and is logged
        /// once at the end.
        /// </summary>
        private void SaveSettingsCallback(object state)
        {
            // The outer try covers the settings sections only. The config backup further down has
            // its own try, and any failure there is silently dropped.
            try
            {
                // While settings are being restored nothing is written back, so half-loaded values
                // cannot overwrite the stored ones. The config backup after this block still runs
                // in that case.
                if (!IsRestoreSettings)
                {
                    //UserOptionSettings
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // The whole UserOptions object graph is serialized directly, unlike the
                        // sections below, which first copy each item into a dedicated Save* type.
                        BinaryFormatter bin = new BinaryFormatter();
                        bin.Serialize(stream, wtFactory.UserOptions);
                        // The stream is rewound to the start before reading. Otherwise Read would
                        // begin at the end of the written data and fill nothing.
                        stream.Position = 0;
                        // The buffer length is the stream length cast to int, so the serialized
                        // data must fit in an int-sized array.
                        Byte[] bytes = new Byte[(int)stream.Length];
                        stream.Read(bytes, 0, bytes.Length);
                        Properties.Settings.Default.UserOptionsSettings = Convert.ToBase64String(bytes);
                    }

                    //MyFiltersSettings
                    List<SaveFilter> saveFilters = new List<SaveFilter>();
                    // A null MyFilters list still produces a save: an empty list is serialized, so
                    // the stored value is cleared rather than left as it was.
                    if (wtFactory.UserOptions.MyFilters != null)
                    {
                        foreach (Filter item in wtFactory.UserOptions.MyFilters)
                        {
                            // Each SaveFilter records the filter's position, taken from
                            // UserOptions.Filters rather than MyFilters. A filter at position 2 in
                            // Filters stores 2, and one that is absent from Filters stores -1.
                            // Conditions is copied into a new list with ToList.
                            saveFilters.Add(new SaveFilter(item.Name, item.EventType, item.Competitions, item.MarketType, item.IndexOdd1, item.IndexOdd2, item.IndexOdd3,
                                                        item.OddsVisibility, item.MatchedRange, item.MarketVisibility, item.IsLastItem, item.IsFirstItem,
                                                        wtFactory.UserOptions.Filters.IndexOf(item), item.IsAlert, item.Conditions.ToList(), item.VolumeOrder));
                        }
                    }

                    using (MemoryStream stream = new MemoryStream())
                    {
                        BinaryFormatter bin = new BinaryFormatter();
                        bin.Serialize(stream, saveFilters);
                        stream.Position = 0;
                        Byte[] bytes = new Byte[(int)stream.Length];
                        stream.Read(bytes, 0, bytes.Length);
                        Properties.Settings.Default.MyFiltersSettings = Convert.ToBase64String(bytes);
                    }

                    //MyAlertsSettings
                    List<SaveFilter> saveAlerts = new List<SaveFilter>();
                    // Alerts are saved the same way as filters, into a separate setting.
                    if (wtFactory.UserOptions.Alerts != null)
                    {
                        foreach (Filter item in wtFactory.UserOptions.Alerts)
                        {
                            // Unlike the filter copies, alert copies also carry IsSimpleAlert
                            // through the object initializer. The stored index is again looked up
                            // in UserOptions.Filters, not in Alerts.
                            saveAlerts.Add(new SaveFilter(item.Name, item.EventType, item.Competitions, item.MarketType, item.IndexOdd1, item.IndexOdd2, item.IndexOdd3,
                                                        item.OddsVisibility, item.MatchedRange, item.MarketVisibility, item.IsLastItem, item.IsFirstItem,
                                                        wtFactory.UserOptions.Filters.IndexOf(item), item.IsAlert, item.Conditions.ToList(), item.VolumeOrder) { IsSimpleAlert = item.IsSimpleAlert });
                        }
                    }

                    using (MemoryStream stream = new MemoryStream())
                    {
                        BinaryFormatter bin = new BinaryFormatter();
                        bin.Serialize(stream, saveAlerts);
                        stream.Position = 0;
                        Byte[] bytes = new Byte[(int)stream.Length];
                        stream.Read(bytes, 0, bytes.Length);
                        Properties.Settings.Default.AlertsSettings = Convert.ToBase64String(bytes);
                    }

                    //MySoundsSettings
                    List<SaveSound> saveSounds = new List<SaveSound>();
                    // A null Sounds list stores an empty list, as with filters.
                    if (wtFactory.UserOptions.Sounds != null)
                    {
                        foreach (Sound item in wtFactory.UserOptions.Sounds)
                        {
                            // Each SaveSound copies both the built-in File and the FileCustom
                            // path, together with the IsCustom flag that says which one applies.
                            saveSounds.Add(new SaveSound(item.Rule, item.Description, item.Seconds, item.Index, item.File, item.IsActive, item.HasSeconds, item.IsCustom, item.FileCustom));
                        }
                    }

                    using (MemoryStream stream = new MemoryStream())
                    {
                        BinaryFormatter bin = new BinaryFormatter();
                        bin.Serialize(stream, saveSounds);
                        stream.Position = 0;
                        Byte[] bytes = new Byte[(int)stream.Length];
                        stream.Read(bytes, 0, bytes.Length);
                        Properties.Settings.Default.MySoundsSettings = Convert.ToBase64String(bytes);
                    }

                    //MyShotcutSettings
                    List<SaveShotcutKey> saveShortcuts = new List<SaveShotcutKey>();
                    if (wtFactory.UserOptions.Shortcuts != null)
                    {
                        foreach (ShortcutKey item in wtFactory.UserOptions.Shortcuts)
                        {
                            // Only Rule, Description, Key and IsActive are kept for each shortcut.
                            saveShortcuts.Add(new SaveShotcutKey(item.Rule, item.Description, item.Key, item.IsActive));
                        }
                    }

                    using (MemoryStream stream = new MemoryStream())
                    {
                        BinaryFormatter bin = new BinaryFormatter();
                        bin.Serialize(stream, saveShortcuts);
                        stream.Position = 0;
                        Byte[] bytes = new Byte[(int)stream.Length];
                        stream.Read(bytes, 0, bytes.Length);
                        Properties.Settings.Default.MyShotcutSettings = Convert.ToBase64String(bytes);
                    }

                    // Stores the file path of the per-user roaming-and-local configuration, not a
                    // token value, even though the setting is named for one.
                    Properties.Settings.Default.SessionTokenSettings = System.Configuration.ConfigurationManager.
                        OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                    // A single Save call persists every setting assigned above. If any earlier
                    // section throws, nothing from this run is saved.
                    Properties.Settings.Default.Save();
                }
                // This backup step sits outside the IsRestoreSettings check, so it runs on every
                // callback that gets this far.
                try
                {
                    System.Configuration.Configuration lConfig = System.Configuration.ConfigurationManager.
                    OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal);

                    // The backup path is built under the local application data folder, and SaveAs
                    // writes the whole per-user configuration there, replacing any earlier copy.
                    String configPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                    "\\AldaTro\\EvvotroBackup\\user.config";
                    lConfig.SaveAs(configPath);
                }
                catch
                {

                }
            }
            catch (Exception ex)
            {
                // The log entry is labelled with the declaring type's full name and this method's
                // name, both found through reflection at run time.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Each loop keeps closing the first window in its list until the list is empty. This
        /// relies on every window removing itself from its list as it closes; a window that stayed
        /// listed would be closed again and again. The lists are emptied in a fixed order, and an
        /// exception stops the remaining lists and is logged.
        /// </summary>
        private void CloseWindows()
        {
            try
            {
                while (marketsWindows.Count > 0)
                {
                    marketsWindows.First().Close();
                }
                while (gridWindows.Count > 0)
                {
                    gridWindows.First().Close();
                }
                while (ladderWindows.Count > 0)
                {
                    ladderWindows.First().Close();
                }
                while (multiBetWindows.Count > 0)
                {
                    multiBetWindows.First().Close();
                }
                while (chartWindows.Count > 0)
                {
                    chartWindows.First().Close();
                }
                while (videoWindows.Count > 0)
                {
                    videoWindows.First().Close();
                }
                while (messageWindows.Count > 0)
                {
                    messageWindows.First().Close();
                }
                while (betfairChartWindows.Count > 0)
                {
                    betfairChartWindows.First().Close();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Safe to call with null, which does nothing. Any exception while checking the windows or
        /// bets is swallowed, and the market then stays open.
        /// </summary>
        private void CloseMarket(Market market)
        {
            try
            {
                // A market is only deactivated when it has no bets, no unmatched or scheduled bets and no open
                // window shows it. Windows are matched by market Id, not by reference, so a window
                // holding a different Market object with the same Id still keeps it open.
                if (market != null && market.UnmatchedBets.Count == 0 && market.Bets.Count == 0
                    && !wtFactory.ScheduleBets.Any(l => l.MarketId == market.Id)
                    && gridWindows.Count(l => l.Market != null && l.Market.Id == market.Id) == 0
                    && ladderWindows.Count(l => l.Market != null && l.Market.Id == market.Id) == 0
                    && multiBetWindows.Count(l => l.Market != null && l.Market.Id == market.Id) == 0
                    && chartWindows.Count(l => l.Market != null && l.Market.Id == market.Id) == 0
                    && !marketsWindows.Any(l => l.BetfairEvent != null && l.BetfairEvent.Markets != null
                    && l.BetfairEvent.Markets.Where(m => m.Id == market.Id).Count() > 0))
                {
                    // Clearing the Timer and IsOpen is the whole deactivation. The Market object
                    // itself stays in whatever collections already hold it.
                    market.Timer = null;
                    market.IsOpen = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes a DWORD named after the executable under the current user's
        /// FEATURE_BROWSER_EMULATION key, once in the normal registry view and once under
        /// Wow6432Node. Both halves follow the same pattern: open the key for writing, and if it is
        /// missing, walk up toward SOFTWARE\Microsoft to the nearest existing parent and create the
        /// missing path below it.
        /// </summary>
        private void SetIEKeyforWebBrowserControl()
        {
            try
            {
                String exeName = "Velnotix.exe";

                // OpenSubKey with writable set to true returns null when the key does not exist,
                // and that null is what starts the walk up the tree.
                RegistryKey Regkey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                if (Regkey == null)
                {
                    // For example, if FeatureControl exists but FEATURE_BROWSER_EMULATION does
                    // not, only the last key is created here. If FeatureControl is also missing,
                    // the next level creates both keys in one call.
                    RegistryKey RegkeyInter = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl", true);

                    if (RegkeyInter != null)
                    {
                        RegkeyInter.CreateSubKey("FEATURE_BROWSER_EMULATION");
                    }
                    else
                    {
                        RegkeyInter = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main", true);

                        if (RegkeyInter != null)
                        {
                            RegkeyInter.CreateSubKey("FeatureControl\\FEATURE_BROWSER_EMULATION");
                        }
                        else
                        {
                            RegkeyInter = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer", true);

                            if (RegkeyInter != null)
                            {
                                RegkeyInter.CreateSubKey("Main\\FeatureControl\\FEATURE_BROWSER_EMULATION");
                            }
                            else
                            {
                                RegkeyInter = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft", true);

                                if (RegkeyInter != null)
                                {
                                    RegkeyInter.CreateSubKey("Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION");
                                }
                            }
                        }
                    }

                    // The key is opened again after creation because the parent handles above are
                    // not reused. If even SOFTWARE\Microsoft was missing, this still returns null,
                    // SetValue throws, and the empty catch skips both registry halves.
                    Regkey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }

                // The value is keyed by the exe file name, so it only applies to a process started
                // as Velnotix.exe. Renaming the executable drops the setting.
                Regkey.SetValue(exeName, 11001, RegistryValueKind.DWord);
                Regkey.Close();


                // The same steps are repeated under Wow6432Node, so both registry views get the
                // value.
                Regkey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                if (Regkey == null)
                {
                    RegistryKey RegkeyInter = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Internet Explorer\\Main\\FeatureControl", true);

                    if (RegkeyInter != null)
                    {
                        RegkeyInter.CreateSubKey("FEATURE_BROWSER_EMULATION");
                    }
                    else
                    {
                        RegkeyInter = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Internet Explorer\\Main", true);

                        if (RegkeyInter != null)
                        {
                            RegkeyInter.CreateSubKey("FeatureControl\\FEATURE_BROWSER_EMULATION");
                        }
                        else
                        {
                            RegkeyInter = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Internet Explorer", true);

                            if (RegkeyInter != null)
                            {
                                RegkeyInter.CreateSubKey("Main\\FeatureControl\\FEATURE_BROWSER_EMULATION");
                            }
                            else
                            {
                                RegkeyInter = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft", true);

                                if (RegkeyInter != null)
                                {
                                    RegkeyInter.CreateSubKey("Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION");
                                }
                            }
                        }
                    }

                    Regkey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }

                // The value written is the same as in the first half.
                Regkey.SetValue(exeName, 11001, RegistryValueKind.DWord);
                Regkey.Close();
            }
            catch { }
        }

        /// <summary>
        /// A lost session goes through the normal logout path. The true flag is passed on so the
        /// login dialog knows it was opened because the session was lost.
        /// </summary>
        private void WtFactory_OnSessionLost(object myObject)
        {
            Logout(true);
        }

        private void WtFactory_OnSound(Sound sound)
        {
            try
            {
                // GetSound may return null, and then the null-conditional skips Play and nothing
                // is heard. Any exception while loading or playing is logged rather than thrown.
                Util.Util.GetSound(sound.File)?.Play();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// The lambda is async and passed to Dispatcher.Invoke, so Invoke returns once the first
        /// await yields. The rest, including the modal login dialog, continues later on the
        /// dispatcher thread.
        /// </summary>
        private void Logout(bool sessionLost = false)
        {
            Dispatcher.Invoke(async () =>
            {
                try
                {
                    // The window's size and position are copied into the options before anything
                    // is closed or hidden, so the next settings save keeps the last visible
                    // layout.
                    wtFactory.UserOptions.MainWindowPosition.Height = this.ActualHeight;
                    wtFactory.UserOptions.MainWindowPosition.Width = this.ActualWidth;
                    wtFactory.UserOptions.MainWindowPosition.Top = this.Top;
                    wtFactory.UserOptions.MainWindowPosition.Left = this.Left;

                    // Each single-instance tool window is closed if open. Their fields are not
                    // cleared here; their own close handlers may do that.
                    if (loginWindow != null)
                    {
                        loginWindow.Close();
                    }

                    if (homeWindow != null)
                    {
                        homeWindow.Close();
                    }

                    if (toolWindow != null)
                    {
                        toolWindow.Close();
                    }

                    if (logsWindow != null)
                    {
                        logsWindow.Close();
                    }

                    if (settingsWindow != null)
                    {
                        settingsWindow.Close();
                    }

                    if (accountDetailsWindow != null)
                    {
                        accountDetailsWindow.Close();
                    }

                    // Closes every window in the multi-instance window lists.
                    CloseWindows();

                    // Setting both due time and period to Timeout.Infinite stops the periodic
                    // save, so it cannot run while the factory is logging out or while the login
                    // dialog is open.
                    saveSettingsTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    await wtFactory.Logout();
                    isLoggedIn = false;
                    Hide();

                    loginWindow = new LoginWindow(wtFactory, isPracticeModeActive, sessionLost);
                    // ShowDialog blocks this flow until the login window closes. If the user did
                    // not log in, the main window closes and the method ends without reopening
                    // anything.
                    loginWindow.ShowDialog();
                    if (!loginWindow.IsLoggedIn)
                    {
                        Close();
                        return;
                    }

                    loginWindow = null;
                    Show();
                    isLoggedIn = true;
                    // Practice mode is switched off after any successful login made through this
                    // path.
                    isPracticeModeActive = false;
                    MenuItem toolMenuItem = null;

                    // Context menu entries are found by Tag: "1" for the tool item and "0" for the
                    // home item. The first match wins.
                    foreach (var item in windowsImage.ContextMenu.Items)
                    {
                        if (item is MenuItem && ((MenuItem)item).Tag.ToString() == "1")
                        {
                            toolMenuItem = (MenuItem)item;
                            break;
                        }
                    }

                    MenuItem homeMenuItem = null;

                    foreach (var item in windowsImage.ContextMenu.Items)
                    {
                        if (item is MenuItem && ((MenuItem)item).Tag.ToString() == "0")
                        {
                            homeMenuItem = (MenuItem)item;
                            break;
                        }
                    }
                    homeWindow = new HomeWindow(this, wtFactory);
                    // When the new home window closes, the handler clears the field and unticks
                    // the home menu item found above, if there is one.
                    homeWindow.Closed += (s, ev) =>
                    {
                        try
                        {
                            homeWindow = null;

                            if (homeMenuItem != null)
                            {
                                homeMenuItem.IsChecked = false;
                            }
                        }
                        catch { }
                    };
                    homeWindow.Show();

                    // The periodic save starts again as after the first login.
                    saveSettingsTimer.Change(60000, 60000);

                    // Licence and account display errors are swallowed, so a failed licence check
                    // leaves the previous texts and images on screen and login still completes.
                    try
                    {
                        Licence licence = await wtFactory.CheckLicence(wtFactory.VendorClientId);
                        // A licence object shows the provider and the next renewal date in the
                        // short date format. Without one, the text depends on
                        // PracticeModeExclusive: a practice-only message, or the user's remaining
                        // expiry days.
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

                        // ExpiryDays is converted to an integer and values below 6 turn the expiry
                        // text to a fixed colour. For example, 5 days shows the colour and 6 does
                        // not.
                        if (Convert.ToInt32(wtFactory.BetfairUser.ExpiryDays) < 6)
                        {
                            expireTextBlock.Foreground = (Brush)new BrushConverter().ConvertFromString("#ED1B2E");
                        }

                        emailTextBlock.Text = wtFactory.BetfairUser != null ? wtFactory.BetfairUser.Email : String.Empty;
                    }
                    catch
                    {
                    }

                    // The checkbox and the cash-out component both take the training flag from the
                    // shared Mode instance, so the display and the cash-out behaviour match.
                    praticeModeCheckBox.IsChecked = Mode.Instance.IsTrainingMode;
                    wtFactory.CashOut.IsTrainingMode = Mode.Instance.IsTrainingMode;
                    vendorClientIdTextBlock.Text = wtFactory.VendorClientId;

                    // The grid's Tag holds "1" for practice-only sessions and "0" otherwise.
                    mainGrid.Tag = wtFactory.PracticeModeExclusive ? "1" : "0";

                    // Any existing driver is closed last. Errors while closing are ignored, and
                    // finally clears the field either way so it is not reused.
                    if (driver != null)
                    {
                        try
                        {
                            driver.Close();
                        }
                        catch
                        {

                        }
                        finally
                        {
                            driver = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
                }
            });
        }
        #endregion
    }
}
