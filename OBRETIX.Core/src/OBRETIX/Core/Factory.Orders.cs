using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core.TO;

namespace OBRETIX.Core
{
    /// <summary>
    /// Orders: placing and cancelling bets, practice mode, cash out, the automatic exits (tick
    /// offset, stop loss) and the scheduled bets, and the cash-out panel. The rules that hold no
    /// window type are in OrderRules. Everything that touches a market, its runners or the
    /// panel runs on the UI thread: the callers' threads, and the one orders timer's pass, which is
    /// dispatched there.
    /// </summary>
    public partial class Factory
    {
        // Practice mode's orders, kept here in the exchange's shape instead of being sent.
        private readonly List<CurrentOrderSummary> practiceOrders = new List<CurrentOrderSummary>();

        // The markets with open orders that no window has open, named for the orders tree.
        private readonly Dictionary<string, MarketCatalogue> orderCatalogues = new Dictionary<string, MarketCatalogue>();

        // One order call at a time, so that a listing never undoes a placement it did not see.
        private readonly SemaphoreSlim ordersLock = new SemaphoreSlim(1);

        // Fill or kill: when each bet placed with it is cancelled if still unmatched, by bet id.
        private readonly Dictionary<string, DateTime> fillOrKill = new Dictionary<string, DateTime>();

        private Timer ordersTimer;
        private int lastLocalBetId;

        /// <summary>
        /// Sets the cash-out panel's live-score and highlighted-markets flags from the options and
        /// starts the orders timer, which runs every UserOptions.MatchedBets ms until the
        /// application ends.
        /// </summary>
        private void StartOrders()
        {
            CashOut.IsLiveScoreActive = UserOptions.IsLiveScoresVisible;
            CashOut.IsHighlightMarketsVisible = UserOptions.IsHighlightMarketsVisible;
            ordersTimer = new Timer(state => Application.Current?.Dispatcher.InvokeAsync(RefreshOrders), null, UserOptions.MatchedBets, Timeout.Infinite);
        }

        /// <summary>
        /// Sends the bets (in practice mode matches them against the market's prices instead) and
        /// puts them in the market's unmatched or matched lists; a matched bet then gets its tick
        /// offset and stop loss. With fill or kill on, what is still unmatched of them once
        /// UserOptions.Options.FillOrKill seconds have passed is cancelled (RefreshOrders); exits
        /// (tick offset, stop loss, cash out) wait for their price, as fill or kill is for the bets
        /// that open a position. A refused bet is logged and dropped.
        /// </summary>
        public async Task PlaceBet(Market market, List<Bet> bets, bool isExit = false)
        {
            try
            {
                foreach (var bet in bets)
                {
                    var sel = market.Selections.FirstOrDefault(s => s.Id == bet.SelectionId);
                    if (sel != null && (bet.IsBack ? sel.IsPersistBack : sel.IsPersistLay))
                        bet.PersistenceType = PersistenceType.PERSIST;
                    bet.IsReal = !Mode.Instance.IsTrainingMode;
                    // In flight under a local id, which stays the id of a practice bet.
                    bet.Id = "P" + Interlocked.Increment(ref lastLocalBetId);
                    market.ProcessingBetsAdd(bet);
                    LadderInfo row;
                    if (sel != null && sel.LadderData.TryGetValue(bet.Odd, out row))
                        row.ProcessingStakes += bet.Stake;
                }
                if (market.BetDelay > 0)
                {
                    market.BetDelayMax = market.BetDelay * 1000;
                    market.BetDelayEnd = DateTime.Now.AddSeconds(market.BetDelay);
                    market.IsBetDelay = true;
                }

                await ordersLock.WaitAsync();
                try
                {
                    var orders = Mode.Instance.IsTrainingMode ? PlacePractice(market, bets) : await PlaceOrders(market, bets);
                    for (int i = 0; i < bets.Count; i++)
                    {
                        market.ProcessingBetsRemove(bets[i]);
                        if (orders[i] != null)
                        {
                            bets[i].Id = orders[i].BetId;
                            if (UserOptions.Options.HasFillOrKill && !isExit)
                                fillOrKill[bets[i].Id] = DateTime.Now.AddSeconds(UserOptions.Options.FillOrKill);
                            Play(SoundRule.Bet_Placed);
                            market.UnmatchedBetsAdd(bets[i]);
                            SyncOrder(market, orders[i]);
                        }
                    }
                }
                finally
                {
                    ordersLock.Release();
                }
                RefreshPosition(market);
                await StartAutos(market);
            }
            catch (Exception ex)
            {
                foreach (var bet in bets)
                    market.ProcessingBetsRemove(bet);
                Play(SoundRule.Bet_Error);
                LogOrders(ex);
            }
        }

