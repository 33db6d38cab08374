/*
 * Runs skill casts on the server for one networked object and mirrors each phase to clients. A
 * client chooses which castable skill sits in each slot and later asks to cast a slot. The server
 * checks the slot and the cooldown, then runs a cast phase followed by an effect phase as chained
 * coroutines. At cast start, cast finish and effect finish it calls the skill's behavior on the
 * server and sends a matching RPC. castCoroutine points at whichever phase was started last, so
 * Cancel or a new cast can stop it. currentSkill is synced to clients while a cast runs.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class SkillCaster : NetworkBehaviour
{
    [SyncVar]
    private SkillData currentSkill;

    /// <summary>
    /// Keyed by skill id; only ids found here can be put into a slot.
    /// </summary>
    protected readonly ExtendedSyncDictionary<string, CastableSkill> castableSkills = new();
    /// <summary>
    /// Maps slot index to skill id. It is filled only through CmdSetSkillSlot, which first checks
    /// castableSkills.
    /// </summary>
    protected readonly SyncDictionary<byte, string> skillsInSlots = new();

    protected Coroutine castCoroutine;

    [Server]
    public void Cancel()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void SkillCaster::Cancel()' called when server was not active");
            return;
        }
        if (castCoroutine != null)
        {
            StopCoroutine(castCoroutine);
            castCoroutine = null;
            Debug.Log("Skill casting cancelled.");
        }
        currentSkill = null;
    }

    [Command]
    internal void CmdSetSkillSlot(byte slotIndex, string skillId)
    {
        if (skillId == null)
        {
            // A null id clears the slot here and also passes null to the connection's
            // authentication data through SetSkillSlot.
            skillsInSlots.Remove(slotIndex);
            ((AuthenticatedPlayer)connectionToClient.authenticationData).SetSkillSlot(slotIndex, null);
            return;
        }
        if (!SkillData.ContainsSkill(skillId))
        {
            Debug.LogError($"Skill {skillId} does not exist.");
            return;
        }
        if (!castableSkills.ContainsKey(skillId))
        {
            Debug.LogError($"Skill {skillId} is not castable.");
            return;
        }
        skillsInSlots[slotIndex] = skillId;
        AuthenticatedPlayer authPlayer = (AuthenticatedPlayer)connectionToClient.authenticationData;
        authPlayer.SetSkillSlot(slotIndex, skillId);
    }


    [Command]
    public void CmdCastSkill(byte slotId)
    {
        if (!skillsInSlots.TryGetValue(slotId, out string skillId))
        {
            Debug.LogError($"Skill in slot {slotId} is not castable.");
            return;
        }
        if (!castableSkills.TryGetValue(skillId, out CastableSkill castableSkill))
        {
            Debug.LogError($"Skill {skillId} not found in castable skills.");
            return;
        }
        if (castableSkill.IsOnCooldown())
        {
            Debug.Log($"Skill {castableSkill.skillData.skillName} in slot {slotId} is on cooldown.");
            return;
        }

        // The cooldown starts as soon as the cast is accepted, so a cast that is later cancelled
        // or replaced still uses it up.
        castableSkill.StartCooldown();
        SkillData skill = castableSkill.skillData;
        currentSkill = skill;
        // A new cast replaces any running one, and the replaced cast's remaining server hooks and
        // RPCs never run.
        if(castCoroutine != null)
        {
            StopCoroutine(castCoroutine);
        }
        SkillCastContext context = new();
        castCoroutine = StartCoroutine(CastRoutine(skill, context));
    }

    private IEnumerator CastRoutine(SkillData skill, SkillCastContext context)
    {
        List<NetworkIdentity> targets = skill.skillBehavior.GetTargets(netIdentity, skill, context);
        skill.skillBehavior.OnServerCastStart(netIdentity, targets, skill, context);
        RpcClientCastStart(skill.skillId, targets);

        if (skill.castTime > 0)
        {
            yield return new WaitForSeconds(skill.castTime);
        }

        skill.skillBehavior.OnServerCastFinish(netIdentity, targets, skill, context);
        RpcClientCastFinish(skill.skillId, targets);

        // Reassigned so that Cancel or a new cast also stops the effect phase, not just the cast
        // coroutine that has already finished.
        castCoroutine = StartCoroutine(EffectRoutine(skill, targets, context));
    }

    private IEnumerator EffectRoutine(SkillData skill, List<NetworkIdentity> targets, SkillCastContext context)
    {
        if (skill.effectTime > 0)
        {
            yield return new WaitForSeconds(skill.effectTime);
        }

        skill.skillBehavior.OnServerEffectFinish(netIdentity, targets, skill, context);
        RpcClientEffectFinish(skill.skillId, targets);
        currentSkill = null;
    }

    [ClientRpc]
    private void RpcClientCastStart(string skillId, List<NetworkIdentity> targets)
    {
        // Each client resolves the id against its own skill database and silently skips ids it
        // does not have.
        if (!SkillData.TryGetSkill(skillId, out SkillData skill))
        {
            return;
        }
        skill.skillBehavior.OnClientCastStart(netIdentity, targets, skill);
    }

    [ClientRpc]
    private void RpcClientCastFinish(string skillId, List<NetworkIdentity> targets)
    {
        if (!SkillData.TryGetSkill(skillId, out SkillData skill))
        {
            return;
        }
        skill.skillBehavior.OnClientCastFinish(netIdentity, targets, skill);
    }

    [ClientRpc]
    private void RpcClientEffectFinish(string skillId, List<NetworkIdentity> targets)
    {
        if (!SkillData.TryGetSkill(skillId, out SkillData skill))
        {
            return;
        }
        skill.skillBehavior.OnClientEffectFinish(netIdentity, targets, skill);
    }
}
