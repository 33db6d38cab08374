using System;
using Mirror;
using UnityEngine;

/// <summary>
/// Base class for quest condition static data
/// </summary>
[Serializable]
public abstract class QuestConditionData
{
    /// <summary>
    /// The state arrives as the base type, so each subclass must test for its own state type, as
    /// MonstersSlayedConditionData does.
    /// </summary>
    public abstract ConditionType Type { get; }
    
    /// <summary>
    /// Checks if this condition has been met based on the current state
    /// </summary>
    public abstract bool CheckCondition(QuestConditionState state);
    
    /// <summary>
    /// Creates a new state instance for this condition
    /// </summary>
    public abstract QuestConditionState InitializeState();

    /// <summary>
    /// Updates the human readable progress text within the state
    /// </summary>
    public abstract void UpdateProgressText(QuestConditionState state);
}
