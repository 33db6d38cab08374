using System.Collections.Generic;
using Mirror;
using UI.Controls;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// Slot-keyed inventory owned by the server. Changes to the SyncDictionary replicate to clients,
/// and each server-side add or remove is mirrored into the player's stored inventory.
/// </summary>
public class PlayerInventory : NetworkBehaviour
{
    /// <summary>
    /// A missing key means the slot is empty. Only FindEmptySlot and CmdMoveToSlot limit indices to
    /// [0, slotCount).
    /// </summary>
    readonly SyncDictionary<int, ItemData> inventory = new SyncDictionary<int, ItemData>();

    [SerializeField] PlayerEquipment equipment;

    [SerializeField] int slotCount = 25;

    public GameObject itemDropPrefab;

    public delegate void InventoryItemAddedDelegate(int slot, ItemData item);

    public event InventoryItemAddedDelegate OnItemAdded;

    public delegate void InventoryItemRemovedDelegate(int slot, ItemData item);

    public event InventoryItemRemovedDelegate OnItemRemoved;

    InputAction inventoryAction;

    bool isInitialized = false;

    public List<PlayerInventoryItem> GetAllItems()
    {
        List<PlayerInventoryItem> items = new List<PlayerInventoryItem>();
        foreach (var item in inventory)
        {
            items.Add(new PlayerInventoryItem(this, item.Key, item.Value));
        }
        return items;
    }

    /// <summary>
    /// The hooks are attached first. Entries that already arrived do not raise OnAdd, so they are
    /// replayed into the UI by hand below.
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        // We only care about the local player's inventory
        if (!isClient)
            return;

        inventory.OnAdd += Inventory_OnAdd;
        inventory.OnRemove += Inventory_OnRemove;

        // Synchronize the slot count and items
        InventoryUI.Instance.SetSlotCount(slotCount);
        // Clearing first keeps the UI from holding entries left over from an earlier player
        // object.
        InventoryUI.Instance.ResetItems();
        foreach (var item in inventory)
        {
            InventoryUI.Instance.AddItem(new PlayerInventoryItem(this, item.Key, item.Value));
        }

