using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OBRETIX.Core.TO.Soccer
{
    /// <summary>
    /// The feed sends an empty array instead of an object when a section has no data; that (and
    /// null) is read as null, and an object is read into the property's type.
    /// </summary>
    public class JsonNullArrayConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            return token.Type == JTokenType.Object ? token.ToObject(objectType, serializer) : null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
