/*
 * Holds one flag as a tagged value: Type selects which of four backing fields counts, and Value
 * reads or writes that field boxed as object. Constructors and From<T> set Type before Value,
 * because the setter picks its field by Type. A flag travels as JSON, through FlagValueConverter
 * or JsonWrite/JsonRead, or as a Mirror message holding a type byte and then the payload. Equality
 * compares only the active field, and floats compare with a tolerance.
 */
using System;
using System.Collections.Generic;
using Mirror;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
[JsonConverter(typeof(FlagValueConverter))]
public class FlagValue : IEquatable<FlagValue>
{
    public enum FlagType { Bool, Int, Float, String }

    /// <summary>
    /// Only the field that matches Type is used by Value, Equals and GetHashCode; the other three
    /// keep whatever they held and are ignored.
    /// </summary>
    public FlagType Type;
    public bool boolValue;
    public int intValue;
    public float floatValue;
    public string stringValue;

    public object Value
    {
        get
        {
            return Type switch
            {
                FlagType.Bool => boolValue,
                FlagType.Int => intValue,
                FlagType.Float => floatValue,
                FlagType.String => stringValue,
                _ => null
            };
        }
        set
        {
            // These are unboxing casts, so the boxed type must match exactly: assigning a boxed
            // long or double to an Int flag throws InvalidCastException. A Type outside the four
            // cases stores nothing.
            switch (Type)
            {
                case FlagType.Bool:
                boolValue = (bool)value;
                break;
                case FlagType.Int:
                intValue = (int)value;
                break;
                case FlagValue.FlagType.Float:
                floatValue = (float)value;
                break;
                case FlagValue.FlagType.String:
                stringValue = (string)value;
                break;
            }
        }
    }

    public FlagValue(bool value)
    {
        // Type has to be assigned first, since the Value setter chooses its field from it.
        Type = FlagType.Bool;
        Value = value;
    }
    public FlagValue(int value)
    {
        Type = FlagType.Int;
        Value = value;
    }
    public FlagValue(float value)
    {
        Type = FlagType.Float;
        Value = value;
    }
    public FlagValue(string value)
    {
        Type = FlagType.String;
        Value = value;
    }

    /// <summary>
    /// Dispatches on the runtime value, so From&lt;object&gt;(5) still makes an Int flag. A double,
    /// a long or a null falls to the last arm and throws ArgumentException naming T.
    /// </summary>
    public static FlagValue From<T>(T value)
    {
        return value switch
        {
            bool boolValue => new FlagValue(boolValue),
            int intValue => new FlagValue(intValue),
            float floatValue => new FlagValue(floatValue),
            string stringValue => new FlagValue(stringValue),
            _ => throw new ArgumentException($"Unsupported flag value type: {typeof(T).Name}")
        };
    }

    /// <summary>
    /// Any failed cast returns default(T) instead of throwing: Get&lt;float&gt;() on an Int flag
    /// holding 3 gives 0f, not 3f.
    /// </summary>
    public T Get<T>()
    {
        try
        {
            return (T)Value;
        }
        catch
        {
            return default;
        }
    }

    public override string ToString()
    {
        return Value?.ToString();
    }

    /// <summary>
    /// Writes the property name flagState and then an object holding type and value, so the writer
    /// must already be inside an open object.
    /// </summary>
    internal void JsonWrite(JsonWriter writer, JsonSerializer serializer)
    {
        writer.WritePropertyName("flagState");
        writer.WriteStartObject();
        writer.WritePropertyName("type");
        writer.WriteValue(Type);

        writer.WritePropertyName("value");
        switch (Type)
        {
            case FlagType.Bool:
            writer.WriteValue((bool)Value);
            break;
            case FlagType.Int:
            writer.WriteValue((int)Value);
            break;
            case FlagType.Float:
            writer.WriteValue((float)Value);
            break;
            case FlagType.String:
            writer.WriteValue((string)Value);
            break;
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// Takes the inner object that JsonWrite writes under flagState, not the outer one. A missing
    /// type or value throws JsonSerializationException.
    /// </summary>
    internal static FlagValue JsonRead(JToken token, JsonSerializer serializer)
    {
        var typeToken = token["type"];
        var valueToken = token["value"];

        if (typeToken == null || valueToken == null)
            throw new JsonSerializationException("Invalid flag state format");

        return typeToken.ToObject<FlagType>() switch
        {
            FlagType.Bool => new FlagValue(valueToken.ToObject<bool>()),
            FlagType.Int => new FlagValue(valueToken.ToObject<int>()),
            FlagType.Float => new FlagValue(valueToken.ToObject<float>()),
            FlagType.String => new FlagValue(valueToken.ToObject<string>()),
            _ => throw new JsonSerializationException($"Unknown flag type: {typeToken}")
        };
    }

    /// <summary>
    /// Layout is one byte for Type and then the payload in Mirror's format; NetworkRead must read
    /// in this same order.
    /// </summary>
    internal void NetworkWrite(NetworkWriter writer)
    {
        writer.WriteByte((byte)Type);
        switch (Type)
        {
            case FlagType.Bool:
            writer.WriteBool((bool)Value);
            break;
            case FlagType.Int:
            writer.WriteInt((int)Value);
            break;
            case FlagType.Float:
            writer.WriteFloat((float)Value);
            break;
            case FlagType.String:
            writer.WriteString((string)Value);
            break;
            default:
            throw new ArgumentOutOfRangeException(nameof(Type), Type, null);
        }
    }

    internal static FlagValue NetworkRead(NetworkReader reader)
    {
        // The byte is cast straight to FlagType, so any value other than 0 to 3 reaches the last
        // arm and throws.
        FlagType type = (FlagType)reader.ReadByte();
        return type switch
        {
            FlagType.Bool => new FlagValue(reader.ReadBool()),
            FlagType.Int => new FlagValue(reader.ReadInt()),
            FlagType.Float => new FlagValue(reader.ReadFloat()),
            FlagType.String => new FlagValue(reader.ReadString()),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }

    // Equals implementation (Object.Equals override)
    public override bool Equals(object obj)
    {
        return Equals(obj as FlagValue);
    }

    // IEquatable<FlagValue> Equals implementation
    public bool Equals(FlagValue other)
    {
        if (other == null) return false;

        // Must have same type
        if (Type != other.Type) return false;

        // Compare depending on type
        return Type switch
        {
            FlagType.Bool => boolValue == other.boolValue,
            FlagType.Int => intValue == other.intValue,
            FlagType.Float => Mathf.Abs(floatValue - other.floatValue) < 0.0001f, // small float tolerance
            FlagType.String => stringValue == other.stringValue,
            _ => false
        };
    }

    public override int GetHashCode()
    {
        // Type is hashed along with the active field, matching Equals, which needs the same Type;
        // stale values in the other fields therefore never change the hash.
        return HashCode.Combine(Type, Type switch
        {
            FlagType.Bool => (object)boolValue,
            FlagType.Int => intValue,
            FlagType.Float => 0, // floats are equal within a tolerance (see Equals), so they share a hash
            FlagType.String => stringValue,
            _ => 0
        });
    }

    /// <summary>
    /// EqualityComparer&lt;FlagValue&gt;.Default handles null on either side before calling
    /// Equals(FlagValue), so two nulls are equal and null never equals an instance.
    /// </summary>
    public static bool operator ==(FlagValue left, FlagValue right) => EqualityComparer<FlagValue>.Default.Equals(left, right);

    public static bool operator !=(FlagValue left, FlagValue right) => !(left == right);
}
