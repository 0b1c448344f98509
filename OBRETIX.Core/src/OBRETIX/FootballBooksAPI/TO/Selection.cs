using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OBRETIX.FootballBooksAPI.TO
{
    /// <summary>
    /// One runner of the price feed: its ladder of back and lay prices with the money waiting at
    /// each, and its trade data. Selection.Refresh in OBRETIX.Core.TO applies it to a runner.
    /// </summary>
    public class Selection
    {
        [JsonProperty(PropertyName = "selectionId")]
        public long SelectionId { get; set; }
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
        [JsonProperty(PropertyName = "tradeData")]
        public TradeData? TradeData { get; set; }
        [JsonProperty(PropertyName = "priceLadder")]
        public PriceLadder[] PriceLadder { get; set; }

        /// <summary>
        /// The highest price with money waiting to back, null when there is none.
        /// </summary>
        public double? BestBack => PriceLadder?.Max(l => l.Back);

        /// <summary>
        /// The lowest price with money waiting to lay, null when there is none.
        /// </summary>
        public double? BestLay => PriceLadder?.Min(l => l.Lay);
    }

    /// <summary>
    /// The feed sends the trade data either as an object or as null/empty; only the object form
    /// carries data, in TradeDataClass.
    /// </summary>
    [JsonConverter(typeof(TradeDataConverter))]
    public struct TradeData
    {
        public TradeDataClass TradeDataClass;
    }

    public class TradeDataClass
    {
        [JsonProperty(PropertyName = "totalMatched")]
        public double? TotalMatched { get; set; }
        [JsonProperty(PropertyName = "lastPriceTraded")]
        public double? LastPriceTraded { get; set; }
        [JsonProperty(PropertyName = "tradedVolume")]
        public TradedVolume[] TradedVolume { get; set; }
    }

    public class TradedVolume
    {
        [JsonProperty(PropertyName = "price")]
        public double? Price { get; set; }
        [JsonProperty(PropertyName = "size")]
        public double? Size { get; set; }
    }

    public class PriceLadder
    {
        [JsonProperty(PropertyName = "back")]
        public double? Back { get; set; }
        [JsonProperty(PropertyName = "backMaxStake")]
        public double? BackMaxStake { get; set; }
        [JsonProperty(PropertyName = "lay")]
        public double? Lay { get; set; }
        [JsonProperty(PropertyName = "layMaxStake")]
        public double? LayMaxStake { get; set; }
    }

    internal class TradeDataConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(TradeData) || objectType == typeof(TradeData?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Object)
                return new TradeData { TradeDataClass = token.ToObject<TradeDataClass>(serializer) };
            return objectType == typeof(TradeData) ? new TradeData() : (object)null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, ((TradeData)value).TradeDataClass);
        }
    }
}
