using System.Collections.Concurrent;

namespace OBRETIX.Core.TO.APIStatus
{
    /// <summary>
    /// What the logs and login windows show of the exchange's health: both endpoints, and a
    /// colour, an image flag and a text for the overall state, which is OK while both are online.
    /// CoreStatus, which the logs window hands to the Logger, stays empty: no window shows the jobs.
    /// </summary>
    public class BetfairStatus
    {
        public BetfairStatus()
        {
            APIUKStatus = new API();
            ESAAPIStatus = new API();
            CoreStatus = new ConcurrentDictionary<string, CoreStatus>();
        }

        public API APIUKStatus { get; set; }

        public API ESAAPIStatus { get; set; }

        private bool Online => APIUKStatus.IsOnline && ESAAPIStatus.IsOnline;

        public string StatusColor => Online ? "#5AB964" : "#ED1B2E";

        public string HasErrorImage => Online ? "Collapsed" : "Visible";

        public string StatusText => Online ? "OK" : "ERROR";

        public string FontLogsColor => Online ? "Black" : "White";

        public ConcurrentDictionary<string, CoreStatus> CoreStatus { get; set; }
    }
}
