using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OBRETIX.BetfairAPI;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core.TO;
using Xunit;

namespace OBRETIX.Tests
{
    [Collection("StandInServer")]
    public class FilterTests
    {
        private readonly StandInServerFixture server;

        public FilterTests(StandInServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Only the visibility and the matched minimum vary; the maximum of double.MaxValue leaves
        /// the matched range open above.
        /// </summary>
        private static Filter Soccer(MarketVisibility visibility, double minMatched)
        {
            return new Filter("Soccer", new EventType("1", "Soccer"), new List<EventType>(), "MATCH_ODDS", 0, 1, 2, OddsVisibility.ALL,
                new MatchedRange(minMatched, double.MaxValue), visibility, true, true, false, false);
        }

        private async Task<IEnumerable<string>> Kept(Filter filter)
        {
            var client = server.NewClient();
            await client.Login("demo", "demo123");
            // Sorting the ids makes the comparison independent of the order the server returns
            // them in.
            return (await client.ListMarketCatalogue(filter.ToMarketFilter(), 50)).Where(filter.Keeps).Select(l => l.MarketId).OrderBy(l => l);
        }

        [Fact]
        public async Task AFilterKeepsItsSportsMarketsOfItsTypeAboveItsMatchedMinimum()
        {
            Assert.Equal(new[] { "1.300000001", "1.300000003" }, await Kept(Soccer(MarketVisibility.ALL, 0)));
            // Raising the minimum to 15000 drops 1.300000001, so that market's matched amount is
            // below 15000 and 1.300000003's is not.
            Assert.Equal(new[] { "1.300000003" }, await Kept(Soccer(MarketVisibility.ALL, 15000)));
        }

        [Fact]
        public async Task AFilterOfMarketsNotInPlayLeavesOutTheInPlayOnes()
        {
            // NOTINPLAY drops 1.300000003, which is therefore the in-play market of the pair.
            Assert.Equal(new[] { "1.300000001" }, await Kept(Soccer(MarketVisibility.NOTINPLAY, 0)));
        }
    }
}
