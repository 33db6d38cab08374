/*
 * Shows one castable skill as a row with its icon, name, description and a points counter with
 * minus and plus buttons. The parameterless constructor fills in sample data for the UI Builder.
 * The runtime constructor binds a CastableSkill, fills the row from its SkillData and hooks up the
 * buttons and drag handling. The buttons change a local point count and report each step through
 * OnSkillPointsChanged instead of altering the skill. Pressing the left button on the row starts a
 * drag through SkillDragContext, and UpdateSkill rebinds the data without registering handlers
 * again.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// A UI element representing a skill in the skill list view.
/// </summary>
[UxmlElement]
public partial class SkillListItem : VisualElement
{
    private Image skillIcon;
    private Label skillName;
    private Label skillDescription;
    private Button minusButton;
    private Label pointsLabel;
    private Button plusButton;

    private CastableSkill castableSkill;
    /// <summary>
    /// The local count shown in the label. It is set from the skill when the row is populated, then
    /// changed by the buttons or SetPoints without touching the skill.
    /// </summary>
    private uint currentPoints;

    /// <summary>
    /// The bool is true for a plus click and false for a minus click.
    /// </summary>
    public event Action<CastableSkill, bool> OnSkillPointsChanged;

    // Constructor for UI Builder preview
    public SkillListItem()
    {
        AddToClassList("skill-list-item");
        SetupLayout();
        SetupPreviewData();
    }

    // Constructor with data for runtime use
    public SkillListItem(CastableSkill castableSkill)
    {
        this.castableSkill = castableSkill;

        AddToClassList("skill-list-item");
        SetupLayout();
        PopulateData();
        RegisterCallbacks();
    }

    internal void UpdateSkill(CastableSkill castableSkill)
    {
        // No handlers are registered here, so an item built with the parameterless constructor
        // still has no button or drag handling after this call.
        this.castableSkill = castableSkill;
        PopulateData();
    }

    private void SetupLayout()
    {
        // Skill Icon
        skillIcon = new Image
        {
            name = "skill-icon"
        };
        skillIcon.AddToClassList("skill-icon");
        Add(skillIcon);

        // Info Container
        VisualElement infoContainer = new() { name = "info-container" };
        infoContainer.AddToClassList("info-container");

        // Skill Name
        skillName = new Label { name = "skill-name" };
        skillName.AddToClassList("skill-name");
        infoContainer.Add(skillName);

        // Skill Description
        skillDescription = new Label { name = "skill-description" };
        skillDescription.AddToClassList("skill-description");
        infoContainer.Add(skillDescription);

        Add(infoContainer);

        // Controls Container
        VisualElement controlsContainer = new() { name = "controls-container" };
        controlsContainer.AddToClassList("controls-container");

        // Minus Button
        minusButton = new() { text = "-", name = "minus-button" };
        minusButton.AddToClassList("point-button");
        minusButton.AddToClassList("minus-button");
        controlsContainer.Add(minusButton);

        // Points Label
        pointsLabel = new Label { name = "points-label" };
        pointsLabel.AddToClassList("points-label");
        controlsContainer.Add(pointsLabel);

        // Plus Button
        plusButton = new() { text = "+", name = "plus-button" };
        plusButton.AddToClassList("point-button");
        plusButton.AddToClassList("plus-button");
        controlsContainer.Add(plusButton);

        Add(controlsContainer);
    }

    private void SetupPreviewData()
    {
        // Sample data for UI Builder preview
        skillIcon.style.backgroundColor = new StyleColor(new Color(0.3f, 0.5f, 0.8f));
        skillName.text = "Sample Skill";
        skillDescription.text = "This is a sample skill description for the UI designer preview.";
        pointsLabel.text = "0";
        minusButton.SetEnabled(false);
    }

    private void PopulateData()
    {
        var skill = castableSkill.skillData;

        // Set icon (placeholder color if none)
        if (skill.icon)
        {
            skillIcon.sprite = skill.icon;
            UpdateCooldownOverlay();
        }
        else
        {
            skillIcon.sprite = null;
            skillIcon.style.backgroundColor = new StyleColor(new Color(0.5f, 0.5f, 0.5f));
        }

        skillName.text = skill.skillName;
        skillDescription.text = skill.description;
        currentPoints = castableSkill.currentPoints;
        UpdatePointsDisplay();
    }

    private void RegisterCallbacks()
    {
        minusButton.clicked += OnMinusClicked;
        plusButton.clicked += OnPlusClicked;

        // Drag handling
        RegisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.TrickleDown);
        // Registered for the trickle-down phase, so presses that land on child elements such as
        // the buttons still reach these handlers.
        RegisterCallback<PointerUpEvent>(OnPointerUp, TrickleDown.TrickleDown);
    }

    private void OnMinusClicked()
    {
        // The guard stops the unsigned count from wrapping around to its maximum value when it is
        // already zero.
        if (currentPoints > 0)
        {
            currentPoints--;
            UpdatePointsDisplay();
            OnSkillPointsChanged?.Invoke(castableSkill, false);
        }
    }

    private void OnPlusClicked()
    {
        currentPoints++;
        UpdatePointsDisplay();
        OnSkillPointsChanged?.Invoke(castableSkill, true);
    }

    private void UpdatePointsDisplay()
    {
        pointsLabel.text = currentPoints.ToString();
        // Disabling minus at zero matches the guard in OnMinusClicked.
        minusButton.SetEnabled(currentPoints != 0);
    }

    private void UpdateCooldownOverlay()
    {
        if(castableSkill == null)
        {
            return;
        }

        double remainingCooldown = castableSkill.GetRemainingCooldown();
        if(remainingCooldown > 0)
        {
            // The overlay is created the first time it is needed and then reused, so later updates
            // only resize it.
            VisualElement cooldownOverlay = skillIcon.Q("cooldown-overlay");
            if (cooldownOverlay == null)
            {
                cooldownOverlay = new() { name = "cooldown-overlay" };
                cooldownOverlay.AddToClassList("cooldown-overlay");
                skillIcon.Add(cooldownOverlay);
            }

            // Set height based on cooldown percentage (0 = expired, 1 = full cooldown)
            var totalCooldown = castableSkill.skillData.cooldownTime;
            // The fraction of the cooldown still left: 3 seconds remaining of a 12-second cooldown
            // gives 0.25, which makes the overlay 25% tall.
            var cooldownPercentage = (float)(remainingCooldown / totalCooldown);
            cooldownOverlay.style.height = new StyleLength(new Length(cooldownPercentage * 100, LengthUnit.Percent));
        }
        else
        {
            VisualElement cooldownOverlay = skillIcon.Q("cooldown-overlay");
            if (cooldownOverlay != null)
            {
                // Removed once the cooldown has run out, so a ready skill shows no overlay.
                skillIcon.Remove(cooldownOverlay);
            }
        }
    }

    /// <summary>
    /// Lets callers refresh the overlay as time passes; unlike PopulateData, it runs whether or not
    /// the skill has an icon.
    /// </summary>
    public void UpdateCooldowns()
    {
        UpdateCooldownOverlay();
    }


    public void SetPoints(uint points)
    {
        currentPoints = (uint)Mathf.Max(0, points);
        UpdatePointsDisplay();
    }

    private void OnPointerDown(PointerDownEvent evt)
    {
        if (evt.button != 0) return; // Left Mouse Button

        // No callback is passed, so the drop slot given to FinishDrag is not reported back to this
        // item.
        SkillDragContext.SetDraggedSkill(castableSkill);
    }

    private void OnPointerUp(PointerUpEvent evt)
    {
        if (evt.button != 0) return; // Left Mouse Button

        // Releasing the left button over the row ends the drag with no slot.
        SkillDragContext.FinishDrag(null);
    }
}
