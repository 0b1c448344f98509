// Stand-in for DynamicDataDisplay's CandleStickPointMarker: the properties a candle is drawn from
// (open, high, low, candle width and chart type), which a data source maps its items onto, and
// the drawing of one: a line from high to low with a body from open to close ("Candlestick"), or
// else open and close ticks, green when it closes at or above its open and red below.
using System;
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
    public class CandleStickPointMarker : DependencyObject
    {
        public static readonly DependencyProperty OpenProperty = DependencyProperty.Register("Open", typeof(double), typeof(CandleStickPointMarker));

        public static readonly DependencyProperty HighProperty = DependencyProperty.Register("High", typeof(double), typeof(CandleStickPointMarker));

        public static readonly DependencyProperty LowProperty = DependencyProperty.Register("Low", typeof(double), typeof(CandleStickPointMarker));

        public static readonly DependencyProperty CandelstickWidthProperty = DependencyProperty.Register("CandelstickWidth", typeof(double), typeof(CandleStickPointMarker));

        public static readonly DependencyProperty ChartTypeProperty = DependencyProperty.Register("ChartType", typeof(string), typeof(CandleStickPointMarker));

        /// <summary>Draws the candle whose close is point, placed on screen by toScreen; the width is in pixels.</summary>
        internal void Render(DrawingContext drawingContext, Point point, Func<Point, Point> toScreen)
        {
            Point open = toScreen(new Point(point.X, (double)GetValue(OpenProperty)));
            Point close = toScreen(point);
            double half = (double)GetValue(CandelstickWidthProperty) / 2;
            var pen = new Pen(close.Y <= open.Y ? Brushes.Green : Brushes.Red, 1);

            drawingContext.DrawLine(pen, toScreen(new Point(point.X, (double)GetValue(HighProperty))), toScreen(new Point(point.X, (double)GetValue(LowProperty))));
            if ((string)GetValue(ChartTypeProperty) == "Candlestick")
            {
                drawingContext.DrawRectangle(pen.Brush, pen, new Rect(new Point(open.X - half, open.Y), new Point(close.X + half, close.Y)));
            }
            else
            {
                drawingContext.DrawLine(pen, new Point(open.X - half, open.Y), open);
                drawingContext.DrawLine(pen, close, new Point(close.X + half, close.Y));
            }
        }
    }
}
