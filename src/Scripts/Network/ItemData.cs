using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemData : ScriptableObject
{
    public string itemId;
    public string itemName;
    public Sprite icon;
    [SerializeReference] public List<ItemNode> nodes = new();

    public static bool TryGetItem(string itemId, out ItemData item) => throw new NotImplementedException();
}
