// Stand-in for DynamicDataDisplay's VerticalAxis: the value scale at the left of a ChartPlotter,
// five evenly spaced ticks over the visible height, each labelled by its LabelProvider.
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class VerticalAxis : FrameworkElement
    {
        private const int TickCount = 5;

        public VerticalAxis()
        {
            Width = 45;
            LabelProvider = new LabelProvider();
        }

        public LabelProvider LabelProvider { get; }

        internal ChartPlotter Plotter { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Plotter == null)
            {
                return;
            }

            DataRect visible = Plotter.Viewport.Visible;
            // Ticks are always five, evenly spaced and unrounded (0 to 10 gives 0, 2.5, 5, 7.5,
            // 10), whereas DynamicDataDisplay's axis picks round tick values.
            for (int i = 0; i < TickCount; i++)
            {
                double tick = visible.YMin + visible.Height * i / (TickCount - 1);
                double y = Plotter.ToScreenY(tick);
                var text = new FormattedText(LabelProvider.GetLabel(tick), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                drawingContext.DrawText(text, new Point(ActualWidth - text.Width - 4, y - text.Height / 2));
                drawingContext.DrawLine(new Pen(Brushes.Black, 1), new Point(ActualWidth - 3, y), new Point(ActualWidth, y));
            }
        }
    }
}
