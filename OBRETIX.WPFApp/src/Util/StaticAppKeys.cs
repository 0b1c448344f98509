using System.Configuration;

namespace OBRETIX.WPFApp.Util
{
    /// <summary>
    /// Fixed values the app falls back to.
    /// </summary>
    public static class StaticAppKeys
    {
        /// <summary>
        /// Language code given to the settings when they are upgraded to a new version: the
        /// culture the installer wrote to the appSettings key DefaultCulture, else "en".
        /// </summary>
        public static string DefaultCulture => ConfigurationManager.AppSettings["DefaultCulture"] ?? "en";
    }
}
