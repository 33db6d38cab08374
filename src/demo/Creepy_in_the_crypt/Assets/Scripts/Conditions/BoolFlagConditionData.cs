/*
 * Quest condition that is met when a named flag's boolean value equals desiredState. Its state
 * stores the flag value, which the quest manager replaces on each flag change before rechecking.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[System.Serializable]
public class BoolFlagConditionData : FlagConditionData
{
    public bool desiredState = true;

    public override ConditionType Type => ConditionType.Flag;

    public override bool CheckCondition(QuestConditionState state)
    {
        if (state is not FlagConditionState flagState)
        {
            Debug.LogError($"Invalid state type: {state.GetType()} for condition {this}");
            return false;
        }
        // The stored value is read as a bool, so with desiredState false a flag still at its
        // initial false already counts as met.
        return flagState.flagState.Get<bool>() == desiredState;
    }

    public override QuestConditionState InitializeState()
    {
        return new FlagConditionState
        {
            progressText = "Incomplete",
            flagState = new FlagValue(false),
        };
    }

    public override void UpdateProgressText(QuestConditionState state)
    {
        if (state is FlagConditionState flagState)
        {
            state.progressText = flagState.flagState.Get<bool>() == desiredState ? "Completed" : "Incomplete";
        }
    }
}
