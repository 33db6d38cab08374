/*
 * Inventory window with slot buttons, each showing the name and icon of its PlayerInventoryItem.
 * The first click on a filled slot selects its item, and the next click on another slot moves the
 * item there. The use and drop buttons act on the selection and then clear it. SetSlotCount must
 * run before AddItem or RemoveItem, which index the slot list directly and throw for a slot beyond
 * it.
 */
using System.Collections.Generic;
using UI.Controls;
using UnityEngine.UIElements;

public class InventoryUI : UIGroupBindable
{
    public static InventoryUI Instance;

    private DraggableWindow window;
    private VisualElement slotContainer;

    private readonly List<Button> slots = new();
    /// <summary>
    /// Keyed by slot index; only filled slots have an entry.
    /// </summary>
    private readonly Dictionary<int, PlayerInventoryItem> items = new();

    // The item clicked last: the use and drop buttons act on it, a click on another slot moves it there
    private PlayerInventoryItem selectedItem;

    public InventoryUI()
    {
        Instance = this;
    }

    public override void Bind(VisualElement root)
    {
        window = root.Q<DraggableWindow>("window");
        slotContainer = root.Q<VisualElement>("slots");
        root.Q<Button>("useButton").clicked += () => { selectedItem?.UseItem(); selectedItem = null; };
        root.Q<Button>("dropButton").clicked += () => { selectedItem?.DropItem(); selectedItem = null; };

        window.Title = "Inventory";
        window.Hide();
    }

    public void SetSlotCount(int count)
    {
        slotContainer.Clear();
        slots.Clear();
        for (int i = 0; i < count; i++)
        {
            // A per-iteration copy for the click lambda, so each button reports its own slot.
            int slot = i;
            Button slotButton = new() { name = $"slot{slot}" };
            slotButton.AddToClassList("inventory-slot");
            slotButton.Add(new Image { pickingMode = PickingMode.Ignore });
            slotButton.clicked += () => Slot_Clicked(slot);
            slots.Add(slotButton);
            slotContainer.Add(slotButton);
        }
    }

    private void Slot_Clicked(int slot)
    {
        if (selectedItem == null)
        {
            // A click on an empty slot leaves selectedItem null, so nothing gets selected.
            items.TryGetValue(slot, out selectedItem);
            return;
        }

        // Clicking the selected item's own slot only deselects it.
        if (selectedItem.SlotIndex != slot)
        {
            selectedItem.MoveToSlot(slot);
        }
        selectedItem = null;
    }

    public void ResetItems()
    {
        // The keys are copied because RemoveItem changes the dictionary during the loop.
        foreach (int slot in new List<int>(items.Keys))
        {
            RemoveItem(slot);
        }
    }

    public void AddItem(PlayerInventoryItem item)
    {
        items[item.SlotIndex] = item;
        slots[item.SlotIndex].text = item.Item.itemName;
        slots[item.SlotIndex].Q<Image>().sprite = item.Item.icon;
    }

    public void RemoveItem(int slot)
    {
        items.Remove(slot);
        slots[slot].text = "";
        slots[slot].Q<Image>().sprite = null;
        // Drops the selection when its item leaves, so use and drop do not act on an item no
        // longer shown.
        if (selectedItem != null && selectedItem.SlotIndex == slot)
        {
            selectedItem = null;
        }
    }

    public void SetOpen(bool open)
    {
        if (open)
        {
            window.Show();
        }
        else
        {
            window.Hide();
        }
    }

    public void Toggle()
    {
        window.Toggle();
    }
}
