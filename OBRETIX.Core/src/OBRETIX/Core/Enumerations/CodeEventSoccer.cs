namespace OBRETIX.Core.Enumerations
{
    /// <summary>
    /// Kinds of match incident in the soccer feed; Soccer.EventData.CodeInt maps the feed codes
    /// onto it.
    /// </summary>
    public enum CodeEventSoccer
    {
        NA,
        Goal,
        OwnGoal,
        Penalty,
        YellowCard,
        SecondYellowCard,
        RedCard,
        Substitution,
        Scored,
        Missed
    }
}
