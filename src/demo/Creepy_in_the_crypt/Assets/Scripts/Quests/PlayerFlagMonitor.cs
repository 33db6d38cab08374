/*
 * On the server, relays each flag change from the player's flag system to the quest manager on the
 * same object, so flag-based tasks can progress.
 */
using Mirror;
using UnityEngine;

public class PlayerFlagMonitor : NetworkBehaviour
{
    private QuestManager questManager;
    private PlayerFlagSystem flagSystem;
    
    private void Awake()
    {
        questManager = GetComponent<QuestManager>();
        flagSystem = GetComponent<PlayerFlagSystem>();
    }
    
    public override void OnStartServer()
    {
        if (questManager == null)
        {
            Debug.LogError("PlayerFlagMonitor requires QuestManager component");
            return;
        }
        
        // The handler is subscribed only on the server, which is why OnDestroy unsubscribes only
        // when isServer.
        flagSystem.OnFlagChanged += OnFlagChanged;
    }
    
    // Clean up when destroyed
    private void OnDestroy()
    {
        if (!isServer)
        {
            return;
        }
        flagSystem.OnFlagChanged -= OnFlagChanged;
    }

    [Server]
    private void OnFlagChanged(string flagKey, FlagValue state)
    {
        questManager.MarkFlagChanged(flagKey, state);
    }
}
