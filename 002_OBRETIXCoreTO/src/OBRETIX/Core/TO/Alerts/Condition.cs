using System;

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
