/*
 * Wraps the per-type Statistic rows read from the JSON "statistics" array.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace OBRETIX.Core.TO.Soccer
{
    public class StatisticData
    {
        [JsonProperty(PropertyName = "statistics")]
        public IList<Statistic> Statistics { get; set; }
    }
}
