using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OBRETIX.BetfairAPI.TO;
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

        private static Condition Price(int selIndex, double minOdd, double maxOdd, bool isAfterStart = false, int minutes = 0)
        {
            return new Condition("Price", "Match Odds", selIndex, minOdd, maxOdd, 1000, false, isAfterStart, minutes, false, false, false, false, -1);
        }

        private static Condition Goals(int total)
        {
            return new Condition(-1, 0, "MATCH_ODDS", 0, -1, 0, 0, -1, total, -1, -1, -1, -1, -1, -1, -1, "", 0, -1, 0, 0, Conditions.GoalsScoredTotal, "Goals", 1);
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

            Assert.True(Price(-1, 0, 0, true, 20).Holds(catalogue, book, score));
            Assert.False(Price(-1, 0, 0, true, 40).Holds(catalogue, book, score));
        }

        [Fact]
        public async Task AGoalsConditionReadsTheLiveScore()
        {
            var (catalogue, book, score) = await Market("1.300000003");

            Assert.True(Goals(1).Holds(catalogue, book, score));
            Assert.False(Goals(2).Holds(catalogue, book, score));
        }

        [Fact]
        public async Task ASimpleAlertsPreLiveMarketAndGoalsHoldTogetherInPlay()
        {
            var (catalogue, book, score) = await Market("1.300000003");
            var alert = new Filter { IsAlert = true };
            alert.Conditions.Add(new Condition(-1, 0, "MATCH_ODDS", 1000, -1, 0, 0, -1, -1, -1, -1, -1, -1, -1, -1, -1, "", 0, -1, 0, 0, Conditions.MarketPreLive, "Pre-live", 1));
            alert.Conditions.Add(Goals(1));

            Assert.True(alert.IsMetBy(catalogue, book, score));
        }

        [Fact]
        public async Task AnAlertJudgesAMarketOnlyByTheConditionsOnItsType()
        {
            var (catalogue, book, score) = await Market("1.300000003");
            var alert = new Filter { IsAlert = true };
            alert.Conditions.Add(Goals(1));

            Assert.True(alert.IsMetBy(catalogue, book, score));
            alert.Conditions.Add(new Condition("Goals line", "OVER_UNDER_25", -1, 0, 0, 0, false, false, 0, false, true, false, false, -1));
            Assert.True(alert.IsMetBy(catalogue, book, score));
            Assert.False(alert.Keeps(new MarketCatalogue { MarketName = "Correct Score", Description = new MarketDescription { MarketType = "CORRECT_SCORE" } }));
        }
    }
}
