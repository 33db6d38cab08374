/*
 * Builds five numbered skill slots under the "skillBar" element and tracks the SkillBarItem shown
 * in each one. Each slot is tied to its input action "SkillSlot1" to "SkillSlot5" and to a
 * pointer-up callback. A key press asks the local player's PlayerSkillCaster to cast that slot's
 * skill. A drop from SkillDragContext puts the dragged skill in the slot and sends it to the
 * server. Bind must run before PutSkillInSlot, because Bind fills the slots dictionary.
 */
using System.Collections.Generic;
using Mirror;
using UI.Controls;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

public class SkillBarUI : UIGroupBindable
{
    /// <summary>
    /// Set by the constructor, so it points at the most recently created SkillBarUI.
    /// </summary>
    public static SkillBarUI Instance;

    private const byte SLOT_COUNT = 5;

    private readonly List<InputAction> slotActions = new();
    private readonly Dictionary<byte, SkillBarSlot> slots = new();
    private readonly Dictionary<byte, SkillBarItem> items = new();

    public SkillBarUI()
    {
        Instance = this;
    }

    public override void Bind(VisualElement root)
    {
        VisualElement skillBar = root.Q<VisualElement>("skillBar");

        // Slot 0 means "not in a slot", so the slots are numbered from 1
        for (byte slotIndex = 1; slotIndex <= SLOT_COUNT; slotIndex++)
        {
            // A per-iteration copy for the pointer-up lambda; capturing slotIndex would give every
            // callback the value left after the loop.
            byte slot = slotIndex;
            InputAction slotAction = InputSystem.actions.FindAction($"SkillSlot{slot}");
            slotAction.performed += SkillSlot_performed;
            // The actions are kept in slot order, so an action's list index plus one is its slot
            // number.
            slotActions.Add(slotAction);

            SkillBarSlot slotElement = new() { name = $"slot{slot}" };
            slotElement.SetHint(slotAction.GetBindingDisplayString());
            slotElement.RegisterCallback<PointerUpEvent>(evt => OnSlotPointerUp(slot));
            slots[slot] = slotElement;
            skillBar.Add(slotElement);
        }
    }

    public override void OnDestroy()
    {
        foreach (InputAction slotAction in slotActions)
        {
            slotAction.performed -= SkillSlot_performed;
        }
    }

    private void Update()
    {
        foreach (SkillBarItem item in items.Values)
        {
            item.UpdateCooldowns();
        }
    }

    // The slot keys cast the skill in their slot
    private void SkillSlot_performed(InputAction.CallbackContext context)
    {
        if (NetworkClient.localPlayer == null || UIGroupManager.Instance.IsAnyFocussed(out _))
        {
            return;
        }
        // Maps the action back to its slot: the action at index 2 casts slot 3.
        GetCaster().CmdCastSkill((byte)(slotActions.IndexOf(context.action) + 1));
    }

    // A skill dragged from the skill window and released on a slot goes into it
    private void OnSlotPointerUp(byte slot)
    {
        CastableSkill skill = SkillDragContext.GetSkill();
        if (skill == null)
        {
            return;
        }
        SkillDragContext.FinishDrag(slot);
        PutSkillInSlot(slot, skill, true);
    }

    public void PutSkillInSlot(byte slot, CastableSkill skill, bool sendToServer)
    {
        // Any item already in the slot is removed from the hierarchy before the new one is added.
        RemoveSkillFromSlot(slot);
        SkillBarItem item = new(slot, skill);
        items[slot] = item;
        // Throws for a slot outside 1 to 5, since slots has no such key.
        slots[slot].Add(item);

        // The drop path passes true; callers that pass false fill the slot locally without a
        // CmdSetSkillSlot.
        if (sendToServer)
        {
            GetCaster().CmdSetSkillSlot(slot, skill.skillData.skillId);
        }
    }

    public void RemoveSkillFromSlot(byte slot)
    {
        // An empty slot makes this a no-op.
        if (items.Remove(slot, out SkillBarItem item))
        {
            item.RemoveFromHierarchy();
        }
    }

    public PlayerSkillCaster GetCaster()
    {
        return NetworkClient.localPlayer.GetComponent<PlayerSkillCaster>();
    }
}
