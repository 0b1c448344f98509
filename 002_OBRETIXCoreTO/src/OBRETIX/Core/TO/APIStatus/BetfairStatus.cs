using System.Collections.Concurrent;

namespace OBRETIX.Core.TO.APIStatus
{
    /// <summary>
    /// What the logs and login windows show of the exchange's health: both endpoints, a colour,
    /// an image flag and a text for the overall state. CoreStatus, which the logs window hands to
    /// the Logger, stays empty: no window shows the jobs.
    /// </summary>
    public class BetfairStatus
    {
        public BetfairStatus()
        {
            APIUKStatus = new API();
            ESAAPIStatus = new API();
            CoreStatus = new ConcurrentDictionary<string, CoreStatus>();
            Update();
        }

        public API APIUKStatus { get; set; }

        public API ESAAPIStatus { get; set; }

        public string StatusColor { get; private set; }

        public string HasErrorImage { get; private set; }

        public string StatusText { get; private set; }

        public string FontLogsColor { get; private set; }

        public ConcurrentDictionary<string, CoreStatus> CoreStatus { get; set; }

        /// <summary>
        /// Recomputes the overall texts and colours from the two endpoints.
        /// </summary>
        public void Update()
        {
            var online = APIUKStatus.IsOnline && ESAAPIStatus.IsOnline;
            StatusColor = online ? "#5AB964" : "#ED1B2E";
            FontLogsColor = online ? "Black" : "White";
            HasErrorImage = online ? "Collapsed" : "Visible";
            StatusText = online ? "OK" : "ERROR";
        }
    }
}
