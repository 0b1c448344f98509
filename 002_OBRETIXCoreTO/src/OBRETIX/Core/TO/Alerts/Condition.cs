using System;
using System.Collections.Generic;
using System.Linq;
using OBRETIX.BetfairAPI.TO;

namespace OBRETIX.Core.TO.Alerts
{
    /// <summary>
    /// One condition of an alert. A soccer alert's condition has a ConditionsType and keeps every
    /// field of the simple editor; a condition of another sport has none and watches one market
    /// type by its selection, prices, matched amount and timing.
    /// </summary>
    [Serializable]
    public class Condition
    {
        /// <summary>
        /// A condition on any sport's market type, without a ConditionsType.
        /// </summary>
        public Condition(string description, string marketType, int selIndex, double minOdd, double maxOdd, double minMatched,
            bool isBeforeStart, bool isAfterStart, int minutes, bool isMarketOpen, bool isMarketClosed, bool isMarketWinner,
            bool isNotWinner, int selWinnerIndex)
        {
            Description = description;
            MarketType = marketType;
            SelIndex = selIndex;
            MinOdd = minOdd;
            MaxOdd = maxOdd;
            MinMatched = minMatched;
            IsBeforeStart = isBeforeStart;
            IsAfterStart = isAfterStart;
            Minutes = minutes;
            IsMarketOpen = isMarketOpen;
            IsMarketClosed = isMarketClosed;
            IsMarketWinner = isMarketWinner;
            IsNotWinner = isNotWinner;
            SelWinnerIndex = selWinnerIndex;
        }

        /// <summary>
        /// A soccer condition of the given type. The indexes are the editor's list positions, -1
        /// for none. MarketType is the live market for a MarketLive condition and the pre-live
        /// market otherwise.
        /// </summary>
        public Condition(int favouriteIndex, double favouriteOdd, string marketPreLive, double matchedVolumePreLive,
            int selectionPreLiveIndex, double oddSelectionPreLive, int signalOddSelectionPreLiveIndex, int minutesMatchLiveIndex,
            int goalsScoredTotalIndex, int goalsScoredDifferenceIndex, int goalsScoredHomeIndex, int goalsScoredAwayIndex,
            int redCardsIndex, int firstScoreIndex, int favouriteResultIndex, int minutesMarketLiveIndex, string marketLive,
            double matchedVolumeLive, int selectionLiveIndex, double oddSelectionLive, int signalOddSelectionLiveIndex,
            Conditions conditionsType, string description, int id)
        {
            FavouriteIndex = favouriteIndex;
            FavouriteOdd = favouriteOdd;
            MatchedVolumePreLive = matchedVolumePreLive;
            SelectionPreLiveIndex = selectionPreLiveIndex;
            OddSelectionPreLive = oddSelectionPreLive;
            SignalOddSelectionPreLiveIndex = signalOddSelectionPreLiveIndex;
            MinutesMatchLiveIndex = minutesMatchLiveIndex;
            GoalsScoredTotalIndex = goalsScoredTotalIndex;
            GoalsScoredDifferenceIndex = goalsScoredDifferenceIndex;
            GoalsScoredHomeIndex = goalsScoredHomeIndex;
            GoalsScoredAwayIndex = goalsScoredAwayIndex;
            RedCardsIndex = redCardsIndex;
            FirstScoreIndex = firstScoreIndex;
            FavouriteResultIndex = favouriteResultIndex;
            MinutesMarketLiveIndex = minutesMarketLiveIndex;
            MatchedVolumeLive = matchedVolumeLive;
            SelectionLiveIndex = selectionLiveIndex;
            OddSelectionLive = oddSelectionLive;
            SignalOddSelectionLiveIndex = signalOddSelectionLiveIndex;
            ConditionsType = conditionsType;
            MarketType = conditionsType == Conditions.MarketLive ? marketLive : marketPreLive;
            Description = description;
            Id = id;
        }

        /// <summary>
        /// Whether the condition is about markets of this one's type: MarketType names its type
        /// code or its name, or is empty.
        /// </summary>
        public bool Watches(MarketCatalogue market)
        {
            return string.IsNullOrEmpty(MarketType) || MarketType == market.Description?.MarketType || MarketType == market.MarketName;
        }

