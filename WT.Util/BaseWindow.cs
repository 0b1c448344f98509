using System.Windows;

namespace WT.Util
{
    /// <summary>
    /// The base of the app's windows, so that XAML can name them as util:BaseWindow.
    /// </summary>
    public class BaseWindow : Window
    {
    }
}
