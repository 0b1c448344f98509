/*
 * Pairs a long tick count with a double value. The constructor sets both, and both stay writable
 * through their properties.
 */
namespace OBRETIX.Core.TO
{
    public class Volume
    {
        private long ticks;

        public long Ticks
        {
            get { return ticks; }
            set { ticks = value; }
        }

        private double value;

        public double Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public Volume(long ticks, double value)
        {
            this.ticks = ticks;
            this.value = value;
        }

    }
}
