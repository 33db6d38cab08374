/*
 * Serializes skills for Mirror networking. A SkillData goes over the wire as its id alone and is
 * looked up again on read. A CastableSkill goes as that id plus its cooldown time, points and
 * slot. Each reader must consume fields in the same order its writer emits them.
 */
using Mirror;

public static class SkillExtensions
{
    public static void WriteSkillData(this NetworkWriter writer, SkillData value)
    {
        if (value == null)
        {
            // An empty id stands for null, and the reader maps it back to null.
            writer.WriteString(string.Empty);
            return;
        }
        writer.WriteString(value.skillId);
    }

    public static SkillData ReadSkillData(this NetworkReader reader)
    {
        string skillId = reader.ReadString();
        if (string.IsNullOrEmpty(skillId))
        {
            return null;
        }
        if (!SkillData.TryGetSkill(skillId, out SkillData skillData))
        {
            UnityEngine.Debug.LogError($"Skill with ID {skillId} not found in database.");
            return null;
        }
        return skillData;
    }

    public static void WriteCastableSkill(this NetworkWriter writer, CastableSkill value)
    {
        // A null CastableSkill still writes all four fields (empty id, 0, 0, 0), so it reads back
        // as a non-null CastableSkill whose skillData is null.
        writer.WriteSkillData(value?.skillData);
        writer.WriteDouble(value?.nextCastTime ?? 0);
        writer.WriteUInt(value?.currentPoints ?? 0);
        writer.WriteByte(value?.slotId ?? 0);
    }

    public static CastableSkill ReadCastableSkill(this NetworkReader reader)
    {
        SkillData skillData = reader.Read<SkillData>();
        double nextCastTime = reader.ReadDouble();
        uint currentPoints = reader.ReadUInt();
        byte slotId = reader.ReadByte();
        return new CastableSkill()
        {
            skillData = skillData,
            nextCastTime = nextCastTime,
            currentPoints = currentPoints,
            slotId = slotId
        };
    }
}
