/*
 * Defines a monster type asset and keeps a static id-to-asset cache built from every MonsterData
 * under the Resources "Monsters" folder. TryGetMonster and ContainsMonster build the cache on
 * first use, which lets network reads turn an id back into its asset.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Monster/Monster")]
public class MonsterData : ScriptableObject
{
    private const string MONSTERS_PATH = "Monsters";

    // cache of all loaded monster data
    private static Dictionary<string, MonsterData> monsterDatabase;

    [Header("General Settings")]
    public string monsterId;
    public string monsterName;
    public int maxHealth;

    [Header("Appearance Settings")]
    public Sprite monsterSprite;
    public CollectibleData memoryCollectible;

    [Header("Movement Settings")]
    public float moveSpeed;
    public bool canJump;
    public float jumpForce = 5f;

    [Header("Behaviour Settings")]
    public int touchDamage;
    public MonsterStateConfig stateConfig;

    /// <summary>
    /// Replaces the whole cache, so calling it again reloads. For duplicate ids the first loaded
    /// asset wins and later ones are logged and skipped.
    /// </summary>
    public static void LoadMonsterDatabase()
    {
        monsterDatabase = new Dictionary<string, MonsterData>();
        MonsterData[] allMonsters = Resources.LoadAll<MonsterData>(MONSTERS_PATH);
        foreach (MonsterData monster in allMonsters)
        {
            if (monsterDatabase.ContainsKey(monster.monsterId))
            {
                Debug.LogError($"Duplicate monster ID found: {monster.monsterId}. Please ensure all monster IDs are unique.");
                continue;
            }

            monsterDatabase[monster.monsterId] = monster;
        }

        Debug.Log($"Loaded {monsterDatabase.Count} monsters into the database");
    }

    /// <summary>
    /// Returns false with a null monster for unknown ids.
    /// </summary>
    public static bool TryGetMonster(string monsterId, out MonsterData monster)
    {
        if (monsterDatabase == null)
        {
            LoadMonsterDatabase();
        }

        return monsterDatabase.TryGetValue(monsterId, out monster);
    }

    public static bool ContainsMonster(string monsterId)
    {
        if (monsterDatabase == null)
        {
            LoadMonsterDatabase();
        }

        return monsterDatabase.ContainsKey(monsterId);
    }
}
