// Stand-in for DynamicDataDisplay's ChartPlotter: a plot area showing the data rectangle set on
// its Viewport (or, until one is set, the bounds of its graphs' points), with an optional vertical
// axis at its left, the elements put in Children (graphs and lines, its XAML content) drawn over
// it, and a default context menu.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Research.DynamicDataDisplay.Charts;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]
[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay.Charts")]
[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay.PointMarkers")]

namespace Microsoft.Research.DynamicDataDisplay
{
    [ContentProperty(nameof(Children))]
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
            return ToScreen()(new Point(0, value)).Y;
        }

        /// <summary>Places data points in the plot area, by the data rectangle visible now.</summary>
        internal Func<Point, Point> ToScreen()
        {
            DataRect visible = Viewport.Visible;
            return point => new Point((point.X - visible.XMin) / visible.Width * surface.ActualWidth, surface.ActualHeight - (point.Y - visible.YMin) / visible.Height * surface.ActualHeight);
        }

        /// <summary>The rectangle around the graphs' points (values that are not numbers left out), or the unit square.</summary>
        internal DataRect DataBounds()
        {
            var points = Children.OfType<PointsGraphBase>().Where(graph => graph.DataSource != null).SelectMany(graph => graph.DataSource.GetPoints(null)).Where(point => !double.IsNaN(point.Y)).ToList();
            if (points.Count == 0)
            {
                return new DataRect(0, 0, 1, 1);
            }

            double xMin = points.Min(point => point.X);
            double yMin = points.Min(point => point.Y);
            return new DataRect(xMin, yMin, points.Max(point => point.X) - xMin, points.Max(point => point.Y) - yMin);
        }

        internal double SurfaceWidth
        {
            get { return surface.ActualWidth; }
        }

        internal void Refresh()
        {
            foreach (var child in Children)
            {
                child.InvalidateVisual();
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
                else if (child is PointsGraphBase graph)
                {
                    graph.Plotter = this;
                }

                surface.Children.Add(child);
            }
        }
    }
}
