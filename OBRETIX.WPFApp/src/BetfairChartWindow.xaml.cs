/*
 * Shows one chart for a single selection of a market in its own window, with chartListBox choosing
 * which chart user control fills the ucChart host. The constructor stores the market, the
 * selection and an initial chart index. Window_Loaded applies that index, which, when it changes
 * the selection, raises chartListBox_SelectionChanged to build the first chart. Whenever the chart
 * is replaced, and when the window closes, Close is called on the current chart control first. The
 * chrome handlers drag, resize, pin and close the window, and every handler logs exceptions
 * through the factory instead of rethrowing.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using WT.Util;

namespace OBRETIX.WPFApp
{
    public partial class BetfairChartWindow : BaseWindow
    {
        /// <summary>
        /// Win32 SendMessage, used by WindowDrag and WindowResize to start Windows' native move and
        /// size loops.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet =
        System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Frees the mouse from WPF capture so the native move loop started in WindowDrag gets the
        /// input.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// Used here only to call resetWindows when this window is found lying off a single
        /// attached screen.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Passed to every chart control created; it also supplies the logger used in every catch
        /// block.
        /// </summary>
        private OBRETIX.Core.Factory wtFactory;
        private OBRETIX.Core.TO.Market market;
        private OBRETIX.Core.TO.Selection sel;
        /// <summary>
        /// Index into chartListBox that Window_Loaded selects, with the same meaning as in
        /// chartListBox_SelectionChanged; for example, 3 opens UCCandlestick.
        /// </summary>
        private int type;

        public BetfairChartWindow(MainWindow mainWindow, OBRETIX.Core.Factory wtFactory, OBRETIX.Core.TO.Market market, OBRETIX.Core.TO.Selection sel, int type)
        {
            try
            {
                InitializeComponent();
                
                this.mainWindow = mainWindow;
                this.wtFactory = wtFactory;
                this.market = market;
                this.sel = sel;
                this.type = type;

                // Title gets a "Chart:" prefix and a dash, as in "Chart: Match Odds - Draw", while
                // titleLabel shows "Match Odds: Draw".
                this.Title = string.Format("Chart: {0} - {1}", market.Name, sel.Name);

                this.titleLabel.Text = string.Format("{0}: {1}", market.Name, sel.Name);
            }
            catch (Exception e)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), e);
            }
        }
        
        [System.Runtime.InteropServices.DllImport("wininet.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern bool InternetSetCookie(string lpszUrlName, string lpszCookieName, string lpszCookieData);

        ///////////////////////////////////////////////Window_Loaded///////////////////////////////////////////////
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window binds to the market, not to the selection.
                this.DataContext = this.market;
                // Setting SelectedIndex raises chartListBox_SelectionChanged, which builds the
                // first chart; if the list already holds this index, no event fires and no chart
                // is created.
                this.chartListBox.SelectedIndex = type;

                // With exactly one screen, a Left past the work area width means the window starts
                // beyond that screen's right edge, for example Left 2100 against a 1920-wide work
                // area; the main window's resetWindows is then called. With two or more screens,
                // no check is made.
                if (Screen.AllScreens.Count() == 1)
                {
                    if(this.Left > System.Windows.SystemParameters.WorkArea.Width)
                    {
                        this.mainWindow.resetWindows();
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        ///////////////////////////////////////////////Window_Loaded///////////////////////////////////////////////

        public OBRETIX.Core.TO.Market Market { get { return this.market; } }

        ///////////////////////////////////////////////Window_Closing///////////////////////////////////////////////
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Calls Close on the hosted chart before the window goes, the same step the
                // selection handler takes before replacing it; content of any other type is left
                // alone.
                if (this.ucChart.Content != null)
                {
                    if (this.ucChart.Content is OBRETIX.WPFApp.UserControls.Charts.UCBetfair)
                    {
                        (this.ucChart.Content as OBRETIX.WPFApp.UserControls.Charts.UCBetfair).Close();
                    }
                    else if (this.ucChart.Content is OBRETIX.WPFApp.UserControls.Charts.UCWom)
                    {
                        (this.ucChart.Content as OBRETIX.WPFApp.UserControls.Charts.UCWom).Close();
                    }
                    else if (this.ucChart.Content is OBRETIX.WPFApp.UserControls.Charts.UCVolume)
                    {
                        (this.ucChart.Content as OBRETIX.WPFApp.UserControls.Charts.UCVolume).Close();
                    }
                    else if (this.ucChart.Content is OBRETIX.WPFApp.UserControls.Charts.UCCandlestick)
                    {
                        (this.ucChart.Content as OBRETIX.WPFApp.UserControls.Charts.UCCandlestick).Close();
                    }
                    else if (this.ucChart.Content is OBRETIX.WPFApp.UserControls.Charts.UCMarket)
                    {
                        (this.ucChart.Content as OBRETIX.WPFApp.UserControls.Charts.UCMarket).Close();
                    }
                    else if (this.ucChart.Content is OBRETIX.WPFApp.UserControls.Charts.UCMatched)
                    {
                        (this.ucChart.Content as OBRETIX.WPFApp.UserControls.Charts.UCMatched).Close();
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        ///////////////////////////////////////////////Window_Closing///////////////////////////////////////////////

        ///////////////////////////////////////////////////드래그///////////////////////////////////////////////////
        private void WindowDrag(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                ReleaseCapture();
                // 0xA1 with wParam 2 is WM_NCLBUTTONDOWN on HTCAPTION, so Windows runs its
                // title-bar move loop until the button is released.
                SendMessage(new WindowInteropHelper(this).Handle, 0xA1, (IntPtr)0x2, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        ///////////////////////////////////////////////////드래그///////////////////////////////////////////////////

        /////////////////////////////////////////////////////리사이즈////////////////////////////////////////////////
        private void WindowResize(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // If sender is not a Visual in a presented tree, the cast or the Handle access
                // throws and the exception is only logged.
                var window = System.Windows.PresentationSource.FromVisual((System.Windows.Media.Visual)sender) as System.Windows.Interop.HwndSource;

                // 274 is WM_SYSCOMMAND and 61448 is 0xF008, which is SC_SIZE plus 8 for the
                // bottom-right edge, so sizing starts from the lower-right corner.
                SendMessage(window.Handle, 274, (IntPtr)61448, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        ///////////////////////////////////////////////////리사이즈////////////////////////////////////////////////

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Close raises Window_Closing, which closes the hosted chart control.
                this.Close();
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
                // Activate brings the window to the foreground as soon as it becomes topmost.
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
                // Unpinning only clears Topmost; the window is not reactivated.
                this.Topmost = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void chartListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // ucChart can be null if the selection changes before the named element is
                // connected, for example during InitializeComponent; the change is then ignored
                // entirely.
                if (this.ucChart != null)
                {
                    if (this.ucChart.Content != null)
                    {
                        // The outgoing chart is closed before a new one replaces it, following the
                        // same type chain as Window_Closing.
                        if (this.ucChart.Content is OBRETIX.WPFApp.UserControls.Charts.UCBetfair)
                        {
                            (this.ucChart.Content as OBRETIX.WPFApp.UserControls.Charts.UCBetfair).Close();
                        }
                        else if (this.ucChart.Content is OBRETIX.WPFApp.UserControls.Charts.UCWom)
                        {
                            (this.ucChart.Content as OBRETIX.WPFApp.UserControls.Charts.UCWom).Close();
                        }
                        else if (this.ucChart.Content is OBRETIX.WPFApp.UserControls.Charts.UCVolume)
                        {
                            (this.ucChart.Content as OBRETIX.WPFApp.UserControls.Charts.UCVolume).Close();
                        }
                        else if (this.ucChart.Content is OBRETIX.WPFApp.UserControls.Charts.UCCandlestick)
                        {
                            (this.ucChart.Content as OBRETIX.WPFApp.UserControls.Charts.UCCandlestick).Close();
                        }
                        else if (this.ucChart.Content is OBRETIX.WPFApp.UserControls.Charts.UCMarket)
                        {
                            (this.ucChart.Content as OBRETIX.WPFApp.UserControls.Charts.UCMarket).Close();
                        }
                        else if (this.ucChart.Content is OBRETIX.WPFApp.UserControls.Charts.UCMatched)
                        {
                            (this.ucChart.Content as OBRETIX.WPFApp.UserControls.Charts.UCMatched).Close();
                        }
                    }

                    // The index maps to controls as 0 UCWom, 1 UCBetfair, 2 UCVolume, 3
                    // UCCandlestick, 4 UCMarket and 5 UCMatched. The cases are not written in
                    // index order, so they are matched by value. Any other index, such as -1,
                    // leaves Content as it was.
                    switch (this.chartListBox.SelectedIndex)
                    {
                        case 1:
                            // UCBetfair is the only chart that takes both the market and the
                            // selection; each chart here receives false as its last argument.
                            this.ucChart.Content = new OBRETIX.WPFApp.UserControls.Charts.UCBetfair(this.wtFactory, this.market, this.sel, false);
                            break;
                        case 0:
                            this.ucChart.Content = new OBRETIX.WPFApp.UserControls.Charts.UCWom(this.wtFactory, this.sel, false);
                            break;
                        case 2:
                            this.ucChart.Content = new OBRETIX.WPFApp.UserControls.Charts.UCVolume(this.wtFactory, this.sel, false);
                            break;
                        case 3:
                            this.ucChart.Content = new OBRETIX.WPFApp.UserControls.Charts.UCCandlestick(this.wtFactory, this.sel, false);
                            break;
                        case 4:
                            // UCMarket takes the whole market instead of the selection.
                            this.ucChart.Content = new OBRETIX.WPFApp.UserControls.Charts.UCMarket(this.wtFactory, this.market, false);
                            break;
                        case 5:
                            this.ucChart.Content = new OBRETIX.WPFApp.UserControls.Charts.UCMatched(this.wtFactory, this.sel, false);
                            break;
                    }

                    // The title check box is cleared after every chart switch, including the first
                    // chart built on load.
                    this.titleCheckBox.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
