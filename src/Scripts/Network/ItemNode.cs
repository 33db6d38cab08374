using System;

/// <summary>
/// A part of an item's behaviour. Each returns true when it takes the case over:
/// on use, the item is used up; on drop, the item is not dropped to the ground.
/// </summary>
[Serializable]
public abstract class ItemNode
{
    public virtual bool OnUse(PlayerInventoryItem item) => false;

    public virtual bool OnDrop(PlayerInventoryItem item) => false;
}
