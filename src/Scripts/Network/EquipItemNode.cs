using System;

/// <summary>
/// Equips the item in its attachment slot on use; the item stays in the inventory.
/// </summary>
[Serializable]
public class EquipItemNode : ItemNode
{
    public string attachmentSlot;

    public override bool OnUse(PlayerInventoryItem item)
    {
        item.Inventory.EquipItem(attachmentSlot, item);
        return false;
    }
}
