using System;

namespace OBRETIX.Core.TO
{
    /// <summary>
    /// The bounds of the total matched on a market that a filter accepts.
    /// </summary>
    [Serializable]
    public class MatchedRange
    {
        public MatchedRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }

        public double Max { get; set; }
    }
}
