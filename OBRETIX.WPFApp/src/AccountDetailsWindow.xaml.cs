/*
 * Shows the account web page inside a WPF window by hosting a WinForms web browser. It signs the
 * page in by writing the session token as a cookie into the WinINet store and then navigating. The
 * other handlers drive the custom window chrome: dragging and resizing through Win32 messages,
 * maximising by double-click or button, minimising, pinning on top and closing. The constructor
 * and every handler catch any exception and pass it, with the class and method name, to the
 * factory's logger instead of rethrowing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using WT.Util;


namespace OBRETIX.WPFApp
{
    public partial class AccountDetailsWindow : BaseWindow
    {
        /// <summary>
        /// Win32 SendMessage, used by WindowDrag and WindowResize to hand moving and sizing over to
        /// Windows' own modal loops.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet =
          System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Ends any mouse capture WPF holds, so the native move loop that WindowDrag starts
        /// receives the mouse input.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// Set once in the constructor; it supplies the session token for the cookie and the logger
        /// that every catch block writes to.
        /// </summary>
        private OBRETIX.Core.Factory wtFactory;
        
        public AccountDetailsWindow(OBRETIX.Core.Factory wtFactory)
        {
            try
            {
                InitializeComponent();

                this.wtFactory = wtFactory;

            }
            catch (Exception e)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), e);
            }
        }

        /// <summary>
        /// WinINet cookie setter; the hosted WinForms WebBrowser reads cookies from the same
        /// WinINet store, which is how the token reaches the page.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern bool InternetSetCookie(string lpszUrlName, string lpszCookieName, string lpszCookieData);

        /// <summary>
        /// Shows the account page (appSettings AccountUrl), signed in with the session's token as
        /// the ssoid cookie.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string url = System.Configuration.ConfigurationManager.AppSettings["AccountUrl"];
                // The cookie must be stored before Navigate, so that the page's first request
                // already carries it.
                InternetSetCookie(url, "ssoid", this.wtFactory.SessionToken);
                ((System.Windows.Forms.WebBrowser)this.videoWebBrowser.Child).Navigate(url);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {

            // Navigating to about:blank unloads the account page from the hosted browser while the
            // window closes; the close itself is never cancelled here.
            try
            {
                ((System.Windows.Forms.WebBrowser)this.videoWebBrowser.Child).Navigate("about:blank");
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        
        private void WindowDrag (Object sender, System.Windows.Input.MouseButtonEventArgs e) 
        {
            try
            {
                ReleaseCapture();
                // 0xA1 with wParam 2 is WM_NCLBUTTONDOWN on HTCAPTION, so Windows treats the press
                // as a title-bar click and moves the window until the button is released.
                SendMessage(new WindowInteropHelper(this).Handle, 0xA1, (IntPtr)0x2, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void WindowResize(Object sender, System.Windows.Input.MouseButtonEventArgs e) 
        { 
            try
            {
                // The HwndSource is found from the clicked element; if sender is not a Visual in a
                // presented tree, the cast or the Handle access throws and the exception is only
                // logged.
                var window = System.Windows.PresentationSource.FromVisual((System.Windows.Media.Visual)sender) as System.Windows.Interop.HwndSource;

                // 274 is WM_SYSCOMMAND and 61448 is 0xF008, which is SC_SIZE (0xF000) plus 8 for
                // the bottom-right edge, so Windows starts sizing from the lower-right corner.
                SendMessage(window.Handle, 274, (IntPtr)61448, IntPtr.Zero); 
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void titlePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click toggles the maximised state. Any other click starts DragMove,
                // which needs the left button still held and otherwise throws into the catch.
                if (e.ClickCount == 2)
                {
                    if (!base.WindowState.Equals(System.Windows.WindowState.Maximized))
                    {
                        // Caps the height at the work area height plus 5 before maximising; with a
                        // 1040-pixel work area, MaxHeight becomes 1045.
                        this.MaxHeight = System.Windows.SystemParameters.WorkArea.Height + 5;

                        this.WindowState = System.Windows.WindowState.Maximized;
                    }
                    else
                    {
                        this.WindowState = System.Windows.WindowState.Normal;
                    }
                }
                else
                {
                    this.DragMove();
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.WindowState = System.Windows.WindowState.Minimized;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void maximize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The maximise button also switches ResizeMode, to NoResize while maximised and
                // CanResize when restored; the title-bar double-click leaves ResizeMode untouched.
                if (!base.WindowState.Equals(System.Windows.WindowState.Maximized))
                {
                    this.ResizeMode = System.Windows.ResizeMode.NoResize;

                    this.WindowState = System.Windows.WindowState.Maximized;
                }
                else
                {
                    this.ResizeMode = System.Windows.ResizeMode.CanResize;

                    this.WindowState = System.Windows.WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void pin_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Topmost = true;
                // Activate brings the newly topmost window to the foreground straight away.
                this.Activate();

            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void pin_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unpinning only clears Topmost and does not reactivate or move the window.
                this.Topmost = false;

            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Close raises Window_Closing, which blanks the hosted browser.
                this.Close();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
