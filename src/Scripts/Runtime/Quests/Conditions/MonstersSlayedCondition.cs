/*
 * Defines the condition "slay a number of monsters", split into static quest data and per-player
 * state. The data side creates the state, judges completion and formats the "current/required"
 * progress text. The state keeps its own copy of requiredCount and writes both counts to the
 * network and to JSON.
 */
using System;
using Mirror;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class MonstersSlayedConditionData : QuestConditionData
{
    public string monsterType;
    public int requiredCount = 1;
    
    public override ConditionType Type => ConditionType.MonstersSlayed;
    
    public override bool CheckCondition(QuestConditionState state)
    {
        // Any other state type counts as not met instead of throwing.
        if (state is MonstersSlayedConditionState monstersSlayedState)
        {
            // Using >= means overshooting still counts: with requiredCount 3, a currentCount of 4
            // passes.
            return monstersSlayedState.currentCount >= requiredCount;
        }
        return false;
    }

    public override QuestConditionState InitializeState()
    {
        // currentCount starts at its default 0, which matches the initial "0/N" text.
        return new MonstersSlayedConditionState
        {
            requiredCount = requiredCount,
            progressText = $"0/{requiredCount}"
        };
    }

    public override void UpdateProgressText(QuestConditionState state)
    {
        if (state is MonstersSlayedConditionState monstersSlayedState)
        {
            // Uses the state's own copy of requiredCount: 2 of 5 gives "2/5".
            state.progressText = $"{monstersSlayedState.currentCount}/{monstersSlayedState.requiredCount}";
        }
    }
}

[Serializable]
public class MonstersSlayedConditionState : QuestConditionState
{
    public int currentCount;
    public int requiredCount;

    public override void Write(NetworkWriter writer)
    {
        // Read must take the values in this same order: currentCount, then requiredCount.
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
