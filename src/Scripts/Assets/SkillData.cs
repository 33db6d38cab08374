/*
 * Holds one skill's designer-set data as an asset and keeps a static id-to-skill lookup built from
 * every SkillData in a Resources folder named Skills. All lookups except ContainsSkill load the
 * database on first use. ContainsSkill instead logs an error and returns false until the database
 * has been loaded.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Skill/Skill")]
public class SkillData : ScriptableObject
{
    private const string SKILL_PATH = "Skills";

    [Header("General Settings")]
    public string skillId;
    public string skillName;
    public string description;
    public Sprite icon;

    [Header("Timing Settings")]
    public float castTime;
    public float effectTime;
    public float cooldownTime;

    [Header("Functionality")]
    [SerializeReference]
    public SkillBehavior skillBehavior;

    private static Dictionary<string, SkillData> skillDatabase;

    public static void LoadSkillDatabase()
    {
        // Calling this again rebuilds the lookup from scratch.
        skillDatabase = new Dictionary<string, SkillData>();
        SkillData[] skills = Resources.LoadAll<SkillData>(SKILL_PATH);
        foreach (SkillData skill in skills)
        {
            // The first asset with a given id wins; later duplicates are logged and skipped.
            if (skillDatabase.ContainsKey(skill.skillId))
            {
                Debug.LogError($"Duplicate skill ID found: {skill.skillId}. Please ensure all skill IDs are unique.");
                continue;
            }
            skillDatabase[skill.skillId] = skill;
        }
        Debug.Log($"Loaded {skillDatabase.Count} skills into the database");
    }

    internal static List<SkillData> GetAllSkills()
    {
        if(skillDatabase == null)
        {
            LoadSkillDatabase();
        }
        // Returns a copy, so callers can change the list without touching the database.
        return new List<SkillData>(skillDatabase.Values);
    }

    internal static SkillData GetSkill(string skillId)
    {
        if (skillDatabase == null)
        {
            LoadSkillDatabase();
        }
        // Throws KeyNotFoundException for an unknown id; use TryGetSkill where the id may be
        // missing.
        return skillDatabase[skillId];
    }

    public static bool TryGetSkill(string skillId, out SkillData skill)
    {
        if (skillDatabase == null)
        {
            LoadSkillDatabase();
        }
        return skillDatabase.TryGetValue(skillId, out skill);
    }

    public static bool ContainsSkill(string skillId)
    {
        if (skillDatabase == null)
        {
            Debug.LogError("Skill database not loaded. Call LoadSkillDatabase() first.");
            return false;
        }
        return skillDatabase.ContainsKey(skillId);
    }
}
