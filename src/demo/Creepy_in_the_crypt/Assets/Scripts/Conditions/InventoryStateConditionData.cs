/*
 * Quest condition that is met when the player holds at least requiredCount of one item. Its state
 * carries the count last reported by the quest manager.
 */
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class InventoryStateConditionData : QuestConditionData
{
    public ItemData itemData;
    public int requiredCount = 1;

    public override ConditionType Type => ConditionType.InventoryState;

    public override bool CheckCondition(QuestConditionState state)
    {
        if (state is not InventoryStateConditionState inventoryState)
        {
            // A state of any other type is treated as unmet, without logging.
            return false;
        }
        return inventoryState.currentCount >= requiredCount;
    }

    public override QuestConditionState InitializeState()
    {
        // requiredCount is copied into the state so progress text can be rebuilt from the state
        // alone, as UpdateProgressText does.
        return new InventoryStateConditionState
        {
            requiredCount = requiredCount,
            progressText = $"0/{requiredCount}",
        };
    }

    public override void UpdateProgressText(QuestConditionState state)
    {
        if (state is InventoryStateConditionState inventoryState)
        {
            state.progressText = $"{inventoryState.currentCount}/{inventoryState.requiredCount}";
        }
    }
}
