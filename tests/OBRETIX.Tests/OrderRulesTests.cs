/*
 * Exercises OrderRules and Tool on bets in one tennis match-odds market. The tests cover cash-out
 * hedging to an even profit, a practice order being settled against moving prices, the level
 * value, fill-or-kill deadlines, and a backed bet's tick-offset exit and trailing stop. Each test
 * builds its bets with NewBet and calls the static rules directly, with no server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using Xunit;

namespace OBRETIX.Tests
{
    public class OrderRulesTests
    {
        private const string TennisOdds = "1.300000004";

        /// <summary>
        /// Market, event and runner name are fixed, so the bets differ only by selection, side, odd
        /// and stake.
        /// </summary>
        private static Bet NewBet(long selectionId, Side side, double odd, double stake)
        {
            return new Bet(string.Empty, 2, "31000003", TennisOdds, selectionId, "Runner", "0", side, odd, stake);
        }

        [Fact]
        public void TheCashOutBetsLeaveTheSameProfitWhicheverRunnerWins()
        {
            var runners = new List<List<Bet>>
            {
                new List<Bet> { NewBet(1, Side.BACK, 2.5, 10), NewBet(1, Side.LAY, 2.2, 4) },
                new List<Bet> { NewBet(2, Side.LAY, 3.6, 5) },
                new List<Bet> { NewBet(3, Side.BACK, 4, 6) }
            };
            // Each row holds the two prices passed to Hedge for the runner at the same index in
            // runners.
            double?[,] prices = { { 2.1, 2.12 }, { 3.8, 3.85 }, { 4.5, 4.6 } };

            for (int i = 0; i < runners.Count; i++)
            {
                var hedge = OrderRules.Hedge(runners[i], prices[i, 0], prices[i, 1], 1);
                // A back hedge must be priced one tick below the row's first price and a lay hedge
                // one tick above its second.
                Assert.Equal(hedge.IsBack ? Tool.GetOdd(prices[i, 0].Value, -1) : Tool.GetOdd(prices[i, 1].Value, 1), hedge.Odd);
                runners[i].Add(hedge);
            }

            var outcomes = runners.Select(OrderRules.Outcomes).ToList();
            // Entry k is the total if runner k wins: its Win plus the Lose of every other runner.
            var ifWins = outcomes.Select((o, k) => o.Win + outcomes.Where((_, i) => i != k).Sum(l => l.Lose)).ToList();
            Assert.All(ifWins, p => Assert.Equal(ifWins[0], p, 0.05));
            // Once every runner is hedged, runner 0 needs no further hedge, so Hedge gives null.
            Assert.Null(OrderRules.Hedge(runners[0], 2.1, 2.12, 1));
        }

        [Fact]
        public void APracticeOrderIsMatchedInFullAtTheBestPriceOnceTheMarketReachesIt()
        {
            var order = OrderRules.Order(TennisOdds, NewBet(1, Side.LAY, 2.0, 10), "P1", 0, 0);

            // At 1.98/2.02 the lay at 2.0 stays unmatched; at 1.96/1.98 all 10 match, at 1.98
            // rather than the asked 2.0.
            OrderRules.Settle(order, 1.98, 2.02);
            Assert.Equal(10, order.SizeRemaining);
            OrderRules.Settle(order, 1.96, 1.98);
            Assert.Equal(0, order.SizeRemaining);
            Assert.Equal(10, order.SizeMatched);
            Assert.Equal(1.98, order.AveragePriceMatched);
        }

        [Fact]
        public void TheLevelIsTheProfitThatLevellingTheRunnerAtTheCurrentPricesLocksIn()
        {
            var backed = new List<Bet> { NewBet(1, Side.BACK, 3.0, 10) };
            var laid = new List<Bet> { NewBet(1, Side.LAY, 2.0, 10) };

            // Levelling lays 12 at 2.5 and leaves +2 either way; the lay is levelled by backing 8 at 2.5.
            Assert.Equal(2, OrderRules.Level(backed, 2.48, 2.5));
            Assert.Equal(2, OrderRules.Level(laid, 2.5, 2.52));
            backed.Add(NewBet(1, Side.LAY, 2.5, 12));
            // Back 10 at 3.0 plus lay 12 at 2.5 already gives +20-18=+2 or -10+12=+2, so Level
            // stays 2.
            Assert.Equal(2, OrderRules.Level(backed, 2.48, 2.5));
            // With no first price the lay cannot be levelled, and an empty bet list gives 0 as
            // well.
            Assert.Equal(0, OrderRules.Level(laid, null, 2.52));
            Assert.Equal(0, OrderRules.Level(new List<Bet>(), 2.48, 2.5));
        }

        [Fact]
        public void FillOrKillCancelsWhatIsStillUnmatchedOnceItsTimeHasPassed()
        {
            var placed = DateTime.Now;
            var orders = new List<CurrentOrderSummary> { OrderRules.Order(TennisOdds, NewBet(1, Side.BACK, 2.0, 10), "P1", 0, 0), OrderRules.Order(TennisOdds, NewBet(1, Side.BACK, 3.0, 10), "P2", 0, 0) };
            // At 2.02/2.04 the back at 2.0 matches in full while the back at 3.0 stays open.
            orders.ForEach(o => OrderRules.Settle(o, 2.02, 2.04));
            var deadlines = orders.ToDictionary(o => o.BetId, o => placed.AddSeconds(5));

            Assert.Empty(OrderRules.Killed(orders, deadlines, placed.AddSeconds(4)));
            // The deadline counts as passed at exactly five seconds, and only P2, the unmatched
            // order, is killed.
            Assert.Equal("P2", Assert.Single(OrderRules.Killed(orders, deadlines, placed.AddSeconds(5))).BetId);
            // Killed removes the entries it checked from the deadlines, the fully matched P1
            // included.
            Assert.Empty(deadlines);
        }

        [Fact]
        public void AScheduledBackExitsLowerStopsHigherAndItsTrailingStopFollowsThePrice()
        {
            var bet = NewBet(1, Side.BACK, 3.0, 10);
            bet.TickOffset = new BetAuto(AutoTypeEnum.TickOffset, 5, true, false);
            bet.StopLoss = new BetAuto(AutoTypeEnum.StopLoss, 5, false, false) { Trailing = true };

            Assert.Null(OrderRules.MatchPrice(bet.Side, bet.Odd, 2.98, 3.0));
            // Five ticks down from 3.0 in 0.02 steps gives 2.9, and the lay stake
            // 10×3.0/2.9=10.3448 rounds to 10.34.
            var exit = OrderRules.Close(bet, bet.TickOffset, OrderRules.ExitOdd(bet, bet.TickOffset));
            Assert.Equal((Side.LAY, 2.9, 10.34), (exit.Side, exit.Odd, exit.Stake));
            bet.SLOdd = OrderRules.ExitOdd(bet, bet.StopLoss);
            // Five ticks up from 3.0 in 0.05 steps gives 3.25.
            Assert.Equal(3.25, bet.SLOdd);

            Assert.False(OrderRules.StopReached(bet, 2.88, 2.9));
            // The stop is not hit at 2.88/2.9, but it trails down to 3.0, five 0.02 ticks above
            // 2.9.
            Assert.Equal(3.0, bet.SLOdd);
            // At 2.98/3.0 the trailed stop of 3.0 is reached.
            Assert.True(OrderRules.StopReached(bet, 2.98, 3.0));
        }
    }
}
