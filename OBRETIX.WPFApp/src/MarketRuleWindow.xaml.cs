/*
 * Displays a market's rules as HTML in a borderless, draggable window and, for line markets, saves
 * a checkbox choice as a user option when the window closes. The constructor stores the factory
 * and market and starts rendering the rules HTML, Window_Loaded binds the market as the data
 * context, and htmlContentBrowser_LoadCompleted restyles the rendered body. Every handler catches
 * its exceptions and passes them to the factory logger, tagged with the class and method name.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using WT.Util;
using mshtml;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for MarketRuleWindow.xaml
    /// </summary>
    public partial class MarketRuleWindow : BaseWindow
    {
        /// <summary>
        /// Supplies the logger used by every handler and the user options written on closing.
        /// </summary>
        Factory wtFactory = null;

        Market market;

        public MarketRuleWindow(Factory wtFactory, Market market)
        {
            try
            {
                InitializeComponent();

                this.wtFactory = wtFactory;
                this.market = market;

                // Renders the rules string as an HTML document; the body only exists once this
                // navigation finishes, which is why font styling waits for LoadCompleted.
                htmlContentBrowser.NavigateToString(this.market.Description.Rules);

            }
            catch (Exception error)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Bindings in the window's markup resolve against the market from here on.
                DataContext = market;
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Non-line markets and a null market leave the user option untouched.
                if (market != null && market.IsLine)
                {
                    // The option receives the checkbox state as it is when the window closes,
                    // whichever button closed it.
                    wtFactory.UserOptions.HideMarketLineRules = showCheckBox.IsChecked.Value;
                }
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        /// <summary>
        /// ReleaseCapture and SendMessage let WindowDrag start a native window move.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Releasing the mouse capture first and then sending a non-client left-button-down on the
        /// caption makes Windows run its own move loop, as if the title bar had been pressed.
        /// </summary>
        private void WindowDrag(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ReleaseCapture();
                SendMessage(
                   new WindowInteropHelper(this).Handle,
                   0xA1 /*WM_NCLBUTTONDOWN*/,
                   (IntPtr)2 /*HTCAPTION*/,
                   IntPtr.Zero);
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        private void chcYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }

        /// <summary>
        /// The browser's document as the mshtml interface, or null when it is not one.
        /// </summary>
        public IHTMLDocument2 Document
        {
            get { return htmlContentBrowser.Document as IHTMLDocument2; }
        }

        private void htmlContentBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                // These styles override the body's inline style after each completed load.
                this.Document.body.style.fontFamily = "Trebuchet MS";
                this.Document.body.style.fontSize = "12";
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }
    }
}
