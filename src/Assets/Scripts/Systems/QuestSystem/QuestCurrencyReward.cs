/*
 * Quest reward that carries a currency type and amount and builds a single UI label such as "Gold:
 * 50" styled as a reward item for quest reward lists.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

[Serializable]
public class QuestCurrencyReward : QuestReward
{
    public string currencyType;
    public int amount;

    public override void GiveReward(QuestData questData, QuestManager player)
    {
        Debug.Log($"TODO: Give {amount} {currencyType}");
    }

    public override VisualElement CreateRewardInfo()
    {
        var label = new Label();
        label.text = $"{currencyType}: {amount}";
        label.AddToClassList("reward-item");
        return label;
    }
}
