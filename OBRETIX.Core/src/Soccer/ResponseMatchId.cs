/*
 * JSON-RPC reply whose result is read straight into a MatchData, whose constructor needs a running
 * WPF application.
 */
using Newtonsoft.Json;

namespace OBRETIX.Core.TO.Soccer
{
    public class ResponseMatchId
    {
        [JsonProperty(PropertyName = "jsonrpc")]
        public double JsonRpc { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }


        [JsonProperty(PropertyName = "result")]
        public MatchData Result { get; set; }

    }
}
