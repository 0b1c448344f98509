// Stand-in for DynamicDataDisplay's CandleStickPointMarker: the properties a candle is drawn from
// (open, high, low, candle width and chart type), which a data source maps its items onto.
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
    public class CandleStickPointMarker : DependencyObject
    {
        public static readonly DependencyProperty OpenProperty = DependencyProperty.Register("Open", typeof(double), typeof(CandleStickPointMarker));

        public static readonly DependencyProperty HighProperty = DependencyProperty.Register("High", typeof(double), typeof(CandleStickPointMarker));

        public static readonly DependencyProperty LowProperty = DependencyProperty.Register("Low", typeof(double), typeof(CandleStickPointMarker));

        public static readonly DependencyProperty CandelstickWidthProperty = DependencyProperty.Register("CandelstickWidth", typeof(double), typeof(CandleStickPointMarker));

        public static readonly DependencyProperty ChartTypeProperty = DependencyProperty.Register("ChartType", typeof(string), typeof(CandleStickPointMarker));
    }
}
