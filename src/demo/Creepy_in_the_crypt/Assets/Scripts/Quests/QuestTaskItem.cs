/*
 * UI row for one quest task: a status icon plus title, description and progress labels, filled
 * from the task's data and its current state. The constructor builds the element tree first and
 * fills it second, and UpdateState refills it whenever a new task state arrives. Styling is driven
 * by USS class names, with completed and in-progress toggled on the icon.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class QuestTaskItem : VisualElement
{
    private QuestState questState;
    private QuestTaskState taskState;
    private QuestTaskData taskData;

    private Label titleLabel;
    private Label descriptionLabel;
    private Label progressLabel;
    private VisualElement statusIcon;

    public QuestTaskItem(QuestState questState, QuestTaskState taskState, QuestTaskData taskData)
    {
        this.questState = questState;
        this.taskState = taskState;
        this.taskData = taskData;

        AddToClassList("quest-task-item");
        
        // Layout must run first because PopulateData writes into the labels it creates.
        SetupLayout();
        PopulateData();
    }

    private void SetupLayout()
    {
        // Create status icon
        statusIcon = new VisualElement
        {
            name = "task-status-icon"
        };
        statusIcon.AddToClassList("task-status-icon");
        Add(statusIcon);

        // Create main content container
        var contentContainer = new VisualElement
        {
            name = "task-info-container"
        };
        contentContainer.AddToClassList("task-info-container");

        // Create title label
        titleLabel = new Label
        {
            name = "task-title"
        };
        titleLabel.AddToClassList("task-title");
        contentContainer.Add(titleLabel);

        // Create description label
        descriptionLabel = new Label
        {
            name = "task-description"
        };
        descriptionLabel.AddToClassList("task-description");
        contentContainer.Add(descriptionLabel);

        // Create progress label
        progressLabel = new Label
        {
            name = "task-progress"
        };
        progressLabel.AddToClassList("task-progress");
        contentContainer.Add(progressLabel);

        // Add content to main container
        Add(contentContainer);
    }

    private void PopulateData()
    {
        // Set title and description
        titleLabel.text = taskData.title;
        descriptionLabel.text = taskData.description;

        // Set task status and state
        if (questState.isCompleted || taskState.isCompleted)
        {
            progressLabel.text = "Completed";
            progressLabel.AddToClassList("completed");
            // Each branch removes the opposite class because PopulateData runs again on every
            // update, and a row can switch between the two states.
            statusIcon.RemoveFromClassList("in-progress");
            statusIcon.AddToClassList("completed");
        }
        else
        {
            progressLabel.text = taskState.conditionState.progressText;
            progressLabel.RemoveFromClassList("completed");
            statusIcon.RemoveFromClassList("completed");
            statusIcon.AddToClassList("in-progress");
        }
    }

    public void UpdateState(QuestTaskState updatedTaskState)
    {
        // Only the task state is replaced; the quest state reference kept from construction is
        // still used for the quest-completed check.
        taskState = updatedTaskState;
        PopulateData();
    }
}
