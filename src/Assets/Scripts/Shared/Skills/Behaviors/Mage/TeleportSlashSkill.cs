using System.Collections.Generic;
using UnityEngine;
using Mirror;

[System.Serializable]
public class TeleportSlashSkill : SkillBehavior
{
    [Header("Teleport Settings")]
    public float teleportRange = 8f; // How far forward the player can teleport
    public LayerMask obstacleLayerMask; // Objects the player can't teleport through
    
    [Header("Slash Settings")]
    public int slashDamage = 75; // Damage of the slash at teleport destination
    public float slashRadius = 2.5f; // Area around slash center that will be damaged
    public LayerMask targetLayerMask; // Who can be damaged by the slash

    [Header("Visual Effects")]
    public GameObject disappearEffectPrefab;
    public GameObject reappearEffectPrefab;
    public GameObject slashEffectPrefab;
    public GameObject hitEffectPrefab;
    public AudioClip teleportSound;
    public AudioClip slashSound;

    /// <summary>
    /// Targets are chosen from the caster's position and facing at the moment this runs.
    /// OnServerCastStart works out the destination again, so the two can differ if the caster moves
    /// or turns in between.
    /// </summary>
    public override List<NetworkIdentity> GetTargets(NetworkIdentity caster, SkillData skillData, SkillCastContext context)
    {
        List<NetworkIdentity> targets = new List<NetworkIdentity>();
        
        // Find all potential targets at the teleport destination
        Vector2 teleportDestination = GetTeleportDestination(caster);
        // The non-alloc overlap fills at most 32 entries, so any colliders past the 32nd are
        // dropped.
        Collider2D[] hitColliders = new Collider2D[32];
        int hitCount = caster.gameObject.scene.GetPhysicsScene2D().OverlapCircle(teleportDestination, slashRadius, hitColliders, targetLayerMask);
        
        // Only the first hitCount entries were written. The range slice copies just those into a
        // new array.
        foreach (Collider2D collider in hitColliders[..hitCount])
        {
            NetworkIdentity networkIdentity = collider.GetComponent<NetworkIdentity>();
            // Identities are not de-duplicated. A target with several colliders inside the circle
            // is added once per collider.
            if (networkIdentity != null && networkIdentity != caster && networkIdentity.GetComponent<TargetHealth>() != null)
            {
                targets.Add(networkIdentity);
            }
        }
        
        return targets;
    }
    
    // Calculate where the player will teleport to
    private Vector2 GetTeleportDestination(NetworkIdentity caster)
    {
        // Get the direction the caster is facing
        Vector2 direction = caster.GetComponent<TargetSpriteDirection>().GetDirection();
        
        // Get the current position
        Vector2 currentPosition = caster.transform.position;
        
        // Calculate potential destination
        Vector2 potentialDestination = currentPosition + direction * teleportRange;
        
        // Cast a ray to check for obstacles
        PhysicsScene2D physicsScene = caster.gameObject.scene.GetPhysicsScene2D();
        // The ray starts at the caster and covers the full teleportRange, so only obstacles
        // between the caster and the unclamped destination count.
        RaycastHit2D hit = physicsScene.Raycast(
            currentPosition, 
            direction, 
            teleportRange, 
            obstacleLayerMask
        );
        
        // If we hit an obstacle, stop the teleport before the obstacle
        if (hit.collider != null)
        {
            // Example: caster at (0,0) facing (1,0) with a wall hit at (5,0) gives a destination
            // of (4.5,0).
            potentialDestination = hit.point - direction * 0.5f; // Stop slightly before obstacle
        }
        
        return potentialDestination;
    }

    /// <summary>
    /// The destination is fixed here, so turning during the cast does not change where the caster
    /// lands.
    /// </summary>
    public override void OnServerCastStart(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData, SkillCastContext context)
    {
        // Calculate teleport destination
        Vector2 destination = GetTeleportDestination(casterNetId);
        
        // Store in context
        context["teleportDestination"] = destination;
    }

    /// <summary>
    /// Requires OnServerCastStart to have stored "teleportDestination" in this same context.
    /// Otherwise the indexer throws KeyNotFoundException.
    /// </summary>
    public override void OnServerCastFinish(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData, SkillCastContext context)
    {
        // Teleport the player
        Vector2 destination = (Vector2)context["teleportDestination"];
        casterNetId.transform.position = destination;
        
        // Apply damage to targets in the slash area
        foreach (var target in targets)
        {
            TargetHealth targetHealth = target.GetComponent<TargetHealth>();
            if (targetHealth != null)
            {
                // The teleport destination is passed as the hit point, not each target's position.
                targetHealth.TakeDamage(casterNetId, slashDamage, destination);
            }
        }
    }

