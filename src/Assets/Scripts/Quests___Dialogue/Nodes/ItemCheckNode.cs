/*
 * A condition node whose positive branch is taken when the player's PlayerInventory holds at least
 * one of itemData; an unset item or no inventory takes the negative branch.
 */
using System;
using Mirror;
using UnityEngine;

[Serializable]
[DialogueEditorSearchable("Item Check", "Item")]
public class ItemCheckNode : ConditionNode
{
    public ItemData itemData;
    protected override bool GetShouldFollowPositiveNode(NetworkIdentity player)
    {
        if (itemData == null)
        {
            UnityEngine.Debug.LogError("ItemCheckNode: No item set.");
            return false;
        }
        var inventory = player.GetComponent<PlayerInventory>();
        return inventory != null && inventory.CountItem(itemData.itemId) > 0;
    }
}
