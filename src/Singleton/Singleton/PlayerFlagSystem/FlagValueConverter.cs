/*
 * Newtonsoft.Json converter that FlagValue's JsonConverter attribute attaches to it. It writes
 * each flag as a standalone object with type and value properties and rebuilds flags through the
 * typed FlagValue constructors. This is the same shape as FlagValue.JsonWrite's inner object,
 * without the flagState wrapper.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class FlagValueConverter : JsonConverter<FlagValue>
{
    public override void WriteJson(JsonWriter writer, FlagValue value, JsonSerializer serializer)
    {
        writer.WriteStartObject();
        writer.WritePropertyName("type");
        writer.WriteValue(value.Type);

        writer.WritePropertyName("value");
        // Value is cast to the exact type that Type names. A Type outside the four cases throws
        // rather than writing a value-less object.
        switch (value.Type)
        {
            case FlagValue.FlagType.Bool:
            writer.WriteValue((bool)value.Value);
            break;

            case FlagValue.FlagType.Int:
            writer.WriteValue((int)value.Value);
            break;

            case FlagValue.FlagType.Float:
            writer.WriteValue((float)value.Value);
            break;

            case FlagValue.FlagType.String:
            writer.WriteValue((string)value.Value);
            break;

            default:
            throw new JsonSerializationException($"Unknown FlagType: {value.Type}");
        }

        writer.WriteEndObject();
    }

    public override FlagValue ReadJson(JsonReader reader, Type objectType, FlagValue existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // The whole object is loaded into a JObject first, which consumes it from the reader and
        // lets type and value appear in either order.
        JObject obj = JObject.Load(reader);

        JToken typeToken = obj["type"];
        JToken valueToken = obj["value"];

        if (typeToken == null || valueToken == null)
            throw new JsonSerializationException("Invalid FlagValue JSON format.");

        // A numeric type such as 7 still converts to the enum, then lands in the default branch
        // and throws.
        FlagValue.FlagType type = typeToken.ToObject<FlagValue.FlagType>();

        switch (type)
        {
            case FlagValue.FlagType.Bool:
            return new FlagValue(valueToken.ToObject<bool>());
            case FlagValue.FlagType.Int:
            return new FlagValue(valueToken.ToObject<int>());
            case FlagValue.FlagType.Float:
            // Json.NET converts the token to the CLR type that type names, e.g. type Float with
            // value 2 yields 2f.
            return new FlagValue(valueToken.ToObject<float>());
            case FlagValue.FlagType.String:
            return new FlagValue(valueToken.ToObject<string>());

            default:
            throw new JsonSerializationException($"Unknown FlagType: {type}");
        }
    }
}
