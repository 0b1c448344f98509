namespace OBRETIX.Core.EvvoTroWCF
{
    /// <summary>
    /// The version service's answer, the result type of CheckVersionWhiteLabelCompletedEventArgs.
    /// </summary>
    public class VersionResult
    {
    }
}
