/*
 * Checks Tool's betting price ladder and its horse-racing distance reading. The ladder cases cover
 * tick moves across price bands, clamping at both ends, snapping off-ladder prices and price text.
 */
using OBRETIX.Core.TO;
using Xunit;

namespace OBRETIX.Tests
{
    public class ToolTests
    {
        /// <summary>
        /// Each case crosses or sits in a different band: 1.99+1 reaches 2.0, above 2 steps are
        /// 0.02, above 4 they are 0.1, below 10 they are 0.2, and above 100 they are 10.
        /// </summary>
        [Theory]
        [InlineData(1.99, 1, 2.0)]
        [InlineData(2.0, 1, 2.02)]
        [InlineData(3.0, -1, 2.98)]
        [InlineData(4.0, 1, 4.1)]
        [InlineData(10.0, -1, 9.8)]
        [InlineData(100.0, 1, 110.0)]
        public void GetOddMovesByTicksAcrossThePriceBands(double odd, int ticks, double expected)
        {
            Assert.Equal(expected, Tool.GetOdd(odd, ticks));
        }

        [Fact]
        public void GetOddStopsAtTheEndsOfTheLadder()
        {
            Assert.Equal(1.01, Tool.GetOdd(1.02, -5));
            // Moves past either end stop at 1.01 or 1000.
            Assert.Equal(1000, Tool.GetOdd(990, 3));
            Assert.Equal(350, Tool.BetfairOdds.Count);
            // The inverted list starts at the top price.
            Assert.Equal(1000, Tool.InvertedBetfairOdds[0]);
        }

        [Fact]
        public void APriceOffTheLadderIsSnappedToTheNearestOne()
        {
            // An off-ladder price has no index, shown as -1.
            Assert.Equal(-1, Tool.GetOddIndex(2.01));
            Assert.Equal(2.02, Tool.GetRealOdd(2.013));
            Assert.Equal(2.0, Tool.GetRealOdd(2.009));
            // Prices below the ladder snap up to its lowest price, 1.01.
            Assert.Equal(1.01, Tool.GetRealOdd(0.5));
            Assert.Equal(4.1, Tool.GetOdd(4.04, 1));
            // Prices below some band show two decimals, as "2.50", while 15.5 shows one.
            Assert.Equal("2.50", Tool.OddText(2.5));
            Assert.Equal("15.5", Tool.OddText(15.5));
        }

        [Fact]
        public void HorseRacingTimeIsReadFromARaceDistance()
        {
            Assert.True("1m2f".HasHorseRacingTime() > "5f".HasHorseRacingTime());
            Assert.Equal("1m".HasHorseRacingTime(), Tool.HasHorseRacingTime("8f"));
            Assert.True(Tool.HasHorseRacingTime("1600m") > 0);
            // "1600m" gives a time but "1609m" gives 0, and text that is not a distance gives 0 as
            // well.
            Assert.Equal(0, Tool.HasHorseRacingTime("1609m"));
            Assert.Equal(0, Tool.HasHorseRacingTime("Hcap"));
        }
    }
}
