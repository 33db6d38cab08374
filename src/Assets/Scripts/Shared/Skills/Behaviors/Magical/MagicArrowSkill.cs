using UnityEngine;
using Mirror;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

[System.Serializable]
public class MagicArrowSkill : ArrowSkill
{
    [Header("Magic Effects")]
    public Color arrowGlowColor = new Color(0.5f, 0.8f, 1f); // Light blue/purple glow
    public float glowIntensity = 1.5f;
    public int additionalMagicDamage = 10;
    public GameObject magicTrailPrefab;
    
    // Override to create a magical arrow with visual effects
    public override void OnServerCastFinish(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData, SkillCastContext context)
    {
        // Calculate arrow spawn position (in front of caster)
        Vector2 casterPosition = casterNetId.transform.position;
        TargetSpriteDirection spriteDirection = casterNetId.GetComponent<TargetSpriteDirection>();

        if (spriteDirection == null)
        {
            Debug.LogError("Caster does not have TargetSpriteDirection component.");
            return;
        }

        Vector2 direction = spriteDirection.GetDirection();
        // Example: caster at (2,3) facing (1,0) spawns the arrow at (2.75,3).
        Vector2 spawnOffset = direction * 0.75f;
        Vector2 spawnPosition = casterPosition + spawnOffset;
        
        // Calculate rotation based on direction
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        
        // Instantiate the magical arrow
        GameObject arrow = Object.Instantiate(arrowPrefab, spawnPosition, rotation);
        MagicArrow magicArrow = arrow.GetComponent<MagicArrow>();
        
        if (magicArrow != null)
        {
            // Add magic trail
            if (magicTrailPrefab != null)
            {
                GameObject trail = Object.Instantiate(magicTrailPrefab, arrow.transform);
                trail.transform.localPosition = Vector3.zero;
            }
            
            // Move the arrow to the same scene as the caster before spawning
            SceneManager.MoveGameObjectToScene(arrow, casterNetId.gameObject.scene);
            
            // Now spawn the arrow on the network
            NetworkServer.Spawn(arrow);
            
            // Initialize the arrow
            magicArrow.Initialize(casterNetId, direction, arrowSpeed, damageAmount + additionalMagicDamage);
            
            // Set magic properties
            magicArrow.SetGlowProperties(arrowGlowColor, glowIntensity);
            
            // Set up network destruction
            Object.Destroy(arrow, arrowLifetime);
        }
        else
        {
            Debug.LogError("Magic Arrow prefab does not have MagicArrow component.");
            // This arrow was never spawned on the network, so it is only destroyed on the server.
            Object.Destroy(arrow);
        }
    }
    
    // Override to add magical cast effects
    public override void OnClientCastStart(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData)
    {
        // Show magic shooting effect
        if (shootEffectPrefab != null)
        {
            Vector2 casterPosition = casterNetId.transform.position;
            Vector2 direction = casterNetId.GetComponent<TargetSpriteDirection>().GetDirection();
            Vector2 spawnOffset = direction * 0.5f;
            Vector2 effectPosition = casterPosition + spawnOffset;
            
            GameObject effect = Object.Instantiate(
                shootEffectPrefab, 
                effectPosition, 
                Quaternion.LookRotation(Vector3.forward, Vector3.Cross(Vector3.forward, direction))
            );
            
            // Make the effect purple/blue
            ParticleSystem particles = effect.GetComponent<ParticleSystem>();
            if (particles != null)
            {
                var main = particles.main;
                main.startColor = arrowGlowColor;
                // Reads only the constant part of startSize and scales it by 1.5.
                main.startSize = main.startSize.constant * 1.5f; // Bigger effect
            }
            
            Object.Destroy(effect, 1.5f);
        }
    }
    
    // Override to add magical sound
    public override void OnClientCastFinish(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData)
    {
        // Play magic sound instead of regular arrow sound
        if (shootSound != null)
        {
            AudioSource audioSource = casterNetId.GetComponent<AudioSource>();
            if (audioSource != null)
            {
                audioSource.pitch = 1.2f; // Higher pitch for magical sound
                audioSource.PlayOneShot(shootSound, 0.8f);
                // The pitch is always left at 1.0 afterwards, whatever it was before.
                audioSource.pitch = 1.0f; // Reset pitch
            }
            else
            {
                // Without an AudioSource on the caster, the clip plays at the caster's position at
                // normal pitch.
                AudioSource.PlayClipAtPoint(shootSound, casterNetId.transform.position);
            }
        }
    }
} 
