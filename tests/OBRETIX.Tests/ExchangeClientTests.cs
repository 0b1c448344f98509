using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OBRETIX.BetfairAPI;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using Xunit;

namespace OBRETIX.Tests
{
    /// <summary>
    /// ConditionTests uses the same collection, so both classes get one fixture instance, and xUnit
    /// runs the tests of a collection one at a time rather than in parallel.
    /// </summary>
    [Collection("StandInServer")]
    public class ExchangeClientTests
    {
        private readonly StandInServerFixture server;

        /// <summary>
        /// xUnit passes in the collection's shared fixture; the tests only read its client factory
        /// and address.
        /// </summary>
        public ExchangeClientTests(StandInServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// The defaults log in as the demo account, and code stays null for accounts without
        /// two-step verification. Asserting Success here makes a failed login stop the test at this
        /// point instead of at some later call.
        /// </summary>
        private async Task<ExchangeClient> SignedIn(string username = "demo", string password = "demo123", string code = null)
        {
            var client = server.NewClient();
            Assert.Equal(LoginStatus.Success, (await client.Login(username, password, code)).Status);
            return client;
        }

        [Fact]
        public async Task AWrongPasswordIsRefusedWithTheError()
        {
            // A refused password gives the Failed status and carries the server's error code in
            // Error.
            var result = await server.NewClient().Login("demo", "wrong");

            Assert.Equal(LoginStatus.Failed, result.Status);
            Assert.Equal("INVALID_USERNAME_OR_PASSWORD", result.Error);
        }

        [Fact]
        public async Task TheTwoStepAccountAsksForTheCodeAndRefusesAWrongOne()
        {
            var client = server.NewClient();

            // The first attempt has no code and is asked for one with no error. A wrong code keeps
            // that status but now carries TWO_STEP_CODE_INVALID. The same client then succeeds
            // with the right code, so a refused code does not block a retry.
            var asked = await client.Login("twostep", "secret");
            Assert.Equal(LoginStatus.TwoStepVerificationCodeRequired, asked.Status);
            Assert.Null(asked.Error);
            var wrong = await client.Login("twostep", "secret", "000000");
            Assert.Equal(LoginStatus.TwoStepVerificationCodeRequired, wrong.Status);
            Assert.Equal("TWO_STEP_CODE_INVALID", wrong.Error);
            Assert.Equal(LoginStatus.Success, (await client.Login("twostep", "secret", "123456")).Status);
        }

        [Fact]
        public async Task KeepAliveAfterLogoutFindsTheSessionGone()
        {
            var client = await SignedIn();

            // KeepAlive reports true while the session lives. After Logout the client's token is
            // cleared, and KeepAlive answers false instead of throwing.
            Assert.True(await client.KeepAlive());
            await client.Logout();
            Assert.Null(client.SessionToken);
            Assert.False(await client.KeepAlive());
        }

        [Fact]
        public async Task ACallWithoutASessionIsRefusedWithTheError()
        {
            // A client that never logged in throws InvalidOperationException, with the server's
            // error code as its message.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => server.NewClient().ListEventTypes(new MarketFilter()));

            Assert.Equal("INVALID_SESSION_INFORMATION", error.Message);
        }

        [Fact]
        public async Task TheSportsComeBack()
        {
            var client = await SignedIn();

            var sports = await client.ListEventTypes(new MarketFilter());
            // Assert.Equal compares sequences in order, so this also checks that the sports come
            // back ordered by id.
            Assert.Equal(new[] { "1", "2", "7" }, sports.Select(s => s.EventType.Id));
        }

        [Fact]
        public async Task ASportsCompetitionsAndMarketTypesComeBack()
        {
            var client = await SignedIn();
            var soccer = new MarketFilter { EventTypeIds = new List<string> { "1" } };

            var competitions = await client.ListCompetitions(soccer);
            // Competitions are sorted by name before comparing, so only the set of name and region
            // pairs is checked, not the server's order.
            Assert.Equal(new[] { ("English Premier League", "GB"), ("Primeira Liga", "PT") }, competitions.Select(c => (c.Competition.Name, c.CompetitionRegion)).OrderBy(c => c.Name));
            var marketTypes = await client.ListMarketTypes(soccer);
            Assert.Equal(new[] { "MATCH_ODDS", "OVER_UNDER_25" }, marketTypes.Select(t => t.MarketType).OrderBy(t => t));
        }

        [Fact]
        public async Task AMarketsCatalogueAndPricesComeBack()
        {
            var client = await SignedIn();

            // Assert.Single fails unless exactly one market matches the id, and it returns that
            // market; 10 is the most results asked for.
            var market = Assert.Single(await client.ListMarketCatalogue(new MarketFilter { MarketIds = new List<string> { "1.300000005" } }, 10));
            Assert.Equal("2m4f Hcap Chs", market.MarketName);
            Assert.Equal("WIN", market.Description.MarketType);
            Assert.Equal("Cheltenham", market.Event.Venue);
            Assert.Equal(4, market.Runners.Count);

            var book = Assert.Single(await client.ListMarketBook(new[] { market.MarketId }));
            Assert.Equal(MarketStatus.OPEN, book.Status);
            var runner = book.Runners.Single(r => r.SelectionId == market.Runners[0].SelectionId);
            // The best back price is the highest back in the ladder (3.45), and the best lay is
            // the lowest lay (3.5), one tick above it.
            Assert.Equal(3.45, runner.PriceLadder.Max(p => p.Back));
            Assert.Equal(3.5, runner.PriceLadder.Min(p => p.Lay));
            Assert.Equal(3.5, runner.TradeData.Value.TradeDataClass.LastPriceTraded);
            // Of the volume traded on this runner, 1150 was traded at the last traded price of
            // 3.5.
            Assert.Equal(1150, runner.TradeData.Value.TradeDataClass.TradedVolume.Single(v => v.Price == 3.5).Size);
        }

        [Fact]
        public async Task TheOrdersBuiltFromBetsAreMatchedAtThePriceWaitAwayFromItAndCancelledAreGone()
        {
            const string TennisOdds = "1.300000004";
            var client = await SignedIn();
            var bets = new List<Bet>
            {
                new Bet(string.Empty, 2, "31000003", TennisOdds, 7659748, "Carlos Alcaraz", "0", Side.BACK, 1.89, 10),
                new Bet(string.Empty, 2, "31000003", TennisOdds, 7659748, "Carlos Alcaraz", "0", Side.LAY, 1.8, 4)
            };
            // Only the back bet is made persistent; the lay keeps the bet's default type.
            bets[0].PersistenceType = PersistenceType.PERSIST;

            // The instructions are built in the order of bets, and the next line pairs
            // report.InstructionReports[i] with bets[i] by that same index.
            var report = await client.PlaceOrders(TennisOdds, bets.Select(OrderRules.Instruction).ToList());
            var orders = bets.Select((b, i) => OrderRules.Order(TennisOdds, b, report.InstructionReports[i].BetId, report.InstructionReports[i].SizeMatched, report.InstructionReports[i].AveragePriceMatched)).ToList();
            // The back at 1.89 is fully matched (0 remaining), while the lay at 1.8 stays
            // unmatched with all 4 remaining.
            Assert.Equal(new[] { 0d, 4d }, orders.Select(o => o.SizeRemaining));
            Assert.Equal(1.89, orders[0].AveragePriceMatched);

            // Once the unmatched lay is cancelled, only the matched back is still listed, and it
            // keeps the PERSIST type set on it.
            await client.CancelOrders(TennisOdds, new[] { orders[1].BetId });
            var listed = Assert.Single(await client.ListCurrentOrders(new[] { TennisOdds }));
            Assert.Equal((orders[0].BetId, PersistenceType.PERSIST), (listed.BetId, listed.PersistenceType));
        }

        [Fact]
        public async Task AReplacementCancelsTheBetItReplacesAndIsThenCancelledByItsOwnId()
        {
            const string OverUnder = "1.300000002";
            var client = await SignedIn();
            var bet = new Bet(string.Empty, 1, "31000001", OverUnder, 47972, "Under 2.5 Goals", "0", Side.BACK, 3.0, 5);
            // The original bet gets its server id here, so the replacement below can point to it
            // through NewBetId.
            bet.Id = (await client.PlaceOrders(OverUnder, new[] { OrderRules.Instruction(bet) })).InstructionReports[0].BetId;

            // As the bets panel replaces a bet at a new price: no id of its own yet.
            var replacement = new Bet(string.Empty, 1, "31000001", OverUnder, 47972, "Under 2.5 Goals", "0", Side.BACK, 3.2, 5) { NewBetId = bet.Id };
            // Before it is placed, the replacement has no Id of its own, so CancelId gives the
            // replaced bet's id and this call cancels the original.
            Assert.Equal("SUCCESS", (await client.CancelOrders(OverUnder, new[] { OrderRules.CancelId(replacement) })).Status);
            replacement.Id = (await client.PlaceOrders(OverUnder, new[] { OrderRules.Instruction(replacement) })).InstructionReports[0].BetId;
            // Now that it has its own Id, CancelId targets the replacement itself; the empty order
            // list confirms both bets are gone.
            Assert.Equal("SUCCESS", (await client.CancelOrders(OverUnder, new[] { OrderRules.CancelId(replacement) })).Status);
            Assert.Empty(await client.ListCurrentOrders(new[] { OverUnder }));
        }

        [Fact]
        public async Task TheAccountGivesItsDetailsAndFunds()
        {
            // This is the two-step account, so the code must be passed for SignedIn to succeed.
            var client = await SignedIn("twostep", "secret", "123456");

            var details = await client.GetAccountDetails();
            Assert.Equal("twostep@example.com", details.Email);
            Assert.Equal("EUR", details.CurrencyCode);
            Assert.Equal(500, (await client.GetAccountFunds()).AvailableToBetBalance);
        }
    }
}
