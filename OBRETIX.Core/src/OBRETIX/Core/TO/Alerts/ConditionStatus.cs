namespace OBRETIX.Core.TO.Alerts
{
    /// <summary>
    /// Where a market stands against an alert's conditions.
    /// </summary>
    public enum ConditionStatus
    {
        NONE
    }
}
