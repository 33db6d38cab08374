/*
 * Animates an icon for one timed buff and removes it when the buff runs out. Initialize tints the
 * parts, picks a sprite by keyword in the buff name, records the transform baseline and starts the
 * countdown coroutine. The coroutine updates the number each frame, flashes the icon in the last
 * five seconds and destroys the GameObject at zero. Update spins the icon, bobs it around the
 * recorded position and, once AddPulsingEffect is called, scales it around the recorded scale.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuffIconController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Image iconImage;
    [SerializeField] private Image backgroundImage;
    [SerializeField] private TextMeshProUGUI durationText;
    [SerializeField] private TextMeshProUGUI buffNameText;
    [SerializeField] private GameObject glowEffect;

    [Header("Settings")]
    [SerializeField] private Sprite[] buffIcons;
    [SerializeField] private float rotationSpeed = 15f;
    [SerializeField] private Vector3 bobAmount = new(0, 0.05f, 0);
    [SerializeField] private float bobSpeed = 2f;

    private float remainingDuration;
    private Color buffColor;
    private bool isPulsing = false;
    private float pulseMax;
    private float pulseMin;
    private float pulseSpeed;

    /// <summary>
    /// Until Initialize runs both stay at zero, so Update would bob the icon around the parent's
    /// origin and a pulse would scale from zero.
    /// </summary>
    private Vector3 originalScale;
    private Vector3 originalPosition;

    public void Initialize(string buffName, float duration, Color color)
    {
        remainingDuration = duration;
        buffColor = color;

        // Set name and color
        if (buffNameText != null)
        {
            buffNameText.text = buffName;
            buffNameText.color = color;
        }

        // Set background color
        if (backgroundImage != null)
        {
            // Same hue at 0.3 alpha so the background stays translucent behind the icon.
            backgroundImage.color = new Color(color.r, color.g, color.b, 0.3f);
        }

        // Set icon based on buff type
        if (iconImage != null)
        {
            // With no sprites assigned, the icon keeps its current sprite and only gets the tint.
            if (buffIcons != null && buffIcons.Length > 0)
            {
                // Simple mapping between buff types and icons by name
                if (buffName.Contains("Attack"))
                {
                    iconImage.sprite = GetBuffIconByType("attack");
                }
                else if (buffName.Contains("Strength"))
                {
                    iconImage.sprite = GetBuffIconByType("strength");
                }
                else if (buffName.Contains("Speed"))
                {
                    iconImage.sprite = GetBuffIconByType("speed");
                }
                else if (buffName.Contains("Defense"))
                {
                    iconImage.sprite = GetBuffIconByType("defense");
                }
                else
                {
                    // Use default icon
                    iconImage.sprite = buffIcons[0];
                }
            }

            // Set icon color
            iconImage.color = color;
        }

        // Set up glow effect if available
        if (glowEffect != null)
        {
            Image glowImage = glowEffect.GetComponent<Image>();
            if (glowImage != null)
            {
                glowImage.color = new Color(color.r, color.g, color.b, 0.5f);
            }
        }

        // Store original transform values for animations
        originalScale = transform.localScale;
        originalPosition = transform.localPosition;

        // Start countdown
        StartCoroutine(CountdownDuration());
    }

    /// <summary>
    /// Case-insensitive substring match on sprite names, so "speed" matches a sprite named
    /// "Buff_Speed"; with no match the first sprite is used.
    /// </summary>
    private Sprite GetBuffIconByType(string type)
    {
        foreach (Sprite icon in buffIcons)
        {
            if (icon.name.ToLower().Contains(type.ToLower()))
            {
                return icon;
            }
        }

        return buffIcons[0]; // Default fallback
    }

    /// <summary>
    /// Takes effect in the next Update; min and max multiply the scale recorded in Initialize.
    /// </summary>
    public void AddPulsingEffect(float max, float min, float speed)
    {
        isPulsing = true;
        pulseMax = max;
        pulseMin = min;
        pulseSpeed = speed;
    }

    private void Update()
    {
        // Rotate the icon slightly for movement
        if (iconImage != null)
        {
            iconImage.transform.Rotate(0, 0, rotationSpeed * Time.deltaTime);
        }

        // Subtle bobbing motion
        if (transform != null)
        {
            // Offset swings between -bobAmount and +bobAmount; at the default bobSpeed of 2 one
            // cycle takes about 3.14 seconds.
            transform.localPosition = originalPosition + bobAmount * Mathf.Sin(Time.time * bobSpeed);
        }

        // Pulsing scale if enabled
        if (isPulsing)
        {
            // Sine is mapped from -1..1 to 0..1, so with min 0.9 and max 1.1 the icon cycles
            // between 90% and 110% of its original scale.
            float scale = Mathf.Lerp(pulseMin, pulseMax, (Mathf.Sin(Time.time * pulseSpeed) + 1) / 2);
            transform.localScale = originalScale * scale;
        }
    }

    private IEnumerator CountdownDuration()
    {
        while (remainingDuration > 0)
        {
            if (durationText != null)
            {
                // Rounded up so that 0.2 seconds left still shows "1" and never "0" while the buff
                // is active.
                durationText.text = Mathf.CeilToInt(remainingDuration).ToString();
            }

            remainingDuration -= Time.deltaTime;

            // Change color when about to expire
            if (remainingDuration < 5f && iconImage != null)
            {
                float t = Mathf.PingPong(Time.time * 4, 1);
                iconImage.color = Color.Lerp(buffColor, Color.white, t);
            }

            // Resumes once per frame, so subtracting Time.deltaTime tracks real elapsed time.
            yield return null;
        }

        Destroy(gameObject);
    }
}
