/*
 * Quest reward that carries an experience amount and shows it as one reward-item label, for
 * example "Experience: 100".
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

[Serializable]
public class QuestExperienceReward : QuestReward
{
    public int amount;

    public override void GiveReward(QuestData questData, QuestManager player)
    {
        Debug.Log($"TODO: Give {amount} experience");
    }

    public override VisualElement CreateRewardInfo()
    {
        var label = new Label();
        label.text = $"Experience: {amount}";
        label.AddToClassList("reward-item");
        return label;
    }
}
