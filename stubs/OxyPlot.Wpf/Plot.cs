// Stand-in for OxyPlot.Wpf's Plot control: it holds its axes and line series and draws each series
// as a polyline scaled to the axes' limits (an unset limit follows the data). Axes and series are
// its logical children, so a series bound with {Binding} sees the plot's DataContext.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using OxyPlot.Axes;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class Plot : FrameworkElement
    {
        private static readonly IList<Color> StandardColors = new List<Color> { Colors.SteelBlue, Colors.OrangeRed, Colors.SeaGreen, Colors.Goldenrod, Colors.MediumPurple };

        private IList<Color> defaultColors;

        public Plot()
        {
            ClipToBounds = true;
            Axes = new ObservableCollection<LinearAxis>();
            Series = new ObservableCollection<LineSeries>();
            Axes.CollectionChanged += Parts_CollectionChanged;
            Series.CollectionChanged += Parts_CollectionChanged;
        }

        public ObservableCollection<LinearAxis> Axes { get; }

        public ObservableCollection<LineSeries> Series { get; }

        /// <summary>Colours given to the series in turn.</summary>
        public IList<Color> DefaultColors
        {
            get { return defaultColors; }
            set { defaultColors = value; InvalidateVisual(); }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return Axes.Cast<object>().Concat(Series).GetEnumerator(); }
        }

        private void Parts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (IPlotPart part in e.OldItems)
                {
                    part.Owner = null;
                    RemoveLogicalChild(part);
                }
            }

            if (e.NewItems != null)
            {
                foreach (IPlotPart part in e.NewItems)
                {
                    part.Owner = this;
                    AddLogicalChild(part);
                }
            }

            InvalidateVisual();
        }

        /// <summary>
        /// This stub draws only each series' line across the whole control, with none of the axes,
        /// labels, ticks, title, legend or margins that OxyPlot's Plot draws.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var lines = Series.Select(s => s.Points().ToList()).ToList();
            var points = lines.SelectMany(l => l).ToList();
            if (points.Count == 0 || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            var xAxis = Axes.FirstOrDefault(a => a.Position == AxisPosition.Bottom || a.Position == AxisPosition.Top);
            var yAxis = Axes.FirstOrDefault(a => a.Position == AxisPosition.Left || a.Position == AxisPosition.Right);
            // An unset limit takes the exact data extreme here, whereas OxyPlot also widens the
            // data range by the axis' MinimumPadding and MaximumPadding.
            double xMin = Limit(xAxis?.Minimum, points.Min(p => p.X));
            double xMax = Limit(xAxis?.Maximum, points.Max(p => p.X));
            double yMin = Limit(yAxis?.Minimum, points.Min(p => p.Y));
            double yMax = Limit(yAxis?.Maximum, points.Max(p => p.Y));
            double xRange = xMax > xMin ? xMax - xMin : 1;
            double yRange = yMax > yMin ? yMax - yMin : 1;

            var colors = DefaultColors != null && DefaultColors.Count > 0 ? DefaultColors : StandardColors;
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].Count < 2)
                {
                    continue;
                }

                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    var screen = lines[i].Select(p => new Point((p.X - xMin) / xRange * ActualWidth, ActualHeight - (p.Y - yMin) / yRange * ActualHeight)).ToList();
                    context.BeginFigure(screen[0], false, false);
                    context.PolyLineTo(screen.Skip(1).ToList(), true, false);
                }

                drawingContext.DrawGeometry(null, new Pen(new SolidColorBrush(colors[i % colors.Count]), Series[i].StrokeThickness), geometry);
            }
        }

        private static double Limit(double? axisLimit, double dataLimit)
        {
            return axisLimit.HasValue && !double.IsNaN(axisLimit.Value) ? axisLimit.Value : dataLimit;
        }
    }

    /// <summary>An axis or series of a Plot: a change to it redraws the plot.</summary>
    internal interface IPlotPart
    {
        Plot Owner { get; set; }
    }
}
