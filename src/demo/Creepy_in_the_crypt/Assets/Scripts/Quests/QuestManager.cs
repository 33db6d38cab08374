/*
 * Per-player quest tracking on a networked player object. The server owns progress: it restores
 * saved quests at start, accepts new ones, and indexes every registered task by condition type so
 * that flag, monster and inventory notifications reach only matching tasks. Each update refreshes
 * progress text, may complete the task and then the quest, and pushes the quest's new state to the
 * owning client by index. On the local client the same component mirrors the synced quest list
 * into the quest UI and handles the quests menu key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.InputSystem;

public class QuestManager : NetworkBehaviour
{
    /// <summary>
    /// Set in OnStartLocalPlayer to the component on the local player's object.
    /// </summary>
    public static QuestManager LocalInstance;

    private InputAction questsMenuAction;

    /// <summary>
    /// Guards OnStartServer so saved quests are restored only once per component.
    /// </summary>
    private bool isInitialized = false;

    private void Awake()
    {
        if (isLocalPlayer)
        {
            LocalInstance = this;
        }
    }

    public override void OnStartLocalPlayer()
    {
        if (!isClient) return;

        LocalInstance = this; // isLocalPlayer is not yet set in Awake

        questsMenuAction = InputSystem.actions.FindAction("QuestsToggle");
        questsMenuAction.performed += QuestsMenuToggle_performed;
        // The UI is cleared and filled with the quests already in the synced list before OnAdd and
        // OnRemove are hooked, so later changes apply on top of a matching starting set.
        QuestUI.Instance.ResetQuests();
        foreach (var state in states)
        {
            QuestUI.Instance.AddQuest(state);
        }
        states.OnAdd += OnStateAdd;
        states.OnRemove += OnStateRemove;
    }

    public override void OnStartServer()
    {
        if (isInitialized) return;
        // Saved quest states come from the authentication data of the owning connection.
        var authenticationData = (AuthenticatedPlayer)connectionToClient.authenticationData;
        foreach (var state in authenticationData.GetQuestStates())
        {
            RestoreQuest(state);
            // Checked right after each restore, so a quest whose tasks were all finished before
            // saving completes now.
            CheckQuestCompletion(state);
        }
        isInitialized = true;
    }

    [Client]
    private void QuestsMenuToggle_performed(InputAction.CallbackContext context)
    {
        // When IsAnyFocussed reports a focussed element, the key only closes the quest window, and
        // only if that element is a draggable window. With nothing focussed it toggles the window.
        if (UIGroupManager.Instance.IsAnyFocussed(out var focussed))
        {
            if (focussed is UI.Controls.DraggableWindow)
            {
                QuestUI.Instance.SetOpen(false);
            }
        }
        else
        {
            QuestUI.Instance.Toggle();
        }
    }

    private void OnDestroy()
    {
        // Only the local player subscribed to the input action, so only it unsubscribes.
        if (!isLocalPlayer) return;

        if (questsMenuAction != null)
        {
            questsMenuAction.performed -= QuestsMenuToggle_performed;
            questsMenuAction = null;
        }
    }

    public bool IsQuestAccepted(string id)
    {
        return StateExists(q => q.questId == id && q.isAccepted);
    }

    public bool IsQuestTaskCompleted(string questId, string taskId)
    {
        return StateExists(q => q.questId == questId && q.taskStates.Any(t => t.taskId == taskId && t.isCompleted));
    }

    public bool IsQuestCompleted(string id)
    {
        return StateExists(q => q.questId == id && q.isCompleted);
    }

    /// <summary>
    /// A linear scan over the synced list, which the public queries above are built on.
    /// </summary>
    private bool StateExists(Predicate<QuestState> predicate)
    {
        for (int i = 0; i < states.Count; i++)
        {
            if (predicate(states[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Server-side list of this player's quests, synced by Mirror to clients, where OnStateAdd and
    /// OnStateRemove keep the UI in step.
    /// </summary>
    public readonly SyncList<QuestState> states = new SyncList<QuestState>();

    [Server]
    public void AcceptQuest(string questId)
    {
        if (!QuestData.TryGetQuest(questId, out var questData))
        {
            Debug.LogWarning($"Quest with ID {questId} not found.");
            return;
        }

        // Any existing entry blocks acceptance, including a completed one.
        if (states.Any(q => q.questId == questId))
        {
            Debug.LogWarning($"Quest {questId} already accepted.");
            return;
        }

        var state = questData.InitializeQuestState();
        // Registration fills in any task state that the quest data defines but the new state
        // lacks, so it runs before the state is saved and synced.
        RegisterQuestConditions(state);
        var authenticationData = (AuthenticatedPlayer)connectionToClient.authenticationData;
        authenticationData.AcceptQuest(state);
        states.Add(state);
    }

    [Server]
    public void RestoreQuest(QuestState questState)
    {
        states.Add(questState);
        // Completed quests are listed but never registered, so no notification can change them.
        if (questState.isCompleted) return;
        var questId = questState.questId;
        var questData = QuestData.GetQuest(questId);
        foreach (var taskState in questState.taskStates)
        {
            var taskData = questData.tasks.FirstOrDefault(t => t.taskId == taskState.taskId);
            if (taskData != null)
            {
                taskState.questState = questState; // Restore reference
                // Rebuilds the progress text from the saved condition state.
                taskData.conditionData.UpdateProgressText(taskState.conditionState);
            }
            else
            {
                Debug.LogWarning($"Task {taskState.taskId} not found in quest {questId} (Skipping no longer required task)");
            }
        }
        // Registering last also creates state for tasks added to the quest data since the save.
        RegisterQuestConditions(questState);
    }

    /// <summary>
    /// Maps a ConditionType name to every registered task of that type, pairing each task state
    /// with its condition data. The Mark and Check methods scan only the list for their own type.
    /// </summary>
    private Dictionary<string, List<QuestTaskStateWithConditionData>> conditionTaskMap = new();

    [Server]
    private void RegisterQuestConditions(QuestState questState)
    {
        if (!QuestData.TryGetQuest(questState.questId, out var questData))
        {
            Debug.LogWarning($"Quest with ID {questState.questId} not found.");
            return;
        }
        for (int i = 0; i < questData.tasks.Count; i++)
        {
            var taskData = questData.tasks[i];
            // Task states are matched to task data by taskId, not by position.
            var taskState = questState.taskStates.FirstOrDefault(t => t.taskId == taskData.taskId);
            if (taskState == null)
            {
                taskState = new QuestTaskState
                {
                    taskId = taskData.taskId,
                    questState = questState,
                    conditionState = taskData.conditionData.InitializeState()
                };
                questState.taskStates.Add(taskState);
            }
            if (!conditionTaskMap.TryGetValue(taskData.conditionData.Type.ToString(), out var taskList))
            {
                taskList = new List<QuestTaskStateWithConditionData>();
                conditionTaskMap[taskData.conditionData.Type.ToString()] = taskList;
            }
            // Each call appends one entry per task in the quest data.
            taskList.Add(new QuestTaskStateWithConditionData { taskState = taskState, conditionData = taskData.conditionData });
        }
    }

    [Server]
    private void UnregisterQuestConditions(QuestState questState)
    {
    }

    [Server]
    public void CompleteQuest(string questId)
    {
        // Unknown quest ids are ignored.
        var index = states.FindIndex(q => q.questId == questId);
        if (index < 0)
        {
            return;
        }
        var state = states[index];
        state.isCompleted = true;
        states[index] = state;
        // Rewards are given only if the quest data can still be found.
        if (QuestData.TryGetQuest(questId, out var questData))
        {
            GiveQuestRewards(questData);
        }
        UnregisterQuestConditions(state);
    }

    [Server]
    private void GiveQuestRewards(QuestData questData)
    {
        // Every reward runs before the chat message, which is sent only if the player has a
        // ChatMessaging component.
        foreach (var reward in questData.rewards)
        {
            reward.GiveReward(questData, this);
        }
        if (TryGetComponent<ChatMessaging>(out var chat))
        {
            chat.SendSystemMessage("Quest completed: " + questData.title, new Color(0.3f, 0.8f, 1f));
        }
    }

    [Server]
    public void MarkFlagChanged(string flagKey, FlagValue state)
    {
        // Both bool and count flag conditions report ConditionType.Flag, so both are found here.
        // The new value replaces the stored one rather than adding to it.
        if (conditionTaskMap.TryGetValue(ConditionType.Flag.ToString(), out var taskList))
        {
            foreach (var taskWithConditionData in taskList)
            {
                if (!taskWithConditionData.taskState.isCompleted &&
                    taskWithConditionData.conditionData is FlagConditionData flagCondition &&
                    taskWithConditionData.taskState.conditionState is FlagConditionState flagConditionState &&
                    flagCondition.flagKey == flagKey)
                {
                    flagConditionState.flagState = state;
                    UpdateProgress(taskWithConditionData.taskState);
                }
            }
        }
    }

    [Server]
    public void MarkMonsterSlayed(string monsterType, int count = 1)
    {
        if (conditionTaskMap.TryGetValue(ConditionType.MonstersSlayed.ToString(), out var taskList))
        {
            foreach (var taskWithConditionData in taskList)
            {
                if (!taskWithConditionData.taskState.isCompleted &&
                    taskWithConditionData.conditionData is MonstersSlayedConditionData monsterCondition &&
                    monsterCondition.monsterType == monsterType &&
                    taskWithConditionData.taskState.conditionState is MonstersSlayedConditionState monsterState)
                {
                    // Kills accumulate: count is added to the stored total, so a stored 2 and a
                    // count of 3 give 5.
                    monsterState.currentCount += count;
                    UpdateProgress(taskWithConditionData.taskState);
                }
            }
        }
    }

    [Server]
    public void CheckInventoryState(string itemId, int currentCount)
    {
        if (conditionTaskMap.TryGetValue(ConditionType.InventoryState.ToString(), out var taskList))
        {
            foreach (var taskWithConditionData in taskList)
            {
                // Tasks whose condition has no item data are skipped.
                if (!taskWithConditionData.taskState.isCompleted &&
                    taskWithConditionData.conditionData is InventoryStateConditionData inventoryCondition &&
                    inventoryCondition.itemData != null &&
                    inventoryCondition.itemData.itemId == itemId &&
                    taskWithConditionData.taskState.conditionState is InventoryStateConditionState inventoryState)
                {
                    // This overwrites the stored value with the absolute count the caller reports,
                    // unlike monster kills, which accumulate.
                    inventoryState.currentCount = currentCount;
                    UpdateProgress(taskWithConditionData.taskState);
                }
            }
        }
    }

    [Server]
    private void UpdateProgress(QuestTaskState taskState)
    {
        // The back-reference set at registration or restore leads to the quest; without it, no
        // progress is made and nothing is synced.
        var questState = taskState.questState;
        if (questState == null)
        {
            Debug.LogWarning($"QuestState is null for task {taskState.taskId}");
            return;
        }

        if (!QuestData.TryGetQuest(questState.questId, out var questData))
        {
            Debug.LogWarning($"Quest with ID {questState.questId} not found.");
            return;
        }

        var taskData = questData.tasks.FirstOrDefault(t => t.taskId == taskState.taskId);
        if (taskData == null)
        {
            Debug.LogWarning($"Task with ID {taskState.taskId} not found in quest {questState.questId}.");
            return;
        }
        // Progress text is refreshed even for tasks that cannot complete yet.
        taskData.conditionData.UpdateProgressText(taskState.conditionState);
        // In order, a task completes only after the tasks before it
        if (!taskState.isCompleted && (questData.taskCompletionType != TaskCompletionType.InOrder ||
            questData.tasks.TakeWhile(t => t != taskData).All(t => IsQuestTaskCompleted(questState.questId, t.taskId))))
        {
            // The condition is checked only while the task is open and, for InOrder quests, only
            // once every earlier task is done. For example, with tasks A, B and C, meeting C's
            // condition first leaves C open.
            if (taskData.conditionData.CheckCondition(taskState.conditionState))
            {
                taskState.isCompleted = true;
                if (TryGetComponent<ChatMessaging>(out var chat))
                {
                    chat.SendSystemMessage("Task completed: " + taskData.title, new Color(0.3f, 0.8f, 1f));
                }
                // Quest completion is checked before moving on, so the quest can complete and hand
                // out rewards inside this call.
                CheckQuestCompletion(questState);
                // In order, the next task may have met its condition while it waited
                var nextTaskData = questData.tasks.SkipWhile(t => t != taskData).Skip(1).FirstOrDefault();
                var nextTaskState = questState.taskStates.FirstOrDefault(t => t.taskId == nextTaskData?.taskId);
                if (questData.taskCompletionType == TaskCompletionType.InOrder && nextTaskState != null)
                {
                    UpdateProgress(nextTaskState);
                }
            }
        }
        var index = states.FindIndex(q => q.questId == questState.questId);
        // Sends the whole quest to the owning client only, addressed by its index in the synced
        // list.
        RpcUpdateQuestState(connectionToClient, index, questState);
    }

    [TargetRpc]
    private void RpcUpdateQuestState(NetworkConnection target, int index, QuestState newState)
    {
        // Runs on the owning client. The index and questId must agree with the local synced list,
        // or the update is dropped.
        var state = states[index];
        if (state == null || state.questId != newState.questId)
        {
            Debug.LogError($"RpcUpdateQuestState QuestState mismatch: {state?.questId} != {newState.questId}");
            return;
        }
        state.isAccepted = newState.isAccepted;
        state.isCompleted = newState.isCompleted;
        // Task states are copied position by position, so both sides must list tasks in the same
        // order.
        for (int i = 0; i < state.taskStates.Count; i++)
        {
            var taskState = state.taskStates[i];
            var newTaskState = newState.taskStates[i];
            taskState.isCompleted = newTaskState.isCompleted;
            taskState.conditionState = newTaskState.conditionState;
        }
        QuestUI.Instance.UpdateQuestState(state);
    }

    [Server]
    private void CheckQuestCompletion(QuestState questState)
    {
        if (questState.isCompleted)
        {
            return; // Quest already completed
        }

        if (!QuestData.TryGetQuest(questState.questId, out var questData))
        {
            return;
        }


        bool isCompleted = false;
        // Tasks no longer in the quest are not required
        var taskStates = questState.taskStates.Where(t => questData.tasks.Any(d => d.taskId == t.taskId)).ToList();

        // An empty remaining task list counts as complete in both modes. In InOrder, the states
        // done, open, done give a completed prefix of 1 against 3, so the quest is not complete.
        if (questData.taskCompletionType == TaskCompletionType.InOrder)
        {
            // Check if all tasks are completed in order
            isCompleted = taskStates.TakeWhile(t => t.isCompleted).Count() == taskStates.Count;
        }
        else
        {
            // Check if all tasks are completed in any order
            isCompleted = taskStates.All(t => t.isCompleted);
        }


        if (isCompleted)
        {
            // CompleteQuest looks the quest up again by id in the synced list.
            CompleteQuest(questState.questId);
        }
    }

    /// <summary>
    /// Client callbacks from the synced list that add and remove quest UI entries.
    /// </summary>
    private void OnStateAdd(int index)
    {
        var state = states[index];
        QuestUI.Instance.AddQuest(state);
    }

    private void OnStateRemove(int index, QuestState state)
    {
        QuestUI.Instance.RemoveQuest(state.questId);
    }
}
