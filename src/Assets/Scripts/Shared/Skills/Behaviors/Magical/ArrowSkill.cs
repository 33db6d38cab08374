using System.Collections.Generic;
using Mirror;
using UnityEngine;

[System.Serializable]
public class ArrowSkill : SkillBehavior
{
    public GameObject arrowPrefab;
    public float arrowSpeed = 10f;
    public int damageAmount = 10;
    public float arrowLifetime = 3f;
    public GameObject shootEffectPrefab;
    public AudioClip shootSound;

    public override List<NetworkIdentity> GetTargets(NetworkIdentity caster, SkillData skillData, SkillCastContext context)
    {
        return new List<NetworkIdentity>();
    }
}
