/*
 * Quest reward that removes the flag named flagKey from the rewarded player's PlayerFlagSystem.
 */
using System;
using UnityEngine;

[Serializable]
public class QuestFlagRemoveReward : QuestReward
{
    public string flagKey;

    public override void GiveReward(QuestData questData, QuestManager player)
    {
        var flagSystem = player.GetComponent<PlayerFlagSystem>();
        flagSystem.RemoveFlag(flagKey);
    }
}
