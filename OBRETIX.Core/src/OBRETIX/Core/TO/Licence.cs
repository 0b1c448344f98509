using System;

namespace OBRETIX.Core.TO
{
    /// <summary>
    /// A licence granted by the licence service: who sold it and when it renews.
    /// </summary>
    public class Licence
    {
        public string Provider { get; set; }

        public DateTime NextRenewalDate { get; set; }
    }
}
