using System;
using UnityEngine.UIElements;

public class InventoryUI : UIGroupBindable
{
    public static InventoryUI Instance;

    public override void Bind(VisualElement root) => throw new NotImplementedException();

    public void SetSlotCount(int count) => throw new NotImplementedException();

    public void ResetItems() => throw new NotImplementedException();

    public void AddItem(PlayerInventoryItem item) => throw new NotImplementedException();

    public void RemoveItem(int slot) => throw new NotImplementedException();

    public void SetOpen(bool open) => throw new NotImplementedException();

    public void Toggle() => throw new NotImplementedException();
}
