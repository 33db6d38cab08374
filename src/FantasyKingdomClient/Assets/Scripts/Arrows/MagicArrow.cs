/*
 * Extends Arrow with a coloured glow. Glow colour and intensity are SyncVars, and their hooks,
 * OnStartClient and SetGlowProperties all lead to UpdateGlowVisuals, which tints the glow sprite,
 * light and particles. The RpcOnHit override keeps the base impact and adds a second effect tinted
 * with the same colour.
 */
using UnityEngine;
using Mirror;
using UnityEngine.Rendering.Universal;

public class MagicArrow : Arrow
{
    [Header("Magic Properties")]
    [SerializeField] SpriteRenderer glowSpriteRenderer;
    [SerializeField] Light2D arrowLight;
    [SerializeField] ParticleSystem magicParticles;
    [SerializeField] GameObject magicHitEffectPrefab;
    

    /// <summary>
    /// The hooks run on clients when the server changes these values, so every copy of the arrow
    /// repaints.
    /// </summary>
    [SyncVar(hook = nameof(OnGlowColorChanged))]
    private Color glowColor = Color.cyan;
    [SyncVar(hook = nameof(OnGlowIntensityChanged))]
    private float glowIntensity = 1.5f;

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Applies the values present at spawn, so the glow matches them even if no hook fires.
        UpdateGlowVisuals();
    }

    public void SetGlowProperties(Color color, float intensity)
    {
        glowColor = color;
        glowIntensity = intensity;
        
        // When this instance is also a client, the glow repaints at once rather than waiting for a
        // hook.
        if (isClient)
        {
            UpdateGlowVisuals();
        }
    }

    private void OnGlowColorChanged(Color oldColor, Color newColor)
    {
        UpdateGlowVisuals();
    }

    private void OnGlowIntensityChanged(float oldIntensity, float newIntensity)
    {
        UpdateGlowVisuals();
    }

    private void UpdateGlowVisuals()
    {
        if (glowSpriteRenderer != null)
        {
            // The glow sprite takes the colour at a fixed half alpha and ignores the colour's own
            // alpha.
            glowSpriteRenderer.color = new Color(glowColor.r, glowColor.g, glowColor.b, 0.5f);
        }

        if (arrowLight != null)
        {
            arrowLight.color = glowColor;
            arrowLight.intensity = glowIntensity;
            // The radius grows with intensity: the default 1.5 gives an outer radius of 3.
            arrowLight.pointLightOuterRadius = 1.5f + glowIntensity;
        }

        if (magicParticles != null)
        {
            // Set particle color
            var main = magicParticles.main;
            main.startColor = glowColor;
            
            // Adjust emission rate based on intensity
            var emission = magicParticles.emission;
            // At the default intensity of 1.5 this emits 30 particles per second.
            emission.rateOverTime = 20f * glowIntensity;
        }
    }

    [ClientRpc]
    protected override void RpcOnHit(Vector3 position)
    {
        // Call base implementation for common hit behavior
        base.RpcOnHit(position);
        
        // Add magic-specific hit effect
        if (magicHitEffectPrefab != null)
        {
            GameObject effect = Instantiate(magicHitEffectPrefab, position, Quaternion.identity);
            
            // Update particle colors in hit effect
            ParticleSystem[] particles = effect.GetComponentsInChildren<ParticleSystem>();
            foreach (var particle in particles)
            {
                var main = particle.main;
                main.startColor = glowColor;
            }
            
            // Update light color in hit effect if it has one
            Light2D hitEffectLight = effect.GetComponent<Light2D>();
            if (hitEffectLight != null)
            {
                hitEffectLight.color = glowColor;
                hitEffectLight.intensity = glowIntensity;
            }
            
            // The magic effect lasts 2 seconds, while the base hit effect is destroyed after 1.
            Destroy(effect, 2f);
        }
    }
}
