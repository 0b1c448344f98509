using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core.Enumerations;
using OBRETIX.Core.Services;
using OBRETIX.Core.TO;
using OBRETIX.Core.TO.Alerts;
using Xunit;

namespace OBRETIX.Tests
{
    [Collection("StandInServer")]
    public class ConditionTests
    {
        private readonly StandInServerFixture server;

        public ConditionTests(StandInServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// The catalogue and prices of the market, with the live score of its event if any.
        /// </summary>
        private async Task<(MarketCatalogue, MarketBook, Score)> Market(string marketId)
        {
            var client = server.NewClient();
            await client.Login("demo", "demo123");
            var catalogue = Assert.Single(await client.ListMarketCatalogue(new MarketFilter { MarketIds = new List<string> { marketId } }, 1));
            var book = Assert.Single(await client.ListMarketBook(new[] { marketId }));
            var score = (await new ServicesClient(server.Url + "services/").GetScores()).FirstOrDefault(l => l.EventId == catalogue.Event.Id);
            return (catalogue, book, score);
        }

        private static Condition Price(int selIndex, double minOdd, double maxOdd, bool isAfterStart = false, int minutes = 0, string marketType = "Match Odds")
        {
            return new Condition("Price", marketType, selIndex, minOdd, maxOdd, 1000, false, isAfterStart, minutes, false, false, false, false, -1);
        }

        /// <summary>
        /// A soccer condition of the kind, every list position at the index (a MarketLive one on the
        /// match odds, with no runner's price).
        /// </summary>
        private static Condition Soccer(Conditions kind, int index)
        {
            return new Condition(index, 10, "MATCH_ODDS", 0, -1, 0, 0, index, index, index, index, index, index, index, index, index, "MATCH_ODDS", 0, -1, 0, 0, kind, kind.ToString(), 1);
        }

        [Fact]
        public async Task APriceConditionHoldsWhenTheRunnerIsPricedInItsRange()
        {
            var (catalogue, book, score) = await Market("1.300000004");

            Assert.True(Price(0, 1.8, 2.0).Holds(catalogue, book, score));
            Assert.False(Price(1, 1.8, 2.0).Holds(catalogue, book, score));
        }

        [Fact]
        public async Task AfterTheStartHoldsOnlyOnceTheMarketIsInPlayLongEnough()
        {
            var (catalogue, book, score) = await Market("1.300000003");

            Assert.True(Price(-1, 1.01, 1000, true, 20).Holds(catalogue, book, score));
            Assert.False(Price(-1, 1.01, 1000, true, 40).Holds(catalogue, book, score));
        }

        [Fact]
        public async Task TheSoccerKindsReadTheLiveMatch()
        {
            // Benfica v Porto, 1 - 0 at 32' with Benfica the favourite, and incidents set here by hand
            // (not read from the stand-in): Benfica's goal, then Porto's second yellow card.
            var (catalogue, book, score) = await Market("1.300000003");
            score.Incidents = new List<(CodeEventSoccer, bool)> { (CodeEventSoccer.Goal, true), (CodeEventSoccer.SecondYellowCard, false) };

            foreach (var (kind, meets, fails) in new[] { (Conditions.GoalsScoredTotal, 1, 2), (Conditions.MinutesMatchLive, 30, 40), (Conditions.MarketLive, 30, 40), (Conditions.GoalsScoredFirst, 0, 1),
                (Conditions.RedCards, 1, 0), (Conditions.FavoriteResult, 0, 1) })
            {
                Assert.True(Soccer(kind, meets).Holds(catalogue, book, score));
                Assert.False(Soccer(kind, fails).Holds(catalogue, book, score));
            }
            score.Incidents.Insert(0, (CodeEventSoccer.OwnGoal, false));
            Assert.True(Soccer(Conditions.GoalsScoredFirst, 0).Holds(catalogue, book, score));
            // A side that isn't chosen (-1) holds for neither side, here Porto's first goal and red card.
            score.Incidents.Insert(0, (CodeEventSoccer.Goal, false));
            Assert.False(Soccer(Conditions.GoalsScoredFirst, -1).Holds(catalogue, book, score));
            Assert.False(Soccer(Conditions.RedCards, -1).Holds(catalogue, book, score));
        }

        [Fact]
        public async Task AnAnyRunnerConditionHoldsWhenSomeRunnerIsPricedInItsRange()
        {
            var (catalogue, book, score) = await Market("1.300000004");

            Assert.True(Price(-1, 2.0, 2.2).Holds(catalogue, book, score));
            Assert.False(Price(-1, 2.2, 3.0).Holds(catalogue, book, score));
        }

        /// <summary>
        /// The markets that the alert marks, as RefreshFilter judges them: each with its event's markets.
        /// </summary>
        private async Task<IEnumerable<string>> Marked(Filter alert)
        {
            var client = server.NewClient();
            await client.Login("demo", "demo123");
            var markets = (await client.ListMarketCatalogue(alert.ToMarketFilter(), 50)).Where(alert.Keeps).ToList();
            var books = await client.ListMarketBook(markets.Select(l => l.MarketId));
            return markets.Where(m => alert.IsMetBy(m, markets.Where(l => l.Event.Id == m.Event.Id).ToList(), books, null)).Select(l => l.MarketId).OrderBy(l => l).ToList();
        }

        [Fact]
        public async Task AnAlertHoldsOnAnEventWhenEachConditionHoldsOnTheEventsMarketOfItsType()
        {
            var alert = new Filter { IsAlert = true, EventType = new EventType("1", "Soccer") };
            alert.Conditions.Add(Soccer(Conditions.FavoriteOdd, 0));
            alert.Conditions.Add(Price(1, 1.8, 1.9, marketType: "OVER_UNDER_25"));

            // Arsenal the favourite at 2.08 on the match odds, Over 2.5 at 1.83 on the goals line:
            // both markets of Arsenal v Chelsea; Benfica v Porto has no goals line.
            Assert.Equal(new[] { "1.300000001", "1.300000002" }, await Marked(alert));
            // Under 2.5 at 2.18 is out of the range, though Arsenal's 2.08 on the match odds is in it.
            alert.Conditions.Add(Price(0, 2.0, 2.1, marketType: "OVER_UNDER_25"));
            Assert.Empty(await Marked(alert));
        }

        [Fact]
        public async Task AnAlertOnAMeetingMarksOnlyTheRacesThatMeetIt()
        {
            // The closed race traded 860, less than the 1000 that the price condition asks for.
            var priced = new Filter { IsAlert = true, EventType = new EventType("7", "Horse Racing") };
            priced.Conditions.Add(Price(0, 3.0, 4.0, marketType: "WIN"));
            // A closed race has no prices: its winner trigger holds whatever the odds range.
            var won = new Filter { IsAlert = true, EventType = new EventType("7", "Horse Racing") };
            won.Conditions.Add(new Condition("Winner", "WIN", 0, 3.0, 4.0, 0, false, false, 0, false, true, true, false, 0));

            Assert.Equal(new[] { "1.300000005" }, await Marked(priced));
            Assert.Equal(new[] { "1.300000006" }, await Marked(won));
        }
    }
}