        /// <summary>
        /// Whether the market meets the condition now. A runner index counts the runners in the
        /// exchange's order; -1 checks no runner's price. A price is the runner's best back.
        /// Without a ConditionsType: the runner's price within MinOdd..MaxOdd, MinMatched, and the
        /// triggers checked (Minutes before the start, Minutes after it in play, market open or
        /// closed, runner SelWinnerIndex winner or loser). MarketPreLive and MarketLive: the matched
        /// volume and the runner's price at or below the odd (signal index 0) or at or above it (any
        /// other), MarketLive in play only; the pre-live part holds in play too, as a simple alert
        /// watches in-play markets and joins it with the live conditions on the same market.
        /// FavoriteOdd: the runner FavouriteIndex is the favourite at or below FavouriteOdd. The
        /// goal kinds read the score "home - away". The kinds the feeds give no data for (match
        /// minutes, first scorer, red cards, favourite's result) never hold.
        /// </summary>
        public bool Holds(MarketCatalogue market, MarketBook book, Score score)
        {
            var runners = market.Runners.OrderBy(l => l.SortPriority).Select(r => book.Runners.FirstOrDefault(l => l.SelectionId == r.SelectionId)).ToList();
            var goals = score?.Result?.Split('-').Select(l => int.TryParse(l, out var count) ? count : -1).ToList();
            var hasGoals = goals != null && goals.Count == 2 && goals.All(l => l >= 0);
            switch (ConditionsType)
            {
                case null:
                    var toStart = (market.MarketStartTime - DateTime.UtcNow).TotalMinutes;
                    var winner = SelWinnerIndex >= 0 && SelWinnerIndex < runners.Count ? runners[SelWinnerIndex]?.Status : null;
                    return Priced(runners, SelIndex, l => l >= MinOdd && l <= MaxOdd) && book.TotalMatched >= MinMatched
                        && (!IsBeforeStart || (!book.Inplay && toStart <= Minutes)) && (!IsAfterStart || (book.Inplay && -toStart >= Minutes))
                        && (!IsMarketOpen || book.Status == MarketStatus.OPEN) && (!IsMarketClosed || book.Status == MarketStatus.CLOSED)
                        && (!IsMarketWinner || winner == "WINNER") && (!IsNotWinner || winner == "LOSER");
                case Conditions.MarketPreLive:
                    return book.TotalMatched >= MatchedVolumePreLive
                        && Priced(runners, SelectionPreLiveIndex, l => SignalOddSelectionPreLiveIndex == 0 ? l <= OddSelectionPreLive : l >= OddSelectionPreLive);
                case Conditions.MarketLive:
                    return book.Inplay && book.TotalMatched >= MatchedVolumeLive
                        && Priced(runners, SelectionLiveIndex, l => SignalOddSelectionLiveIndex == 0 ? l <= OddSelectionLive : l >= OddSelectionLive);
                case Conditions.FavoriteOdd:
                    var favourite = runners.Where(l => l?.BestBack != null).OrderBy(l => l.BestBack).FirstOrDefault();
                    return favourite != null && runners.IndexOf(favourite) == FavouriteIndex && favourite.BestBack <= FavouriteOdd;
                case Conditions.GoalsScoredTotal:
                    return hasGoals && goals[0] + goals[1] == GoalsScoredTotalIndex;
                case Conditions.GoalsScoredDifference:
                    return hasGoals && Math.Abs(goals[0] - goals[1]) == GoalsScoredDifferenceIndex;
                case Conditions.GoalsScoredHomeAndAway:
                    return hasGoals && (GoalsScoredHomeIndex == -1 || goals[0] == GoalsScoredHomeIndex) && (GoalsScoredAwayIndex == -1 || goals[1] == GoalsScoredAwayIndex);
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when no runner is named (-1), else whether the runner has a price that passes.
        /// </summary>
        private static bool Priced(List<FootballBooksAPI.TO.Selection> runners, int index, Func<double, bool> passes)
        {
            if (index == -1)
                return true;
            var price = index >= 0 && index < runners.Count ? runners[index]?.BestBack : null;
            return price != null && passes(price.Value);
        }

        public int Id { get; set; }

        public Conditions? ConditionsType { get; set; }

        public string Description { get; set; }

        public string MarketType { get; set; }

        public int SelIndex { get; set; }

        public double MinOdd { get; set; }

        public double MaxOdd { get; set; }

        public double MinMatched { get; set; }

        public bool IsBeforeStart { get; set; }

        public bool IsAfterStart { get; set; }

        public int Minutes { get; set; }

        public bool IsMarketOpen { get; set; }

        public bool IsMarketClosed { get; set; }

        public bool IsMarketWinner { get; set; }

        public bool IsNotWinner { get; set; }

        public int SelWinnerIndex { get; set; }

        public int FavouriteIndex { get; set; }

        public double FavouriteOdd { get; set; }

        public double MatchedVolumePreLive { get; set; }

        public int SelectionPreLiveIndex { get; set; }

        public double OddSelectionPreLive { get; set; }

        public int SignalOddSelectionPreLiveIndex { get; set; }

        public int MinutesMatchLiveIndex { get; set; }

        public int GoalsScoredTotalIndex { get; set; }

        public int GoalsScoredDifferenceIndex { get; set; }

        public int GoalsScoredHomeIndex { get; set; }

        public int GoalsScoredAwayIndex { get; set; }

        public int RedCardsIndex { get; set; }

        public int FirstScoreIndex { get; set; }

        public int FavouriteResultIndex { get; set; }

        public int MinutesMarketLiveIndex { get; set; }

        public double MatchedVolumeLive { get; set; }

        public int SelectionLiveIndex { get; set; }

        public double OddSelectionLive { get; set; }

        public int SignalOddSelectionLiveIndex { get; set; }
    }
}
