using System.Collections.Generic;

namespace OBRETIX.BetfairAPI.TO
{
    /// <summary>
    /// Which markets an exchange call covers; a list left null does not restrict.
    /// </summary>
    public class MarketFilter
    {
        public string TextQuery { get; set; }

        public List<string> EventTypeIds { get; set; }

        public List<string> EventIds { get; set; }

        public List<string> CompetitionIds { get; set; }

        public List<string> MarketIds { get; set; }

        public List<string> MarketTypeCodes { get; set; }

        public bool? InPlayOnly { get; set; }
    }
}
