using System;

namespace OBRETIX.Core.TO.Alerts
{
    /// <summary>
    /// One condition of an alert.
    /// </summary>
    [Serializable]
    public class Condition
    {
        public int Id { get; set; }
    }
}
