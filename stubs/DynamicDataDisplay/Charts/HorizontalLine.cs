// Stand-in for DynamicDataDisplay's HorizontalLine: a line across a ChartPlotter at the data
// height Value.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class HorizontalLine : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(HorizontalLine), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(HorizontalLine), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register(nameof(StrokeThickness), typeof(double), typeof(HorizontalLine), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public HorizontalLine()
        {
        }

        public HorizontalLine(double value)
        {
            Value = value;
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        internal ChartPlotter Plotter { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Plotter == null)
            {
                return;
            }

            double y = Plotter.ToScreenY(Value);
            drawingContext.DrawLine(new Pen(Stroke, StrokeThickness), new Point(0, y), new Point(Plotter.SurfaceWidth, y));
        }
    }
}
