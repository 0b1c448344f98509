/*
 * Maps the JSON "soccer" list of match ids into a HashSet, which drops duplicate ids.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace OBRETIX.Core.TO.Soccer
{
    public class Games
    {
        [JsonProperty(PropertyName = "soccer")]
        public HashSet<string> MatchIds { get; set; }
    }
}
