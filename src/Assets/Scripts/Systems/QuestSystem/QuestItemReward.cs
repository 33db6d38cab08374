/*
 * Quest reward that gives a number of copies of one item and draws a matching icon-plus-label
 * entry for reward lists. Granting adds the item to the player's PlayerInventory once per unit of
 * quantity.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

[Serializable]
public class QuestItemReward : QuestReward
{
    public ItemData itemData;
    public int quantity = 1;

    public override void GiveReward(QuestData questData, QuestManager player)
    {
        var inventory = player.GetComponent<PlayerInventory>();
        // One AddItem call per unit, so quantity 3 makes three calls; zero or negative quantities
        // add nothing.
        for (var i = 0; i < quantity; i++)
        {
            inventory.AddItem(itemData, -1);
        }
    }

    public override VisualElement CreateRewardInfo()
    {
        var container = new VisualElement();
        container.AddToClassList("reward-item");

        var iconContainer = new VisualElement();
        iconContainer.AddToClassList("reward-icon");

        // The icon slot is added even without a sprite, so entries keep the same layout.
        if (itemData.icon != null)
        {
            var icon = new Image
            {
                sprite = itemData.icon
            };
            icon.AddToClassList("reward-icon-image");
            iconContainer.Add(icon);
        }

        var label = new Label
        {
            text = $"{itemData.itemName} x{quantity}"
        };
        label.AddToClassList("reward-label");

        container.Add(iconContainer);
        container.Add(label);
        return container;
    }
}
