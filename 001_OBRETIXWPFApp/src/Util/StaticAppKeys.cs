namespace OBRETIX.WPFApp.Util
{
    /// <summary>
    /// Fixed values the app falls back to.
    /// </summary>
    public static class StaticAppKeys
    {
        /// <summary>
        /// Language code given to the settings when they are upgraded to a new version.
        /// </summary>
        public const string DefaultCulture = "en";
    }
}
