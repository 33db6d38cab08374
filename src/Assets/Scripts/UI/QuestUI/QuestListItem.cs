/*
 * UI Toolkit list entry that shows one quest's title, description and status and raises
 * OnQuestStateSelected when pressed. The parameterless constructor serves UXML creation and fills
 * placeholder text, while the QuestState constructor fills real data from the QuestData lookup and
 * hooks the pointer handler. UpdateState swaps in a new state and refreshes the labels in place.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class QuestListItem : VisualElement
{
    public QuestState State;

    /// <summary>
    /// Raised with the current State on pointer down; never raised for designer-created items,
    /// which register no callback.
    /// </summary>
    public event Action<QuestState> OnQuestStateSelected;

    // UI Elements for better layout
    private Label nameLabel;
    private Label descriptionLabel;
    private Label statusLabel;

    public QuestListItem()
    {
        // The class list is set before layout so USS rules apply to the whole item.
        AddToClassList("quest-list-item");
        SetupLayout();

        // For UI Designer preview, set up sample data
        SetupPreviewData();
    }

    public QuestListItem(QuestState state)
    {
        State = state;
        AddToClassList("quest-list-item");
        SetupLayout();
        PopulateData();
        RegisterCallbacks();
    }

    /// <summary>
    /// Builds the label fields that SetupPreviewData and PopulateData write into, so it must run
    /// before either.
    /// </summary>
    private void SetupLayout()
    {
        // Create a container for better spacing
        var infoContainer = new VisualElement
        {
            name = "info-container"
        };
        infoContainer.AddToClassList("info-container");

        // Quest name label
        nameLabel = new Label
        {
            name = "quest-name"
        };
        nameLabel.AddToClassList("quest-name");
        infoContainer.Add(nameLabel);

        // Quest description label
        descriptionLabel = new Label
        {
            name = "quest-description"
        };
        descriptionLabel.AddToClassList("quest-description");
        infoContainer.Add(descriptionLabel);

        // Quest status label
        statusLabel = new Label
        {
            name = "quest-status"
        };
        statusLabel.AddToClassList("quest-status");
        infoContainer.Add(statusLabel);

        Add(infoContainer);

        // Create a container for controls (like untrack button in widget)
        var controlsContainer = new VisualElement
        {
            name = "controls-container"
        };
        controlsContainer.AddToClassList("controls-container");
        Add(controlsContainer);
    }

    private void SetupPreviewData()
    {
        nameLabel.text = "Sample Quest";
        descriptionLabel.text = "This is a sample quest description for the UI designer preview.";
        statusLabel.text = "In Progress";
    }

    private void PopulateData()
    {
        // When the quest definition is found its title and description are shown; otherwise the
        // raw questId stands in.
        if (QuestData.TryGetQuest(State.questId, out var quest))
        {
            nameLabel.text = quest.title;
            descriptionLabel.text = quest.description;

            if (State.isCompleted)
            {
                statusLabel.text = "Completed";
                statusLabel.AddToClassList("completed");
            }
            else
            {
                // Count completed tasks
                var completedTasks = 0;
                foreach (var taskState in State.taskStates)
                {
                    if (taskState.isCompleted) completedTasks++;
                }
                // For example two of three tasks finished gives "Progress: 2/3".
                statusLabel.text = $"Progress: {completedTasks}/{State.taskStates.Count}";
            }
        }
        else
        {
            nameLabel.text = State.questId;
            descriptionLabel.text = "Quest data not found";
            // Without a definition there are no task totals to show, so only a completed or
            // in-progress status appears.
            statusLabel.text = State.isCompleted ? "Completed" : "In Progress";
        }
    }

    private void RegisterCallbacks()
    {
        // Registered in the trickle-down phase so the item receives the press before child labels
        // handle it.
        RegisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.TrickleDown);
    }

    private void OnPointerDown(PointerDownEvent evt)
    {
        if (State != null)
        {
            OnQuestStateSelected?.Invoke(State);
        }
    }

    /// <summary>
    /// The labels are reused and rewritten rather than rebuilt.
    /// </summary>
    public void UpdateState(QuestState updatedState)
    {
        State = updatedState;
        PopulateData();
    }
}
