using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core.TO;

namespace OBRETIX.Core
{
    /// <summary>
    /// The trading rules behind the Factory's orders that hold no window type: a runner's matched
    /// position, the bet that hedges it and the profit that levelling locks in, the id a cancel
    /// sends, when the market reaches a price, fill or kill, and the exits of a tick offset and a
    /// stop loss.
    /// </summary>
    internal static class OrderRules
    {
        internal static PlaceInstruction Instruction(Bet bet)
        {
            double handicap;
            double.TryParse(bet.Handicap, NumberStyles.Any, CultureInfo.InvariantCulture, out handicap);
            return new PlaceInstruction { SelectionId = bet.SelectionId, Handicap = handicap, Side = bet.Side, LimitOrder = new LimitOrder { Price = bet.Odd, Size = bet.Stake, PersistenceType = bet.PersistenceType } };
        }

        /// <summary>
        /// The bet as one of the exchange's current orders, with what was matched of it.
        /// </summary>
        internal static CurrentOrderSummary Order(string marketId, Bet bet, string betId, double sizeMatched, double averagePrice)
        {
            return new CurrentOrderSummary
            {
                BetId = betId,
                MarketId = marketId,
                SelectionId = bet.SelectionId,
                Side = bet.Side,
                PriceSize = new PriceSize { Price = bet.Odd, Size = bet.Stake },
                PersistenceType = bet.PersistenceType,
                PlacedDate = DateTime.UtcNow,
                SizeMatched = sizeMatched,
                AveragePriceMatched = averagePrice,
                SizeRemaining = Math.Round(bet.Stake - sizeMatched, 2)
            };
        }

        /// <summary>
        /// Total stake and stake-weighted average price of the matched bets on one side.
        /// </summary>
        internal static (double Odd, double Stake) Position(IEnumerable<Bet> bets, Side side)
        {
            var stake = bets.Where(b => b.Side == side).Sum(b => b.Stake);
            return (stake > 0 ? bets.Where(b => b.Side == side).Sum(b => b.Stake * b.Odd) / stake : 0, stake);
        }

        /// <summary>
        /// What a runner's matched bets make if it wins and if it loses.
        /// </summary>
        internal static (double Win, double Lose) Outcomes(IEnumerable<Bet> bets)
        {
            var back = Position(bets, Side.BACK);
            var lay = Position(bets, Side.LAY);
            return (back.Stake * (back.Odd - 1) - lay.Stake * (lay.Odd - 1), lay.Stake - back.Stake);
        }

        /// <summary>
        /// The bet that makes the runner's two outcomes equal, at the best price on the other side
        /// moved buffer ticks past it so that it is matched; null when they are equal already or
        /// there is no price. Laying s at p moves the win outcome by -s(p-1) and the lose one by +s,
        /// so s = (win - lose) / p; backing is the mirror.
        /// </summary>
        internal static Bet Hedge(IList<Bet> bets, double? backOdd, double? layOdd, int buffer)
        {
            if (bets.Count == 0)
                return null;
            var outcomes = Outcomes(bets);
            var side = outcomes.Win > outcomes.Lose ? Side.LAY : Side.BACK;
            var best = side == Side.LAY ? layOdd : backOdd;
            if (best == null)
                return null;
            var price = Tool.GetOdd(best.Value, side == Side.LAY ? buffer : -buffer);
            var stake = Math.Round(Math.Abs(outcomes.Win - outcomes.Lose) / price, 2);
            return stake > 0 ? NewBet(bets[0], side, price, stake) : null;
        }

        /// <summary>
        /// The profit that levelling the runner at the current prices locks in: what the bet that
        /// makes its two outcomes equal (Hedge, with no buffer) leaves whichever way it goes,
        /// lose + (win - lose) / p; 0 with no bets or no price.
        /// </summary>
        internal static double Level(IList<Bet> bets, double? backOdd, double? layOdd)
        {
            var outcomes = Outcomes(bets);
            var price = outcomes.Win > outcomes.Lose ? layOdd : backOdd;
            return bets.Count == 0 || price == null ? 0 : Math.Round(outcomes.Lose + (outcomes.Win - outcomes.Lose) / price.Value, 2);
        }

