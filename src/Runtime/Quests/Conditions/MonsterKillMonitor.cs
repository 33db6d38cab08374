/*
 * Counts monster kills made by this networked object and passes them to the QuestManager on the
 * same GameObject, on the server only. Awake caches the QuestManager. The static kill event is
 * subscribed when the server starts and unsubscribed when the server stops or the object is
 * destroyed.
 */
using UnityEngine;
using Mirror;

public class MonsterKillMonitor : NetworkBehaviour
{
    private QuestManager questManager;

    void Awake()
    {
        questManager = GetComponent<QuestManager>();
    }

    public override void OnStartServer()
    {
        // Without a QuestManager the handler is never subscribed, so kills go uncounted and the
        // handler never touches the null field.
        if (questManager == null)
        {
            Debug.LogError("MonsterKillMonitor requires QuestManager component");
            return;
        }

        // Register for kill events
        MonsterController.OnMonsterKilled += OnMonsterKilled;
    }

    public override void OnStopServer()
    {
        MonsterController.OnMonsterKilled -= OnMonsterKilled;
    }

    void OnDestroy()
    {
        if (!isServer) return;
        MonsterController.OnMonsterKilled -= OnMonsterKilled;
    }

    [Server]
    private void OnMonsterKilled(string monsterType, NetworkIdentity killer)
    {
        // The event is static, so every monitor on the server sees every kill; the identity check
        // keeps only this object's kills.
        if (killer != netIdentity) return; // Only count kills by this player
        
        // Update the main quest state
        questManager.MarkMonsterSlayed(monsterType, 1);
    }
}
