namespace OBRETIX.Core.EvvoTroWCF
{
    /// <summary>
    /// The version service's answer, the result type of CheckVersionWhiteLabelCompletedEventArgs;
    /// nothing reads its fields (the app reads the version as TO.Version).
    /// </summary>
    public class VersionResult
    {
    }
}
