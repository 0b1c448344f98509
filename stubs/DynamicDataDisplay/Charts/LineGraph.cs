// Stand-in for DynamicDataDisplay's LineGraph: its source's points joined by straight lines.
using System;
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class LineGraph : PointsGraphBase
    {
        public Brush Stroke { get; set; } = Brushes.Black;

        public double StrokeThickness { get; set; } = 1;

        private protected override void Draw(DrawingContext drawingContext, Func<Point, Point> toScreen)
        {
            var pen = new Pen(Stroke, StrokeThickness);
            Point? previous = null;
            foreach (Point point in DataSource.GetPoints(null))
            {
                Point screen = toScreen(point);
                if (previous != null)
                {
                    drawingContext.DrawLine(pen, previous.Value, screen);
                }

                previous = screen;
            }
        }
    }
}
