using System;
using System.Collections.Generic;
using System.Linq;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core.Enumerations;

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
        /// for none. MarketType is the live market for a MarketLive condition, the pre-live market
        /// for a MarketPreLive one, and none for the others, which are judged on the match odds.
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
            MarketType = conditionsType == Conditions.MarketLive ? marketLive : conditionsType == Conditions.MarketPreLive ? marketPreLive : null;
            Description = description;
            Id = id;
        }

        /// <summary>
        /// The type of the markets the condition is judged on: MarketType, or the match odds when
        /// it has none.
        /// </summary>
        public string WatchedType => string.IsNullOrEmpty(MarketType) ? "MATCH_ODDS" : MarketType;

        /// <summary>
        /// Whether the condition is about markets of this one's type: WatchedType names its type
        /// code or its name.
        /// </summary>
        public bool Watches(MarketCatalogue market)
        {
            return WatchedType == market.Description?.MarketType || WatchedType == market.MarketName;
        }

        /// <summary>
        /// Whether the market meets the condition now. A runner index counts the runners in the
        /// exchange's order; -1 checks no runner's price. A price is the runner's best back.
        /// Without a ConditionsType: the runner's price within MinOdd..MaxOdd (any runner's for
        /// -1), MinMatched, and the triggers checked (Minutes before the start, Minutes after it in
        /// play, market open or closed, runner SelWinnerIndex winner or loser); a closed market has
        /// no prices, so there the price is not judged. MarketPreLive and MarketLive: the matched
        /// volume and the runner's price at or below the odd (signal index 0) or at or above it
        /// (any other), MarketLive in play only and from the match minute
        /// MinutesMarketLiveIndex on; the pre-live part holds in play too, as a simple alert watches
        /// in-play markets. The favourite is the runner with the lowest price. FavoriteOdd: the
        /// runner FavouriteIndex is the favourite at or below FavouriteOdd. MinutesMatchLive: the
        /// match minute, the leading number of the feed's time, is at or past the index. The goal
        /// kinds read the score "home - away"; FavoriteResult: the favourite, home or away, wins,
        /// draws or loses (index 0, 1, 2). GoalsScoredFirst and RedCards read the score's
        /// incidents: the side (index 0 home, 1 away, -1 neither) scored the first goal (an own goal
        /// counts for the other side), or was shown a red card (or a second yellow).
        /// </summary>
        public bool Holds(MarketCatalogue market, MarketBook book, Score score)
        {
            var runners = market.Runners.OrderBy(l => l.SortPriority).Select(r => book.Runners.FirstOrDefault(l => l.SelectionId == r.SelectionId)).ToList();
            var goals = score?.Result?.Split('-').Select(l => int.TryParse(l, out var count) ? count : -1).ToList();
            var hasGoals = goals != null && goals.Count == 2 && goals.All(l => l >= 0);
            var minute = int.TryParse(new string((score?.TimeDetails ?? "").TakeWhile(char.IsDigit).ToArray()), out var played) ? played : (int?)null;
            var favourite = runners.Where(l => l?.BestBack != null).OrderBy(l => l.BestBack).FirstOrDefault();
            var incidents = score?.Incidents ?? new List<(CodeEventSoccer Code, bool IsHome)>();
            switch (ConditionsType)
            {
                case null:
                    var toStart = (market.MarketStartTime - DateTime.UtcNow).TotalMinutes;
                    var winner = SelWinnerIndex >= 0 && SelWinnerIndex < runners.Count ? runners[SelWinnerIndex]?.Status : null;
                    Func<double?, bool> inRange = l => l >= MinOdd && l <= MaxOdd;
                    return (book.Status == MarketStatus.CLOSED || (SelIndex == -1 ? runners.Any(l => inRange(l?.BestBack)) : Priced(runners, SelIndex, l => inRange(l)))) && book.TotalMatched >= MinMatched
                        && (!IsBeforeStart || (!book.Inplay && toStart <= Minutes)) && (!IsAfterStart || (book.Inplay && -toStart >= Minutes))
                        && (!IsMarketOpen || book.Status == MarketStatus.OPEN) && (!IsMarketClosed || book.Status == MarketStatus.CLOSED)
                        && (!IsMarketWinner || winner == "WINNER") && (!IsNotWinner || winner == "LOSER");
                case Conditions.MarketPreLive:
                    return book.TotalMatched >= MatchedVolumePreLive
                        && Priced(runners, SelectionPreLiveIndex, l => SignalOddSelectionPreLiveIndex == 0 ? l <= OddSelectionPreLive : l >= OddSelectionPreLive);
                case Conditions.MarketLive:
                    return book.Inplay && (MinutesMarketLiveIndex == -1 || minute >= MinutesMarketLiveIndex) && book.TotalMatched >= MatchedVolumeLive
                        && Priced(runners, SelectionLiveIndex, l => SignalOddSelectionLiveIndex == 0 ? l <= OddSelectionLive : l >= OddSelectionLive);
                case Conditions.FavoriteOdd:
                    return favourite != null && runners.IndexOf(favourite) == FavouriteIndex && favourite.BestBack <= FavouriteOdd;
                case Conditions.MinutesMatchLive:
                    return minute >= MinutesMatchLiveIndex;
                case Conditions.GoalsScoredTotal:
                    return hasGoals && goals[0] + goals[1] == GoalsScoredTotalIndex;
                case Conditions.GoalsScoredDifference:
                    return hasGoals && Math.Abs(goals[0] - goals[1]) == GoalsScoredDifferenceIndex;
                case Conditions.GoalsScoredHomeAndAway:
                    return hasGoals && (GoalsScoredHomeIndex == -1 || goals[0] == GoalsScoredHomeIndex) && (GoalsScoredAwayIndex == -1 || goals[1] == GoalsScoredAwayIndex);
                case Conditions.GoalsScoredFirst:
                    return FirstScoreIndex >= 0 && incidents.Where(l => l.Code == CodeEventSoccer.Goal || l.Code == CodeEventSoccer.Penalty || l.Code == CodeEventSoccer.OwnGoal).Take(1)
                        .Any(l => l.IsHome == (FirstScoreIndex == 0) != (l.Code == CodeEventSoccer.OwnGoal));
                case Conditions.RedCards:
                    return RedCardsIndex >= 0 && incidents.Any(l => (l.Code == CodeEventSoccer.RedCard || l.Code == CodeEventSoccer.SecondYellowCard) && l.IsHome == (RedCardsIndex == 0));
                case Conditions.FavoriteResult:
                    var side = runners.IndexOf(favourite);
                    return hasGoals && favourite != null && side < 2 && Math.Sign(goals[side] - goals[1 - side]) == 1 - FavouriteResultIndex;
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
