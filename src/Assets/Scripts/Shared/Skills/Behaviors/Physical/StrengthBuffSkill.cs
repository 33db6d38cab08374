using UnityEngine;
using Mirror;
using System.Collections.Generic;
using System.Collections;

[System.Serializable]
public class StrengthBuffSkill : SkillBehavior
{
    [Header("Buff Settings")]
    public int strengthBonus = 25;
    public float duration = 30f;
    public bool affectMovementSpeed = true;
    public float movementSpeedMultiplier = 1.25f; // 25% faster
    
    [Header("Visual Effects")]
    public GameObject buffStartEffectPrefab;
    public GameObject buffActiveIconPrefab;
    public GameObject buffAuraPrefab;  // Continuous effect around player during buff
    public GameObject buffEndEffectPrefab;
    public AudioClip buffAppliedSound;
    
    /// <summary>
    /// Always returns exactly one target: the caster.
    /// </summary>
    public override List<NetworkIdentity> GetTargets(NetworkIdentity caster, SkillData skillData, SkillCastContext context)
    {
        List<NetworkIdentity> targets = new List<NetworkIdentity>();
        targets.Add(caster); // The caster is the only target for this skill
        return targets;
    }
    
    public override void OnServerCastFinish(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData, SkillCastContext context)
    {
        foreach (NetworkIdentity target in targets)
        {
        }
    }
    
    /// <summary>
    /// Runs locally. The aura, the icon and the end effect are all timed by the duration argument.
    /// </summary>
    private void RpcApplyBuffVisual(NetworkIdentity target, float duration)
    {
        // Create buff start effect and attach to player
        if (buffStartEffectPrefab != null)
        {
            GameObject effect = Object.Instantiate(
                buffStartEffectPrefab, 
                target.transform.position, 
                Quaternion.identity
            );
            
            ParticleSystem particles = effect.GetComponent<ParticleSystem>();
            if (particles != null)
            {
                // Make the effect follow the player
                effect.transform.SetParent(target.transform);
                
                // Set the effect to play for a short duration
                var main = particles.main;
                main.duration = 2.0f;
                
                // Different color for strength buff
                var colorOverLifetime = particles.colorOverLifetime;
                Gradient gradient = new Gradient();
                // Alpha fades in over the first 10% of particle life, holds until 70%, then fades
                // out. The colour darkens from light to deep green.
                gradient.SetKeys(
                    new GradientColorKey[] { 
                        new GradientColorKey(new Color(0.6f, 1f, 0.2f), 0.0f),
                        new GradientColorKey(new Color(0.4f, 0.8f, 0.1f), 0.5f),
                        new GradientColorKey(new Color(0.2f, 0.6f, 0f), 1.0f)
                    },
                    new GradientAlphaKey[] { 
                        new GradientAlphaKey(0.0f, 0.0f),
                        new GradientAlphaKey(1.0f, 0.1f),
                        new GradientAlphaKey(1.0f, 0.7f),
                        new GradientAlphaKey(0.0f, 1.0f)
                    }
                );
                colorOverLifetime.color = gradient;
            }
            
            Object.Destroy(effect, 2f);
        }
        
        // Play buff sound effect
        if (buffAppliedSound != null)
        {
            AudioSource.PlayClipAtPoint(buffAppliedSound, target.transform.position);
        }
        
        // Add persistent aura while buff is active
        if (buffAuraPrefab != null)
        {
            // Parented to the target, so the aura follows it and is destroyed along with it if the
            // target goes first.
            GameObject auraEffect = Object.Instantiate(
                buffAuraPrefab,
                target.transform
            );
            
            // Position around player (centered)
            auraEffect.transform.localPosition = Vector3.zero;
            
            ParticleSystem auraParticles = auraEffect.GetComponent<ParticleSystem>();
            if (auraParticles != null)
            {
                // Make aura green for strength buff
                var main = auraParticles.main;
                main.startColor = new Color(0.5f, 1f, 0.2f, 0.5f);
                
                // Create pulsing effect
                var sizeOverLifetime = auraParticles.sizeOverLifetime;
                AnimationCurve curve = new AnimationCurve();
                curve.AddKey(0.0f, 0.8f);
                curve.AddKey(0.5f, 1.2f);
                // Each particle grows from 0.8 to 1.2 and back to 0.8 over its lifetime, which
                // produces the pulse.
                curve.AddKey(1.0f, 0.8f);
                sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1.0f, curve);
            }
            
            // Destroy aura when buff expires
            Object.Destroy(auraEffect, duration);
        }
        
        // Show buff icon with enhanced visual elements
        if (buffActiveIconPrefab != null)
        {
            // Icon appears above player's head
            GameObject buffIcon = Object.Instantiate(
                buffActiveIconPrefab,
                target.transform // Make icon follow player
            );
            
            // Position icon above the player
            buffIcon.transform.localPosition = new Vector3(0, 1.5f, 0);
            
            // Set up the buff icon with proper settings
            BuffIconController iconController = buffIcon.GetComponent<BuffIconController>();
            if (iconController != null)
            {
                iconController.Initialize(
                    "Strength Up", 
                    duration, 
                    Color.green
                );
                
                // Add green glow effect (stronger for strength buff)
                iconController.AddPulsingEffect(1.2f, 0.9f, 0.8f);
            }
            
            // Destroy icon after duration
            Object.Destroy(buffIcon, duration);
        }
            
        // Create buff end effect when expiring
        MonoBehaviour monoBehaviour = target.GetComponent<MonoBehaviour>();
        if (monoBehaviour != null)
        {
            monoBehaviour.StartCoroutine(ShowBuffEndEffect(target.transform, duration));
        }
    }
    
    private IEnumerator ShowBuffEndEffect(Transform target, float delay)
    {
        yield return new WaitForSeconds(delay);
        
        if (buffEndEffectPrefab != null)
        {
            GameObject effect = Object.Instantiate(
                buffEndEffectPrefab,
                target.position,
                Quaternion.identity
            );
            
            Object.Destroy(effect, 2f);
        }
    }
    
    public override void OnClientCastStart(NetworkIdentity casterNetId, List<NetworkIdentity> targets, SkillData skillData)
    {
        // Show visuals when cast begins
        foreach (NetworkIdentity target in targets)
        {
            // Uses the duration field, so the visuals last as long as the configured buff.
            RpcApplyBuffVisual(target, duration);
        }
    }
} 