        private async Task<List<CurrentOrderSummary>> PlaceOrders(Market market, List<Bet> bets)
        {
            var report = await exchange.PlaceOrders(market.Id, bets.Select(OrderRules.Instruction).ToList());
            var reports = report.InstructionReports ?? new List<PlaceInstructionReport>();
            if (report.Status != "SUCCESS")
                BetfairError("PlaceBet", report.ErrorCode ?? string.Join(" ", reports.Select(r => r.ErrorCode)));
            return bets.Select((bet, i) => i < reports.Count && reports[i].Status == "SUCCESS" ? OrderRules.Order(market.Id, bet, reports[i].BetId, reports[i].SizeMatched, reports[i].AveragePriceMatched) : null).ToList();
        }

        private List<CurrentOrderSummary> PlacePractice(Market market, List<Bet> bets)
        {
            var orders = bets.Select(bet => OrderRules.Order(market.Id, bet, bet.Id, 0, 0)).ToList();
            orders.ForEach(Settle);
            practiceOrders.AddRange(orders);
            return orders;
        }

        /// <summary>
        /// A practice order is matched once its open market's prices reach it.
        /// </summary>
        private void Settle(CurrentOrderSummary order)
        {
            Market market;
            var sel = AllMarkets.TryGetValue(order.MarketId, out market) && market.IsActive ? market.Selections.FirstOrDefault(s => s.Id == order.SelectionId) : null;
            if (sel != null)
                OrderRules.Settle(order, sel.BackOdd, sel.LayOdd);
        }

        /// <summary>
        /// A replacement bet names the bet it replaces in NewBetId until it has an id of its own
        /// (OrderRules.CancelId).
        /// </summary>
        public Task CancelBets(Market market, IEnumerable<Bet> bets)
        {
            return CancelBets(market.Id, bets.Select(OrderRules.CancelId).ToList());
        }

        /// <summary>
        /// Cancels what is unmatched of the named bets (nothing for an empty list) and takes the
        /// cancelled ones out of the market's unmatched list.
        /// </summary>
        public async Task CancelBets(string marketId, List<string> betIds)
        {
            if (betIds.Count == 0)
                return;
            try
            {
                Market market;
                await ordersLock.WaitAsync();
                try
                {
                    var cancelled = Mode.Instance.IsTrainingMode ? CancelPractice(marketId, betIds) : await CancelOrders(marketId, betIds);
                    if (AllMarkets.TryGetValue(marketId, out market))
                        foreach (var bet in market.UnmatchedBets.Where(b => cancelled.Contains(b.Id)).ToList())
                            market.UnmatchedBetsRemove(bet);
                }
                finally
                {
                    ordersLock.Release();
                }
                if (market != null)
                    RefreshPosition(market);
            }
            catch (Exception ex)
            {
                LogOrders(ex);
            }
        }

        private async Task<List<string>> CancelOrders(string marketId, List<string> betIds)
        {
            var report = await exchange.CancelOrders(marketId, betIds);
            var reports = report.InstructionReports ?? new List<CancelInstructionReport>();
            if (report.Status != "SUCCESS")
                BetfairError("CancelBets", report.ErrorCode ?? string.Join(" ", reports.Select(r => r.ErrorCode)));
            return reports.Where(r => r.Status == "SUCCESS").Select(r => r.BetId).ToList();
        }

