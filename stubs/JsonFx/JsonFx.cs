// Stand-in for the JsonFx.Json plug-in (JsonWriter.Serialize / JsonReader.Deserialize<T>), handing on to
// Newtonsoft.Json: public fields and properties, numbers given as JSON strings are accepted for numeric
// fields, unknown members are ignored, invalid JSON throws.
using Newtonsoft.Json;

namespace JsonFx.Json
{
    public class JsonDeserializationException : System.Exception
    {
        public JsonDeserializationException(string message, System.Exception inner) : base(message, inner) { }
    }

    public class JsonSerializationException : System.Exception
    {
        public JsonSerializationException(string message, System.Exception inner) : base(message, inner) { }
    }

    internal static class JsonFxSettings
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Culture = System.Globalization.CultureInfo.InvariantCulture,
            FloatParseHandling = FloatParseHandling.Double,
        };
    }

    public class JsonWriter
    {
        public static string Serialize(object value)
        {
            try { return JsonConvert.SerializeObject(value, Formatting.None, JsonFxSettings.Settings); }
            catch (JsonException e) { throw new JsonSerializationException(e.Message, e); }
        }
    }

    public class JsonReader
    {
        public static T Deserialize<T>(string value)
        {
            try { return JsonConvert.DeserializeObject<T>(value, JsonFxSettings.Settings); }
            catch (JsonException e) { throw new JsonDeserializationException(e.Message, e); }
        }
    }
}
