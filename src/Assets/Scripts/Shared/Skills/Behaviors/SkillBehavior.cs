/*
 * Defines the hooks a skill implements: choosing targets, plus paired server and client callbacks
 * for cast start, cast finish and effect end. Every hook except GetTargets does nothing by
 * default, and only the server hooks receive the SkillCastContext.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

[System.Serializable]
public abstract class SkillBehavior
{
    public abstract List<NetworkIdentity> GetTargets(NetworkIdentity caster, SkillData skillData, SkillCastContext context);

    // When the cast starts - spawn effects maybe
    public virtual void OnServerCastStart(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData, SkillCastContext context) { }
    public virtual void OnClientCastStart(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData) { }

    // When the cast finishes - deals the damage maybe
    public virtual void OnServerCastFinish(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData, SkillCastContext context) { }
    public virtual void OnClientCastFinish(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData) { }

    // When the effect ends - clean up maybe
    public virtual void OnServerEffectFinish(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData, SkillCastContext context) { }
    public virtual void OnClientEffectFinish(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData) { }
} 