        private List<string> CancelPractice(string marketId, List<string> betIds)
        {
            var open = practiceOrders.Where(o => o.MarketId == marketId && o.SizeRemaining > 0 && betIds.Contains(o.BetId)).ToList();
            practiceOrders.RemoveAll(open.Contains);
            return open.Select(o => o.BetId).ToList();
        }

        /// <summary>
        /// Greens the market up: each runner whose outcomes differ gets the bet that makes them
        /// equal (OrderRules.Hedge, CashOutBuffer ticks past the best price), so the market pays
        /// the same whichever runner wins. With CashOutUnmatchedBets the open bets go first.
        /// </summary>
        public async Task PlaceCashOut(Market market)
        {
            try
            {
                if (UserOptions.CashOutUnmatchedBets)
                    await CancelBets(market, market.UnmatchedBets.ToList());
                var hedges = market.Selections.Select(s => OrderRules.Hedge(market.Bets.Where(b => b.SelectionId == s.Id).ToList(), s.BackOdd, s.LayOdd, UserOptions.CashOutBuffer)).Where(b => b != null).ToList();
                if (hedges.Count > 0)
                {
                    await PlaceBet(market, hedges, true);
                    Play(SoundRule.Cash_Out);
                }
                market.CashoutDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                LogOrders(ex);
            }
        }

