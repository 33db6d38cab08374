/*
 * Holds one task's progress inside a quest and converts it to and from JSON. The converter writes
 * the task id, the completion flag and a nested condition object that starts with the condition's
 * short class name. On read, that name picks a factory for the matching QuestConditionState
 * subclass, which then reads its own fields.
 */
using System;
using System.Collections.Generic;
using Mirror;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
[JsonConverter(typeof(QuestTaskStateConverter))]
public class QuestTaskState
{
    public string taskId;
    public bool isCompleted;
    public QuestConditionState conditionState;

    /// <summary>
    /// The JSON converter neither writes nor reads this back-reference, so a deserialized task has
    /// it null until other code sets it.
    /// </summary>
    [NonSerialized]
    public QuestState questState;  // Reference to parent quest state
}

public class QuestTaskStateConverter : JsonConverter<QuestTaskState>
{
    private static readonly Dictionary<string, Func<QuestConditionState>> conditionFactories = new();

    /// <summary>
    /// Registers every concrete QuestConditionState subclass in the base type's assembly under its
    /// short class name; Activator.CreateInstance needs a public parameterless constructor on each.
    /// </summary>
    static QuestTaskStateConverter()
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

    public override void WriteJson(JsonWriter writer, QuestTaskState value, JsonSerializer serializer)
    {
        writer.WriteStartObject();
        
        writer.WritePropertyName("taskId");
        writer.WriteValue(value.taskId);

        writer.WritePropertyName("isCompleted");
        writer.WriteValue(value.isCompleted);

        writer.WritePropertyName("conditionState");
        // Example output for a kill condition:
        // {"taskId":"t1","isCompleted":false,"conditionState":{"type":"MonstersSlayedConditionState","currentCount":2,"requiredCount":5}};
        // the subclass writes its properties into this same nested object after "type".
        writer.WriteStartObject();
        writer.WritePropertyName("type");
        writer.WriteValue(value.conditionState.GetType().Name);
        value.conditionState.WriteJson(writer, serializer);
        writer.WriteEndObject();

        writer.WriteEndObject();
    }

    public override QuestTaskState ReadJson(JsonReader reader, Type objectType, QuestTaskState existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        JObject jObject = JObject.Load(reader);
        QuestTaskState state = new()
        {
            taskId = (string)jObject["taskId"],
            isCompleted = (bool)jObject["isCompleted"],
            conditionState = null
        };

        state.conditionState = DeserializeConditionState(jObject["conditionState"], serializer);
        return state;
    }

    private QuestConditionState DeserializeConditionState(JToken token, JsonSerializer serializer)
    {
        string conditionTypeName = (string)token["type"];
        
        // An unknown type name is logged and the task comes back with a null conditionState.
        if (!conditionFactories.TryGetValue(conditionTypeName, out Func<QuestConditionState> factory))
        {
            Debug.LogError($"Unknown condition type: {conditionTypeName}");
            return null;
        }

        var state = factory();
        // The whole nested token, "type" included, goes to the subclass, which reads only its own
        // keys.
        state.ReadJson(token, serializer);
        return state;
    }
}
