/*
 * Ties a player's skills to the network and to the local UI. On the server, OnStartServer loads
 * the skills stored on the connection's AuthenticatedPlayer into castableSkills and skillsInSlots.
 * AddSkill, which the allskills chat command also uses, writes each new skill to both the
 * collection and that stored record. On the local client, OnStartLocalPlayer fills SkillUI and
 * SkillBarUI from the current collections and then subscribes to their add and remove events so
 * later changes reach the UI. It also wires the SkillsToggle input action, which OnDestroy
 * unhooks.
 */
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

public class PlayerSkillCaster : SkillCaster
{
    InputAction skillsMenuAction;
    bool isInitialized = false;

    /// <summary>
    /// The static constructor registers this type's ChatCommand methods with ChatCommandRegistry
    /// before the class is first used.
    /// </summary>
    static PlayerSkillCaster()
    {
        ChatCommandRegistry.RegisterCommandsFrom(typeof(PlayerSkillCaster));
    }

    [ChatCommand("allskills", "Adds all skills to your character.")]
    public static void GrantAllSkillsCommand(NetworkBehaviour caller)
    {
        // Needs a PlayerSkillCaster on the caller's GameObject; skills the player already has are
        // skipped with a log line, so repeating the command adds nothing.
        if (!caller.TryGetComponent<PlayerSkillCaster>(out var playerSkillCaster))
        {
            Debug.LogError("PlayerSkillCaster component not found.");
            return;
        }
        foreach (var skill in SkillData.GetAllSkills())
        {
            if (playerSkillCaster.castableSkills.ContainsKey(skill.skillId))
            {
                Debug.Log($"Player already has skill {skill.skillId}");
                continue;
            }
            AddSkill(playerSkillCaster, skill);
        }
    }

    public static void AddSkill(PlayerSkillCaster playerSkillCaster, SkillData skill)
    {
        // An already-owned id returns early, so the same skill is never added twice to either
        // store.
        if (playerSkillCaster.castableSkills.ContainsKey(skill.skillId))
        {
            return;
        }
        // The connection's authenticationData must be an AuthenticatedPlayer, so this needs a
        // server-side connectionToClient.
        var authenticatedPlayer = (AuthenticatedPlayer)playerSkillCaster.connectionToClient.authenticationData;
        // slotId 0 means unslotted, because OnStartServer only places skills with slotId above 0
        // on the bar.
        var castableSkill = new CastableSkill
        {
            skillData = skill,
            nextCastTime = 0,
            currentPoints = 0,
            slotId = 0
        };
        
        playerSkillCaster.castableSkills.Add(skill.skillId, castableSkill);
        authenticatedPlayer.AddSkill(castableSkill);
    }

    public override void OnStartLocalPlayer()
    {
        if (!isClient) return;
        skillsMenuAction = InputSystem.actions.FindAction("SkillsToggle");
        skillsMenuAction.performed += SkillsMenu_performed;
        
        // The UI is rebuilt from the collections before the handlers are subscribed, so entries
        // synced earlier still show and later ones arrive through the handlers.
        SkillUI.Instance.ResetSkills();
        foreach (var skill in castableSkills)
        {
            SkillUI.Instance.AddSkill(skill.Key, skill.Value);
        }

        foreach (var slot in skillsInSlots)
        {
            // Each entry maps a slot number to a skill id, and this lookup needs that id to
            // already be in castableSkills.
            SkillBarUI.Instance.PutSkillInSlot(slot.Key, castableSkills[slot.Value], false);
        }
        
        castableSkills.OnAdd += OnCastableSkillAdd;
        castableSkills.OnRemove += OnCastableSkillRemove;
        skillsInSlots.OnAdd += OnSkillSlotAdd;
        skillsInSlots.OnRemove += OnSkillSlotRemove;
    }

    private void OnCastableSkillAdd(string skillId)
    {
        var castableSkill = castableSkills[skillId];
        SkillUI.Instance.AddSkill(skillId, castableSkill);
    }

    private void OnCastableSkillRemove(string skillId, CastableSkill oldCastableSkill, CastableSkill castableSkill)
    {
        SkillUI.Instance.RemoveSkill(skillId);
    }

    private void OnSkillSlotAdd(byte slotId)
    {
        var castableSkillId = skillsInSlots[slotId];
        // Unlike the startup loop, this handler logs and skips a slot that points to an unknown
        // skill.
        if (!castableSkills.TryGetValue(castableSkillId, out var castableSkill))
        {
            Debug.LogError($"Skill {castableSkillId} not found in castable skills. Cannot add to slot.");
            return;
        }
        SkillBarUI.Instance.PutSkillInSlot(slotId, castableSkill, false);
    }
    
    private void OnSkillSlotRemove(byte slotId, string castableSkillId)
    {
        SkillBarUI.Instance.RemoveSkillFromSlot(slotId);
    }

    [Client]
    void SkillsMenu_performed(InputAction.CallbackContext context)
    {
        // While any UI group has focus, the key does not toggle the menu; if that focus belongs to
        // a DraggableWindow, the skill window is closed instead.
        if (UIGroupManager.Instance.IsAnyFocussed(out var owner)) {
            if (owner is UI.Controls.DraggableWindow) {
                SkillUI.Instance.SetOpen(false);
            }
            return;
        }
        SkillUI.Instance.Toggle();
    }
    
    void OnDestroy()
    {
        // Only the local player subscribed to the input action, so other instances have nothing to
        // unhook.
        if(!isLocalPlayer) return;
        if (skillsMenuAction != null)
        {
            skillsMenuAction.performed -= SkillsMenu_performed;
            skillsMenuAction = null;
        }
    }    

    public override void OnStartServer()
    {
        // The flag keeps a repeated OnStartServer on the same object from adding the stored skills
        // twice.
        if (isInitialized)
        {
            return;
        }
        var authenticatedPlayer = (AuthenticatedPlayer)connectionToClient.authenticationData;
        foreach (var skill in authenticatedPlayer.GetSkills())
        {
            castableSkills.Add(skill.skillData.skillId, skill);
            // Example: a stored skill with slotId 3 becomes skillsInSlots[3] = its skillId.
            if (skill.slotId > 0)
            {
                skillsInSlots[skill.slotId] = skill.skillData.skillId;
            }
        }
        isInitialized = true;
    }
}
