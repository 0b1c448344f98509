/*
 * JSON-RPC request body: protocol version as a number, method name, request id, and an array of
 * integer parameters.
 */
using Newtonsoft.Json;

namespace OBRETIX.Core.TO.Soccer
{
    public class RequestMatchId
    {
        [JsonProperty(PropertyName = "jsonrpc")]
        public double JsonRpc { get; set; }

        [JsonProperty(PropertyName = "method")]
        public string Method { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "params")]
        public int[] Params { get; set; }

    }
}
