using System.Windows;

namespace OBRETIX.WPFApp.Util
{
    public static class WindowHelpers
    {
        /// <summary>
        /// The screen that holds most of the window's bounds (the nearest one when it is on none),
        /// so it can be asked before the window is shown.
        /// </summary>
        public static System.Windows.Forms.Screen CurrentScreen(Window window)
        {
            return System.Windows.Forms.Screen.FromRectangle(new System.Drawing.Rectangle((int)window.Left, (int)window.Top, (int)window.Width, (int)window.Height));
        }
    }
}
