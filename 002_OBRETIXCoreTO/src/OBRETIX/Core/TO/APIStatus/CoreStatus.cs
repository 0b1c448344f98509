using System;

namespace OBRETIX.Core.TO.APIStatus
{
    /// <summary>
    /// The state of one of the program's background jobs (price refresh, orders, scores...).
    /// </summary>
    public class CoreStatus
    {
        public string Name { get; set; }

        public bool IsRunning { get; set; }

        public DateTime LastRun { get; set; }
    }
}
