/*
 * Renders one skill-bar slot as a UI Toolkit element that holds an icon and, while the skill cools
 * down, a shrinking overlay. The parameterless constructor builds a preview look for UXML use. The
 * slot constructor shows real skill data and handles pointer drags. Pressing picks the skill up
 * through SkillDragContext and clears the slot on the server, and releasing drops any dragged
 * skill into this slot through SkillBarUI.
 */
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class SkillBarItem : VisualElement {
    byte slotIndex;
    Image skillIcon;
    
    CastableSkill castableSkill;
    
    /// <summary>
    /// Used for UXML creation with no skill attached, so it shows only a blue placeholder and
    /// registers no pointer handlers.
    /// </summary>
    public SkillBarItem()
    {
        AddToClassList("skill-bar-item");
        SetupLayout();
        SetupPreviewData();
    }

    public SkillBarItem(byte slotIndex, CastableSkill castableSkill)
    {
        this.slotIndex = slotIndex;
        this.castableSkill = castableSkill;
        AddToClassList("skill-bar-item");
        SetupLayout();
        PopulateData();
        RegisterCallbacks();
    }

    public CastableSkill GetCastableSkill()
    {
        return castableSkill;
    }

    void SetupLayout()
    {
        skillIcon = new Image { name = "skill-icon" };
        skillIcon.AddToClassList("skill-icon");
        Add(skillIcon);
    }
    
    void SetupPreviewData()
    {
        skillIcon.style.backgroundColor = new StyleColor(new Color(0.3f, 0.5f, 0.8f));
    }

    void PopulateData()
    {
        var skillData = castableSkill.skillData;
        // Without an icon the item turns grey and no cooldown overlay is drawn at this point.
        if (skillData.icon)
        {
            skillIcon.sprite = skillData.icon;
            UpdateCooldownOverlay();
        }
        else
        {
            skillIcon.style.backgroundColor = new StyleColor(new Color(0.5f, 0.5f, 0.5f));
        }
    }

    void RegisterCallbacks()
    {
        // TrickleDown lets this element handle presses before its child icon does.
        RegisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.TrickleDown);
        RegisterCallback<PointerUpEvent>(OnPointerUp, TrickleDown.TrickleDown);
    }

    void UpdateCooldownOverlay()
    {
        if (castableSkill == null)
            return;

        var remainingCooldown = castableSkill.GetRemainingCooldown();
        if (remainingCooldown > 0)
        {
            // The overlay is found by name under the icon, created the first time it is needed,
            // and reused after that.
            var overlay = skillIcon.Q<VisualElement>("cooldown-overlay");
            if (overlay == null)
            {
                overlay = new VisualElement { name = "cooldown-overlay" };
                overlay.AddToClassList("cooldown-overlay");
                skillIcon.Add(overlay);
            }

            var cooldownTime = castableSkill.skillData.cooldownTime;
            // The overlay height is the remaining share of the cooldown: 2 seconds left of 8 gives
            // 0.25, so it covers 25%.
            float cooldownProgress = remainingCooldown / cooldownTime;
            overlay.style.height = new StyleLength(new Length(cooldownProgress * 100, LengthUnit.Percent));
        }
        else
        {
            // Once the cooldown is over the overlay is removed; the next cooldown creates it
            // again.
            var overlay = skillIcon.Q<VisualElement>("cooldown-overlay");
            if (overlay != null)
            {
                skillIcon.Remove(overlay);
            }
        }
    }

    public void UpdateCooldowns()
    {
        UpdateCooldownOverlay();
    }

    void OnPointerDown(PointerDownEvent evt)
    {
        // Only the primary button (0) starts a drag.
        if (evt.button != 0)
            return;
        var caster = SkillBarUI.Instance.GetCaster();
        // The item removes itself from the bar and asks the server to clear its slot, leaving the
        // skill in the drag context.
        SkillDragContext.SetDraggedSkill(castableSkill, null);
        parent.Remove(this);
        caster.CmdSetSkillSlot(slotIndex, null);
    }

    void OnPointerUp(PointerUpEvent evt)
    {
        if (evt.button != 0)
            return;
        // If a skill is being carried, this slot receives it: the drag finishes with this slot
        // index, this item is removed, and SkillBarUI places the dragged skill here.
        if (SkillDragContext.GetSkill() is not null)
        {
            var targetSkill = SkillDragContext.GetSkill();
            SkillDragContext.FinishDrag(slotIndex);
            parent.Remove(this);
            SkillBarUI.Instance.PutSkillInSlot(slotIndex, targetSkill, true);
        }
        else
        {
            SkillDragContext.FinishDrag();
        }
    }
}
