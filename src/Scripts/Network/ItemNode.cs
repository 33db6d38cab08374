using System;

[Serializable]
public abstract class ItemNode
{
    public virtual bool OnUse(PlayerInventoryItem item) => false;

    public virtual bool OnDrop(PlayerInventoryItem item) => false;
}
