using System;

namespace OBRETIX.Core.TO.Chart
{
    /// <summary>
    /// One candle of a runner's price chart. It opens at the given price, and every later price
    /// written to CloseOdd becomes its close and widens its high and low.
    /// </summary>
    public class Candlestick
    {
        public Candlestick(DateTime date, double open)
        {
            Date = date;
            Open = open;
            High = open;
            Low = open;
            Close = open;
        }

        public DateTime Date { get; set; }

        public long Ticks => Date.Ticks;

        public double Open { get; set; }

        public double High { get; set; }

        public double Low { get; set; }

        public double Close { get; set; }

        public double CloseOdd
        {
            get { return Close; }
            set
            {
                Close = value;
                High = Math.Max(High, value);
                Low = Math.Min(Low, value);
            }
        }
    }
}
