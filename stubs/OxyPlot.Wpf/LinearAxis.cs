// Stand-in for OxyPlot.Wpf's LinearAxis: where it sits (Position, OxyPlot.Core's AxisPosition) and
// the range its Plot shows along it. Minimum and Maximum start unset (NaN): the plot then follows
// the data.
using System.Windows;
using OxyPlot.Axes;

namespace OxyPlot.Wpf
{
    public class LinearAxis : FrameworkElement, IPlotPart
    {
        private AxisPosition position;
        private double minimum = double.NaN;
        private double maximum = double.NaN;

        Plot IPlotPart.Owner { get; set; }

        public AxisPosition Position
        {
            get { return position; }
            set { position = value; Redraw(); }
        }

        public double Minimum
        {
            get { return minimum; }
            set { minimum = value; Redraw(); }
        }

        public double Maximum
        {
            get { return maximum; }
            set { maximum = value; Redraw(); }
        }

        private void Redraw()
        {
            ((IPlotPart)this).Owner?.InvalidateVisual();
        }
    }
}
