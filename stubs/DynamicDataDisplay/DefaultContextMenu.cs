// Stand-in for DynamicDataDisplay's DefaultContextMenu: the menu a ChartPlotter opens on right
// click. Its one static item copies the plotter's picture to the clipboard.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class DefaultContextMenu
    {
        internal DefaultContextMenu(ChartPlotter plotter)
        {
            var copy = new MenuItem { Header = "Copy to clipboard" };
            copy.Click += (sender, e) =>
            {
                var picture = new RenderTargetBitmap((int)plotter.ActualWidth, (int)plotter.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                picture.Render(plotter);
                Clipboard.SetImage(picture);
            };
            StaticMenuItems = new ObservableCollection<object> { copy };
            plotter.ContextMenu = new ContextMenu { ItemsSource = StaticMenuItems };
        }

        public ObservableCollection<object> StaticMenuItems { get; }
    }
}
