/*
 * Casts the magic arrow and picks no targets itself, because the arrow finds its own target when
 * it hits. On cast finish the server places the arrow 0.75 units ahead of the caster in its facing
 * direction and puts it in the caster's scene. It then spawns the arrow on the network, starts it
 * with speed and damage, and destroys it after its lifetime.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class ArrowSkill : SkillBehavior
{
    public GameObject arrowPrefab;
    public float arrowSpeed = 10f;
    public int damageAmount = 10;
    public float arrowLifetime = 3f;
    public GameObject shootEffectPrefab;
    public AudioClip shootSound;

    // The arrow finds its own target when it hits
    public override List<NetworkIdentity> GetTargets(NetworkIdentity caster, SkillData skillData, SkillCastContext context)
    {
        return new List<NetworkIdentity>();
    }

    public override void OnServerCastFinish(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData, SkillCastContext context)
    {
        // Spawn the arrow in front of the caster, in the caster's scene
        Vector2 direction = casterNetId.GetComponent<TargetSpriteDirection>().GetDirection();
        // A caster at (2, 1) facing (1, 0) spawns the arrow at (2.75, 1).
        Vector2 spawnPosition = (Vector2)casterNetId.transform.position + direction * 0.75f;

        GameObject arrow = Object.Instantiate(arrowPrefab, spawnPosition, Quaternion.identity);
        // The arrow is moved into the caster's scene before NetworkServer.Spawn, so it is spawned
        // there and not in the active scene.
        SceneManager.MoveGameObjectToScene(arrow, casterNetId.gameObject.scene);
        NetworkServer.Spawn(arrow);

        arrow.GetComponent<Arrow>().Initialize(casterNetId, direction, arrowSpeed, damageAmount);
        // Unless something else removes it first, the arrow is destroyed after 3 seconds by
        // default.
        Object.Destroy(arrow, arrowLifetime);
    }
}
