/*
 * Editor-created asset describing one collectible: its id, display text, icon, owning collection
 * type and a rarity that defaults to 1.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Collections/Collectible Data")]
public class CollectibleData : ScriptableObject
{
    [Header("Collectible Identity")]
    public string collectibleId;
    public string displayName;
    [Multiline]
    public string description;
    public Sprite icon;

    [Header("Collectible Configuration")]
    public CollectionType collectionType;
    public int rarity = 1;
}
