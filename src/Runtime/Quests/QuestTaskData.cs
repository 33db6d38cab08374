using System;
using UnityEngine;
using Mirror;

public enum TaskCompletionType
{
    InOrder,    // Tasks must be completed in sequence
    AnyOrder    // Tasks can be completed in any order
}
[Serializable]
public class QuestTaskData
{
    public string taskId;
    public string title;
    public string description;

    /// <summary>
    /// SerializeReference lets Unity store a concrete QuestConditionData subclass in this
    /// base-typed field.
    /// </summary>
    [SerializeReference] public QuestConditionData conditionData;
}
