namespace OBRETIX.Core.TO.APIStatus
{
    /// <summary>
    /// The type of a background job's entry in BetfairStatus.CoreStatus and Logger.CoreStatus.
    /// </summary>
    public class CoreStatus
    {
    }
}
