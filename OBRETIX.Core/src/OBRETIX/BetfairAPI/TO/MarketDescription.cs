/*
 * Describes a market's type and rules, and holds the outcome of a login. Each description property
 * carries an explicit JsonProperty name, which fixes its JSON field whatever its C# name; for
 * example, bspMarket binds to IsBspMarket.
 */
using Newtonsoft.Json;

namespace OBRETIX.BetfairAPI.TO
{
    public class MarketDescription
    {
        [JsonProperty(PropertyName = "marketType")]
        public string MarketType { get; set; }

        [JsonProperty(PropertyName = "bettingType")]
        public MarketBettingType BettingType { get; set; }

        [JsonProperty(PropertyName = "bspMarket")]
        public bool IsBspMarket { get; set; }

        [JsonProperty(PropertyName = "persistenceEnabled")]
        public bool IsPersistenceEnabled { get; set; }

        [JsonProperty(PropertyName = "turnInPlayEnabled")]
        public bool IsTurnInPlayEnabled { get; set; }

        /// <summary>
        /// Left null when the answer has no lineRangeInfo field, and passed on as it is to the
        /// selections.
        /// </summary>
        [JsonProperty(PropertyName = "lineRangeInfo")]
        public MarketLineRangeInfo LineRangeInfo { get; set; }

        [JsonProperty(PropertyName = "rules")]
        public string Rules { get; set; }
    }

    public class MarketLineRangeInfo
    {
        [JsonProperty(PropertyName = "minUnitValue")]
        public double MinUnitValue { get; set; }

        [JsonProperty(PropertyName = "maxUnitValue")]
        public double MaxUnitValue { get; set; }

        [JsonProperty(PropertyName = "interval")]
        public double Interval { get; set; }
    }

    public class LoginResult
    {
        public LoginStatus Status { get; set; }

        /// <summary>
        /// Null on success and when a 2-step code is merely required; see ExchangeClient.Login.
        /// </summary>
        public string Error { get; set; }
    }
}
