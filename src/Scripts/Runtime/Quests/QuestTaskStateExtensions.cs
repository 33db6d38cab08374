/*
 * Mirror reader and writer for a task state: the id, the completion flag and then the condition
 * through its own extensions. The initializer reads in the same order as the write; the parent
 * questState reference is not sent.
 */
using Mirror;

public static class QuestTaskStateExtensions
{
    public static void WriteQuestTaskState(this NetworkWriter writer, QuestTaskState state)
    {
        writer.WriteString(state.taskId);
        writer.WriteBool(state.isCompleted);
        writer.WriteQuestConditionState(state.conditionState);
    }

    public static QuestTaskState ReadQuestTaskState(this NetworkReader reader)
    {
        return new QuestTaskState
        {
            taskId = reader.ReadString(),
            isCompleted = reader.ReadBool(),
            conditionState = reader.ReadQuestConditionState()
        };
    }
}
