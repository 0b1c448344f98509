// Stand-in for DynamicDataDisplay's ChartPlotter: a plot area showing the data rectangle set on
// its Viewport, with an optional vertical axis at its left, the elements put in Children (lines)
// drawn over it, and a default context menu.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Research.DynamicDataDisplay.Charts;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]
[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay.Charts")]

namespace Microsoft.Research.DynamicDataDisplay
{
    public class ChartPlotter : ContentControl
    {
        private readonly Grid layout = new Grid();
        private readonly Canvas surface = new Canvas { ClipToBounds = true };
        private VerticalAxis verticalAxis;

        public ChartPlotter()
        {
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layout.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(surface, 1);
            layout.Children.Add(surface);
            Content = layout;

            Viewport = new Viewport2D(this);
            Children = new ObservableCollection<UIElement>();
            Children.CollectionChanged += Children_CollectionChanged;
            DefaultContextMenu = new DefaultContextMenu(this);
            surface.SizeChanged += (sender, e) => Refresh();
        }

        public Viewport2D Viewport { get; }

        public ObservableCollection<UIElement> Children { get; }

        public DefaultContextMenu DefaultContextMenu { get; }

        public VerticalAxis VerticalAxis
        {
            get { return verticalAxis; }
            set
            {
                if (verticalAxis != null)
                {
                    layout.Children.Remove(verticalAxis);
                }

                verticalAxis = value;
                if (value != null)
                {
                    value.Plotter = this;
                    layout.Children.Add(value);
                }
            }
        }

        /// <summary>The height on screen of a value, in the plot area.</summary>
        internal double ToScreenY(double value)
        {
            DataRect visible = Viewport.Visible;
            return surface.ActualHeight - (value - visible.YMin) / visible.Height * surface.ActualHeight;
        }

        internal double SurfaceWidth
        {
            get { return surface.ActualWidth; }
        }

        internal void Refresh()
        {
            foreach (var line in Children.OfType<HorizontalLine>())
            {
                line.InvalidateVisual();
            }

            verticalAxis?.InvalidateVisual();
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            surface.Children.Clear();
            foreach (var child in Children)
            {
                if (child is HorizontalLine line)
                {
                    line.Plotter = this;
                }

                surface.Children.Add(child);
            }
        }
    }
}
