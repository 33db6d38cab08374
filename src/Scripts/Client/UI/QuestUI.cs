/*
 * Runs the quest journal window in UI Toolkit. Bind looks up the named elements and installs the
 * tabs. questListItems keeps an item for every known quest, while questList shows only those for
 * the current tab: unfinished quests on "active", finished ones on "completed". Selecting an item
 * rebuilds the detail pane from the quest's state and its static QuestData. UpdateQuestState
 * patches the list item and the visible task items in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Controls;
using UnityEngine;
using UnityEngine.UIElements;

public class QuestUI : UIGroupBindable
{
    /// <summary>
    /// Set by the constructor, so it refers to the most recently constructed QuestUI.
    /// </summary>
    public static QuestUI Instance;

    private DraggableWindow window;

    private VisualElement root;
    private VisualElement questList;
    private VisualElement taskList;
    private Label detailTitleLabel, detailDescriptionLabel;
    private VisualElement rewardsContainer;
    private Button abandonButton;

    /// <summary>
    /// Keyed by questId and holds every added quest whatever the tab; questList is rebuilt from it
    /// on tab switch or open.
    /// </summary>
    private readonly Dictionary<string, QuestListItem> questListItems = new();
    /// <summary>
    /// Keyed by taskId and covers only the quest in the detail pane; cleared each time details are
    /// rebuilt.
    /// </summary>
    private readonly Dictionary<string, QuestTaskItem> taskItems = new();
    private QuestState selectedState = null;
    
    // Tab tracking
    private TabController.TabState tabState;

    public QuestUI()
    {
        Instance = this;
    }

    /// <summary>
    /// Must run before any other member, since every element field stays null until this lookup;
    /// each name must match an element in the bound tree.
    /// </summary>
    public override void Bind(VisualElement root)
    {
        this.root = root;
        window = root.Q<DraggableWindow>("window");
        questList = root.Q<VisualElement>("questList");
        taskList = root.Q<VisualElement>("taskList");
        detailTitleLabel = root.Q<Label>("detailQuestTitle");
        detailDescriptionLabel = root.Q<Label>("detailQuestDescription");
        rewardsContainer = root.Q<VisualElement>("rewardsContainer");
        abandonButton = root.Q<Button>("detailAbandonButton");

        // Initialize tabs
        tabState = TabController.Install(
            root: root,
            tabContainerName: "tabContainer",
            onTabSwitch: OnTabSwitched
        );

        abandonButton.style.display = DisplayStyle.None;  // Hide for now
        abandonButton.clicked += AbandonButton_Clicked;

        // Fills the detail pane with placeholder text before the window is first shown.
        ShowQuestDetails(null);
        window.Title = "Quest Journal";
        window.Hide();
    }

    private void OnTabSwitched(string tabId)
    {
        RefreshQuestList();
    }

    private void RefreshQuestList()
    {
        // Hide all
        questList.Clear();
        // Items appear in the dictionary's enumeration order.
        foreach (QuestListItem item in questListItems.Values)
        {
            if (IsInCurrentTab(item.State))
            {
                questList.Add(item);
            }
        }
        // Rebuilding the list also clears the selection.
        ShowQuestDetails(null);
    }

    private void AbandonButton_Clicked()
    {
        if (selectedState == null) 
        {
            Debug.LogWarning("No quest selected to abandon.");
            return;
        }

        Debug.Log($"TODO: Abandon quest {selectedState.questId}");
    }

    internal void Toggle()
    {
        window.Toggle();
        // Only rebuilds when the toggle opened the window.
        if (window.IsOpen())
        {
            RefreshQuestList();
        }
    }

    internal void SetOpen(bool isOpen)
    {
        if (isOpen)
        {
            window.Show();
            RefreshQuestList();
        }
        else
        {
            window.Hide();
        }
    }

    public void AddQuest(QuestState questState)
    {
        QuestListItem item = new(questState);
        item.OnQuestStateSelected += QuestItem_OnQuestStateSelected;
        // A repeated questId replaces the stored item in the dictionary.
        questListItems[questState.questId] = item;
        if (IsInCurrentTab(questState))
        {
            questList.Add(item);
        }
    }

    private bool IsInCurrentTab(QuestState questState)
    {
        // && binds tighter than ||, so this means (active and not completed) or (completed and
        // completed); any other tab id shows no quests.
        return tabState.CurrentTab == "active" && !questState.isCompleted ||
            tabState.CurrentTab == "completed" && questState.isCompleted;
    }

    private void QuestItem_OnQuestStateSelected(QuestState questState)
    {
        ShowQuestDetails(questState);
    }

    private void ShowQuestDetails(QuestState questState)
    {
        selectedState = questState;
        taskList.Clear();
        taskItems.Clear();
        rewardsContainer.Clear();

        // Null clears the selection and shows placeholder text with the abandon button disabled.
        if (questState == null)
        {
            detailTitleLabel.text = "No Quest Selected";
            detailDescriptionLabel.text = "Please select a quest to view details.";
            abandonButton.SetEnabled(false);
            return;
        }

        // Without static data the quest id stands in as the title, and no tasks or rewards are
        // listed.
        if (!QuestData.TryGetQuest(questState.questId, out QuestData questData))
        {
            detailTitleLabel.text = questState.questId;
            detailDescriptionLabel.text = "Quest data not found";
            abandonButton.SetEnabled(true);
            return;
        }

        detailTitleLabel.text = questData.title;
        detailDescriptionLabel.text = questData.description;
        abandonButton.SetEnabled(!questState.isCompleted);

        // Add completion type label if this quest has multiple tasks
        if (questState.taskStates.Count > 1)
        {
            Label completionTypeLabel = new();
            completionTypeLabel.AddToClassList("sub-header-label");
            completionTypeLabel.text = questData.taskCompletionType == TaskCompletionType.InOrder 
                ? "Complete tasks in order" 
                : "Complete tasks in any order";
            taskList.Add(completionTypeLabel);
        }

        // Show task states
        for (int i = 0; i < questState.taskStates.Count; i++)
        {
            QuestTaskState taskState = questState.taskStates[i];
            // Matched by taskId, not by position; a task state with no matching data gets no item.
            QuestTaskData taskData = questData.tasks.FirstOrDefault(t => t.taskId == taskState.taskId);
            if (taskData == null) continue;

            QuestTaskItem taskItem = new(questState, taskState, taskData);
            // Indexed so UpdateQuestState can update this item in place without rebuilding the
            // pane.
            taskItems[taskState.taskId] = taskItem;
            taskList.Add(taskItem);
        }

        // Show rewards
        int rewardCount = 0;
        // The header goes in first, but rewardCount counts only non-null reward elements; with
        // zero the whole container, header included, is hidden.
        Label rewardsLabel = new() { text = "Rewards:" };
        rewardsLabel.AddToClassList("sub-header-label");
        rewardsContainer.Add(rewardsLabel);
        foreach (QuestReward reward in questData.rewards)
        {
            VisualElement rewardInfo = reward.CreateRewardInfo();
            if (rewardInfo != null)
            {
                rewardsContainer.Add(rewardInfo);
                rewardCount++;
            }
        }

        if (rewardCount == 0)
        {
            rewardsContainer.style.display = DisplayStyle.None;
        }
        else
        {
            rewardsContainer.style.display = DisplayStyle.Flex;
        }
    }

    public void RemoveQuest(string questId)
    {
        // Remove the quest item from the list
        if (questListItems.TryGetValue(questId, out QuestListItem item))
        {
            questList.Remove(item);
            questListItems.Remove(questId);

            // If the removed quest was the one being shown, hide details
            if (selectedState != null && selectedState.questId == questId)
            {
                // Clears the detail pane so it no longer shows a quest that has left the list.
                ShowQuestDetails(null);
            }
        }
        else
        {
            Debug.LogWarning($"Quest with ID {questId} not found in the list.");
        }
    }

    public void UpdateQuestState(QuestState updatedState)
    {
        // Updates for quests never passed to AddQuest are ignored.
        if (!questListItems.TryGetValue(updatedState.questId, out QuestListItem item))
        {
            return;
        }

        item.UpdateState(updatedState);
        
        // If this is the currently selected quest, update the details
        if (selectedState != null && selectedState.questId == updatedState.questId)
        {
            selectedState = updatedState;  // Update our reference
            
            // Update each task state
            foreach (QuestTaskState taskState in updatedState.taskStates)
            {
                // Only tasks that got an item when the details were built are updated; a task that
                // is new in updatedState appears only after the details are rebuilt.
                if (taskItems.TryGetValue(taskState.taskId, out QuestTaskItem taskItem))
                {
                    taskItem.UpdateState(taskState);
                }
            }
            
            // Update button state
            abandonButton.SetEnabled(!updatedState.isCompleted);
        }
    }

    /// <summary>
    /// taskItems is emptied through ShowQuestDetails(null) along with the detail pane.
    /// </summary>
    internal void ResetQuests()
    {
        questList.Clear();
        questListItems.Clear();
        ShowQuestDetails(null);
    }
}
