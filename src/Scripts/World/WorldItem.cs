/*
 * Shows a networked item lying in the world. Its item ID is synced to clients, and each change
 * looks up the ItemData and draws its icon scaled to fit a one-unit box; an unknown ID destroys
 * the object instead. A static constructor registers this class's chat commands, among them
 * spawnitem, which spawns a drop of a given item at the caller's position.
 */
using Mirror;
using UnityEngine;

public class WorldItem : NetworkBehaviour
{
    [SyncVar(hook = nameof(OnChangeItemId))] public string itemId;

    /// <summary>
    /// This is true if this item is currently being picked up.
    /// </summary>
    public bool isBeingPickedUp;

    static WorldItem()
    {
        // Runs once, before the type is first used, so the chat commands are registered only once.
        ChatCommandRegistry.RegisterCommandsFrom(typeof(WorldItem));
    }

    public override void OnStartClient()
    {
        // Applies the already-synced ID with a null old value, so the sprite is set as soon as the
        // client starts.
        OnChangeItemId(null, itemId);
    }

    void OnChangeItemId(string oldItemId, string newItemId)
    {
        if (!ItemData.TryGetItem(newItemId, out var newItem))
        {
            Debug.LogError($"Item with ID {newItemId} not found in the database.");
            Destroy(gameObject);
            return;
        }

        // Set the sprite of the item based on its ID
        SpriteRenderer spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        spriteRenderer.sprite = newItem.icon;
        // Sliced mode is needed for the size set below to resize the sprite.
        spriteRenderer.drawMode = SpriteDrawMode.Sliced;
        // Get the size required to fit the sprite to 1 unit
        Vector3 boundsSize = spriteRenderer.sprite.bounds.size;
        float consX = 1 / boundsSize.x;
        float consY = 1 / boundsSize.y;
        // The smaller factor keeps the aspect ratio within 1×1: bounds of 2×0.5 give factors 0.5
        // and 2, so 0.5 is used and the size becomes 1×0.25.
        float cons = Mathf.Min(consX, consY);
        spriteRenderer.size = boundsSize * cons;
    }

    [ChatCommand("spawnitem", "Spawns an item at your location.")]
    public static void SpawnItemCommand(NetworkBehaviour caller, [CommandParameter("item_id")] string itemId)
    {
        // An unknown ID only sends an error to the caller's chat and spawns nothing.
        if (!ItemData.TryGetItem(itemId, out var item))
        {
            caller.GetComponent<ChatMessaging>().SendSystemError($"Item with ID '{itemId}' not found.");
            return;
        }

        // Uses the drop prefab from the caller's PlayerInventory and moves the drop into the
        // caller's scene before it is spawned on the network.
        GameObject drop = Instantiate(caller.GetComponent<PlayerInventory>().itemDropPrefab, caller.transform.position, Quaternion.identity);
        drop.GetComponent<WorldItem>().itemId = item.itemId;
        UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(drop, caller.gameObject.scene);
        NetworkServer.Spawn(drop);

        caller.GetComponent<ChatMessaging>().SendSystemMessage($"Spawned item: {itemId}", new Color(0.3f, 0.8f, 1f));
    }
}
