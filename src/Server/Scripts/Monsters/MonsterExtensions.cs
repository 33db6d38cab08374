using Mirror;
using UnityEngine;

public static class MonsterExtensions
{
    // We want to get monsters from the database using their ID, but Mirror lets us pass the actual object if it's set up with this write and read setup instead.

    public static void WriteMonsterData(this NetworkWriter writer, MonsterData value)
    {
        writer.WriteString(value.monsterId);
    }

    public static MonsterData ReadMonsterData(this NetworkReader reader)
    {
        string monsterId = reader.ReadString();
        if (!MonsterData.TryGetMonster(monsterId, out MonsterData monster))
        {
            Debug.LogError($"Monster with ID {monsterId} not found in database.");
            // An unknown ID yields null, which then reaches the SyncVar hook.
            return null;
        }
        return monster;
    }
}
