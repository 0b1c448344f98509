using Newtonsoft.Json;

namespace OBRETIX.Core.TO.Soccer
{
    public class Stats
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "flush")]
        public bool Flush { get; set; }

        [JsonProperty(PropertyName = "match_id")]
        public string MatchId { get; set; }

        /// <summary>
        /// Data is read through JsonNullArrayConverter rather than being bound directly to
        /// StatisticData.
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        [JsonConverter(typeof(JsonNullArrayConverter))]
        public StatisticData Data { get; set; }
    }
}
