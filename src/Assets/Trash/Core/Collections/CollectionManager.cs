/*
 * Tracks, for each player, which collectibles have been found, and provides a lazily loaded lookup
 * of collection and collectible assets. The server records discoveries in the networked
 * collections list, and Mirror syncs that list to clients. On the local player, the synced list
 * feeds CollectionUI through add, set and remove hooks. Static lookups load the asset databases on
 * first use, and the per-type collectible lists filled during that load supply the totals and
 * percentages. A chat command lets a player trigger a discovery through the same server path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

// Serializable class to store the state of a collectible
[Serializable]
public class CollectibleState
{
    /// <summary>
    /// Matches CollectibleData.collectibleId; an entry can exist with isDiscovered false, so every
    /// count here also checks the flag.
    /// </summary>
    public string collectibleId;
    public bool isDiscovered;
    /// <summary>
    /// Set to DateTime.UtcNow when the server marks the entry discovered.
    /// </summary>
    public DateTime discoveryDate;
}

// Serializable class to store the state of a collection (that {CollectibleState}s belong to)
[Serializable]
public class CollectionState
{
    /// <summary>
    /// Matches CollectionType.typeId; DiscoverCollectible finds an existing state for a type before
    /// creating one, so it adds at most one per type.
    /// </summary>
    public string typeId;
    /// <summary>
    /// Counts only flagged entries, so a stored entry with isDiscovered false does not add to the
    /// total.
    /// </summary>
    public int GetTotalDiscovered() => discovered.Count(c => c.isDiscovered);
    public List<CollectibleState> discovered = new();
}

public class CollectionManager : NetworkBehaviour
{
    public static CollectionManager LocalInstance;
    /// <summary>
    /// A Mirror SyncList is written on the server and mirrored to clients. Changing an element's
    /// inner list in place is not sent, which is why DiscoverCollectible reassigns the element
    /// afterwards.
    /// </summary>
    public readonly SyncList<CollectionState> collections = new();
    // Cached database of collections and collectibles
    private static Dictionary<string, CollectionType> collectionTypesDatabase;
    private static Dictionary<string, CollectibleData> collectiblesDatabase;

    private InputAction collectionMenuAction;

    static CollectionManager()
    {
        // The static constructor runs once before the type is first used, and hands this type to
        // ChatCommandRegistry so that the [ChatCommand] method below can be picked up.
        ChatCommandRegistry.RegisterCommandsFrom(typeof(CollectionManager));
    }

    void Awake()
    {
        if (isLocalPlayer)
            LocalInstance = this;
    }

    public override void OnStartLocalPlayer()
    {
        if (!isClient)
            return;
        // The action is looked up by name, and the handler is removed again in OnDestroy.
        collectionMenuAction = InputSystem.actions.FindAction("CollectionsToggle");
        collectionMenuAction.performed += CollectionMenuToggle_performed;

        // Add the local player's collections to the UI
        CollectionUI.Instance.ResetCollections();
        // Entries that are already synced are pushed to the UI by hand, because the SyncList hooks
        // subscribed next only report changes made from now on.
        foreach (var state in this.collections)
            CollectionUI.Instance.AddCollectionState(state);
        this.collections.OnAdd += OnStateAdd;
        this.collections.OnRemove += OnStateRemove;
        this.collections.OnSet += OnStateSet;
    }
    [Client]
    private void CollectionMenuToggle_performed(InputAction.CallbackContext context)
    {
        // Skip if another UI element has focus
        if (UIGroupManager.Instance.IsAnyFocussed(out var focussedElement))
        {
            // only close if focus is inside collections UI
            if (focussedElement is UI.Controls.DraggableWindow)
                CollectionUI.Instance.SetOpen(false);
            // Returning here means the toggle never opens the window while another element holds
            // focus.
            return;
        }
        
        // Toggle the collection UI visibility
        CollectionUI.Instance.Toggle();
    }

    void OnDestroy()
    {
        // Only the local player subscribed to the input action, so other instances have nothing to
        // undo.
        if (!isLocalPlayer)
            return;

        if (collectionMenuAction != null)
        {
            collectionMenuAction.performed -= CollectionMenuToggle_performed;
            collectionMenuAction = null;
        }
    }

    // Load all CollectionType and CollectibleData assets into memory
    public static void LoadCollectionDatabases()
    {
        // Both dictionaries are rebuilt from scratch; when two assets share an id, the later one
        // replaces the earlier.
        collectionTypesDatabase = new Dictionary<string, CollectionType>();
        var types = Resources.LoadAll<CollectionType>("Collections");
        foreach (var type in types)
        {
            collectionTypesDatabase[type.typeId] = type;
        }
        Debug.Log($"Loaded {collectionTypesDatabase.Count} collection types");

        // Load the collectibles database
        collectiblesDatabase = new Dictionary<string, CollectibleData>();
        var collectibles = Resources.LoadAll<CollectibleData>("Collections/Collectibles");
        foreach (var collectible in collectibles)
        {
            collectiblesDatabase[collectible.collectibleId] = collectible;
            // Also registers the collectible in its type's runtime list, which
            // GetTotalCollectiblesInType counts later; AddCollectible skips a collectible it
            // already holds.
            collectible.collectionType.AddCollectible(collectible);
        }
        Debug.Log($"Loaded {collectiblesDatabase.Count} collectibles");
    }

    // Get a collection type by ID
    public static bool TryGetCollectionType(string typeId, out CollectionType collectionType)
    {
        // Lazy load: whichever static lookup runs first fills both databases.
        if (collectionTypesDatabase == null)
            LoadCollectionDatabases();
        return collectionTypesDatabase.TryGetValue(typeId, out collectionType);
    }

    // Get a collectible by ID
    public static bool TryGetCollectible(string collectibleId, out CollectibleData collectible)
    {
        if (collectiblesDatabase == null)
            LoadCollectionDatabases();
        return collectiblesDatabase.TryGetValue(collectibleId, out collectible);
    }

    // Get all collection types
    public static List<CollectionType> GetAllCollectionTypes()
    {
        if (collectionTypesDatabase == null)
            LoadCollectionDatabases();
        return collectionTypesDatabase.Values.ToList();
    }

    // Check if a collectible is discovered (works on both client and server)
    public bool IsCollectibleDiscovered(string collectibleId)
    {
        if (collectionTypesDatabase == null)
            LoadCollectionDatabases();

        // Linear scan over every collection state and every entry; it returns true only for a
        // matching id whose flag is set.
        foreach (var collection in collections)
        {
            foreach (var item in collection.discovered)
            {
                if (item.collectibleId == collectibleId && item.isDiscovered)
                {
                    return true;
                }
            }
        }

        return false;
    }

    // Get count of discovered collectibles for a specific collection type
    public int GetDiscoveredCount(string typeId) => collections.FirstOrDefault(c => c.typeId == typeId)?.GetTotalDiscovered() ?? 0;

    // Get total count of collectibles for a specific collection type
    public int GetTotalCollectiblesInType(string typeId)
    {
        // The total comes from the type's runtime list, so it is 0 for an unknown id and covers
        // only the collectibles loaded into that type.
        if (TryGetCollectionType(typeId, out CollectionType type))
            return type.GetCollectibles().Count;
        return 0;
    }

    // Get discovery percentage for a specific collection type
    public float GetDiscoveryPercentage(string typeId)
    {
        int total = GetTotalCollectiblesInType(typeId);
        // Guards the division. The result is a fraction, not a percent: 3 found of 12 gives 0.25.
        if (total == 0)
            return 0;
        return (float)GetDiscoveredCount(typeId) / total;
    }

    // Server-side method to discover a collectible
    [Server]
    public void DiscoverCollectible(CollectibleData collectible)
    {
        // Mirror's [Server] attribute makes a client-side call log a warning and return without
        // running this body.
        string collectibleId = collectible.collectibleId;
        string collectionTypeId = collectible.collectionType.typeId;

        // Find or create the collection entry
        var collectionState = collections.FirstOrDefault(c => c.typeId == collectionTypeId);
        // A type with no state yet gets one added to the SyncList here, which reaches clients as
        // an add and fires OnStateAdd there.
        if (collectionState == null)
        {
            collectionState = new CollectionState { typeId = collectionTypeId, discovered = new List<CollectibleState>() };
            collections.Add(collectionState);
        }

        // Check if already discovered
        if (collectionState.discovered.Any(c => c.collectibleId == collectibleId && c.isDiscovered))
        {
            Debug.LogWarning($"Collectible {collectibleId} already discovered.");
            return;
        }

        // Find or create the collectible state
        var collectibleState = collectionState.discovered.FirstOrDefault(c => c.collectibleId == collectibleId);
        // An entry may already exist in an undiscovered state; it is flipped and given a new
        // timestamp rather than duplicated.
        if (collectibleState == null)
        {
            collectibleState = new CollectibleState { collectibleId = collectibleId, isDiscovered = true, discoveryDate = DateTime.UtcNow };
            collectionState.discovered.Add(collectibleState);
        }
        else
        {
            collectibleState.isDiscovered = true;
            collectibleState.discoveryDate = DateTime.UtcNow;
        }
        // The inner list was changed in place, which the SyncList cannot detect. Assigning a new
        // CollectionState at the same index marks it dirty, so it reaches clients as a set and
        // fires OnStateSet. The new object shares the same discovered list.
        var idx = collections.IndexOf(collectionState);
        collections[idx] = new CollectionState { typeId = collectionTypeId, discovered = collectionState.discovered };

        // The player is told about the discovery only when a ChatMessaging component is on the
        // same object; otherwise the discovery happens silently.
        if (TryGetComponent<ChatMessaging>(out var chatMessaging))
            chatMessaging.SendSystemMessage("New collectible discovered: " + collectible.displayName);
    }

    private void OnStateAdd(int index)
    {
        var state = collections[index];
        CollectionUI.Instance.AddCollectionState(state);
    }

    private void OnStateSet(int index, CollectionState oldState)
    {
        // A set refreshes the type's entry by passing the new state to the same UI method used for
        // adds.
        CollectionUI.Instance.AddCollectionState(collections[index]);
    }

    private void OnStateRemove(int index, CollectionState state)
    {
        // Removal is keyed by the old state's typeId.
        CollectionUI.Instance.RemoveCollectionState(state.typeId);
    }

    #region CHAT COMMANDS

    [ChatCommand("discovercollectible", "Discovers a collectible for your character by ID.")]
    public static void DiscoverCollectibleCommand(NetworkBehaviour caller, [CommandParameter("collectible_id")] string collectibleId)
    {
        // Each check reports its own error to the caller and stops before any discovery happens.
        if (!TryGetCollectible(collectibleId, out var collectible))
        {
            caller.GetComponent<ChatMessaging>().SendSystemError($"Collectible with ID '{collectibleId}' not found.");
            return;
        }
        CollectionManager cm = caller.GetComponent<CollectionManager>();
        if (cm == null)
        {
            caller.GetComponent<ChatMessaging>().SendSystemError($"CollectionManager not found on player.");
            return;
        }
        // Checked here so the caller gets a chat error instead of DiscoverCollectible's log
        // warning.
        if (cm.IsCollectibleDiscovered(collectibleId))
        {
            caller.GetComponent<ChatMessaging>().SendSystemError($"Collectible '{collectibleId}' is already discovered.");
            return;
        }
        cm.DiscoverCollectible(collectible);
        // DiscoverCollectible also sends its own system message when ChatMessaging is present, so
        // a success shows two lines, this one in the given colour.
        caller.GetComponent<ChatMessaging>().SendSystemMessage($"Discovered collectible: {collectible.displayName}", new UnityEngine.Color(0.3f, 0.8f, 1));
    }

    #endregion
}
