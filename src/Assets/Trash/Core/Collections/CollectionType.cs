/*
 * Editor-created asset that names a collection type; at runtime it holds the collectibles that
 * belong to it, filled when the databases load.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Collections/Collection Type")]
public class CollectionType : ScriptableObject
{
    [Header("Collection Identity")]
    public string typeId;
    public string displayName;
    [Multiline]
    public string description;
    public Sprite icon;
    
    public int sortOrder;

    // Runtime list of collectibles - populated when the databases are loaded
    private List<CollectibleData> collectibles = new();

    public void AddCollectible(CollectibleData collectible)
    {
        // Skips duplicates and sets the collectible's back-reference, so the list and
        // collectionType stay in step; RemoveCollectible undoes both.
        if (!collectibles.Contains(collectible))
        {
            collectibles.Add(collectible);
            collectible.collectionType = this;
        }
    }

    public void RemoveCollectible(CollectibleData collectible)
    {
        if (collectibles.Contains(collectible))
        {
            collectibles.Remove(collectible);
            collectible.collectionType = null;
        }
    }

    public List<CollectibleData> GetCollectibles()
    {
        // Returns the live list, so any change a caller makes to it changes this type's contents.
        return collectibles;
    }
}
