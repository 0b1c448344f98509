// Stand-in for DynamicDataDisplay's PointsGraphBase: a graph on a ChartPlotter, drawn from the
// points of its DataSource.
using System;
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public abstract class PointsGraphBase : FrameworkElement
    {
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register(nameof(DataSource), typeof(IPointDataSource), typeof(PointsGraphBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public IPointDataSource DataSource
        {
            get { return (IPointDataSource)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        internal ChartPlotter Plotter { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Plotter != null && DataSource != null)
            {
                Draw(drawingContext, Plotter.ToScreen());
            }
        }

        /// <summary>Draws the source's points, placed on screen by toScreen.</summary>
        private protected abstract void Draw(DrawingContext drawingContext, Func<Point, Point> toScreen);
    }
}
