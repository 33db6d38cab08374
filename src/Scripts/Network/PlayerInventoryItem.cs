/// <summary>
/// Holds one inventory slot's index, the ItemData in it and the owning PlayerInventory, all fixed
/// at construction; UseItem, MoveToSlot and DropItem pass that stored slot to the inventory's
/// server commands.
/// </summary>
public class PlayerInventoryItem
{
    public int SlotIndex { get; }

    public ItemData Item { get; }

    public PlayerInventory Inventory { get; private set; }

    public PlayerInventoryItem(PlayerInventory inventory, int slotIndex, ItemData item)
    {
        Inventory = inventory;
        SlotIndex = slotIndex;
        Item = item;
    }

    public void UseItem()
    {
        Inventory.CmdUseItem(SlotIndex);
    }

    public void MoveToSlot(int targetSlotIndex)
    {
        Inventory.CmdMoveToSlot(SlotIndex, targetSlotIndex);
    }

    public void DropItem()
    {
        Inventory.CmdDropItem(SlotIndex);
    }
}