    /// <summary>
    /// Runs locally on the client that calls it. Child sprites stay hidden until
    /// RpcOnReappearAndSlash re-enables them.
    /// </summary>
    private void RpcOnDisappear(NetworkIdentity caster)
    {
        // Show magical disappear effect at current position
        if (disappearEffectPrefab != null)
        {
            GameObject effect = Object.Instantiate(
                disappearEffectPrefab,
                caster.transform.position,
                Quaternion.identity
            );
            
            ParticleSystem particles = effect.GetComponent<ParticleSystem>();
            if (particles != null)
            {
                // Make the effect purple/magical
                var main = particles.main;
                main.startColor = new Color(0.5f, 0f, 0.5f);
                
                // Intensify the effect
                var emission = particles.emission;
                emission.rateOverTime = 50f;
                
                var sizeOverLifetime = particles.sizeOverLifetime;
                sizeOverLifetime.enabled = true;
                AnimationCurve curve = new AnimationCurve();
                curve.AddKey(0.0f, 0.2f);
                curve.AddKey(0.5f, 0.5f);
                curve.AddKey(1.0f, 0f);
                // Particles grow from 0.2 to 0.5 at mid-life, then shrink to 0 by the end.
                sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1.0f, curve);
            }

            Object.Destroy(effect, 1.0f);
        }
        
        // Play disappear sound
        if (teleportSound != null)
        {
            AudioSource.PlayClipAtPoint(teleportSound, caster.transform.position);
        }
        
        // Hide the player sprite
        var spriteRenderers = caster.GetComponentsInChildren<SpriteRenderer>();
        foreach (var sr in spriteRenderers)
        {
            sr.enabled = false;
        }
    }
    
    private void RpcOnReappearAndSlash(NetworkIdentity caster, Vector2 position, List<NetworkIdentity> hitTargets)
    {
        // Show sprite again
        var spriteRenderers = caster.GetComponentsInChildren<SpriteRenderer>();
        foreach (var sr in spriteRenderers)
        {
            sr.enabled = true;
        }
        
        // Show reappear effect
        if (reappearEffectPrefab != null)
        {
            GameObject effect = Object.Instantiate(
                reappearEffectPrefab,
                position,
                Quaternion.identity
            );
            
            Object.Destroy(effect, 1f);
        }
        
        // Show slash effect in the direction they're facing
        if (slashEffectPrefab != null)
        {
            Vector2 direction = caster.GetComponent<TargetSpriteDirection>().GetDirection();
            // Example: facing (0,1) gives 90°, and facing (-1,0) gives 180°.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            Quaternion rotation = Quaternion.Euler(0, 0, angle);
            
            GameObject effect = Object.Instantiate(
                slashEffectPrefab,
                position,
                rotation
            );
            
            Animator animator = effect.GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("Slash");
            }
            
            Object.Destroy(effect, 0.5f); // Half second effect
        }
        
        // Play slash sound
        if (slashSound != null)
        {
            AudioSource.PlayClipAtPoint(slashSound, position);
        }
        
        // Show hit effects on all targets
        if (hitEffectPrefab != null)
        {
            foreach (var target in hitTargets)
            {
                // Check if the target (NetworkIdentity) itself has been destroyed or is null
                if (target == null || target.transform == null)
                {
                    continue; // Skip this target if it's been destroyed
                }
                
                GameObject hitEffect = Object.Instantiate(
                    hitEffectPrefab,
                    target.transform.position,
                    Quaternion.identity
                );
                
                Object.Destroy(hitEffect, 1f);
            }
        }
    }
    
    // Client cast start - visual effects before server processes the skill
    public override void OnClientCastStart(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData)
    {
        RpcOnDisappear(casterNetId);
    }

    public override void OnClientCastFinish(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData)
    {
        // Uses the caster's current transform, so the effect appears wherever the client sees the
        // caster when the finish hook runs.
        RpcOnReappearAndSlash(casterNetId, casterNetId.transform.position, targets);
    }
} 
