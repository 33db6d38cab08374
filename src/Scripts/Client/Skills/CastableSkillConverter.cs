/*
 * Saves a castable skill to JSON and restores it. The cooldown is stored as seconds remaining
 * instead of an absolute NetworkTime, and on read it is rebased onto the current NetworkTime. The
 * skill definition is stored as its id and resolved through SkillData.TryGetSkill on read.
 */
using Mirror;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

public class CastableSkillConverter : JsonConverter<CastableSkill>
{
    public override CastableSkill ReadJson(JsonReader reader, Type objectType, CastableSkill existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        JObject obj = JObject.Load(reader);

        string skillId = obj.Value<string>("skillId");
        double cooldownSecondsRemaining = obj.Value<double>("cooldownSecondsRemaining");
        // An id that no longer resolves gives null instead of a skill.
        if (!SkillData.TryGetSkill(skillId, out SkillData skillData))
        {
            return null; // no longer in the skill resources: dropped when the progress is read
        }

        // With cooldownTime 30 and a saved 45 seconds remaining, the value becomes 30, so the
        // skill is castable in 30 seconds.
        if (cooldownSecondsRemaining > skillData.cooldownTime)
        {
            cooldownSecondsRemaining = skillData.cooldownTime;
            Debug.LogWarning($"Skill {skillId} has a cooldown of {cooldownSecondsRemaining} seconds, but the server says it has {obj.Value<double>("cooldownSecondsRemaining")} seconds remaining. Capping to {skillData.cooldownTime} seconds.");
        }

        CastableSkill castableSkill = new()
        {
            skillData = skillData,

            nextCastTime = NetworkTime.time + cooldownSecondsRemaining,
            currentPoints = obj.Value<uint>("currentPoints"),
            slotId = obj.Value<byte>("slotId")
        };

        return castableSkill;
    }

    public override void WriteJson(JsonWriter writer, CastableSkill value, JsonSerializer serializer)
    {
        // Computed once so that the value written and the value checked below are the same,
        // already clamped at zero.
        float cooldownSecondsRemaining = value.GetRemainingCooldown();
        writer.WriteStartObject();

        writer.WritePropertyName("skillId");
        writer.WriteValue(value.skillData.skillId);

        writer.WritePropertyName("cooldownSecondsRemaining");
        writer.WriteValue(cooldownSecondsRemaining);

        writer.WritePropertyName("currentPoints");
        writer.WriteValue(value.currentPoints);

        writer.WritePropertyName("slotId");
        writer.WriteValue(value.slotId);

        writer.WriteEndObject();

        // This side only logs; the written value is not capped here, and ReadJson caps it when
        // read back.
        if (cooldownSecondsRemaining > value.skillData.cooldownTime)
        {
            Debug.LogWarning($"Skill {value.skillData.skillId} has a cooldown of {value.skillData.cooldownTime} seconds, but the server says it has {cooldownSecondsRemaining} seconds remaining. Capping to {value.skillData.cooldownTime} seconds.");
        }
    }
}
