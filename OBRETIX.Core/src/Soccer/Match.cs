/*
 * Maps a match message with the type, flush and match id envelope, carrying its payload as
 * MatchData under "data".
 */
using System;
using Newtonsoft.Json;
using OBRETIX.FootballBooksAPI.TO;

namespace OBRETIX.Core.TO.Soccer
{
    public class Match
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "flush")]
        public bool Flush { get; set; }
        [JsonProperty(PropertyName = "match_id")]
        public string MatchId { get; set; }
        [JsonProperty(PropertyName = "data")]
        public MatchData Data { get; set; }
    }
}