        /// <summary>
        /// The timer's pass: brings every open market's bets and the cash-out panel in line with
        /// the current orders (the exchange's, or the practice book after matching what the prices
        /// reached), cancels what fill or kill has timed out, fires the automatic exits and the
        /// scheduled bets, and refreshes the orders tree. The positions follow at their own rate
        /// (RefreshPositions).
        /// </summary>
        private async Task RefreshOrders()
        {
            try
            {
                List<CurrentOrderSummary> orders;
                await ordersLock.WaitAsync();
                try
                {
                    if (Mode.Instance.IsTrainingMode)
                    {
                        practiceOrders.ForEach(Settle);
                        orders = practiceOrders.ToList();
                    }
                    else
                        orders = exchange.SessionToken != null ? await exchange.ListCurrentOrders(null) : new List<CurrentOrderSummary>();
                    foreach (var market in AllMarkets.Values)
                        SyncBets(market, orders.Where(o => o.MarketId == market.Id).ToList());
                }
                finally
                {
                    ordersLock.Release();
                }
                foreach (var market in CashOut.Markets.Concat(CashOut.LockedMarkets).Where(m => !AllMarkets.Values.Contains(m)).ToList())
                {
                    CashOut.Markets.Remove(market);
                    CashOut.LockedMarkets.Remove(market);
                }
                foreach (var killed in OrderRules.Killed(orders, fillOrKill, DateTime.Now).GroupBy(o => o.MarketId))
                    await CancelBets(killed.Key, killed.Select(o => o.BetId).ToList());
                await RunAutos();
                await RefreshOrdersTree(orders.Where(o => o.SizeRemaining > 0).ToList());
            }
            catch (Exception ex)
            {
                LogOrders(ex);
            }
            finally
            {
                ordersTimer.Change(UserOptions.MatchedBets, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Bets no longer among the market's orders leave its unmatched list; then each order is
        /// synchronised.
        /// </summary>
        private void SyncBets(Market market, List<CurrentOrderSummary> orders)
        {
            foreach (var bet in market.UnmatchedBets.Where(b => !orders.Any(o => o.BetId == b.Id)).ToList())
                market.UnmatchedBetsRemove(bet);
            foreach (var order in orders)
                SyncOrder(market, order);
        }

        /// <summary>
        /// What was matched of the order since moves to the matched list (the bet itself once it
        /// is matched in full, keeping its tick offset and stop loss), and its unmatched bet keeps
        /// what remains. Orders placed elsewhere join.
        /// </summary>
        private void SyncOrder(Market market, CurrentOrderSummary order)
        {
            var open = market.UnmatchedBets.FirstOrDefault(b => b.Id == order.BetId);
            var matched = Math.Round(order.SizeMatched - market.Bets.Where(b => b.Id == order.BetId).Sum(b => b.Stake), 2);
            if (open != null && order.SizeRemaining <= 0)
                market.UnmatchedBetsRemove(open);
            if (matched > 0)
            {
                var bet = open != null && order.SizeRemaining <= 0 ? open : NewBet(market, order);
                bet.Odd = order.AveragePriceMatched;
                bet.Stake = matched;
                bet.IsMatched = true;
                market.MatchedBetsAdd(bet);
                Play(order.SizeRemaining > 0 ? SoundRule.Bet_Partial_Matched : SoundRule.Bet_Matched);
            }
            if (order.SizeRemaining > 0)
            {
                if (open == null)
                    market.UnmatchedBetsAdd(open = NewBet(market, order));
                open.Stake = order.SizeRemaining;
            }
        }

        private static Bet NewBet(Market market, CurrentOrderSummary order)
        {
            var sel = market.Selections.FirstOrDefault(s => s.Id == order.SelectionId);
            return new Bet(order.BetId, market.SportId, market.EventId, market.Id, order.SelectionId, sel?.Name, sel?.Handicap, order.Side, order.PriceSize.Price, order.PriceSize.Size, order.PlacedDate.ToLocalTime())
            {
                PersistenceType = order.PersistenceType,
                IsReal = !Mode.Instance.IsTrainingMode
            };
        }

        /// <summary>
        /// The profit and loss job (UserOptions.ProfitLoss): every market's position.
        /// </summary>
        private Task RefreshPositions()
        {
            OnUi(() =>
            {
                foreach (var market in AllMarkets.Values)
                    RefreshPosition(market);
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Puts the market's bets into its runners and the cash-out panel: open stakes and the
        /// automatic orders on the ladder, the matched position and its hedge
        /// (Selection.SetBetMatches), the profit that levelling each runner locks in
        /// (OrderRules.Level), the profit if each runner wins or loses, and the market's cash-out value, the sum of each runner's
        /// hedge at its closing price.
        /// </summary>
        private void RefreshPosition(Market market)
        {
            var runnerBets = market.Selections.ToDictionary(s => s, s => market.Bets.Where(b => b.SelectionId == s.Id).ToList());
            var outcomes = runnerBets.ToDictionary(l => l.Key, l => OrderRules.Outcomes(l.Value));
            var lose = outcomes.Values.Sum(o => o.Lose);
            double cashOut = 0;
            foreach (var sel in market.Selections)
            {
                var bets = runnerBets[sel];
                var back = OrderRules.Position(bets, Side.BACK);
                var lay = OrderRules.Position(bets, Side.LAY);
                sel.SetBetMatches(back.Odd, back.Stake, lay.Odd, lay.Stake, UserOptions.ShowHedge, false);
                sel.RefreshOpenStakes(OpenStakes(sel, Side.BACK), OpenStakes(sel, Side.LAY));
                sel.Level = OrderRules.Level(bets, sel.BackOdd, sel.LayOdd);
                sel.ProfitIfLose = outcomes[sel].Lose;
                sel.Profit = outcomes[sel].Win + (market.NumberWinners == 1 ? lose - outcomes[sel].Lose : 0);

                var price = sel.SessionProfit > 0 ? sel.LayOdd : sel.BackOdd;
                cashOut += price != null && sel.LadderData.ContainsKey(price.Value) ? sel.LadderData[price.Value].Hedge : Math.Min(outcomes[sel].Win, outcomes[sel].Lose);

                var exits = sel.UnmatchedBets.Where(u => bets.Any(b => b.TickOffset != null && b.TickOffset.BetId == u.Id)).ToList();
                foreach (var row in sel.LadderData.Values)
                {
                    row.HasTickOffsetBetsBack = exits.Any(u => u.IsBack && u.Odd == row.Odd);
                    row.HasTickOffsetBetsLay = exits.Any(u => !u.IsBack && u.Odd == row.Odd);
                    row.HasStopLossBetsBack = sel.StopLossBets.Any(b => !b.IsBack && b.SLOdd == row.Odd);
                    row.HasStopLossBetsLay = sel.StopLossBets.Any(b => b.IsBack && b.SLOdd == row.Odd);
                }
            }
            market.Profit = cashOut;
            market.HasCashOut = market.Selections.Any(s => s.IsHedge);

            if (market.Bets.Count == 0)
            {
                CashOut.Markets.Remove(market);
                CashOut.LockedMarkets.Remove(market);
            }
            else if (!CashOut.Markets.Contains(market) && !CashOut.LockedMarkets.Contains(market))
                CashOut.Markets.Add(market);
        }

        private static Dictionary<double, UnmatchedData> OpenStakes(Selection sel, Side side)
        {
            return sel.UnmatchedBets.Where(b => b.Side == side && sel.LadderData.ContainsKey(b.Odd)).GroupBy(b => b.Odd)
                .ToDictionary(g => g.Key, g => new UnmatchedData { Unmatched = g.Sum(b => b.Stake), IsPersist = g.Any(b => b.IsKeep) });
        }

        /// <summary>
        /// The main window's tree of open orders by event and market. Nodes stay while their
        /// orders are open, so the ticks that mark orders for cancelling survive each pass.
        /// </summary>
        private async Task RefreshOrdersTree(List<CurrentOrderSummary> open)
        {
            var unknown = open.Select(o => o.MarketId).Distinct().Where(id => !AllMarkets.ContainsKey(id) && !orderCatalogues.ContainsKey(id)).ToList();
            if (unknown.Count > 0 && !Mode.Instance.IsTrainingMode)
                foreach (var catalogue in await exchange.ListMarketCatalogue(new MarketFilter { MarketIds = unknown }, unknown.Count))
                    orderCatalogues[catalogue.MarketId] = catalogue;

            foreach (var ev in CashOut.Orders.ToList())
            {
                foreach (var node in ev.Markets.ToList())
                {
                    foreach (var order in node.Orders.Where(o => !open.Any(x => x.BetId == o.BetId)).ToList())
                        node.Orders.Remove(order);
                    if (node.Orders.Count == 0)
                        ev.Markets.Remove(node);
                }
                if (ev.Markets.Count == 0)
                    CashOut.Orders.Remove(ev);
            }

            var shown = CashOut.Orders.SelectMany(e => e.Markets).SelectMany(m => m.Orders).Select(o => o.BetId).ToList();
            foreach (var order in open.Where(o => !shown.Contains(o.BetId)))
            {
                Market market;
                MarketCatalogue catalogue;
                AllMarkets.TryGetValue(order.MarketId, out market);
                orderCatalogues.TryGetValue(order.MarketId, out catalogue);
                var eventId = market?.EventId ?? catalogue?.Event?.Id;
                var ev = CashOut.Orders.FirstOrDefault(e => e.Id == eventId);
                if (ev == null)
                    CashOut.Orders.Add(ev = new TO.Order.Event { Id = eventId, Name = market?.EventName ?? catalogue?.Event?.Name, StartDate = market?.BFDate ?? catalogue?.MarketStartTime.ToLocalTime() ?? DateTime.Now });
                var node = ev.Markets.FirstOrDefault(m => m.Id == order.MarketId);
                if (node == null)
                    ev.Markets.Add(node = new TO.Order.Market { Id = order.MarketId, Name = market?.Name ?? catalogue?.MarketName });
                node.Orders.Add(new TO.Order.Order
                {
                    BetId = order.BetId,
                    SelectionName = market?.Selections.FirstOrDefault(s => s.Id == order.SelectionId)?.Name ?? catalogue?.Runners?.FirstOrDefault(r => r.SelectionId == order.SelectionId)?.RunnerName,
                    Side = order.Side,
                    Price = order.PriceSize.Price,
                    Size = order.SizeRemaining
                });
            }
        }

        /// <summary>
        /// Starts the automatic orders of newly matched bets, fires the stop losses the prices have
        /// reached (cancelling the bet's tick offset exit first), and places the scheduled bets
        /// whose entry price the market has reached; their exit and stop then work the same way.
        /// </summary>
        private async Task RunAutos()
        {
            foreach (var market in AllMarkets.Values.ToList())
            {
                await StartAutos(market);
                foreach (var sel in market.Selections.ToList())
                {
                    foreach (var bet in sel.StopLossBets.ToList())
                    {
                        // Once the exit is matched there is nothing left to stop.
                        if (bet.TickOffset?.BetId != null && market.Bets.Any(b => b.Id == bet.TickOffset.BetId))
                            sel.StopLossBets.Remove(bet);
                        else if (OrderRules.StopReached(bet, sel.BackOdd, sel.LayOdd))
                        {
                            sel.StopLossBets.Remove(bet);
                            if (bet.TickOffset?.BetId != null)
                                await CancelBets(market.Id, new List<string> { bet.TickOffset.BetId });
                            await PlaceBet(market, new List<Bet> { OrderRules.Close(bet, bet.StopLoss, (bet.IsBack ? sel.LayOdd : sel.BackOdd).Value) }, true);
                        }
                    }
                }
            }

            foreach (var bet in ScheduleBets.ToList())
            {
                Market market;
                var sel = AllMarkets.TryGetValue(bet.MarketId, out market) ? market.Selections.FirstOrDefault(s => s.Id == bet.SelectionId) : null;
                if (sel != null && OrderRules.MatchPrice(bet.Side, bet.Odd, sel.BackOdd, sel.LayOdd) != null)
                {
                    ScheduleBets.Remove(bet);
                    await PlaceBet(market, new List<Bet> { bet });
                }
            }
        }

        /// <summary>
        /// Gives each newly matched bet its automatic orders: the stop loss is armed on the runner
        /// (StopLossBets, watched by RunAutos), the tick offset exit goes to the exchange at once,
        /// and the runner's BetRelationships links the bet to both.
        /// </summary>
        private async Task StartAutos(Market market)
        {
            Func<Bet, bool> pending = b => b.TickOffset != null && !b.IsProcessedTO || b.StopLoss != null && !b.IsProcessedSL;
            foreach (var bet in market.Bets.Where(pending).ToList())
            {
                // A placement awaited below may have started this bet's orders already.
                var sel = market.Selections.FirstOrDefault(s => s.Id == bet.SelectionId);
                if (sel == null || !pending(bet))
                    continue;
                var relationship = new BetRelationship(bet.Id) { TOSide = bet.IsBack ? Side.LAY : Side.BACK, SLSide = bet.IsBack ? Side.LAY : Side.BACK };
                sel.BetRelationships.Add(relationship);
                if (bet.StopLoss != null && !bet.IsProcessedSL)
                {
                    bet.IsProcessedSL = true;
                    relationship.SLOdd = bet.SLOdd = OrderRules.ExitOdd(bet, bet.StopLoss);
                    sel.Automatizations.Add(bet.StopLoss);
                    sel.StopLossBets.Add(bet);
                }
                if (bet.TickOffset != null && !bet.IsProcessedTO)
                {
                    bet.IsProcessedTO = true;
                    relationship.TOOdd = bet.TPOdd = OrderRules.ExitOdd(bet, bet.TickOffset);
                    sel.Automatizations.Add(bet.TickOffset);
                    var exit = OrderRules.Close(bet, bet.TickOffset, bet.TPOdd);
                    await PlaceBet(market, new List<Bet> { exit }, true);
                    bet.TickOffset.BetId = exit.Id;
                    relationship.TOIds.Add(exit.Id);
                }
            }
        }

        private void BetfairError(string method, string error)
        {
            Logger.SetLogBetfair(method, error, method);
            CashOut.IsBetfairErrorsVisible = UserOptions.IsBetfairErrorsVisible;
            Play(SoundRule.Bet_Error);
        }

        private void LogOrders(Exception ex, [CallerMemberName] string method = null)
        {
            Logger.SetLogFunc(GetType().FullName + " " + method, ex);
        }
    }
}
