/*
 * A window that captures one key press and writes its text form into the Key property of the
 * shortcuts control passed in, then closes itself. The caller supplies a rule name for the label
 * and the factory whose Logger records exceptions, which every handler catches instead of letting
 * them escape. Mouse dragging is passed to Windows as a title-bar click so the system moves the
 * window.
 */
using OBRETIX.WPFApp.UserControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for ShorcutWindow.xaml
    /// </summary>
    public partial class ShorcutWindow : Window
    {
        OBRETIX.Core.Factory wtFactory;
        /// <summary>
        /// The result goes back through this shared control's Key property, not through a return
        /// value.
        /// </summary>
        OBRETIX.WPFApp.UserControls.ShortcutsUserControl uc;

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Non-client left-button-down message; paired with the caption hit-test code below,
        /// Windows treats the click as a press on the title bar.
        /// </summary>
        const int WM_NCLBUTTONDOWN = 0xA1;
        const int HT_CAPTION = 0x2;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool ReleaseCapture();


        public ShorcutWindow(OBRETIX.Core.Factory wtFactory, String rule, OBRETIX.WPFApp.UserControls.ShortcutsUserControl uc)
        {
            try
            {
                InitializeComponent();
                this.wtFactory = wtFactory;
                ruleName.Content = rule;
                this.uc = uc;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Mouse capture is released first so the system move loop can take the mouse; the faked
        /// caption press then starts a native window move.
        /// </summary>
        private void WindowDrag(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ReleaseCapture();
                SendMessage(new System.Windows.Interop.WindowInteropHelper(this).Handle, WM_NCLBUTTONDOWN, (IntPtr)HT_CAPTION, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Closing here leaves uc.Key unchanged, unlike Escape, which clears it.
        /// </summary>
        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Escape cancels: the shortcut text is emptied before closing.
                if (e.Key == Key.Escape)
                {
                    uc.Key ="";
                    this.Close();
                    return;
                }
                // Accepts top-row digits, numpad digits and letters; the modifier test uses
                // equality, so only exactly Control or exactly Shift qualifies, giving for example
                // "Shift + D5" or "Control + A".
                if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key >= Key.A && e.Key <= Key.Z))
                {
                    if( (Keyboard.Modifiers == ModifierKeys.Control) || (Keyboard.Modifiers == ModifierKeys.Shift))
                    {
                        uc.Key = Keyboard.Modifiers.ToString() + " + " + e.Key.ToString();
                        this.Close();
                        return;
                    }
                }
                // Allowed keys reach here with no modifier or any other modifier state, so
                // Ctrl+Shift+A yields just "A".
                if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key >= Key.A && e.Key <= Key.Z))
                {
                    uc.Key = e.Key.ToString();
                    this.Close();
                }
                else
                {
                    // Other keys, such as F1 or a lone modifier, clear the text but keep the
                    // window open for another try.
                    uc.Key = "";
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Like the close handler above, this closes without changing uc.Key.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
