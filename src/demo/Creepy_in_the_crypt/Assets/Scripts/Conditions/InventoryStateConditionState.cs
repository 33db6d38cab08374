/*
 * Condition state for inventory tasks, storing the reported item count and the required count for
 * network sync and JSON saves.
 */
using System;
using Mirror;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[Serializable]
public class InventoryStateConditionState : QuestConditionState
{
    public int currentCount;
    public int requiredCount;

    public override void Write(NetworkWriter writer)
    {
        // Read must consume the two ints in this same order.
        writer.WriteInt(currentCount);
        writer.WriteInt(requiredCount);
    }

    public override void Read(NetworkReader reader)
    {
        currentCount = reader.ReadInt();
        requiredCount = reader.ReadInt();
    }

    public override void WriteJson(JsonWriter writer, JsonSerializer serializer)
    {
        // The property names match the keys ReadJson looks up.
        writer.WritePropertyName("currentCount");
        writer.WriteValue(currentCount);
        writer.WritePropertyName("requiredCount");
        writer.WriteValue(requiredCount);
    }

    public override void ReadJson(JToken token, JsonSerializer serializer)
    {
        currentCount = token["currentCount"].ToObject<int>();
        requiredCount = token["requiredCount"].ToObject<int>();
    }
}
