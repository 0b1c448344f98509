using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core.Enumerations;
using OBRETIX.Core.TO;

namespace OBRETIX.Core
{
    /// <summary>
    /// Sports, the market tree and search, open markets with their prices, filters and alerts, and
    /// live scores. A market keeps its prices refreshed while its IsOpen is set: OpenMarket sets it,
    /// and the main window's CloseMarket clears it when no window shows the market.
    /// </summary>
    public partial class Factory
    {
        /// <summary>
        /// The most markets a catalogue call asks for.
        /// </summary>
        private const int MaxResults = 1000;

        /// <summary>
        /// How many markets one price call asks for.
        /// </summary>
        private const int BooksPerCall = 40;

        /// <summary>
        /// How many markets the home window's highlighted panel pages through.
        /// </summary>
        private const int HighlightCount = 5;

        /// <summary>
        /// The alert editors' lists, by what they were asked for (see Kept).
        /// </summary>
        private readonly ConcurrentDictionary<string, Task> kept = new ConcurrentDictionary<string, Task>();

        /// <summary>
        /// The event tree (sport, event, market) of the markets whose event or market name holds
        /// the text, in one sport or in all ("0").
        /// </summary>
        public async Task<IEnumerable<TreeItem>> SearchMarkets(string text, string eventTypeId)
        {
            return Tree(await Catalogue(new MarketFilter { TextQuery = text, EventTypeIds = eventTypeId == "0" ? null : new List<string> { eventTypeId } }, MaxResults));
        }

        /// <summary>
        /// Opens SearchFilter, for the text in the sport, as the last tab; selecting the tab
        /// refreshes it.
        /// </summary>
        public Task SearchMainMarkets(string eventTypeId, string text)
        {
            SearchFilter.SearchQuery = text;
            SearchFilter.EventType = EventTypes.FirstOrDefault(l => l.Id == eventTypeId);
            if (!UserOptions.Filters.Contains(SearchFilter))
                UserOptions.Filters.Add(SearchFilter);
            SetFirstAndLast();
            return Task.CompletedTask;
        }

        public void RemoveSearch()
        {
            UserOptions.Filters.Remove(SearchFilter);
            SearchFilter.Markets.Clear();
            SetFirstAndLast();
        }

