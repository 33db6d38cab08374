/*
 * Base for quest rewards; subclasses grant them and may return a UI description.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

[Serializable]
public abstract class QuestReward
{
    public abstract void GiveReward(QuestData questData, QuestManager player);

    public virtual VisualElement CreateRewardInfo()
    {
        return null;
    }
}
