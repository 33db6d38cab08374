/*
 * Shared base for conditions that watch the flag named by flagKey.
 */
using UnityEngine;

public abstract class FlagConditionData : QuestConditionData
{
    public string flagKey;
}