        inventoryAction = InputSystem.actions.FindAction("InventoryToggle");
        inventoryAction.performed += InventoryToggle_performed;
    }

    /// <summary>
    /// Toggles the inventory only when no UI element has focus.
    /// </summary>
    [Client]
    void InventoryToggle_performed(InputAction.CallbackContext context)
    {
        // If any of our UI is focussed...
        if (UIGroupManager.Instance.IsAnyFocussed(out UnityEngine.UIElements.Focusable focussed))
        {
            // And it's one of our draggable windows... 
            // (which we can assume is an item that was dragged out of our inventory)
            if (focussed is DraggableWindow draggableWindow)
                // We want to close the inventory UI... (but keep the window open in case the item is still being dragged)
                InventoryUI.Instance.SetOpen(false);

            // Either way, we don't want to toggle the inventory UI if it's focussed
            return;
        }
        InventoryUI.Instance.Toggle();
    }

    private void OnDestroy()
    {
        // Remove the inventory action
        if (!isLocalPlayer)
            return;

        // Null when OnStartLocalPlayer never ran, for example if the object was destroyed before
        // it started.
        if (inventoryAction != null)
        {
            inventoryAction.performed -= InventoryToggle_performed;
            inventoryAction = null;
        }
    }

    /// <summary>
    /// OnAdd passes only the key, so the item is read back from the dictionary.
    /// </summary>
    private void Inventory_OnAdd(int slot)
    {
        ItemData item = inventory[slot];
        InventoryUI.Instance.AddItem(new PlayerInventoryItem(this, slot, item));
    }

    private void Inventory_OnRemove(int slot, ItemData item)
    {
        InventoryUI.Instance.RemoveItem(slot);
    }

    /// <summary>
    /// Guarded so a second call does not reapply stored entries over the live inventory.
    /// </summary>
    public override void OnStartServer()
    {
        // We shouldn't process the starting items multiple times
        if (isInitialized)
            return;

        // If the client has any stored in the local database (not the global one that could share across multiple servers)
        var authenticatedPlayer = (AuthenticatedPlayer)connectionToClient.authenticationData;

        // We should populate the inventory with the items from the database
        foreach (var entry in authenticatedPlayer.GetInventoryItems())
        {
            // Unknown stored ids are skipped so one stale entry does not block loading the rest.
            if (!ItemData.TryGetItem(entry.ItemId, out var item))
            {
                Debug.LogWarning($"Item with ID {entry.ItemId} not found in database.");
                continue;
            }

            // Add the item to the inventory at the specified slot
            inventory[entry.Slot] = item;
        }

        isInitialized = true;
    }

    [Server]
    public bool AddItem(ItemData item, int slot = -1)
    {
        // -1 means the lowest free slot. An explicit slot is only checked for occupancy.
        if (slot == -1)
        {
            if (!FindEmptySlot(out slot))
            {
                Debug.LogWarning("No empty slots available in inventory.");
                return false;
            }
        }
        else if (inventory.ContainsKey(slot))
        {
            Debug.LogWarning($"Slot {slot} is already occupied.");
            return false;
        }

        // The dictionary changes first, then listeners are notified, then the change is stored.
        inventory[slot] = item;
        OnItemAdded?.Invoke(slot, item);

        // Save the item to the client's local database (not the global one that
        // could share across multiple servers)
        var authenticatedPlayer = (AuthenticatedPlayer)connectionToClient.authenticationData;

        // Save the item to the database for the player
        authenticatedPlayer.AddInventoryItem(slot, item.itemId);
        return true;
    }

    [Server]
    public bool AddItem(string itemId, int slot = -1)
    {
        if (!ItemData.TryGetItem(itemId, out var item))
        {
            Debug.LogWarning($"Item with ID {itemId} not found in database.");
            return false;
        }
        return AddItem(item, slot);
    }

    [Server]
    public int CountItem(string itemId)
    {
        int count = 0;
        foreach (var entry in inventory)
        {
            if (entry.Value.itemId == itemId)
                count++;
        }
        return count;
    }

    [Server]
    public bool EquipItem(string attachmentSlot, PlayerInventoryItem item)
    {
        // Passes the item to equipment and leaves the inventory unchanged.
        return equipment.EquipItem(attachmentSlot, item.Item);
    }

    [Server]
    public void RemoveItem(int slot)
    {
        if (!inventory.ContainsKey(slot))
        {
            Debug.LogWarning($"No item found in slot {slot}.");
            return;
        }

        // Read before removal so listeners still receive the removed item.
        var removedItem = inventory[slot];
        inventory.Remove(slot);
        OnItemRemoved?.Invoke(slot, removedItem);

        // Remove the item from the client's local database (not the global one that could
        // share across multiple servers)
        var authenticatedPlayer = (AuthenticatedPlayer)this.connectionToClient.authenticationData;

        // Remove the item from the database for the player
        authenticatedPlayer.RemoveInventoryItem(slot);
    }

    [Server]
    public bool FindEmptySlot(out int slot)
    {
        // Returns the lowest free index. With slots 0, 1 and 3 filled it returns 2.
        for (int i = 0; i < slotCount; i++)
        {
            if (!inventory.ContainsKey(i))
            {
                slot = i;
                return true;
            }
        }
        slot = -1;
        return false;
    }

    [Command]
    public void CmdDropItem(int slot)
    {
        if (!inventory.ContainsKey(slot))
        {
            Debug.LogWarning($"No item found in slot {slot}.");
            return;
        }

        var item = inventory[slot];
        PlayerInventoryItem inventoryItem = new PlayerInventoryItem(this, slot, item);

        // Ask the item nodes to handle the drop
        foreach (var node in item.nodes)
        {
            // If any node claims the drop, don't automatically drop the item
            if (node.OnDrop(inventoryItem))
                return;
        }

        // Reached only when no node claimed the drop. The first node returning true stops the
        // loop. The drop is moved to the player's scene before Spawn and is removed from the
        // inventory last.
        GameObject drop = Instantiate(itemDropPrefab, transform.position, Quaternion.identity);
        drop.GetComponent<WorldItem>().itemId = item.itemId;
        SceneManager.MoveGameObjectToScene(drop, gameObject.scene);
        NetworkServer.Spawn(drop);
        RemoveItem(slot);
    }

    [Command]
    public void CmdUseItem(int slot)
    {
        if (!inventory.ContainsKey(slot))
        {
            Debug.LogWarning($"No item found in slot {slot}.");
            return;
        }

        var item = inventory[slot];

        // Let the item handle the full use case
        bool destroy = false;
        PlayerInventoryItem inventoryItem = new PlayerInventoryItem(this, slot, item);
        // Unlike dropping, every node runs. If any node returns true, the item is removed once
        // after the loop.
        foreach (var node in item.nodes)
        {
            if (node.OnUse(inventoryItem))
                destroy = true;
        }

        if (destroy)
            RemoveItem(slot);
    }

    [Command]
    internal void CmdMoveToSlot(int slotIndex, int targetSlotIndex)
    {
        // Moving onto the same slot does nothing.
        if (targetSlotIndex == slotIndex)
            return;

        // Only the target is range-checked. The source only needs to hold an item.
        if (targetSlotIndex < 0 || targetSlotIndex >= slotCount)
        {
            Debug.LogWarning($"Slot {targetSlotIndex} is out of range.");
            return;
        }

        if (!inventory.ContainsKey(slotIndex))
        {
            Debug.LogWarning($"No item found in slot {slotIndex}.");
            return;
        }

        // In case the slot is occupied, move the item from the target slot to the source slot
        if (inventory.ContainsKey(targetSlotIndex))
        {
            // Both items are read before removal. Emptying both slots lets the occupancy check in
            // AddItem pass. For example, A in 2 and B in 5 end as B in 2 and A in 5.
            var targetItem = inventory[targetSlotIndex];
            var sourceItem = inventory[slotIndex];

            // Remove both items first to avoid conflicts
            RemoveItem(targetSlotIndex);
            RemoveItem(slotIndex);

            // Add them back in their new slots
            AddItem(targetItem.itemId, slotIndex);
            AddItem(sourceItem.itemId, targetSlotIndex);
        }
        else
        {
            // Get the item and move it to the target slot
            var item = inventory[slotIndex];
            RemoveItem(slotIndex);
            AddItem(item.itemId, targetSlotIndex);
        }
    }
}
