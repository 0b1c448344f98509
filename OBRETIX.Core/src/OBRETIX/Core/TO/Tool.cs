using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace OBRETIX.Core.TO
{
    /// <summary>
    /// The exchange's price ladder (1.01 to 1000 in its fixed increments) and the helpers that
    /// move along it, snap a typed price onto it and print a price.
    /// </summary>
    public static class Tool
    {
        // Upper bound of each price band and the increment used inside it.
        private static readonly double[,] bands =
        {
            { 2, 0.01 }, { 3, 0.02 }, { 4, 0.05 }, { 6, 0.1 }, { 10, 0.2 },
            { 20, 0.5 }, { 30, 1 }, { 50, 2 }, { 100, 5 }, { 1000, 10 }
        };

        public static readonly IList<double> BetfairOdds = BuildOdds();

        public static readonly IList<double> InvertedBetfairOdds = BetfairOdds.Reverse().ToList().AsReadOnly();

        private static IList<double> BuildOdds()
        {
            var odds = new List<double>();
            var odd = 1.01;
            for (int band = 0; band < bands.GetLength(0); band++)
            {
                while (odd < bands[band, 0])
                {
                    odds.Add(odd);
                    odd = Math.Round(odd + bands[band, 1], 2);
                }
            }
            odds.Add(1000);
            return odds.AsReadOnly();
        }

        /// <summary>
        /// Index of the price on the ladder, or -1 when the price is not a ladder price.
        /// </summary>
        public static int GetOddIndex(double odd)
        {
            return BetfairOdds.IndexOf(Math.Round(odd, 2));
        }

        /// <summary>
        /// The ladder price nearest to the given one; prices outside the ladder give its ends.
        /// </summary>
        public static double GetRealOdd(this double odd)
        {
            if (odd <= BetfairOdds[0])
                return BetfairOdds[0];
            if (odd >= BetfairOdds[BetfairOdds.Count - 1])
                return BetfairOdds[BetfairOdds.Count - 1];

            int upper = 1;
            while (BetfairOdds[upper] < odd)
                upper++;
            var lower = BetfairOdds[upper - 1];
            return odd - lower < BetfairOdds[upper] - odd ? lower : BetfairOdds[upper];
        }

        /// <summary>
        /// The price the given number of ticks above (positive) or below (negative) the given
        /// one, stopping at the ends of the ladder. A price off the ladder is first snapped to it.
        /// </summary>
        public static double GetOdd(double odd, int ticks)
        {
            var index = GetOddIndex(odd.GetRealOdd()) + ticks;
            return BetfairOdds[Math.Max(0, Math.Min(BetfairOdds.Count - 1, index))];
        }

        public static string OddText(double odd)
        {
            return odd.ToString(odd < 10 ? "0.00" : odd < 100 ? "0.0" : "0", CultureInfo.InvariantCulture);
        }

        public static string OddText(double? odd)
        {
            return odd != null ? OddText(odd.Value) : string.Empty;
        }

        private static readonly Regex imperialDistance = new Regex(@"^(?:(\d)m)?(?:(\d{1,2})f)?$");
        private static readonly Regex metricDistance = new Regex(@"^(\d{3,4})m$");

        /// <summary>
        /// The expected running time, in seconds, of a horse race over the distance written in
        /// the token ("5f", "1m2f", "2m", or metres in steps of 100 such as "1600m"); 0 when the
        /// token is not such a distance.
        /// </summary>
        public static int HasHorseRacingTime(this string distance)
        {
            if (string.IsNullOrWhiteSpace(distance))
                return 0;

            distance = distance.Trim().ToLowerInvariant();
            double metres = 0;

            var metric = metricDistance.Match(distance);
            var imperial = imperialDistance.Match(distance);
            if (metric.Success)
            {
                var value = int.Parse(metric.Groups[1].Value);
                if (value >= 800 && value <= 7000 && value % 100 == 0)
                    metres = value;
            }
            else if (imperial.Success && distance.Length > 0)
            {
                var miles = imperial.Groups[1].Success ? int.Parse(imperial.Groups[1].Value) : 0;
                var furlongs = imperial.Groups[2].Success ? int.Parse(imperial.Groups[2].Value) : 0;
                metres = (miles * 8 + furlongs) * 201.168;
            }

            // About 16 metres a second over the course, plus the start.
            return metres > 0 ? (int)Math.Round(metres / 16 + 5) : 0;
        }
    }
}