        /// <summary>
        /// The id a cancel sends for the bet: its own once it has one. A replacement that has none
        /// yet names the bet it replaces in NewBetId.
        /// </summary>
        internal static string CancelId(Bet bet)
        {
            return string.IsNullOrEmpty(bet.Id) ? bet.NewBetId : bet.Id;
        }

        /// <summary>
        /// Fill or kill: the deadlines (by bet id) that now has reached leave the list, and the
        /// orders they name that are still unmatched, in full or in part, are the ones to cancel.
        /// </summary>
        internal static List<CurrentOrderSummary> Killed(IEnumerable<CurrentOrderSummary> orders, IDictionary<string, DateTime> deadlines, DateTime now)
        {
            var due = deadlines.Where(l => l.Value <= now).Select(l => l.Key).ToList();
            foreach (var betId in due)
                deadlines.Remove(betId);
            return orders.Where(o => o.SizeRemaining > 0 && due.Contains(o.BetId)).ToList();
        }

        /// <summary>
        /// The price a bet at odd is matched at now: the best back when it is at or above a back's
        /// price, the best lay when it is at or below a lay's price; null while it is not.
        /// </summary>
        internal static double? MatchPrice(Side side, double odd, double? backOdd, double? layOdd)
        {
            if (side == Side.BACK)
                return backOdd >= odd ? backOdd : null;
            return layOdd <= odd ? layOdd : null;
        }

        /// <summary>
        /// Practice mode: matches the whole of an open order once the market reaches its price, at
        /// the best price, as the exchange does.
        /// </summary>
        internal static void Settle(CurrentOrderSummary order, double? backOdd, double? layOdd)
        {
            var price = MatchPrice(order.Side, order.PriceSize.Price, backOdd, layOdd);
            if (order.SizeRemaining > 0 && price != null)
            {
                order.SizeMatched = order.PriceSize.Size;
                order.SizeRemaining = 0;
                order.AveragePriceMatched = price.Value;
            }
        }

        /// <summary>
        /// The price the automatic order closes a matched bet at: its ticks in the bet's favour
        /// for a tick offset (a back is laid lower, a lay backed higher), against it for a stop loss.
        /// </summary>
        internal static double ExitOdd(Bet bet, BetAuto auto)
        {
            var favour = bet.IsBack ? -auto.Ticks : auto.Ticks;
            return Tool.GetOdd(bet.Odd, auto.Type == AutoTypeEnum.TickOffset ? favour : -favour);
        }

        /// <summary>
        /// The bet that closes a matched bet at price: the same stake, or with Hedge the stake that
        /// leaves the same profit whichever way the runner goes.
        /// </summary>
        internal static Bet Close(Bet bet, BetAuto auto, double price)
        {
            return NewBet(bet, bet.IsBack ? Side.LAY : Side.BACK, price, Math.Round(auto.Hedge ? bet.Stake * bet.Odd / price : bet.Stake, 2));
        }

        /// <summary>
        /// Whether the price the bet closes at (the best lay for a back, the best back for a lay)
        /// has reached its stop (SLOdd). A trailing stop first follows that price in the bet's
        /// favour, keeping its distance in ticks.
        /// </summary>
        internal static bool StopReached(Bet bet, double? backOdd, double? layOdd)
        {
            var price = bet.IsBack ? layOdd : backOdd;
            if (price == null)
                return false;
            if (bet.StopLoss.Trailing)
            {
                var trail = Tool.GetOdd(price.Value, bet.IsBack ? bet.StopLoss.Ticks : -bet.StopLoss.Ticks);
                bet.SLOdd = bet.IsBack ? Math.Min(bet.SLOdd, trail) : Math.Max(bet.SLOdd, trail);
            }
            return bet.IsBack ? price >= bet.SLOdd : price <= bet.SLOdd;
        }

        private static Bet NewBet(Bet runner, Side side, double odd, double stake)
        {
            return new Bet(string.Empty, runner.SportId, runner.EventId, runner.MarketId, runner.SelectionId, runner.SelectionName, runner.Handicap, side, odd, stake);
        }
    }
}
