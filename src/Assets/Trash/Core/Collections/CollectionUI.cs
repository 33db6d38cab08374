/*
 * Shows the player's collections in a window. Each collection type gets a header with its
 * discovered count and percentage, followed by one CollectibleItem per collectible. An item is
 * marked discovered from the CollectionState stored for its type. Every state change clears and
 * rebuilds the whole list from the local player's CollectionManager, so Bind must have run and a
 * local player must exist. Selecting an item shows its description, or "???" when it is
 * undiscovered.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UI.Controls;
using UnityEngine.UIElements;

public class CollectionUI : UIGroupBindable
{
    /// <summary>
    /// Set by the constructor to the most recently created instance.
    /// </summary>
    public static CollectionUI Instance;

    private DraggableWindow window;
    private VisualElement collectionList;
    private Label descriptionLabel;

    /// <summary>
    /// Keyed by typeId; adding a state for a type already present replaces it.
    /// </summary>
    private readonly Dictionary<string, CollectionState> states = new();

    public CollectionUI()
    {
        Instance = this;
    }

    public override void Bind(VisualElement root)
    {
        window = root.Q<DraggableWindow>("window");
        collectionList = root.Q<VisualElement>("collectionList");
        descriptionLabel = root.Q<Label>("collectibleDescription");

        window.Title = "Collections";
        window.Hide();
    }

    public void ResetCollections()
    {
        states.Clear();
        RefreshCollections();
    }

    public void AddCollectionState(CollectionState state)
    {
        states[state.typeId] = state;
        RefreshCollections();
    }

    public void RemoveCollectionState(string typeId)
    {
        states.Remove(typeId);
        RefreshCollections();
    }

    private void RefreshCollections()
    {
        collectionList.Clear();
        // The items are rebuilt, so no item stays selected and the old description is cleared.
        descriptionLabel.text = "";
        CollectionManager manager = NetworkClient.localPlayer.GetComponent<CollectionManager>();
        foreach (CollectionType type in CollectionManager.GetAllCollectionTypes().OrderBy(t => t.sortOrder))
        {
            // The percentage is multiplied by 100 and shown with no decimals, so 0.4 reads as 40%.
            Label header = new($"{type.displayName} {manager.GetDiscoveredCount(type.typeId)}/{manager.GetTotalCollectiblesInType(type.typeId)} ({manager.GetDiscoveryPercentage(type.typeId) * 100:0}%)");
            header.AddToClassList("sub-header-label");
            collectionList.Add(header);

            // A type without a state leaves state null, so all its collectibles show as
            // undiscovered.
            states.TryGetValue(type.typeId, out CollectionState state);
            foreach (CollectibleData data in type.GetCollectibles())
            {
                // Discovered only if an entry with the same id also has isDiscovered set.
                bool discovered = state != null && state.discovered.Any(c => c.collectibleId == data.collectibleId && c.isDiscovered);
                CollectibleItem item = new(data, discovered);
                item.OnCollectibleSelected += ShowDescription;
                collectionList.Add(item);
            }
        }
    }

    private void ShowDescription(CollectibleData data, bool isDiscovered)
    {
        descriptionLabel.text = isDiscovered ? data.description : "???";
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
