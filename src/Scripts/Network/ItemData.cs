/*
 * Defines an item asset (id, display name, icon and behaviour nodes) and a static table from id to
 * asset. The table is filled from all ItemData assets under a Resources folder named Items, either
 * by an explicit LoadItemDatabase call or by the first TryGetItem.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Item")]
public class ItemData : ScriptableObject
{
    private const string ITEM_PATH = "Items";

    public string itemId;
    public string itemName;
    public Sprite icon;
    /// <summary>
    /// SerializeReference lets this list hold subclasses of the abstract ItemNode, each saved with
    /// its own fields.
    /// </summary>
    [SerializeReference] public List<ItemNode> nodes = new();

    private static Dictionary<string, ItemData> itemDatabase;

    public static void LoadItemDatabase()
    {
        itemDatabase = new Dictionary<string, ItemData>();
        ItemData[] items = Resources.LoadAll<ItemData>(ITEM_PATH);
        foreach (ItemData item in items)
        {
            // When an id repeats, the asset loaded first keeps the id and the later one is only
            // logged.
            if (itemDatabase.ContainsKey(item.itemId))
            {
                Debug.LogError($"Duplicate item ID found: {item.itemId}. Please ensure all item IDs are unique.");
                continue;
            }
            itemDatabase[item.itemId] = item;
        }
        Debug.Log($"Loaded {itemDatabase.Count} items into the database");
    }

    public static bool TryGetItem(string itemId, out ItemData item)
    {
        if (itemDatabase == null)
        {
            LoadItemDatabase();
        }
        return itemDatabase.TryGetValue(itemId, out item);
    }
}
