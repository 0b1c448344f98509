using System;

namespace OBRETIX.Core.TO
{
    /// <summary>
    /// One point of a runner's price history: the last traded price, the total matched so far
    /// and the best back and lay prices at that moment. The charts build candles from these.
    /// </summary>
    public class Pip
    {
        public Pip(double odd, double volume, double back, double lay)
        {
            Date = DateTime.Now;
            Odd = odd;
            Volume = volume;
            Back = back;
            Lay = lay;
        }

        public double Odd { get; set; }

        public double Volume { get; set; }

        public double Back { get; set; }

        public double Lay { get; set; }

        public DateTime Date { get; set; }
    }
}
