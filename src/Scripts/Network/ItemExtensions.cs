/*
 * Sends an ItemData over Mirror as just its itemId and looks the id up in ItemData's table on
 * receipt. Null travels as an empty string, and an empty or unknown id reads back as null.
 */
using Mirror;

public static class ItemExtensions
{
    public static void WriteItemData(this NetworkWriter writer, ItemData value)
    {
        if (value == null)
        {
            writer.WriteString(string.Empty);
            return;
        }
        writer.WriteString(value.itemId);
    }

    public static ItemData ReadItemData(this NetworkReader reader)
    {
        string itemId = reader.ReadString();
        if (string.IsNullOrEmpty(itemId))
        {
            return null;
        }
        if (!ItemData.TryGetItem(itemId, out ItemData item))
        {
            UnityEngine.Debug.LogError($"Item with ID {itemId} not found in database.");
            return null;
        }
        return item;
    }
}
