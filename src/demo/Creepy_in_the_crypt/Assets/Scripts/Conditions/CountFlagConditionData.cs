/*
 * Quest condition that is met when a named flag's integer value reaches a target, either exactly
 * or as a minimum. Its state holds the flag value as it stands, not a tally of changes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[System.Serializable]
public class CountFlagConditionData : FlagConditionData
{
    public int desiredCount;
    /// <summary>
    /// When true the count must equal desiredCount; otherwise any count at or above it passes. For
    /// example, a target of 3 with a value of 4 fails as exact but passes as a minimum.
    /// </summary>
    public bool exactCount;

    public override ConditionType Type => ConditionType.Flag;

    public override bool CheckCondition(QuestConditionState state)
    {
        if (state is not FlagConditionState flagState)
        {
            Debug.LogError($"Invalid state type: {state.GetType()} for condition {this}");
            return false;
        }
        var currentCount = flagState.flagState.Get<int>();
        if (exactCount)
        {
            return currentCount == desiredCount;
        }
        else
        {
            return currentCount >= desiredCount;
        }
    }

    public override QuestConditionState InitializeState()
    {
        return new FlagConditionState
        {
            progressText = "Incomplete",
            flagState = new FlagValue(0),
        };
    }

    public override void UpdateProgressText(QuestConditionState state)
    {
        if (state is not FlagConditionState flagState)
        {
            Debug.LogError($"Invalid state type: {state.GetType()} for condition {this}");
            return;
        }
        var currentCount = flagState.flagState.Get<int>();
        if (exactCount)
        {
            // With 4 held against a target of 3, this gives "4/3", while the minimum branch gives
            // "4 (at least 3)".
            state.progressText = $"{currentCount}/{desiredCount}";
        }
        else
        {
            state.progressText = $"{currentCount} (at least {desiredCount})";
        }
    }
}
