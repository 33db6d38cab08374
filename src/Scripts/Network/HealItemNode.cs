using System;

/// <summary>
/// Heals the player by its amount on use; the item is used up.
/// </summary>
[Serializable]
public class HealItemNode : ItemNode
{
    public float amount;

    public override bool OnUse(PlayerInventoryItem item)
    {
        item.Inventory.GetComponent<TargetHealth>().Heal(amount);
        return true;
    }
}
