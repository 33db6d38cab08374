/*
 * Quest definition asset holding identity, tasks and polymorphic rewards, plus a static lookup of
 * every QuestData asset found under the Resources folder "Quests & Dialogue". The lookup is built
 * lazily on the first GetQuest or TryGetQuest call, or explicitly with LoadQuestDatabase, and
 * keyed by questId. InitializeQuestState turns a definition into fresh runtime progress for an
 * accepted quest.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Quests/Quest Data")]
public class QuestData : ScriptableObject
{
    [Header("Quest Identity")]
    public string questId;
    public string title;
    [Multiline]
    public string description;

    [Header("Quest Configuration")]
    public TaskCompletionType taskCompletionType;
    public List<QuestTaskData> tasks = new List<QuestTaskData>();

    [Header("Quest Rewards")]
    [SerializeReference]
    public List<QuestReward> rewards = new List<QuestReward>();

    private const string QUEST_PATH = "Quests & Dialogue";

    private static Dictionary<string, QuestData> questDatabase;

    public static void LoadQuestDatabase()
    {
        // Reloading replaces the whole dictionary rather than merging into the existing one.
        questDatabase = new Dictionary<string, QuestData>();
        var allQuests = Resources.LoadAll<QuestData>(QUEST_PATH);
        foreach (var quest in allQuests)
        {
            // When two assets share an id, the one loaded first keeps it and later ones are logged
            // and skipped.
            if (questDatabase.ContainsKey(quest.questId))
            {
                Debug.LogError($"Duplicate quest ID found: {quest.questId}. Please ensure all quest IDs are unique.");
                continue;
            }
            questDatabase[quest.questId] = quest;
        }
        Debug.Log($"Loaded {questDatabase.Count} quests into the database");
    }

    public static QuestData GetQuest(string questId)
    {
        if (questDatabase == null)
        {
            LoadQuestDatabase();
        }
        // Unlike TryGetQuest, an unknown id throws KeyNotFoundException here.
        return questDatabase[questId];
    }

    public static bool TryGetQuest(string questId, out QuestData quest)
    {
        if (questDatabase == null)
        {
            LoadQuestDatabase();
        }
        return questDatabase.TryGetValue(questId, out quest);
    }

    internal QuestState InitializeQuestState()
    {
        var questState = new QuestState
        {
            questId = questId,
            isAccepted = true,
            isCompleted = false
        };

        // Each task gets its own state with a fresh condition state and a back-reference to the
        // owning quest state, in the same order as tasks.
        foreach (var task in tasks)
        {
            var taskState = new QuestTaskState
            {
                taskId = task.taskId,
                isCompleted = false,
                conditionState = task.conditionData.InitializeState(),
                questState = questState
            };

            questState.taskStates.Add(taskState);
        }

        return questState;
    }
}
