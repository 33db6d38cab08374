using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Server-side bridge that turns inventory add and remove events into per-item counts for
/// QuestManager.CheckInventoryState.
/// </summary>
public class PlayerInventoryMonitor : NetworkBehaviour
{
    private PlayerInventory inventory;
    private QuestManager questManager;

    private void Awake()
    {
        inventory = GetComponent<PlayerInventory>();
        questManager = GetComponent<QuestManager>();
    }
    
    public override void OnStartServer()
    {
        if (inventory == null || questManager == null)
        {
            Debug.LogError("PlayerInventoryMonitor requires PlayerInventory and QuestManager components");
            return;
        }
        
        // Subscribe to inventory events
        inventory.OnItemAdded += OnInventoryChanged;
        // Both events share one handler, so adding and removing both trigger a full recount.
        inventory.OnItemRemoved += OnInventoryChanged;
    }
    
    // Clean up when destroyed
    private void OnDestroy()
    {
        // Mirrors OnStartServer, where only the server subscribed.
        if (!isServer)
        {
            return;
        }

        if (inventory != null)
        {
            inventory.OnItemAdded -= OnInventoryChanged;
            inventory.OnItemRemoved -= OnInventoryChanged;
        }
    }

    [Server]
    private void OnInventoryChanged(int slot, ItemData itemChanged)
    {
        // A potentially slow method as we have to iterate through the entire inventory every time
        // Could be fixed by caching the count of each item in the inventory and updating it
        // when an item is added or removed
        // OR, as a simpler improvement, cache the items involved in conditions for faster lookup

        if (questManager == null) return;
        
        // Each entry from GetAllItems adds one. For example, three entries with the same itemId
        // give 3.
        Dictionary<string, int> itemCounts = new Dictionary<string, int>();
        itemCounts[itemChanged.itemId] = 0; // reported even when none is left
        foreach (var item in inventory.GetAllItems())
        {
            if (itemCounts.ContainsKey(item.Item.itemId))
            {
                itemCounts[item.Item.itemId]++;
            }
            else
            {
                itemCounts[item.Item.itemId] = 1;
            }
        }
        // Every held item is reported, not only the changed one, so conditions on untouched items
        // refresh as well.
        foreach (var kvp in itemCounts)
        {
            questManager.CheckInventoryState(kvp.Key, kvp.Value);
        }
    }
}