        /// <summary>
        /// The market by its id or by "eventId|marketType" (the first to start of that type), with
        /// its prices, or null when the exchange has no such market. The market is registered in
        /// AllMarkets, added to the recent markets and refreshed while it is open.
        /// </summary>
        public async Task<Market> OpenMarket(string marketId)
        {
            try
            {
                var ids = marketId.Split('|');
                var filter = ids.Length == 2 ? new MarketFilter { EventIds = new List<string> { ids[0] }, MarketTypeCodes = new List<string> { ids[1] } } : new MarketFilter { MarketIds = new List<string> { marketId } };
                var catalogue = (await Catalogue(filter, 1)).FirstOrDefault();
                if (catalogue == null)
                    return null;

                var market = MarketOf(catalogue);
                market.IsOpen = true;
                OnUi(() =>
                {
                    var recent = RecentFilter.Markets.FirstOrDefault(l => l.Id == market.Id);
                    RecentFilter.Markets.Remove(recent);
                    RecentFilter.Markets.Insert(0, recent ?? Info(catalogue, 0, 1, 2));
                    while (RecentFilter.Markets.Count > RecentFilter.NumMarkets)
                        RecentFilter.Markets.RemoveAt(RecentFilter.NumMarkets);
                });
                await RefreshMarkets(new[] { market });
                return market;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The markets of the event as EventType entries (Id the market id, Name its name, with
        /// MarketType, EventTypeId and EventId). For a horse or greyhound race meeting only the
        /// race starting at the date, unless the date is DateTime.MinValue. Null when the exchange
        /// cannot be reached.
        /// </summary>
        public async Task<List<EventType>> GetSubMarkets(string eventId, DateTime date)
        {
            try
            {
                var catalogues = await Catalogue(new MarketFilter { EventIds = new List<string> { eventId } }, MaxResults);
                return catalogues.Where(l => date == DateTime.MinValue || (l.EventType.Id != "7" && l.EventType.Id != "4339") || l.MarketStartTime.ToLocalTime() == date)
                    .Select(l => new EventType(l.MarketId, l.MarketName) { MarketType = l.Description.MarketType, EventTypeId = l.EventType.Id, EventId = l.Event.Id }).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The competitions of a sport in name order: Id, Name, and the region after the name in NameAlert.
        /// </summary>
        public Task<List<EventType>> GetCompetitions(string eventTypeId)
        {
            return Kept("competitions " + eventTypeId, async () => (await Call("ListCompetitions", () => exchange.ListCompetitions(Sport(eventTypeId)), BetfairStatus.APIUKStatus))
                .OrderBy(l => l.Competition.Name).Select(l => new EventType(l.Competition.Id, l.Competition.Name, l.CompetitionRegion, null, true)).ToList());
        }

        /// <summary>
        /// The market types of a sport: Name (an alert keeps it) and MarketType are the type's code.
        /// </summary>
        public Task<List<EventType>> GetMarketTypes(string eventTypeId)
        {
            return Kept("marketTypes " + eventTypeId, async () => (await Call("ListMarketTypes", () => exchange.ListMarketTypes(Sport(eventTypeId)), BetfairStatus.APIUKStatus))
                .OrderBy(l => l.MarketType).Select(l => new EventType(l.MarketType, l.MarketType) { MarketType = l.MarketType }).ToList());
        }

        /// <summary>
        /// The runner names, in runner order, of the sport's first market of the type to start; an
        /// alert keeps the position. A null market type (the live list's "no market" entry) has none.
        /// </summary>
        public Task<List<string>> GetMarketTypeSelections(string eventTypeId, string marketType)
        {
            if (marketType == null)
                return Task.FromResult(new List<string>());
            return Kept("selections " + eventTypeId + " " + marketType, async () =>
            {
                var filter = Sport(eventTypeId);
                filter.MarketTypeCodes = new List<string> { marketType };
                var catalogue = (await Catalogue(filter, 1)).FirstOrDefault();
                return catalogue == null ? new List<string>() : catalogue.Runners.OrderBy(l => l.SortPriority).Select(l => l.RunnerName).ToList();
            });
        }

        /// <summary>
        /// The event with the given markets open, or null when none can be opened.
        /// </summary>
        public async Task<BetfairEvent> GetBetfairEvent(string eventId, DateTime date, List<string> marketIds)
        {
            var markets = await GetBetfairEventMarkets(eventId, date, marketIds);
            if (markets == null || markets.Count == 0)
                return null;

            var first = markets[0];
            var betfairEvent = new BetfairEvent(eventId, first.EventName, first.EventTypeId, first.EventTypeName, first.CountryCode, first.Venue, first.CompetitionId, first.CompetitionName,
                markets.Min(l => l.StartDate), first.CountryFlag, BetfairStatus);
            foreach (var market in markets)
                betfairEvent.AddMarket(market);
            return betfairEvent;
        }

        /// <summary>
        /// Opens the given markets of the event, or null when the exchange cannot be reached.
        /// </summary>
        public async Task<List<Market>> GetBetfairEventMarkets(string eventId, DateTime date, List<string> marketIds)
        {
            try
            {
                var catalogues = await Catalogue(new MarketFilter { EventIds = new List<string> { eventId }, MarketIds = marketIds }, MaxResults);
                var markets = catalogues.Select(MarketOf).ToList();
                foreach (var market in markets)
                    market.IsOpen = true;
                await RefreshMarkets(markets);
                return markets;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Fills the filter's markets, up to numMarkets, from what the exchange gives for it
        /// (Filter.ToMarketFilter) and the filter keeps (Filter.Keeps), with their prices. Rows
        /// already shown stay. An alert marks the markets that meet its conditions, judged with
        /// their event's markets (Filter.IsMetBy), adds them to its AlertEvents and to
        /// LstAlertEvents and raises its HasAlert.
        /// </summary>
        public async Task RefreshFilter(Filter filter, int numMarkets)
        {
            var catalogues = (await Catalogue(filter.ToMarketFilter(), numMarkets, filter.VolumeOrder ? "MAXIMUM_TRADED" : "FIRST_TO_START")).Where(filter.Keeps).ToList();
            var books = await Books(catalogues.Select(l => l.MarketId));
            OnUi(() =>
            {
                filter.NumMarkets = numMarkets;
                foreach (var gone in filter.Markets.Where(l => catalogues.All(c => c.MarketId != l.Id)).ToList())
                    filter.Markets.Remove(gone);
                var events = catalogues.GroupBy(l => l.Event.Id).ToDictionary(g => g.Key, g => g.ToList());
                foreach (var catalogue in catalogues)
                {
                    var info = filter.Markets.FirstOrDefault(l => l.Id == catalogue.MarketId);
                    if (info == null)
                        filter.Markets.Add(info = Info(catalogue, filter.IndexOdd1, filter.IndexOdd2, filter.IndexOdd3));
                    var book = books.FirstOrDefault(l => l.MarketId == catalogue.MarketId);
                    if (book == null)
                        continue;
                    Refresh(info, book);
                    info.IsAlertChecked = filter.IsMetBy(catalogue, events[catalogue.Event.Id], books, Scores.FirstOrDefault(l => l.EventId == catalogue.Event.Id));
                    if (info.IsAlertChecked && !filter.AlertEvents.Any(l => l.Id == info.Id))
                    {
                        filter.AlertEvents.Add(info);
                        filter.HasAlert = true;
                        var market = MarketOf(catalogue);
                        market.HasRule = true;
                        if (!LstAlertEvents.Contains(market))
                            LstAlertEvents.Add(market);
                    }
                }
            });
        }

        /// <summary>
        /// Makes the given filters the open tabs, in this order, and refreshes the alerts among
        /// them; the other tabs are refreshed when selected.
        /// </summary>
        public Task RefreshFilters(List<Filter> filters)
        {
            UserOptions.Filters.Clear();
            foreach (var filter in filters.Distinct())
                UserOptions.Filters.Add(filter);
            SetFirstAndLast();
            return Task.WhenAll(UserOptions.Filters.Where(l => l.IsAlert).Select(l => RefreshFilter(l, l.NumMarkets)).ToList());
        }

        public Task RefreshRecentMarkets()
        {
            return RefreshRows(RecentFilter.Markets.ToList());
        }

        private void SetFirstAndLast()
        {
            for (int i = 0; i < UserOptions.Filters.Count; i++)
            {
                UserOptions.Filters[i].IsFirstItem = i == 0;
                UserOptions.Filters[i].IsLastItem = i == UserOptions.Filters.Count - 1;
            }
        }

        private Task<List<MarketCatalogue>> Catalogue(MarketFilter filter, int maxResults, string sort = "FIRST_TO_START")
        {
            return Call("ListMarketCatalogue", () => exchange.ListMarketCatalogue(filter, maxResults, sort), BetfairStatus.APIUKStatus);
        }

        private static MarketFilter Sport(string eventTypeId)
        {
            return new MarketFilter { EventTypeIds = new List<string> { eventTypeId } };
        }

        /// <summary>
        /// The answer kept under the key, asked for on the first call: later calls get the same
        /// task, completed once it has come, because the alert editors select an edited alert's
        /// items right after filling their lists. A failed answer is asked for again.
        /// </summary>
        private Task<T> Kept<T>(string key, Func<Task<T>> fetch)
        {
            return (Task<T>)kept.AddOrUpdate(key, l => fetch(), (l, old) => old.IsFaulted ? fetch() : old);
        }

        private async Task<List<MarketBook>> Books(IEnumerable<string> marketIds)
        {
            var books = new List<MarketBook>();
            foreach (var ids in marketIds.Distinct().Chunk(BooksPerCall))
                books.AddRange(await Call("ListMarketBook", () => exchange.ListMarketBook(ids, !UserOptions.HideCrossMatched), BetfairStatus.ESAAPIStatus));
            return books;
        }

        /// <summary>
        /// The sports, soccer first (the alert editors start on the first sport) and then by name,
        /// with the event types lists built from them and the favourites in the user's order.
        /// </summary>
        private async Task LoadEventTypes()
        {
            var eventTypes = await Call("ListEventTypes", () => exchange.ListEventTypes(new MarketFilter()), BetfairStatus.APIUKStatus);
            OnUi(() =>
            {
                FavEventTypes.CollectionChanged -= FavEventTypesChanged;
                FavEventTypes.CollectionChanged += FavEventTypesChanged;
                EventTypes.Clear();
                ListEventTypesTemp.Clear();
                FavEventTypes.Clear();
                foreach (var eventType in eventTypes.Select(l => l.EventType).OrderBy(l => l.Id != "1").ThenBy(l => l.Name))
                {
                    EventTypes.Add(new EventType(eventType.Id, eventType.Name));
                    ListEventTypesTemp.Add(new EventTypeFavorite(eventType.Id, eventType.Name));
                }
                foreach (var id in UserOptions.EventTypeFavorites)
                {
                    var favorite = ListEventTypesTemp.FirstOrDefault(l => l.Id == id);
                    if (favorite != null)
                        FavEventTypes.Add(favorite);
                }
                // The All sports tree lists the other sports' events and markets too.
                FavEventTypesChanged(FavEventTypes, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, ListEventTypesTemp.Except(FavEventTypes).ToList()));
            });
        }

        /// <summary>
        /// Fills the tree of each sport that becomes a favourite, and at load (LoadEventTypes) of
        /// every other sport, with its events and their markets.
        /// </summary>
        private async void FavEventTypesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
                return;
            foreach (EventTypeFavorite favorite in e.NewItems)
            {
                try
                {
                    var sport = Tree(await Catalogue(new MarketFilter { EventTypeIds = new List<string> { favorite.Id } }, MaxResults)).FirstOrDefault();
                    favorite.Children.Clear();
                    foreach (var item in sport != null ? sport.Children.ToList() : new List<TreeItem>())
                        favorite.AddByTitle(item);
                }
                catch (Exception ex)
                {
                    Logger.SetLogFunc(GetType().FullName + " FavEventTypesChanged", ex);
                }
            }
        }

        /// <summary>
        /// The most traded markets, the first of them highlighted.
        /// </summary>
        private async Task LoadHighlightMarkets()
        {
            var catalogues = await Catalogue(new MarketFilter(), HighlightCount, "MAXIMUM_TRADED");
            OnUi(() =>
            {
                HighlightMarkets.Clear();
                foreach (var catalogue in catalogues)
                {
                    var info = Info(catalogue, 0, 1, 2);
                    info.ZindexMarketsHighlighted = HighlightMarkets.Count == 0 ? 1 : 0;
                    HighlightMarkets.Add(info);
                }
            });
            await RefreshRows(HighlightMarkets.ToList());
        }

        private IEnumerable<TreeItem> Tree(IEnumerable<MarketCatalogue> catalogues)
        {
            var sports = new List<TreeItem>();
            foreach (var catalogue in catalogues)
            {
                var sport = sports.FirstOrDefault(l => l.Id == catalogue.EventType.Id);
                if (sport == null)
                    sports.Add(sport = new TreeItem(this, catalogue.EventType.Id, catalogue.EventType.Name, "EVENT_TYPE", catalogue.EventType.Id));
                var item = sport.Children.FirstOrDefault(l => l.Id == catalogue.Event.Id);
                if (item == null)
                    sport.AddByTitle(item = new TreeItem(this, catalogue.Event.Id, catalogue.Event.Name, "EVENT", catalogue.EventType.Id) { CountryFlag = catalogue.Event.CountryCode });
                item.Children.Add(new TreeItem(this, catalogue.MarketId, catalogue.MarketName, true, "MARKET", Info(catalogue, 0, 1, 2)));
            }
            return sports;
        }

        /// <summary>
        /// The market of AllMarkets, or a new one with its runners, registered there.
        /// </summary>
        private Market MarketOf(MarketCatalogue catalogue)
        {
            return OnUi(() =>
            {
                Market market;
                if (AllMarkets.TryGetValue(catalogue.MarketId, out market))
                    return market;

                var commission = 1 - BetfairUser.Commission;
                var marketType = catalogue.Description.MarketType;
                market = new Market(catalogue.MarketId, catalogue.EventType.Id, catalogue.EventType.Name, catalogue.Event.Id, catalogue.Event.Name, catalogue.Event.CountryCode,
                    catalogue.Event.Venue, catalogue.Competition?.Id, catalogue.Competition?.Name, catalogue.MarketName, catalogue.MarketStartTime.ToLocalTime(), false,
                    catalogue.TotalMatched, Filter.MainMarketTypes.Contains(marketType), catalogue.Event.CountryCode, marketType, UserOptions.Options, BetfairStatus,
                    UserOptions.HasProfitLossPercentage, UserOptions.PercentageStake)
                {
                    Description = catalogue.Description,
                    SportId = Convert.ToInt32(catalogue.EventType.Id),
                    BFCommission = commission,
                    IsGoingLive = catalogue.Description.IsTurnInPlayEnabled
                };
                foreach (var runner in catalogue.Runners.OrderBy(l => l.SortPriority))
                    market.AddSelection(new Selection(runner.SelectionId, runner.RunnerName, runner.Handicap.ToString(CultureInfo.InvariantCulture), runner.Metadata, runner.SortPriority,
                        UserOptions.InnerPrice, UserOptions.MidlePrice, UserOptions.OuterPrice, UserOptions.Options, commission, catalogue.Description.LineRangeInfo,
                        UserOptions.HasProfitLossPercentage, UserOptions.PercentageStake, marketType));
                AllMarkets[market.Id] = market;
                return market;
            });
        }

        /// <summary>
        /// Applies the markets' books: with details their status, in play, total matched and start
        /// countdown, and the sounds of their changes after the first refresh; with prices their runners.
        /// </summary>
        private async Task RefreshMarkets(IEnumerable<Market> markets, bool details = true, bool prices = true)
        {
            var books = await Books(markets.Select(l => l.Id));
            OnUi(() =>
            {
                foreach (var book in books)
                {
                    Market market;
                    if (!AllMarkets.TryGetValue(book.MarketId, out market))
                        continue;
                    if (details)
                    {
                        if (market.LastRefreshDate != default(DateTime))
                            PlaySounds(market, book);
                        market.State = book.Status;
                        market.IsInPlay = book.Inplay;
                        market.TotalMatched = book.TotalMatched;
                        market.Starting = market.StartDate - DateTime.Now;
                        market.LastRefreshDate = DateTime.Now;
                    }
                    if (prices)
                        foreach (var runner in book.Runners)
                        {
                            var sel = market.Selections.FirstOrDefault(l => l.Id == runner.SelectionId);
                            if (sel == null)
                                continue;
                            AddMatched(sel, runner);
                            sel.Refresh(runner, book.Status);
                        }
                }
            });
        }

        /// <summary>
        /// The open markets' prices (the FullMarket rate) or their details (the MarketDetails rate).
        /// </summary>
        private Task RefreshOpenMarkets(bool prices)
        {
            return RefreshMarkets(AllMarkets.Values.Where(l => l.IsOpen).ToList(), !prices, prices);
        }

        /// <summary>
        /// The sounds of an open market's new details: its start comes within the going-live
        /// sound's seconds, it turns in play, it is suspended.
        /// </summary>
        private void PlaySounds(Market market, MarketBook book)
        {
            var seconds = UserOptions.Sounds.FirstOrDefault(l => l.Rule == SoundRule.Market_Going_Live)?.Seconds ?? 0;
            if (market.IsGoingLive && !book.Inplay && market.Starting.TotalSeconds > seconds && (market.StartDate - DateTime.Now).TotalSeconds <= seconds)
                Play(SoundRule.Market_Going_Live);
            if (book.Inplay && !market.IsInPlay)
                Play(SoundRule.Market_Live);
            if (book.Status == MarketStatus.SUSPENDED && market.State != MarketStatus.SUSPENDED)
                Play(SoundRule.Market_Suspend);
        }

        /// <summary>
        /// Adds what was matched on the runner since the last refresh to LastAmoutMatchedBack (at
        /// or below its best back price, which backers take) or LastAmoutMatchedLay (above it),
        /// which the Matched chart (UCMatched) shows and clears. A price's first volume counts as
        /// none, as in LadderInfo.NowMatched.
        /// </summary>
        private static void AddMatched(Selection sel, FootballBooksAPI.TO.Selection runner)
        {
            LadderInfo row;
            foreach (var volume in runner.TradeData?.TradeDataClass?.TradedVolume ?? new FootballBooksAPI.TO.TradedVolume[0])
            {
                if (volume.Size == null || !sel.LadderData.TryGetValue(Math.Round(volume.Price.Value, 2), out row) || row.Matched <= 0)
                    continue;
                if (volume.Price <= sel.BackOdd)
                    sel.LastAmoutMatchedBack += volume.Size.Value - row.Matched;
                else
                    sel.LastAmoutMatchedLay += volume.Size.Value - row.Matched;
            }
        }

        /// <summary>
        /// A market row with its runners; the runners at the three indexes are its odds columns.
        /// </summary>
        private static MarketInfo Info(MarketCatalogue catalogue, int indexOdd1, int indexOdd2, int indexOdd3)
        {
            var info = new MarketInfo(catalogue.MarketId, catalogue.EventType.Id, catalogue.EventType.Name, catalogue.Event.Id, catalogue.Event.Name, catalogue.Event.Venue,
                catalogue.Competition?.Name, catalogue.MarketName, catalogue.MarketStartTime.ToLocalTime(), catalogue.TotalMatched, catalogue.Event.CountryCode, catalogue.Event.CountryCode)
            {
                IsGoingLive = catalogue.Description.IsTurnInPlayEnabled
            };
            foreach (var runner in catalogue.Runners.OrderBy(l => l.SortPriority))
                info.Selections.Add(new SelectionInfo(runner.SelectionId, runner.RunnerName, runner.Handicap.ToString(CultureInfo.InvariantCulture), runner.SortPriority));
            info.Sel1 = indexOdd1 >= 0 && indexOdd1 < info.Selections.Count ? info.Selections[indexOdd1].Name : string.Empty;
            info.Sel2 = indexOdd2 >= 0 && indexOdd2 < info.Selections.Count ? info.Selections[indexOdd2].Name : string.Empty;
            info.Sel3 = indexOdd3 >= 0 && indexOdd3 < info.Selections.Count ? info.Selections[indexOdd3].Name : string.Empty;
            return info;
        }

        private static void Refresh(MarketInfo info, MarketBook book)
        {
            info.Status = book.Status;
            info.IsInPlay = book.Inplay;
            info.TotalMatched = book.TotalMatched;
            info.Starting = info.StartDate - DateTime.Now;
            info.LastCheckDate = DateTime.Now;
            var runner1 = book.Runners.FirstOrDefault(l => info.Selections.Any(s => s.Id == l.SelectionId && s.Name == info.Sel1));
            var runner2 = book.Runners.FirstOrDefault(l => info.Selections.Any(s => s.Id == l.SelectionId && s.Name == info.Sel2));
            var runner3 = book.Runners.FirstOrDefault(l => info.Selections.Any(s => s.Id == l.SelectionId && s.Name == info.Sel3));
            info.BackOddSel1 = Tool.OddText(runner1?.BestBack);
            info.LayOddSel1 = Tool.OddText(runner1?.BestLay);
            info.BackOddSel2 = Tool.OddText(runner2?.BestBack);
            info.LayOddSel2 = Tool.OddText(runner2?.BestLay);
            info.BackOddSel3 = Tool.OddText(runner3?.BestBack);
            info.LayOddSel3 = Tool.OddText(runner3?.BestLay);
        }

        private async Task RefreshRows(List<MarketInfo> rows)
        {
            var books = await Books(rows.Select(l => l.Id));
            OnUi(() =>
            {
                foreach (var row in rows)
                {
                    var book = books.FirstOrDefault(l => l.MarketId == row.Id);
                    if (book != null)
                        Refresh(row, book);
                }
            });
        }

        /// <summary>
        /// The rows of the open tabs, the search results, the recent and the highlighted markets.
        /// </summary>
        private Task RefreshMarketRows()
        {
            return RefreshRows(OnUi(() => UserOptions.Filters.Append(SearchFilter).Append(RecentFilter).SelectMany(l => l.Markets).Concat(HighlightMarkets).Distinct().ToList()));
        }

        private Task RefreshAlerts()
        {
            var alerts = OnUi(() => UserOptions.Alerts.Concat(UserOptions.Filters).Where(l => l.IsAlert).Distinct().ToList());
            return Task.WhenAll(alerts.Select(l => RefreshFilter(l, l.NumMarkets)));
        }

        /// <summary>
        /// While the live scores are on, Scores follows the feed, each score with the incidents of its
        /// match's events (the feed's team_id "A" is the home side), and each open market and market
        /// row shows the score of its event.
        /// </summary>
        private async Task RefreshScores()
        {
            if (!CashOut.IsLiveScoreActive)
                return;
            var scores = await Call("GetScores", services.GetScores, null);
            var events = await Call("GetEvents", services.GetEvents, null);
            OnUi(() =>
            {
                foreach (var gone in Scores.Where(l => scores.All(s => s.EventId != l.EventId)).ToList())
                    Scores.Remove(gone);
                foreach (var score in scores)
                {
                    var known = Scores.FirstOrDefault(l => l.EventId == score.EventId);
                    if (known == null)
                        Scores.Add(known = score);
                    else
                    {
                        known.Result = score.Result;
                        known.TimeDetails = score.TimeDetails;
                    }
                    known.Incidents = events.Where(l => l.MatchId == score.EventId).SelectMany(l => l.Data.Values).OrderBy(l => Convert.ToInt32(l.Minute))
                        .Select(l => ((CodeEventSoccer)l.CodeInt, l.TeamId == "A")).ToList();
                }
                foreach (var market in AllMarkets.Values)
                    market.Score = Scores.FirstOrDefault(l => l.EventId == market.EventId);
                foreach (var row in UserOptions.Filters.SelectMany(l => l.Markets).Concat(HighlightMarkets))
                {
                    var score = Scores.FirstOrDefault(l => l.EventId == row.EventId);
                    row.Score = score != null ? score.Result : string.Empty;
                    row.TimeElapsed = score != null ? score.TimeDetails : string.Empty;
                }
            });
        }
    }
}
