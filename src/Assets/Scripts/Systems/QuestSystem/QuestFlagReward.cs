/*
 * Quest reward that sets flagKey to flagValue in the rewarded player's PlayerFlagSystem component.
 */
using System;
using UnityEngine;

[Serializable]
public class QuestFlagReward : QuestReward
{
    public string flagKey;
    public FlagValue flagValue;

    public override void GiveReward(QuestData questData, QuestManager player)
    {
        var flagSystem = player.GetComponent<PlayerFlagSystem>();
        flagSystem.SetFlag(flagKey, flagValue);
    }
}
