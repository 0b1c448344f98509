// Stand-in for DynamicDataDisplay's axis label provider: turns a tick value into its label text,
// through CustomFormatter when one is set.
using System;
using System.Globalization;

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes
{
    public class LabelProvider
    {
        public Func<LabelTickInfo, string> CustomFormatter { get; set; }

        internal string GetLabel(double tick)
        {
            return CustomFormatter != null ? CustomFormatter(new LabelTickInfo(tick)) : tick.ToString("0.##", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>The tick a label is asked for.</summary>
    public class LabelTickInfo
    {
        internal LabelTickInfo(double tick)
        {
            Tick = tick;
        }

        public double Tick { get; }
    }
}
