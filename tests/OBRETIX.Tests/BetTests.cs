/*
 * Checks that a Bet's shown stake, winnings and odds depend on its side, for a bet at odds 3.5
 * with amounts of 10.
 */
using System.Globalization;
using System.Threading;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core.TO;
using Xunit;

namespace OBRETIX.Tests
{
    public class BetTests
    {
        public BetTests()
        {
            // Fixes the culture so formatted amounts use a dot separator, as "3.50" expects, on
            // any machine.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void ALayRisksTheLiabilityAndWinsTheStake()
        {
            var bet = new Bet("1", 1, "e", "1.1", 10, "Home", "0", Side.LAY, 3.5, 10);

            // At odds 3.5 the lay liability is 10 × (3.5 − 1) = 25.
            Assert.Equal("25.00", bet.TotalStake);
            Assert.Equal("10.00", bet.PotencialWinnings);
            Assert.Equal("3.50", bet.OddText);
        }

        [Fact]
        public void ABackRisksTheStakeAndWinsTheProfit()
        {
            var bet = new Bet("1", 1, "e", "1.1", 10, "Home", "0", Side.BACK, 3.5, 10);

            Assert.Equal("10.00", bet.TotalStake);
            // The back profit is 10 × (3.5 − 1) = 25.
            Assert.Equal("25.00", bet.PotencialWinnings);
            Assert.Equal(10, bet.Responsability);
            bet.IsLine = true;
            // Marking it a line bet changes the winnings from 25 to 10.
            Assert.Equal("10.00", bet.PotencialWinnings);
        }
    }
}
