/*
 * Maps each attachment slot name to an equipped ItemData; equipping into an occupied slot replaces
 * its item, and EquipItem returns true.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerEquipment : MonoBehaviour
{
    private readonly Dictionary<string, ItemData> equippedItems = new();

    public bool EquipItem(string attachmentSlot, ItemData item)
    {
        equippedItems[attachmentSlot] = item;
        Debug.Log($"Equipped {item.itemName} in slot {attachmentSlot}");
        return true;
    }
}
