/*
 * A window shows one Market's video, visualisation or statistics page in a hosted Windows Forms
 * WebBrowser, and radio buttons pick the page through their Tag. It opens at the position and size
 * stored in the shared UserOptions.VideoWindowPosition, offset by how many video windows the main
 * window already holds, and it writes its final bounds back there on closing, so the next window
 * starts where this one ended. Moving and resizing go through native window messages, and
 * checkboxes grow or shrink the window height for panels inside the page. Each handler logs its
 * exception through the factory logger instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Forms;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using WT.Util;
using OBRETIX.WPFApp.Util;
using SResources = OBRETIX.WPFApp.Strings.Strings;
using RadioButton = System.Windows.Controls.RadioButton;
using CheckBox = System.Windows.Controls.CheckBox;
using WebBrowser = System.Windows.Forms.WebBrowser;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for VideoWindow.xaml
    /// </summary>
    public partial class VideoWindow : BaseWindow
    {
        /// <summary>
        /// Owner window, used for the open-window count, the reset of off-screen windows and
        /// message dialogs.
        /// </summary>
        MainWindow mainWindow;
        Factory wtFactory;

        Market market;

        public VideoWindow(MainWindow mainWindow, Factory wtFactory, Market market)
        {
            try
            {
                InitializeComponent();

                this.mainWindow = mainWindow;
                this.wtFactory = wtFactory;
                this.market = market;

                // Each further window is cascaded by 20 units per window already open: with two
                // open, Top and Left are both the stored values plus 40.
                if (this.mainWindow.VideoWindows.Count > 0)
                {
                    Height = this.wtFactory.UserOptions.VideoWindowPosition.Height;
                    Width = this.wtFactory.UserOptions.VideoWindowPosition.Width;
                    Top = this.wtFactory.UserOptions.VideoWindowPosition.Top + (20 * this.mainWindow.VideoWindows.Count);
                    Left = this.wtFactory.UserOptions.VideoWindowPosition.Left + (20 * this.mainWindow.VideoWindows.Count);
                }
                else
                {
                    Height = this.wtFactory.UserOptions.VideoWindowPosition.Height;
                    Width = this.wtFactory.UserOptions.VideoWindowPosition.Width;
                    Top = this.wtFactory.UserOptions.VideoWindowPosition.Top;
                    Left = this.wtFactory.UserOptions.VideoWindowPosition.Left;
                }
            }
            catch (Exception ex)
            {
                // The log key is the declaring type's full name plus the method name, which for a
                // constructor is ".ctor".
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        public Market Market
        {
            get { return market; }
        }

        #region Unmanaged methods to drag and resize window
        /// <summary>
        /// Native calls used by WindowDrag and WindowResize to hand mouse handling to the system.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        #endregion

        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool InternetSetCookie(string lpszUrlName, string lpszCookieName, string lpszCookieData);

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // Setting IsChecked raises RadioButton_Checked, which loads the page, so a market
                // with video opens on the live view and any other market opens on the match view.
                if (market.HasVideo)
                    liveVideoRadioButton.IsChecked = true;
                else
                    matchViewRadioButton.IsChecked = true;
                this.DataContext = market;
                Title = string.Format("{0}: {1} - {2}", SResources.Home_50, market.Name, market.EventName);

                // On a single monitor, a Left beyond the work-area width (for example a position
                // saved on a second screen) leaves the window out of view, so the main window is
                // asked to reset its windows.
                if (Screen.AllScreens.Count().Equals(1))
                    if (Left > SystemParameters.WorkArea.Width)
                        mainWindow.resetWindows();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Actual sizes are stored because Height and Width may not reflect the rendered
                // size; the browser is then sent to a blank page to unload the current one.
                wtFactory.UserOptions.VideoWindowPosition.Height = ActualHeight;
                wtFactory.UserOptions.VideoWindowPosition.Width = ActualWidth;
                wtFactory.UserOptions.VideoWindowPosition.Top = Top;
                wtFactory.UserOptions.VideoWindowPosition.Left = Left;

                ((WebBrowser)this.videoWebBrowser.Child).Navigate("about:blank");
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void WindowDrag(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Mouse capture is released first so that the message sent to this window's handle
                // can take over the mouse.
                ReleaseCapture();
                SendMessage(new WindowInteropHelper(this).Handle, 0xA1, (IntPtr)0x2, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void WindowResize(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The handle comes from the presentation source of the clicked element, which is
                // the window hosting it.
                HwndSource hwndSource = PresentationSource.FromVisual(sender as Visual) as HwndSource;
                SendMessage(hwndSource.Handle, 0x112, (IntPtr)61448, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The guard skips any call made while the fields are still null, before the
            // constructor has assigned them.
            if (wtFactory == null || market == null) return;

            try
            {
                string url = string.Empty;

                // Tag "0" is the live player and needs the COM check below; "1" asks the same
                // player for the visualisation content type; "2" adds a statistics view to that
                // visualisation.
                switch (((RadioButton)sender).Tag.ToString())
                {
                    case "0":

                        // If the check fails, nothing is loaded: the user is asked whether to get
                        // the plugin, and a Yes opens a browser at the download page and closes
                        // this window.
                        if (IsFlashInstalled())
                            url = string.Format("https://videoplayer.betfair.com/GetPlayer.do?mID={0}", market.Id);
                        else
                        {
                            // GetValueOrDefault turns a null result into false, so a dismissed
                            // dialog counts as No.
                            if (mainWindow.AddMessageWindow(SResources.Msg_22, SResources.Msg_23, MessageBoxButtons.YesNo).GetValueOrDefault())
                            {
                                System.Diagnostics.Process.Start("iexplore", "http://get.adobe.com/flashplayer/");
                                
                                Close();
                            }
                            return;
                        }

                        break;
                    case "1":

                        url = string.Format("https://videoplayer.betfair.com/GetPlayer.do?mID={0}&contentType=viz", market.Id);

                        break;
                    case "2":

                        url = string.Format("https://videoplayer.betfair.com/GetPlayer.do?mID={0}&contentType=viz&contentView=mstats", market.Id);

                        break;
                }

                ((WebBrowser)this.videoWebBrowser.Child).Url = new Uri(url);

            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// The three checkboxes stand for panels with heights of 350 (LINEUP), 150 (SUBS) and 300
        /// (STATS), and only one stays checked. The window height changes by the clicked panel's
        /// height, minus the height of any other panel that was checked.
        /// </summary>
        private void lineUpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = (CheckBox)sender;

                switch (cb.Tag.ToString())
                {
                    case "LINEUP":
                        double val = Height;
                        int offset = cb.IsChecked.Value ? 350 : -350;

                        // For example, with a height of 650 while SUBS is checked, checking LINEUP
                        // gives 650 + 350 - 150 = 850, and SUBS is then unchecked.
                        Height = val + offset + (subsButton.IsChecked.Value == true ? -150 : 0) + (statsButton.IsChecked.Value == true ? -300 : 0);
                        subsButton.IsChecked = false;
                        statsButton.IsChecked = false;

                        break;
                    case "SUBS":
                        double va2 = Height;
                        int o2 = lineUpButton.IsChecked.Value == true ? -350 : 0;

                        // Unchecking SUBS subtracts 150, so unchecking a panel gives back exactly
                        // what checking it added.
                        Height = va2 + o2 + (cb.IsChecked.Value ? 150 : -150) + (statsButton.IsChecked.Value == true ? -300 : 0);
                        lineUpButton.IsChecked = false;
                        statsButton.IsChecked = false;

                        break;
                    case "STATS":
                        double va3 = Height;
                        int o3 = lineUpButton.IsChecked.Value == true ? -350 : 0;

                        Height = va3 + o3 + (subsButton.IsChecked.Value == true ? -150 : 0) + (cb.IsChecked.Value ? 300 : -300);
                        lineUpButton.IsChecked = false;
                        subsButton.IsChecked = false;

                        break;
                }

            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void pin_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Activate brings the window forward at once instead of waiting for the next time
                // it is focused.
                Topmost = true;
                Activate();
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
                Topmost = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Reports whether the COM class with this CLSID can be created on this machine by actually
        /// creating an instance of it.
        /// </summary>
        private bool IsFlashInstalled()
        {
            object o = null;
            try
            {
                Type t = Type.GetTypeFromCLSID(new Guid(@"D27CDB6E-AE6D-11cf-96B8-444553540000"));
                // Creation throws when the class is not registered, and the catch turns that into
                // false.
                o = Activator.CreateInstance(t);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (o != null)
                {
                    // The finally runs after the return value is set and releases the probe
                    // instance so the COM object does not stay alive.
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(o);
                }
            }
        }
    }
}
