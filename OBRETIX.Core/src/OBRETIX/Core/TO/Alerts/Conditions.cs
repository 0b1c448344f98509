namespace OBRETIX.Core.TO.Alerts
{
    /// <summary>
    /// The kinds of alert condition, in the order of the alert editors' lists.
    /// </summary>
    public enum Conditions
    {
        MarketPreLive,
        FavoriteOdd,
        MinutesMatchLive,
        GoalsScoredTotal,
        GoalsScoredDifference,
        GoalsScoredHomeAndAway,
        GoalsScoredFirst,
        RedCards,
        FavoriteResult,
        MarketLive
    }
}
