/*
 * Base class for per-player condition progress, plus the Mirror reader and writer for it. On the
 * network a condition is sent as its short class name, its progressText, then the subclass's own
 * fields. Reading looks up a factory by that name, creates the subclass and lets it read its
 * fields. progressText is handled here, so subclass Write and Read cover only their own fields.
 */
using System;
using System.Collections.Generic;
using Mirror;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public abstract class QuestConditionState
{
    public string progressText;
    public abstract void Write(NetworkWriter writer);
    public abstract void Read(NetworkReader reader);
    public abstract void WriteJson(JsonWriter writer, JsonSerializer serializer);
    public abstract void ReadJson(JToken token, JsonSerializer serializer);
}

public static class QuestConditionStateExtensions
{
    private static readonly Dictionary<string, Func<QuestConditionState>> conditionFactories = new();

    /// <summary>
    /// Keys are short class names, so two subclasses with the same name in different namespaces
    /// share one key and the last one registered wins.
    /// </summary>
    static QuestConditionStateExtensions()
    {
        Type baseType = typeof(QuestConditionState);
        foreach (Type type in baseType.Assembly.GetTypes())
        {
            if (type.IsSubclassOf(baseType) && !type.IsAbstract)
            {
                conditionFactories[type.Name] = () => (QuestConditionState)Activator.CreateInstance(type);
            }
        }
    }

    public static void WriteQuestConditionState(this NetworkWriter writer, QuestConditionState state)
    {
        // The type name goes first so the reader can pick the subclass before reading any fields.
        writer.WriteString(state.GetType().Name);
        writer.WriteString(state.progressText);
        state.Write(writer);
    }

    public static QuestConditionState ReadQuestConditionState(this NetworkReader reader)
    {
        string conditionTypeName = reader.ReadString();
        string progressText = reader.ReadString();
        
        if (!conditionFactories.TryGetValue(conditionTypeName, out Func<QuestConditionState> factory))
        {
            Debug.LogError($"Unknown condition type: {conditionTypeName}");
            // The byte length of an unknown subclass can't be known, so the rest of the reader is
            // consumed and the caller gets null.
            _ = reader.ReadBytes(reader.Remaining);
            return null;
        }

        QuestConditionState state = factory();
        // Set before Read, because subclass Read implementations do not touch progressText.
        state.progressText = progressText;
        state.Read(reader);
        return state;
    }
}
