/*
 * Per-task condition state holding one flag value, with binary network serialization and JSON
 * persistence.
 */
using System;
using Mirror;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[System.Serializable]
public class FlagConditionState : QuestConditionState
{
    public FlagValue flagState;

    public override void Write(NetworkWriter writer)
    {
        // A leading presence byte lets a null value round-trip: 0 means nothing follows, and 1
        // means a FlagValue payload follows.
        if (flagState == null)
        {
            writer.WriteByte(0);
            return;
        }
        else
        {
            writer.WriteByte(1);
        }

        flagState.NetworkWrite(writer);
    }

    public override void Read(NetworkReader reader)
    {
        var flagExists = reader.ReadBool();
        if (!flagExists)
        {
            flagState = null;
            return;
        }
        flagState = FlagValue.NetworkRead(reader);
    }

    public override void WriteJson(JsonWriter writer, JsonSerializer serializer)
    {
        flagState.JsonWrite(writer, serializer);
    }

    public override void ReadJson(JToken token, JsonSerializer serializer)
    {
        // Expects the value under a flagState key of the given token.
        flagState = FlagValue.JsonRead(token["flagState"], serializer);
    }
}
