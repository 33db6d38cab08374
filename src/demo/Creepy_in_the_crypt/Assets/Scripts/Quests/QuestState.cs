/*
 * Quest progress record with its task states, plus Mirror writer and reader extensions that send
 * it field by field.
 */
using System;
using System.Collections.Generic;
using Mirror;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class QuestState
{
    public string questId;
    public bool isAccepted;
    public bool isCompleted;

    public List<QuestTaskState> taskStates = new();

    public override string ToString()
    {
        return $"Quest ID: {questId}, Accepted: {isAccepted}, Completed: {isCompleted}, Tasks: {taskStates.Count}";
    }
}

public static class QuestStateExtensions
{
    public static void WriteQuestState(this NetworkWriter writer, QuestState state)
    {
        // ReadQuestState reads the fields in this exact order, so the two methods must change
        // together.
        writer.WriteString(state.questId);
        writer.WriteBool(state.isAccepted);
        writer.WriteBool(state.isCompleted);
        writer.WriteList(state.taskStates);
    }

    public static QuestState ReadQuestState(this NetworkReader reader)
    {
        var questId = reader.ReadString();
        var isAccepted = reader.ReadBool();
        var isCompleted = reader.ReadBool();
        var taskStates = reader.ReadList<QuestTaskState>();
        var state = new QuestState
        {
            questId = questId,
            isAccepted = isAccepted,
            isCompleted = isCompleted,
            taskStates = taskStates
        };
        // Task states are read before their parent object exists, so each back-reference is set
        // afterwards for code that walks from a task to its quest.
        foreach (var taskState in taskStates)
        {
            taskState.questState = state; // Restore reference
        }
        return state;
    }
}
