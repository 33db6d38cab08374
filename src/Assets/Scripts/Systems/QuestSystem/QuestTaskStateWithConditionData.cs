/// <summary>
/// Pairs a task's runtime state with its condition definition.
/// </summary>
public class QuestTaskStateWithConditionData
{
    public QuestTaskState taskState;
    public QuestConditionData conditionData;
}
