using System.Collections.Generic;

namespace OBRETIX.WPFApp.Util
{
    /// <summary>
    /// The bets of one market to cancel together.
    /// </summary>
    public class MarketUtil
    {
        public string MarketId { get; set; }
        public List<string> BetIds { get; set; }
    }
}
